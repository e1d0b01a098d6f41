using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Threading;
using System.Xml;

using Jalvador.PlugIns.IEC61131_3.Factories;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.PlugIns.IEC61131_3.Services;
using Jalvador.PlugIns.IEC61131_3.Themes;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    /// <summary>
    /// Descriptor for the plain IEC task type. It lists the POU languages a task can hold and the
    /// library and global data dependencies it can have.
    /// </summary>
    public class TaskDescriptor : FixedSuffixItemDescriptor
    {
        /// <summary>
        /// Null unless this instance came from GetTaskDescriptorCreateHiddenTask; it is passed
        /// unchanged to every ContainerTask this descriptor creates.
        /// </summary>
        private bool? _createHiddenTask;

        /// <summary>
        ///  Gets the tags.
        /// </summary>
        /// <value>
        /// The tags.
        /// </value>
        public override IEnumerable<string> Tags => new[] { "IEC_61131_3" };

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TaskDescriptor"/> class.
        /// </summary>
        public TaskDescriptor()
            : base(ContainerTask.FixedSuffix, Jalvador.SharedLibrary.Themes.IconSet.ProgramIEC, Localizable.TitleIECTask, false, "IEC",
                    CommunicationsLibrary.ProgramType_t.PGM_IEC_PGM, CommunicationsLibrary.ProgramStorage_t.SRAM,
                    ProjectItemTypeCapabilities.All & ~ProjectItemTypeCapabilities.CanBeLibrary, new[] { ContainerTask.FixedSuffix },
                    FileTypeDescriptor.UIGroupFromProgramType(CommunicationsLibrary.ProgramType_t.PGM_IEC_PGM))
        { }

        #endregion

        #region Methods

        #region IItemDescriptor

        /// <summary>
        /// Called when project is synchronized.
        /// </summary>
        /// <param name="p">The synchronized project.</param>
        public override void OnProjectSynchronized(IProject p)
        {
        }

        /// <summary>
        /// Gets the sub item descriptors.
        /// </summary>
        /// <value>
        /// The sub item descriptors.
        /// </value>
        public override IEnumerable<IItemDescriptorBase> SubItemDescriptors => _pouDescriptors;

        /// <summary>
        /// Creates the project item.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <param name="name">The name.</param>
        /// <param name="storage">The storage.</param>
        /// <returns></returns>
        public override IProjectItem CreateProjectItem(IProject project, string name, CommunicationsLibrary.ProgramStorage_t? storage)
        {
            // When the project has a main window with a dispatcher, the task is built on that
            // window's thread so that any UI objects it creates belong to that thread. With no
            // project, no window or no dispatcher it is built on the calling thread.
            IECContainer newItem = null;
            Dispatcher dispatcher = null;
            if (project != null && project.MainWindow != null)
                dispatcher = Dispatcher.FromThread(project.MainWindow.OwningThread);

            // Dispatcher.FromThread returns null if the owning thread has no dispatcher, so this
            // path also covers a window without a running dispatcher.
            if (dispatcher == null)
                newItem = new ContainerTask(project, storage, name, _createHiddenTask);
            else
                dispatcher.Invoke(() => newItem = new ContainerTask(project, storage, name, _createHiddenTask));

            // Invoke is synchronous, so newItem is already set here on both paths.
            return newItem;
        }

        /// <summary>
        /// Loads the project item.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <param name="name">The name.</param>
        /// <param name="storage">The storage.</param>
        /// <param name="fileToLoadFrom">The file to load from.</param>
        /// <param name="projectItem">The project item.</param>
        public override IDisposable LoadProjectItem(IProject project, string name, CommunicationsLibrary.ProgramStorage_t? storage, string fileToLoadFrom, out IProjectItem projectItem)
        {
            // The disposable returned by the base is dropped; the caller gets only the handle that
            // suspends global variable events.
            base.LoadProjectItem(project, name, storage, fileToLoadFrom, out projectItem);

            // The returned handle keeps events from the loaded container switched off until the
            // caller disposes it. If the base produced no item, null is returned and the caller
            // has nothing to dispose.
            if (projectItem != null)
            {
                return GlobalVariablesManager.ManagerForProject(project).DisableEventsFrom(projectItem as IECContainer);
            }

            return null;
        }

        /// <summary>
        /// The checksum comes from the item's file on disk; the serialized XML is ignored. The file
        /// name is built by the registered TaskDescriptor instance.
        /// </summary>
        private static byte[] GetItemCRC(string itemName, XmlElement serializedItem, string projectFolder)
        {
            var filename = Path.Combine(projectFolder, Services.ServiceManager.GetService<TaskDescriptor>().GetFileName(itemName));

            // A missing file gives a two-byte all-zero checksum instead of an exception.
            if (File.Exists(filename))
                return IECContainer.GetFileCRC(filename);

            return new byte[2];
        }

        /// <summary>
        /// Gets the serialized item CRC.
        /// </summary>
        /// <param name="serializedItem">The serialized item.</param>
        /// <param name="projectFolder">The project folder.</param>
        /// <returns></returns>
        public override byte[] GetSerializedItemCRC(string itemName, XmlElement serializedItem, string projectFolder)
        {
            return GetItemCRC(itemName, serializedItem, projectFolder);
        }

        /// <summary>
        /// Determines whether the specified name can be an item name.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <param name="item">The item.</param>
        /// <param name="name">The name.</param>
        /// <param name="error">The error.</param>
        /// <returns>
        ///   <c>True</c> if [can be item name] [the specified project]; otherwise, <c>false</c>.
        /// </returns>
        public override bool CanBeItemName(IProject project, IItemBase item, string name, out string error)
        {
            // No item is passed to the shared name check, so renaming an item is checked the same
            // way as creating a new one.
            error = Services.ServiceManager.GetService<IECNameGenerator>().ValidateTaskOrLibName(name, null, project);

            return string.IsNullOrEmpty(error);
        }

        /// <summary>
        /// Determines whether it [can import] [the specified project].
        /// </summary>
        /// <param name="project">The project.</param>
        /// <param name="itemFile">The item file.</param>
        /// <param name="error">The error.</param>
        /// <returns>
        ///   <c>True</c> if it [can import] [the specified project]; otherwise, <c>false</c>.
        /// </returns>
        public override bool CanImport(IProject project, string itemFile, out string error)
        {
            // Every file is accepted for import, with no error.
            error = null;

            return true;
        }

        /// <summary>
        /// Gets the dependency descriptors.
        /// </summary>
        /// <value>
        /// The dependency descriptors.
        /// </value>
        public override IEnumerable<IItemDescriptorBase> DependencyTypes => _dependecyDescriptors;

        /// <summary>
        /// Creates the program entry.
        /// </summary>
        /// <param name="projectItem">The project item.</param>
        /// <returns></returns>
        public override ProjectItemEntry CreateProgramEntry(IProjectItem projectItem)
        {
            // Plain tasks are downloaded as source.
            return new ProjectItemEntry(projectItem, CommunicationsLibrary.ProgramDownloadType_t.SOURCE);
        }

        /// <summary>
        /// Gets the action on upload.
        /// </summary>
        /// <value>
        /// The action on upload.
        /// </value>
        public override CheckOnUpload ActionOnUpload => CheckOnUpload.None;

        /// <summary>
        /// Gets the functionality configuration group name
        /// </summary>
        /// <returns></returns>
        protected override string GetFunctionalityConfigurationGroupName()
        {
            // Shares its configuration group name with the encrypted task descriptor.
            return Localizable.FunctionalityConfigurationGroupName;
        }

        /// <summary>
        /// Create IEC task descriptor with hidden task
        /// </summary>
        /// <returns></returns>
        public TaskDescriptor GetTaskDescriptorCreateHiddenTask()
        {
            // Returns a new descriptor so that the registered instance keeps creating tasks that
            // are not hidden.
            return new TaskDescriptor
            {
                _createHiddenTask = true
            };
        }

        #endregion

        #endregion

        /// <summary>
        /// The FBD POU descriptor
        /// </summary>
        public static readonly POUDescriptor DescriptorFBD = new POUDescriptor(
            icon: IconSet.Program_FBD,
            description: Localizable.Descr_FBD,
            createFunc: (prj, name, stg, context, grp) => IECObjectFactory.CreateSubItem(prj, name, stg, grp, DescriptorFBD, context),
            importFunc: (prj, name, fileName, stg, grp) => IECObjectFactory.ImportSubItem(prj, name, fileName, stg, grp, new List<IItemDescriptorBase> { ServiceManager.GetService<TaskDescriptor>(), DescriptorFBD }),
            pouId: POULanguage.FBD,
            fileExtension: ".FBD",
            defaultModifier: PouDefaultModifier.Normal
            );

        /// <summary>
        /// The LL984 ladder POU descriptor
        /// </summary>
        public static readonly POUDescriptor DescriptorLD = new POUDescriptor(
            icon: IconSet.Program_LD,
            description: Localizable.Descr_LD_Old,
            createFunc: (prj, name, stg, context, grp) => IECObjectFactory.CreateSubItem(prj, name, stg, grp, DescriptorLD, context),
            importFunc: (prj, name, fileName, stg, grp) => IECObjectFactory.ImportSubItem(prj, name, fileName, stg, grp, new IItemDescriptorBase[] { ServiceManager.GetService<TaskDescriptor>(), DescriptorLD }),
            pouId: POULanguage.LD,
            fileExtension: ".LD",
            flags: ProjectItemTypeCapabilities.All & ~(ProjectItemTypeCapabilities.CanBeChild | ProjectItemTypeCapabilities.CanBeEncrypted),
            defaultModifier: PouDefaultModifier.Normal
            );

        /// <summary>
        /// The OpenFB ladder POU descriptor
        /// </summary>
        public static readonly POUDescriptor DescriptorFFLD = new POUDescriptor(
            icon: IconSet.Program_LD,
            description: Localizable.Descr_LD,
            createFunc: (prj, name, stg, context, grp) => IECObjectFactory.CreateSubItem(prj, name, stg, grp, DescriptorFFLD, context),
            importFunc: (prj, name, fileName, stg, grp) => IECObjectFactory.ImportSubItem(prj, name, fileName, stg, grp, new IItemDescriptorBase[] { ServiceManager.GetService<TaskDescriptor>(), DescriptorFFLD }),
            pouId: POULanguage.FFLD,
            fileExtension: ".LD",
            defaultModifier: PouDefaultModifier.Normal
            );

        /// <summary>
        /// The SFC POU descriptor
        /// </summary>
        public static readonly POUDescriptor DescriptorSFC = new POUDescriptor(
            icon: IconSet.Program_SFC,
            description: Localizable.Descr_SFC,
            createFunc: (prj, name, stg, context, grp) => IECObjectFactory.CreateSubItem(prj, name, stg, grp, DescriptorSFC, context),
            importFunc: (prj, name, fileName, stg, grp) => IECObjectFactory.ImportSubItem(prj, name, fileName, stg, grp, new IItemDescriptorBase[] { ServiceManager.GetService<TaskDescriptor>(), DescriptorSFC }),
            pouId: POULanguage.SFC,
            fileExtension: ".SFC",
            defaultModifier: PouDefaultModifier.Normal
            );

        /// <summary>
        /// The ST POU descriptor
        /// </summary>
        public static readonly POUDescriptor DescriptorST = new POUDescriptor(
            icon: IconSet.Program_ST,
            description: Localizable.Descr_ST,
            createFunc: (prj, name, stg, context, grp) => IECObjectFactory.CreateSubItem(prj, name, stg, grp, DescriptorST, context),
            importFunc: (prj, name, fileName, stg, grp) => IECObjectFactory.ImportSubItem(prj, name, fileName, stg, grp, new IItemDescriptorBase[] { ServiceManager.GetService<TaskDescriptor>(), DescriptorST }),
            pouId: POULanguage.ST,
            fileExtension: ".ST",
            defaultModifier: PouDefaultModifier.NoBpOrWa
            );

        /// <summary>
        /// The IL POU descriptor
        /// </summary>
        public static readonly POUDescriptor DescriptorIL = new POUDescriptor(
            icon: IconSet.Program_IL,
            description: Localizable.Descr_IL,
            createFunc: (prj, name, stg, context, grp) => IECObjectFactory.CreateSubItem(prj, name, stg, grp, DescriptorIL, context),
            importFunc: (prj, name, fileName, stg, grp) => IECObjectFactory.ImportSubItem(prj, name, fileName, stg, grp, new IItemDescriptorBase[] { ServiceManager.GetService<TaskDescriptor>(), DescriptorIL }),
            pouId: POULanguage.IL,
            fileExtension: ".IL",
            flags: ProjectItemTypeCapabilities.All & ~ProjectItemTypeCapabilities.CanBeChild,
            defaultModifier: PouDefaultModifier.Normal
            );

        /// <summary>
        /// Only these POU kinds are offered as sub-items; DescriptorIL is defined above but not
        /// listed. DescriptorLD and DescriptorFFLD both use the ".LD" suffix, so the suffix alone
        /// does not tell them apart.
        /// </summary>
        internal static POUDescriptor[] _pouDescriptors = {
                                                     DescriptorFBD,
                                                     DescriptorLD,
                                                     DescriptorFFLD,
                                                     DescriptorSFC,
                                                     DescriptorST,
                                                };

        /// <summary>
        /// Filled during static initialization, so LibraryDescriptor must already be registered
        /// with ServiceManager when this class is first used. If it is not, this array holds
        /// whatever GetService returns at that moment.
        /// </summary>
        internal static IItemDescriptorBase[] _dependecyDescriptors =
                                          {
                                              Services.ServiceManager.GetService<LibraryDescriptor>(),
                                              GlobalDataManager.Descriptor
                                          };
    }
}
