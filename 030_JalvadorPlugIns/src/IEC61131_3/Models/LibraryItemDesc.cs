/*
 * Describes IEC 61131-3 library items and the program-unit kinds they can contain.
 * LibraryDescriptor supplies the library's suffixes, capabilities and tags, builds
 * ContainerLibrary instances on the main window's thread when there is one, returns a handle from
 * GlobalVariablesManager.DisableEventsFrom when loading, validates names and computes file CRCs.
 * Its static POUDescriptor fields define one sub-item type per language, each with create and
 * import delegates that pass the descriptor itself to IECObjectFactory. POUDescriptor holds a
 * language, one file extension and a code line base, derives file and display names from that
 * extension, and checks names that may contain an '@' separator.
 */
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.IEC61131_3.Factories;
using Jalvador.PlugIns.IEC61131_3.Services;
using Jalvador.PlugIns.IEC61131_3.Themes;
using Jalvador.Themes;
using IconSet = Jalvador.PlugIns.IEC61131_3.Themes.IconSet;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    /// <summary>
    /// Other code in this file resolves this descriptor through
    /// ServiceManager.GetService&lt;LibraryDescriptor&gt;() rather than through a particular
    /// instance.
    /// </summary>
    public class LibraryDescriptor : FixedSuffixItemDescriptor
    {
        public override IEnumerable<string> Tags => new string[] { "IEC_61131_3", "LIBRARY" };

        /// <summary>
        /// Both ContainerLibrary.FixedSuffix and ContainerLibrary.ControllerLibrarySuffic are
        /// accepted as file suffixes; items are PROG_IEC programs with local and remote storage,
        /// and the UI group is derived from that program type.
        /// </summary>
        public LibraryDescriptor()
            : base(ContainerLibrary.FixedSuffix,
                  (ResourceKey)Jalvador.SharedLibrary.Themes.IconSet.ProgramIECLibrary,
                  Jalvador.PlugIns.IEC61131_3.Properties.Localizable.TitleIECLibrary,
                  false,
                  "IECLIB",
                  ProgramType_t.PROG_IEC,
                  ProgramStorage_t.PS_LOCAL_REMOTE,
                  ProjectItemTypeCapabilities.CanDownload | ProjectItemTypeCapabilities.CanUpload | ProjectItemTypeCapabilities.UserCanDelete
                  | ProjectItemTypeCapabilities.ContainsItemsSelection | ProjectItemTypeCapabilities.CanCompile | ProjectItemTypeCapabilities.CanRun,
                  new string[] { ContainerLibrary.FixedSuffix, ContainerLibrary.ControllerLibrarySuffic },
                  FileTypeDescriptor.UIGroupFromProgramType(ProgramType_t.PROG_IEC))
        { }

        /// <summary>
        /// Nothing has to happen after the project is synchronized.
        /// </summary>
        public override void OnProjectSynchronized(IProject p)
        {
        }

        #region Creation

        /// <summary>
        /// Each creator and importer lambda names its own static field; this works because the
        /// field is read only when the lambda runs, after static initialization has finished. The
        /// importer also resolves LibraryDescriptor at call time, not when the field is built.
        /// </summary>
        public static readonly POUDescriptor DescriptorFBD = new POUDescriptor(IconSet.Program_FBD,
                                                                               Jalvador.PlugIns.IEC61131_3.Properties.Localizable.Descr_FBD,
                                                                               (prj, name, stg, context, grp) => IECObjectFactory.CreateSubItem(prj, name, stg, grp, DescriptorFBD, context),
                                                                               (prj, name, fileName, stg, grp) => IECObjectFactory.ImportSubItem(prj, name, fileName, stg, grp, ServiceManager.GetService<LibraryDescriptor>(), DescriptorFBD),
                                                                               POULanguage.FBD,
                                                                               ".FBD",
                                                                               0,
                                                                               ProjectItemTypeCapabilities.UserCanDelete |
                                                                               ProjectItemTypeCapabilities.RemoveRootAllowed |
                                                                               ProjectItemTypeCapabilities.Lockable);
        /// <summary>
        /// Same shape as the FBD descriptor, with the FFLD capability flag added to the usual
        /// delete, remove-root and lock flags.
        /// </summary>
        public static readonly POUDescriptor DescriptorLD = new POUDescriptor(IconSet.Program_LD,
                                                                              Jalvador.PlugIns.IEC61131_3.Properties.Localizable.Descr_LD_Old,
                                                                              (prj, name, stg, context, grp) => IECObjectFactory.CreateSubItem(prj, name, stg, grp, DescriptorLD, context),
                                                                              (prj, name, fileName, stg, grp) => IECObjectFactory.ImportSubItem(prj, name, fileName, stg, grp, ServiceManager.GetService<LibraryDescriptor>(), DescriptorLD),
                                                                              POULanguage.LD,
                                                                              ".LD",
                                                                              0,
                                                                              ProjectItemTypeCapabilities.UserCanDelete |
                                                                              ProjectItemTypeCapabilities.RemoveRootAllowed |
                                                                              ProjectItemTypeCapabilities.Lockable |
                                                                              ProjectItemTypeCapabilities.FFLD);

        /// <summary>
        /// Uses the same ".LD" extension and icon as DescriptorLD but another language. Like the
        /// other POU descriptors, its importer resolves the LibraryDescriptor.
        /// </summary>
        public static readonly POUDescriptor DescriptorFFLD = new POUDescriptor(IconSet.Program_LD,
                                                                              Jalvador.PlugIns.IEC61131_3.Properties.Localizable.Descr_LD,
                                                                              (prj, name, stg, context, grp) => IECObjectFactory.CreateSubItem(prj, name, stg, grp, DescriptorFFLD, context),
                                                                              (prj, name, fileName, stg, grp) => IECObjectFactory.ImportSubItem(prj, name, fileName, stg, grp, ServiceManager.GetService<LibraryDescriptor>(), DescriptorFFLD),
                                                                              POULanguage.FFLD,
                                                                              ".LD",
                                                                              0,
                                                                              ProjectItemTypeCapabilities.UserCanDelete |
                                                                              ProjectItemTypeCapabilities.RemoveRootAllowed |
                                                                              ProjectItemTypeCapabilities.EasyFBD |
                                                                              ProjectItemTypeCapabilities.Lockable);

        /// <summary>
        /// Like FBD, LD and FFLD, SFC passes a code line base of 0.
        /// </summary>
        public static readonly POUDescriptor DescriptorSFC = new POUDescriptor(IconSet.Program_SFC,
                                                                               Jalvador.PlugIns.IEC61131_3.Properties.Localizable.Descr_SFC,
                                                                               (prj, name, stg, context, grp) => IECObjectFactory.CreateSubItem(prj, name, stg, grp, DescriptorSFC, context),
                                                                               (prj, name, fileName, stg, grp) => IECObjectFactory.ImportSubItem(prj, name, fileName, stg, grp, ServiceManager.GetService<LibraryDescriptor>(), DescriptorSFC),
                                                                               POULanguage.SFC,
                                                                               ".SFC",
                                                                               0,
                                                                               ProjectItemTypeCapabilities.UserCanDelete |
                                                                               ProjectItemTypeCapabilities.RemoveRootAllowed |
                                                                               ProjectItemTypeCapabilities.Lockable);

        /// <summary>
        /// The only descriptor here with a code line base of 1; the value is simply stored as
        /// ProgramLanguageCodeLineBase.
        /// </summary>
        public static readonly POUDescriptor DescriptorST = new POUDescriptor(IconSet.Program_ST,
                                                                               Jalvador.PlugIns.IEC61131_3.Properties.Localizable.Descr_ST,
                                                                               (prj, name, stg, context, grp) => IECObjectFactory.CreateSubItem(prj, name, stg, grp, DescriptorST, context),
                                                                               (prj, name, fileName, stg, grp) => IECObjectFactory.ImportSubItem(prj, name, fileName, stg, grp, ServiceManager.GetService<LibraryDescriptor>(), DescriptorST),
                                                                               POULanguage.ST,
                                                                               ".ST",
                                                                               1,
                                                                               ProjectItemTypeCapabilities.UserCanDelete |
                                                                               ProjectItemTypeCapabilities.RemoveRootAllowed |
                                                                               ProjectItemTypeCapabilities.Lockable);

        /// <summary>
        /// DescriptorIL is public but is not in _pouDescriptors below, so SubItemDescriptors does
        /// not list it.
        /// </summary>
        public static readonly POUDescriptor DescriptorIL = new POUDescriptor(IconSet.Program_IL,
                                                                               Jalvador.PlugIns.IEC61131_3.Properties.Localizable.Descr_IL,
                                                                               (prj, name, stg, context, grp) => IECObjectFactory.CreateSubItem(prj, name, stg, grp, DescriptorIL, context),
                                                                               (prj, name, fileName, stg, grp) => IECObjectFactory.ImportSubItem(prj, name, fileName, stg, grp, ServiceManager.GetService<LibraryDescriptor>(), DescriptorIL),
                                                                               POULanguage.IL,
                                                                               ".IL",
                                                                               0,
                                                                               ProjectItemTypeCapabilities.UserCanDelete |
                                                                               ProjectItemTypeCapabilities.RemoveRootAllowed |
                                                                               ProjectItemTypeCapabilities.Lockable);

        /// <summary>
        /// Static fields initialize in textual order, so this array must stay below the descriptors
        /// it lists; placed above them it would hold nulls.
        /// </summary>
        internal static POUDescriptor[] _pouDescriptors =
        {
            DescriptorFBD,
            DescriptorLD,
            DescriptorFFLD,
            DescriptorSFC,
            DescriptorST,
        };
        /// <summary>
        /// Five sub-item kinds are offered: FBD, LD, FFLD, SFC and ST.
        /// </summary>
        public override IEnumerable<IItemDescriptorBase> SubItemDescriptors => _pouDescriptors;

        public override IProjectItem CreateProjectItem(IProject project, string name, ProgramStorage_t? storage)
        {
            IECContainer item = null;
            System.Windows.Threading.Dispatcher dispatcher = null;
            // A dispatcher is looked up only when the project has a main window;
            // Dispatcher.FromThread yields null if that thread has no dispatcher.
            if (project is not null && project.MainWindow is not null)
                dispatcher = System.Windows.Threading.Dispatcher.FromThread(project.MainWindow.OwningThread);

            // Without a dispatcher the container is built on the calling thread; otherwise Invoke
            // builds it synchronously on the main window's thread, so item is set when the method
            // returns.
            if (dispatcher is null)
                item = new ContainerLibrary(project, storage, name);
            else
                dispatcher.Invoke(() => item = new ContainerLibrary(project, storage, name));

            return item;
        }

        public override IDisposable LoadProjectItem(IProject project, string name, ProgramStorage_t? storage, string fileToLoadFrom, out IProjectItem projectItem)
        {
            // The base implementation does the loading and sets projectItem.
            base.LoadProjectItem(project, name, storage, fileToLoadFrom, out projectItem);
            // The returned handle comes from DisableEventsFrom on the project's
            // GlobalVariablesManager and belongs to the caller; null is returned when nothing was
            // loaded.
            if (projectItem is not null)
                return GlobalVariablesManager.ManagerForProject(project).DisableEventsFrom(projectItem as IECContainer);
            return null;
        }

        #endregion

        /// <summary>
        /// The file name comes from the LibraryDescriptor service, not from this instance, and is
        /// joined to projectFolder. When that file is missing a new two-byte array is returned
        /// instead of a computed CRC.
        /// </summary>
        private static byte[] GetItemCRC(string itemName, XmlElement serializedItem, string projectFolder)
        {
            var file = Path.Combine(projectFolder, ServiceManager.GetService<LibraryDescriptor>().GetFileName(itemName));
            if (File.Exists(file))
                return IECContainer.GetFileCRC(file);
            return new byte[2];
        }

        public override byte[] GetSerializedItemCRC(string itemName, XmlElement serializedItem, string projectFolder)
        {
            return GetItemCRC(itemName, serializedItem, projectFolder);
        }

        public override bool CanBeItemName(IProject project, IItemBase item, string name, out string error)
        {
            // The validator returns an error text; null or empty means the name is accepted.
            error = ServiceManager.GetService<IECNameGenerator>().ValidateTaskOrLibName(name, null, project, false);
            return string.IsNullOrEmpty(error);
        }

        public override bool CanImport(IProject project, string itemFile, out string error)
        {
            // Every file is accepted for import, with no error text.
            error = null;
            return true;
        }

        public override ProjectItemEntry CreateProgramEntry(IProjectItem projectItem)
        {
            // Library entries are downloaded as PROG_CODE.
            return new ProjectItemEntry(projectItem, ProgramDownloadType_t.PROG_CODE);
        }

        /// <summary>
        /// Uses the default CheckOnUpload value.
        /// </summary>
        public override CheckOnUpload ActionOnUpload => default(CheckOnUpload);


        /// <summary>
        /// Libraries declare the global data item type as their only dependency.
        /// </summary>
        internal static readonly IItemDescriptorBase[] _dependecyDescriptors = new IItemDescriptorBase[] { GlobalDataManager.Descriptor };
        public override IEnumerable<IItemDescriptorBase> DependencyTypes => _dependecyDescriptors;

        protected override List<IFunctionality> GetFunctionalities()
        {
            // No functionalities are supplied for libraries.
            return null;
        }

        /// <summary>
        /// Capability checks are delegated to the TaskDescriptor service, so a library reports
        /// whatever a task reports; if that service is not available, every capability is reported
        /// as disabled.
        /// </summary>
        public override bool IsCapabilityEnabled(ProjectItemTypeCapabilities capability)
        {
            bool enabled = false;
            var taskDescriptor = ServiceManager.GetService<TaskDescriptor>();
            if (taskDescriptor is not null)
                enabled = taskDescriptor.IsCapabilityEnabled(capability);
            return enabled;
        }
    }

    /// <summary>
    /// Describes one program-unit language as a sub-item type that a library can contain.
    /// </summary>
    public class POUDescriptor : SubItemDescriptor
    {
        /// <summary>
        /// Set only by the constructors.
        /// </summary>
        public POULanguage ProgramLanguage { get; private set; }
        /// <summary>
        /// Either passed in directly or, in the second constructor, derived from the language by
        /// CodeLineBaseOf.
        /// </summary>
        public int ProgramLanguageCodeLineBase { get; }

        /// <summary>
        /// The extension is wrapped into a one-element array for the base class, which GetFileName
        /// and GetDisplayName rely on. When only this constructor runs, DefaultModifier keeps its
        /// default value.
        /// </summary>
        public POUDescriptor(ResourceKey iconKey,
                             string friendlyName,
                             Func<IProject, string, ProgramStorage_t?, IEnumerable<IItemDescriptorBase>, SelectItemGroupInfo, ISubItem> creator,
                             Func<IProject, string, string, ProgramStorage_t?, SelectItemGroupInfo, ISubItem> importer,
                             POULanguage programLanguage,
                             string extension,
                             int codeBaseLine,
                             ProjectItemTypeCapabilities capabilities)
            : base(iconKey, friendlyName, false, creator, importer, new string[] { extension }, capabilities)
        {
            ProgramLanguage = programLanguage;
            ProgramLanguageCodeLineBase = codeBaseLine;
        }

        /// <summary>
        /// A language of a task: its code line base is the language's own, its capabilities all
        /// unless flags are given; the default modifier says what new units of it get.
        /// </summary>
        public POUDescriptor(ResourceKey icon,
                             string description,
                             Func<IProject, string, ProgramStorage_t?, IEnumerable<IItemDescriptorBase>, SelectItemGroupInfo, ISubItem> createFunc,
                             Func<IProject, string, string, ProgramStorage_t?, SelectItemGroupInfo, ISubItem> importFunc,
                             POULanguage pouId,
                             string fileExtension,
                             PouDefaultModifier defaultModifier,
                             ProjectItemTypeCapabilities flags = ProjectItemTypeCapabilities.All)
            : this(icon, description, createFunc, importFunc, pouId, fileExtension, CodeLineBaseOf(pouId), flags)
        {
            DefaultModifier = defaultModifier;
        }

        public PouDefaultModifier DefaultModifier { get; private set; }

        /// <summary>
        /// Maps a language to its POULanguage_CodeBaseLine constant; FFLD and any language not
        /// listed fall to the default branch.
        /// </summary>
        private static int CodeLineBaseOf(POULanguage language)
        {
            switch (language)
            {
                case POULanguage.ST: return POULanguage_CodeBaseLine.ST;
                case POULanguage.LD: return POULanguage_CodeBaseLine.LD;
                case POULanguage.FBD: return POULanguage_CodeBaseLine.FBD;
                case POULanguage.SFC: return POULanguage_CodeBaseLine.SFC;
                case POULanguage.IL: return POULanguage_CodeBaseLine.IL;
                default: return POULanguage_CodeBaseLine.FFLD;
            }
        }

        /// <summary>
        /// Uses the first extension, which with these constructors is also the only one.
        /// </summary>
        public override string GetFileName(string name)
        {
            return GetNameWithSuffix(name, FileExtensions.First());
        }

        public override string GetDisplayName(string name)
        {
            // Strips the same extension that GetFileName appends.
            return GetNameNoSuffix(name, FileExtensions.First());
        }

        public override bool CanBeItemName(IProject project, IItemBase item, string name, out string error)
        {
            // Base rules run first; if they fail, their error is returned unchanged.
            if (!base.CanBeItemName(project, item, name, out error))
                return false;

            // Only the first '@' splits the name, and each side must pass IsNameOK on its own.
            var atIndex = name.IndexOf('@');

            if (atIndex < 0)
            {
                if (!ProjectItemNameChecker.IsNameOK(name, true))
                {
                    error = Jalvador.SharedLibrary.Properties.Localizable.StrNameDoesNotConform;
                    return false;
                }
            }
            else
            {
                // Example: "Main@Init" is checked as "Main" and "Init"; for "A@B@C" the child part
                // is "B@C" and is checked as a whole.
                var mainName = name.Substring(0, atIndex);
                var childName = name.Substring(atIndex + 1);

                if (!ProjectItemNameChecker.IsNameOK(mainName, true) || !ProjectItemNameChecker.IsNameOK(childName, true))
                {
                    error = Jalvador.SharedLibrary.Properties.Localizable.StrNameDoesNotConform;
                    return false;
                }
            }

            // On success the error becomes an empty string, not null, replacing whatever the base
            // check set.
            error = string.Empty;
            return true;
        }
    }
}
