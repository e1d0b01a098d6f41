/*
 * Defines two project item types for the host application, IEC tasks and IEC libraries, and the
 * program sub items that can be added to them. The nested descriptors are singletons. The factory
 * passes both to its base and installs the hibernation, protection, watch tool and main window
 * components in OnRegister, then removes them in OnUnregister. Each sub item descriptor routes its
 * create and import requests through CreateSubItem and ImportSubItem. Both methods ask the user to
 * pick an existing task or library and may stop it first. The name generator is held in a static
 * field that every factory construction assigns, and both descriptors' name checks read it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using System.Windows;
using System.Windows.Threading;

using Pelrorix.Windows.Controls;
using Jalvador;
using Jalvador.SharedLibrary;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.PlugIns.IECProjectProvider.Properties;
using Jalvador.PlugIns.IECProjectProvider.Windows.K5EditorControl;
using Jalvador.PlugIns.IECProjectProvider.IEC61331;

namespace Jalvador.PlugIns.IECProjectProvider
{
    /// <summary>
    /// This <see cref="ItemFactoryBase"/> derived class produces <see cref="IECTask"/> 
    /// project items.
    /// </summary>
    public class IECControllerItemFactory : ItemFactoryBase
    {
        /// <summary>
        /// Imports the sub item with the given <paramref name="name"/> from <paramref name="fileName"/>.
        /// </summary>
        internal static ISubItem ImportSubItem(IProject project, string name, string fileName, ProgramStorage_t? storage, ISubItemDescriptor descriptor)
        {
            // The user may pick either kind of container, task or library, and both are offered in
            // this order. The task descriptor's icon is taken from index 0 for the selection
            // dialog.
            List<IProjectItemDescriptor> selectableProjectItemDescriptors = new List<IProjectItemDescriptor>();
            selectableProjectItemDescriptors.Add(IECControllerItemFactory.IECTaskItemDescriptor.Instance);
            selectableProjectItemDescriptors.Add(IECControllerItemFactory.IECLibraryItemDescriptor.Instance);

            // Builds the "Task/Library" style label from the two friendly names, used in the
            // dialog prompts below.
            String itemsAsString = IECControllerItemFactory.IECTaskItemDescriptor.Instance.FriendlyName + "/" +
                                   IECControllerItemFactory.IECLibraryItemDescriptor.Instance.FriendlyName;

            // Creation is disabled and an existing element must be chosen, since an import needs a
            // target that already holds programs. The `as` cast gives null if the dialog returns
            // nothing or returns an item that is not an IECProject, and the method then returns
            // null.
            var selectedItem = IECResourceDictionary.SelectItem(project.MainWindow,
                                                                selectableProjectItemDescriptors,
                                                                storage,
                                                                false, // Creation not allowed.
                                                                true, // Must choose an existing element.
                                                                String.Format(Localizable.FmtSelectProgramsToImportTo, name),
                                                                String.Format(Localizable.FmtSelectProgramsToAddTo, itemsAsString, name),
                                                                String.Format(Localizable.FmtCreateNew___, itemsAsString),
                                                                String.Format(Localizable.FmtCreateNew___, itemsAsString),
                                                                selectableProjectItemDescriptors[0].IconUri,
                                                                descriptor.ParentItemDescriptor as IProjectItemDescriptor) as IEC61331.IECProject;
            if (selectedItem != null)
            {
                // The target task/library may have to be stopped before we can import.
                IRunnableItem ri = selectedItem as IRunnableItem;
                // Only items that implement IRunnableItem and report IsRunning trigger the prompt.
                // Other targets go straight to the import.
                if ((ri != null) && ri.IsRunning)
                {
                    MPMessageBox.Outlook okCancelButtons = MPMessageBox.Outlook.CancelOkButtons;
                    // A Cancel result from this dialog stops the running item so the import can go
                    // ahead. Any other result abandons the import and returns null.
                    TaskDialogResult result = MPMessageBox.Show(okCancelButtons,
                        project.MainWindow.Window,
                        Localizable.TitleAddProgram,
                        Localizable.PromptIECRunningCantAddProgram,
                        TaskDialogButton.Cancel, TaskDialogResult.Cancel, true);
                    if (result == TaskDialogResult.Cancel) // Stop...
                    {
                        ((IRunnableItem)selectedItem).Stop();
                    }
                    else
                    {
                        return null;
                    }
                }

                // The selected container does the actual import of the file under the given name
                // and descriptor, and its result is returned as the new sub item.
                return selectedItem.ImportProgram(fileName,
                                                 name,
                                                 descriptor);
            }
            // Reached when the selection dialog produced no IECProject.
            return null;
        }

        /// <summary>
        /// Creates the sub item with the given <paramref name="name"/>.
        /// </summary>
        internal static ISubItem CreateSubItem(IProject project, string name, ProgramStorage_t? storage, IECSubItemDescriptor descriptor)
        {
            // Creates a new program sub item in a task or library the user chooses, or returns
            // null if the user backs out.
            IECProject iecProject = null;

            List<IProjectItemDescriptor> selectableProjectItemDescriptors = new List<IProjectItemDescriptor>();
            selectableProjectItemDescriptors.Add(IECControllerItemFactory.IECTaskItemDescriptor.Instance);
            selectableProjectItemDescriptors.Add(IECControllerItemFactory.IECLibraryItemDescriptor.Instance);

            // For new creation allow creation 
            String itemsAsString = IECControllerItemFactory.IECTaskItemDescriptor.Instance.FriendlyName + "/" +
                                   IECControllerItemFactory.IECLibraryItemDescriptor.Instance.FriendlyName;

            // Creation of a new container is allowed only when no storage was passed. For example,
            // a call with storage null passes true, while a call with PROGRAM_STORAGE_RAM passes
            // false and forces a choice among existing items.
            iecProject = IECResourceDictionary.SelectItem(project.MainWindow,
                                                          selectableProjectItemDescriptors,
                                                          storage,
                                                          !storage.HasValue,                                                       // Creation allowed only without a storage
                                                          true,                                                                    // Must select an existing object
                                                          Localizable.TitleSelectIECTaskOrLibrary,
                                                          String.Format(Localizable.FmtSelectProgramsToAddTo, itemsAsString, name),
                                                          String.Format(Localizable.FmtCreateNew___, itemsAsString),
                                                          String.Format(Localizable.FmtCreateNew___, itemsAsString),
                                                          selectableProjectItemDescriptors[0].IconUri,
                                                          descriptor.ParentItemDescriptor as IProjectItemDescriptor) as IEC61331.IECProject;
            // Null here means the user cancelled the dialog or it yielded something other than an
            // IECProject. Nothing is created in that case.
            if (iecProject != null)
            {
                // Check whether the name would conflict.
                foreach (IEC61331.ProjectItemProgram item in iecProject.AllItems.OfType<IEC61331.ProjectItemProgram>())
                {
                    // The comparison ignores case, so "Main" clashes with an existing "MAIN". This
                    // check runs before the running prompt, so a name clash throws without asking
                    // the user to stop anything.
                    if (String.Compare(item.DisplayName, name, true) == 0)
                    {
                        // Throws rather than returning null, so callers must be ready to catch
                        // ApplicationException for duplicate names.
                        throw new ApplicationException(Localizable.ErrSuchItemExists);
                    }
                }

                // The target task/library may have to be stopped before we can import.
                IRunnableItem ri = iecProject as IRunnableItem;
                if ((ri != null) && ri.IsRunning)
                {
                    MPMessageBox.Outlook okCancelButtons = MPMessageBox.Outlook.CancelOkButtons;
                    // Same rule as in ImportSubItem: a Cancel result stops the item and creation
                    // continues, and any other result returns null without creating anything.
                    TaskDialogResult result = MPMessageBox.Show(okCancelButtons,
                                                                project.MainWindow.Window,
                                                                Localizable.TitleAddProgram,
                                                                Localizable.PromptIECRunningCantAddProgram,
                                                                TaskDialogButton.Cancel, TaskDialogResult.Cancel, true);
                    if (result == TaskDialogResult.Cancel) // Stop...
                    {
                        ((IRunnableItem)iecProject).Stop();
                    }
                    else
                    {
                        return null;
                    }
                }
                // Builds the sub item object bound to the chosen container and descriptor. Whether
                // it is persisted is left to the caller and the ProgramSubItem type.
                return new IEC61331.ProgramSubItem(iecProject, descriptor, name);
            }
            return null;
        }

        /// <summary>
        /// Returns the <see cref="IECProject"/> reference for the given project item remote state.
        /// </summary>
        /// <param name="rs">An object that implements the <see cref="IProjectItemRemoteState"/> interface.</param>
        /// <returns>The <see cref="IECProject"/> reference or <c>null</c> if one cannot be found.</returns>
        public static IEC61331.IECProject ItemFromRemoteState(IProjectItemRemoteState rs)
        {
            // Every link in the chain from remote state to project must be non-null. Otherwise the
            // method returns null instead of throwing.
            if (rs.Controller != null && rs.Controller.MainWindow != null && rs.Controller.MainWindow.Project != null)
            {
                // Linear scan over the open project's items, looking only at IECProject instances
                // (tasks and libraries alike).
                foreach (IEC61331.IECProject iec in rs.Controller.MainWindow.Project.Items.OfType<IEC61331.IECProject>())
                {
                    // The match is by reference, because == on interface types compares
                    // references. Items whose Project is null are skipped even if their remote
                    // state matches.
                    if (iec.Project != null && iec.RemoteState == rs)
                    {
                        return iec;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Initializes an instance of this class.
        /// </summary>
        public IECControllerItemFactory()
            : base(new ItemDescriptor[] { IECTaskItemDescriptor.Instance, IECLibraryItemDescriptor.Instance })
        {
            // One encryptor per item type. The same instances are used as both key and component
            // in OnRegister and as the key in OnUnregister, so these fields must not be replaced
            // between the two calls.
            _taskProtector = new IECProgramEncryptor(IECControllerItemFactory.IECTaskItemDescriptor.Instance);
            _libProtector = new IECProgramEncryptor(IECControllerItemFactory.IECLibraryItemDescriptor.Instance);
            // Assigns the static NameGenerator. Until a factory has been constructed,
            // NameGenerator is null, and the descriptors' CanBeItemName overrides would fail. Each
            // new factory replaces the shared instance.
            _nameGenerator = new IECNameGenerator();
        }

        #region ItemFactoryBase overrides

        /// <summary>
        /// Overridden. Installs global components (on behalf of others).
        /// </summary>
        protected override void OnRegister()
        {
            // The base registration runs first here, while OnUnregister calls its base last, so
            // the base is active for the whole time these components are installed.
            base.OnRegister();

            // All components go into the application-wide registry, so they outlive any single
            // main window until OnUnregister removes them.
            IApplication app = MPSingletons.App;

            // Install project item hibernation manager components
            app.InstallComponent("App.ProjectItemHibernation", "IEC", Singleton<HibernationManager>.Instance);
            // The keys "IEC" and "IECLIB" are the same strings the task and library descriptors
            // pass to their base constructors. One shared HibernationManager singleton serves
            // both.
            app.InstallComponent("App.ProjectItemHibernation", "IECLIB", Singleton<HibernationManager>.Instance);

            // Install MP window open/close notification.

            app.InstallComponent("App.MainWindowOpen", "IEC", new MainWindowOpenDelegate(OnMainWindowOpened));

            // Install project item encryption components

            app.InstallComponent("App.ProjectItemProtection", _taskProtector, _taskProtector);
            // The encryptor object is also its own key, which lets OnUnregister remove exactly
            // this instance.
            app.InstallComponent("App.ProjectItemProtection", _libProtector, _libProtector);

            // Install the Watch Tool factory

            app.InstallComponent("App.WatchToolFactories", Singleton<IECWatchToolFactory>.Instance, Singleton<IECWatchToolFactory>.Instance);
        }

        /// <summary>
        /// Overridden. Uninstalls the global components installed on behalf of others.
        /// </summary>
        protected override void OnUnregister()
        {
            // Deinstall global components on behalf of others.

            IApplication app = MPSingletons.App;

            // Removes by the same category and key used in OnRegister. The window-open callback
            // goes first, so no new main window gets hooked while the rest is being torn down.
            app.UninstallComponent("App.MainWindowOpen", "IEC");

            // Deinstall project item hibernation manager components.
            app.UninstallComponent("App.ProjectItemHibernation", "IEC");
            app.UninstallComponent("App.ProjectItemHibernation", "IECLIB");

            // Uninstall project item encryption components

            app.UninstallComponent("App.ProjectItemProtection", _taskProtector);
            // Removal is keyed by the encryptor instances held in the fields, which are the ones
            // registered earlier.
            app.UninstallComponent("App.ProjectItemProtection", _libProtector);

            // Uninstall the WatchTool factory
            app.UninstallComponent("App.WatchToolFactories", Jalvador.BaseLib.Singleton<IECWatchToolFactory>.Instance);

            // The base unregisters last, mirroring OnRegister where it registered first.
            base.OnUnregister();
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Handler for MP main window open.
        /// </summary>
        void OnMainWindowOpened(IMainWindow mw, bool open)
        {
            // The flag tells opening from closing, and the same handler serves both so that
            // hooking and unhooking stay paired.
            if (open) // MP opened...
            {
                // Registers the IEC navigator under the breakpoints navigator category with a null
                // key, once per opened main window.
                mw.InstallComponent("MainWindow.Navigator.Breakpoints", null, Singleton<IECNavigator>.Instance);
                // Data-dependent work waits for DesktopLoaded, because the project content is not
                // yet in place when the window opens.
                mw.DesktopLoaded += new EventHandler(OnMainWindowDesktopLoaded);
            }
            else // MP closed...
            {
                // Removal with a new delegate works because delegates compare equal when they
                // share target and method. Without this line the closed window would keep this
                // factory reachable.
                mw.DesktopLoaded -= new EventHandler(OnMainWindowDesktopLoaded);
            }

        }

        /// <summary>
        /// Handler for MP main window desktop loaded (data-dependent initialization).
        /// </summary>
        void OnMainWindowDesktopLoaded(object sender, EventArgs e)
        {
            // Convert the spylist to the same tree standview for all task and libraries.
            IMainWindow mw = sender as IMainWindow;
            // The sender is expected to be the main window. Any other sender is ignored.
            if (mw != null)
            {
                // The spy list conversion runs through the window's RunTryCatchBlock rather than
                // directly in this handler.
                mw.RunTryCatchBlock(() => IECProject.ConvertSpyLists(mw));
            }
        }

        #endregion

        /// <summary>
        /// The <see cref="NameGenerator"/> static read-only property gets the
        /// <see cref="IECNameGenerator"/> object singleton.
        /// </summary>
        public static IECNameGenerator NameGenerator { get { return _nameGenerator; } }

        /// <summary>
        /// Static, yet set by the instance constructor. See the constructor for the rule this
        /// implies.
        /// </summary>
        private static IECNameGenerator _nameGenerator;

        #region Private fields

        /// <summary>
        /// Protection component for task items, created in the constructor and used by OnRegister
        /// and OnUnregister.
        /// </summary>
        private IECProgramEncryptor _taskProtector;
        /// <summary>
        /// Protection component for library items, paired with _taskProtector.
        /// </summary>
        private IECProgramEncryptor _libProtector;
        #endregion

        #region ItemDescriptor Classes

        /// <summary>
        /// Describes one program language that can be added under a task or library. It holds the
        /// create and import delegates that the parent descriptor hands out, and the single file
        /// extension of that language.
        /// </summary>
        public class IECSubItemDescriptor : SubItemDescriptor
        {

            /// <summary>
            /// The extension becomes a one-element list. GetFileName and GetDisplayName rely on
            /// First() returning it, so the list must never be empty.
            /// </summary>
            public IECSubItemDescriptor(Uri iconUri, string friendlyName,
                                        ItemDescriptorBase parentItemDescriptor,
                                        Func<IProject, String, ProgramStorage_t?, ISubItem> creator,
                                        Func<IProject, String, String, ProgramStorage_t?, ISubItem> importer,
                                        ProgramType programLanguage,
                                        String extension)
                : base(iconUri, friendlyName, false, parentItemDescriptor, creator, importer, new List<String>() { extension })
            {

                // Stored so callers can tell FBD, LD, SFC, ST and IL sub items apart. It is
                // read-only after construction.
                ProgramLanguage = programLanguage;
            }

            public ProgramType ProgramLanguage { get; private set; }

            public override String GetFileName(String name)
            {
                // Appends the language extension. For example, with extension ".ST", the name
                // "Motor" maps to a name ending in ".ST", as GetNameWithSuffix produces it.
                return GetNameWithSuffix(name, FileExtensions.First());
            }

            public override String GetDisplayName(String name)
            {
                // Reverse of GetFileName: strips the language extension to get the name shown to
                // the user.
                return GetNameNoSuffix(name, FileExtensions.First());
            }

            public override bool CanBeItemName(IProject project, IItemBase item, String name, out String error)
            {
                // The base rules are checked first, and their error text is passed through
                // unchanged when they fail.
                if (!base.CanBeItemName(project, item, name, out error))
                {
                    return false;
                }

                // After the base accepts the name, the shared name checker applies its own
                // conformance test.
                if (!Jalvador.SharedLibrary.ProjectItemNameChecker.IsNameOK(name))
                {
                    error = Jalvador.SharedLibrary.Properties.Localizable.StrNameDoesNotConform;
                    return false;
                }

                // Success always leaves an empty error string, never null.
                error = String.Empty;
                return true;
            }
        }

        /// <summary>
        /// Singleton descriptor for IEC task items. It supplies their icon, suffix, storage, type
        /// code and name rules, the program sub item kinds they accept, and their dependency on IEC
        /// libraries.
        /// </summary>
        public class IECTaskItemDescriptor : FixedSuffixItemDescriptor
        {
            /// <summary>
            /// The <see cref="Instance"/> static read-only property gets the singleton <see cref="IECTaskItemDescriptor"/> object.
            /// </summary>
            public static IECTaskItemDescriptor Instance
            {
                // Lazily creates the singleton. The sub item descriptor fields below call this
                // getter while the type's static fields are being initialized.
                get
                {
                    if (_instance == null)
                    {
                        _instance = new IECTaskItemDescriptor();
                    }
                    return _instance;
                }
            }

            /// <summary>
            /// Private so that Instance is the only source. The type code is PROGRAM_TYPE_IEC_TASK,
            /// the default storage is RAM, and "IEC" is the key also used for hibernation in
            /// OnRegister.
            /// </summary>
            private IECTaskItemDescriptor()
                : base(IEC61331.IECTask.FixedSuffix,
                        new Uri(@"/JalvadorSharedLibrary;component/Images/ProgramIEC.png", UriKind.RelativeOrAbsolute),
                        Localizable.TitleIECTask,
                        false, "IEC",
                        ProgramType_t.PROGRAM_TYPE_IEC_TASK, ProgramStorage_t.PROGRAM_STORAGE_RAM,
                        ProjectItemTypeCapabilities.Default | ProjectItemTypeCapabilities.BackwardsConflicts,
                        new String[] { IEC61331.IECTask.FixedSuffix })
            {
            }

            /// <summary>
            /// Intentionally empty override: tasks do nothing when the project is synchronized.
            /// </summary>
            public override void OnProjectSynchronized(IProject p)
            {
            }


            /// <summary>
            /// Declared before the sub item descriptor fields, so its null initializer runs before
            /// their initializers call Instance and set it. Static field initializers run in
            /// textual order.
            /// </summary>
            private static IECControllerItemFactory.IECTaskItemDescriptor _instance = null;

            #region ItemDescriptorBase overrides

            /// <summary>
            /// Each lambda reads _subItemDescriptorFBD when it is invoked, not when it is built. So
            /// referring to the field inside its own initializer is fine: by the time a user
            /// creates or imports, the field holds this descriptor.
            /// </summary>
            public static IECSubItemDescriptor _subItemDescriptorFBD = new IECSubItemDescriptor(new Uri(@"/IECProjectProvider.MPPlugIn;component/Images/Program_FBD.png", UriKind.RelativeOrAbsolute),
                                                                      Localizable.Descr_FBD,
                                                                      IECControllerItemFactory.IECTaskItemDescriptor.Instance,
                                                                      (prj, name, stg) => IECControllerItemFactory.CreateSubItem(prj, name, stg, _subItemDescriptorFBD),
                                                                      (prj, name, fileName, stg) => IECControllerItemFactory.ImportSubItem(prj, name, fileName, stg, _subItemDescriptorFBD),
                                                                      ProgramType.FBD, ".FBD");

            /// <summary>
            /// Ladder diagram variant. It has the same structure as the FBD descriptor, with its
            /// own icon, language and ".LD" extension.
            /// </summary>
            public static IECSubItemDescriptor _subItemDescriptorLD = new IECSubItemDescriptor(new Uri(@"/IECProjectProvider.MPPlugIn;component/Images/Program_LD.png", UriKind.RelativeOrAbsolute),
                                                                      Localizable.Descr_LD,
                                                                      IECControllerItemFactory.IECTaskItemDescriptor.Instance,
                                                                      (prj, name, stg) => IECControllerItemFactory.CreateSubItem(prj, name, stg, _subItemDescriptorLD),
                                                                      (prj, name, fileName, stg) => IECControllerItemFactory.ImportSubItem(prj, name, fileName, stg, _subItemDescriptorLD),
                                                                      ProgramType.LD, ".LD");

            /// <summary>
            /// Sequential function chart variant, using the ".SFC" extension.
            /// </summary>
            public static IECSubItemDescriptor _subItemDescriptorSFC = new IECSubItemDescriptor(new Uri(@"/IECProjectProvider.MPPlugIn;component/Images/Program_SFC.png", UriKind.RelativeOrAbsolute),
                                                                      Localizable.Descr_SFC,
                                                                      IECControllerItemFactory.IECTaskItemDescriptor.Instance,
                                                                      (prj, name, stg) => IECControllerItemFactory.CreateSubItem(prj, name, stg, _subItemDescriptorSFC),
                                                                      (prj, name, fileName, stg) => IECControllerItemFactory.ImportSubItem(prj, name, fileName, stg, _subItemDescriptorSFC),
                                                                      ProgramType.SFC, ".SFC");

            /// <summary>
            /// Structured text variant, using the ".ST" extension.
            /// </summary>
            public static IECSubItemDescriptor _subItemDescriptorST = new IECSubItemDescriptor(new Uri(@"/IECProjectProvider.MPPlugIn;component/Images/Program_ST.png", UriKind.RelativeOrAbsolute),
                                                                      Localizable.Descr_ST,
                                                                      IECControllerItemFactory.IECTaskItemDescriptor.Instance,
                                                                      (prj, name, stg) => IECControllerItemFactory.CreateSubItem(prj, name, stg, _subItemDescriptorST),
                                                                      (prj, name, fileName, stg) => IECControllerItemFactory.ImportSubItem(prj, name, fileName, stg, _subItemDescriptorST),
                                                                      ProgramType.ST, ".ST");

            /// <summary>
            /// Instruction list variant, using the ".IL" extension.
            /// </summary>
            public static IECSubItemDescriptor _subItemDescriptorIL = new IECSubItemDescriptor(new Uri(@"/IECProjectProvider.MPPlugIn;component/Images/Program_IL.png", UriKind.RelativeOrAbsolute),
                                                                      Localizable.Descr_IL,
                                                                      IECControllerItemFactory.IECTaskItemDescriptor.Instance,
                                                                      (prj, name, stg) => IECControllerItemFactory.CreateSubItem(prj, name, stg, _subItemDescriptorIL),
                                                                      (prj, name, fileName, stg) => IECControllerItemFactory.ImportSubItem(prj, name, fileName, stg, _subItemDescriptorIL),
                                                                      ProgramType.IL, ".IL");

            /// <summary>
            /// The array lists four descriptors: FBD, LD, SFC and ST. SubItemDescriptors returns
            /// exactly this array, so it defines which program kinds the host offers for tasks.
            /// </summary>
            internal static IECSubItemDescriptor[] _subItemDescriptors = { _subItemDescriptorFBD,
                                                                           _subItemDescriptorLD,
                                                                           _subItemDescriptorSFC,
                                                                           _subItemDescriptorST };


            /// <summary>
            /// Exposes the static array directly, without copying it.
            /// </summary>
            public override IEnumerable<IItemDescriptorBase> SubItemDescriptors { get { return _subItemDescriptors; } }

            /// <summary>
            /// Builds the new IECTask on the main window's thread when that thread has a
            /// dispatcher, so any UI-bound state the task creates belongs to that thread.
            /// </summary>
            public override IProjectItem CreateProjectItem(IProject project, String name, ProgramStorage_t? storage)
            {
                IECProject newItem = null;

                Dispatcher dispatcher = null;
                // Without a project or main window, the dispatcher stays null and construction
                // happens on the calling thread.
                if (project != null && project.MainWindow != null)
                    dispatcher = Dispatcher.FromThread(project.MainWindow.OwningThread);

                // Dispatcher.FromThread returns null for a thread without a dispatcher, which also
                // leads to direct construction.
                if (dispatcher == null)
                    newItem = new IEC61331.IECTask(project, storage, name);
                else
                    dispatcher.Invoke(() => newItem = new IEC61331.IECTask(project, storage, name));

                return newItem;
            }

            public override IDisposable LoadProjectItem(IProject project, String name, ProgramStorage_t? storage, String fileToLoadFrom, out IProjectItem projectItem)
            {
                // The base does the actual loading and sets projectItem. This override only adds
                // the event suppression.
                base.LoadProjectItem(project, name, storage, fileToLoadFrom, out projectItem);
                // Returns the disposable from the global variables manager's DisableEventsFrom for
                // the loaded item, or null when the base loaded nothing.
                return projectItem != null
                       ? GlobalVariablesManager.ManagerForProject(project).DisableEventsFrom(projectItem as IECProject)
                       : null;
            }

            /// <summary>
            /// Computes the checksum from the task's file on disk, located in projectFolder under
            /// the name GetFileName builds. The serialized XML is not read here.
            /// </summary>
            static Byte[] GetItemCRC(String itemName, XmlElement serializedItem, String projectFolder)
            {
                String fileName = Path.Combine(projectFolder, IECControllerItemFactory.IECTaskItemDescriptor.Instance.GetFileName(itemName));
                // A missing file gives a two-byte array of zeros instead of an exception.
                return File.Exists(fileName)
                       ? IEC61331.IECProject.GetFileCRC(fileName)
                       : new Byte[2];
            }

            public override Byte[] GetSerializedItemCRC(String itemName, XmlElement serializedItem, String projectFolder)
            {
                // Public entry for the host, delegating to the static helper above.
                return GetItemCRC(itemName, serializedItem, projectFolder);
            }

            /// <summary>
            /// Tasks use the program style, while libraries use the library style in their own
            /// descriptor.
            /// </summary>
            public override Style GetTreeViewStyle { get { return IECResourceDictionary.GetProgramTreeViewItemStyle(); } }

            public override bool CanBeItemName(Jalvador.SharedLibrary.IProject project, Jalvador.SharedLibrary.IItemBase item, String name, out String error)
            {
                // The name generator returns an error text. Null or empty means the name is
                // acceptable. The item argument is not forwarded, and null is passed in its place.
                error = IECControllerItemFactory.NameGenerator.ValidateTaskOrLibName(name, null, project, false);
                return String.IsNullOrEmpty(error);
            }
            #endregion

            #region IECTaskItemDescriptor Members

            /// <summary>
            /// Tasks depend on libraries, so the host can treat library items as prerequisites of
            /// task items.
            /// </summary>
            internal static IItemDescriptorBase[] _dependecyDescriptors = { IECControllerItemFactory.IECLibraryItemDescriptor.Instance };

            /// <summary>
            /// Returns the static dependency array above.
            /// </summary>
            public override IEnumerable<IItemDescriptorBase> DependencyTypes
            {
                get { return _dependecyDescriptors; }
            }

            public override ProjectItemEntry CreateProgramEntry(IProjectItem projectItem)
            {
                // Task entries are downloaded as binary.
                return new ProjectItemEntry(projectItem, ProgramDownloadType_t.DOWNLOAD_TYPE_BINARY);
            }

            #endregion
        }

        /// <summary>
        /// Singleton descriptor for IEC library items. It mirrors the task descriptor, but uses its
        /// own type code, "IECLIB" key, suffix list, icon and tree style, and declares no
        /// dependency types here.
        /// </summary>
        public class IECLibraryItemDescriptor : FixedSuffixItemDescriptor
        {
            /// <summary>
            /// The <see cref="Instance"/> static read-only property gets the singleton <see cref="IECLibraryItemDescriptor"/> object.
            /// </summary>
            public static IECLibraryItemDescriptor Instance
            {
                // Lazy singleton. As with tasks, the static sub item descriptor fields below call
                // this getter during type initialization.
                get
                {
                    if (_instance == null)
                    {
                        // Creation happens only on the first call, and later calls return the
                        // stored instance.
                        _instance = new IECLibraryItemDescriptor();
                    }
                    return _instance;
                }
            }

            /// <summary>
            /// Two suffixes are accepted: FixedSuffix and ControllerLibrarySuffic. Both are passed
            /// to the base.
            /// </summary>
            private IECLibraryItemDescriptor()
                : base(IEC61331.IECLibrary.FixedSuffix,
                        new Uri(@"/JalvadorSharedLibrary;component/Images/ProgramIECLibrary.png", UriKind.RelativeOrAbsolute),
                        Localizable.TitleIECLibrary,
                        false, "IECLIB",
                        ProgramType_t.PROGRAM_TYPE_IEC_LIBRARY, ProgramStorage_t.PROGRAM_STORAGE_RAM,
                        ProjectItemTypeCapabilities.Default | ProjectItemTypeCapabilities.BackwardsConflicts,
                        new String[] { IEC61331.IECLibrary.FixedSuffix, IEC61331.IECLibrary.ControllerLibrarySuffic })
            {
            }

            /// <summary>
            /// Intentionally empty, as for tasks.
            /// </summary>
            public override void OnProjectSynchronized(IProject p)
            {
            }

            /// <summary>
            /// Declared before the sub item descriptors so its null initializer runs before they
            /// call Instance.
            /// </summary>
            private static IECControllerItemFactory.IECLibraryItemDescriptor _instance = null;

            #region ItemDescriptorBase overrides

            /// <summary>
            /// Same pattern as the task's FBD descriptor, but with the library descriptor as
            /// parent. The lambdas read the field at call time.
            /// </summary>
            public static IECSubItemDescriptor _subItemDescriptorFBD = new IECSubItemDescriptor(new Uri(@"/IECProjectProvider.MPPlugIn;component/Images/Program_FBD.png", UriKind.RelativeOrAbsolute),
                                                                      Localizable.Descr_FBD,
                                                                      IECControllerItemFactory.IECLibraryItemDescriptor.Instance,
                                                                      (prj, name, stg) => IECControllerItemFactory.CreateSubItem(prj, name, stg, _subItemDescriptorFBD),
                                                                      (prj, name, fileName, stg) => IECControllerItemFactory.ImportSubItem(prj, name, fileName, stg, _subItemDescriptorFBD),
                                                                      ProgramType.FBD, ".FBD");

            /// <summary>
            /// Ladder diagram variant for libraries.
            /// </summary>
            public static IECSubItemDescriptor _subItemDescriptorLD = new IECSubItemDescriptor(new Uri(@"/IECProjectProvider.MPPlugIn;component/Images/Program_LD.png", UriKind.RelativeOrAbsolute),
                                                                      Localizable.Descr_LD,
                                                                      IECControllerItemFactory.IECLibraryItemDescriptor.Instance,
                                                                      (prj, name, stg) => IECControllerItemFactory.CreateSubItem(prj, name, stg, _subItemDescriptorLD),
                                                                      (prj, name, fileName, stg) => IECControllerItemFactory.ImportSubItem(prj, name, fileName, stg, _subItemDescriptorLD),
                                                                      ProgramType.LD, ".LD");

            /// <summary>
            /// Sequential function chart variant for libraries.
            /// </summary>
            public static IECSubItemDescriptor _subItemDescriptorSFC = new IECSubItemDescriptor(new Uri(@"/IECProjectProvider.MPPlugIn;component/Images/Program_SFC.png", UriKind.RelativeOrAbsolute),
                                                                      Localizable.Descr_SFC,
                                                                      IECControllerItemFactory.IECLibraryItemDescriptor.Instance,
                                                                      (prj, name, stg) => IECControllerItemFactory.CreateSubItem(prj, name, stg, _subItemDescriptorSFC),
                                                                      (prj, name, fileName, stg) => IECControllerItemFactory.ImportSubItem(prj, name, fileName, stg, _subItemDescriptorSFC),
                                                                      ProgramType.SFC, ".SFC");

            /// <summary>
            /// Structured text variant for libraries.
            /// </summary>
            public static IECSubItemDescriptor _subItemDescriptorST = new IECSubItemDescriptor(new Uri(@"/IECProjectProvider.MPPlugIn;component/Images/Program_ST.png", UriKind.RelativeOrAbsolute),
                                                                      Localizable.Descr_ST,
                                                                      IECControllerItemFactory.IECLibraryItemDescriptor.Instance,
                                                                      (prj, name, stg) => IECControllerItemFactory.CreateSubItem(prj, name, stg, _subItemDescriptorST),
                                                                      (prj, name, fileName, stg) => IECControllerItemFactory.ImportSubItem(prj, name, fileName, stg, _subItemDescriptorST),
                                                                      ProgramType.ST, ".ST");

            /// <summary>
            /// Instruction list variant for libraries.
            /// </summary>
            public static IECSubItemDescriptor _subItemDescriptorIL = new IECSubItemDescriptor(new Uri(@"/IECProjectProvider.MPPlugIn;component/Images/Program_IL.png", UriKind.RelativeOrAbsolute),
                                                                      Localizable.Descr_IL,
                                                                      IECControllerItemFactory.IECLibraryItemDescriptor.Instance,
                                                                      (prj, name, stg) => IECControllerItemFactory.CreateSubItem(prj, name, stg, _subItemDescriptorIL),
                                                                      (prj, name, fileName, stg) => IECControllerItemFactory.ImportSubItem(prj, name, fileName, stg, _subItemDescriptorIL),
                                                                      ProgramType.IL, ".IL");

            /// <summary>
            /// Four entries, FBD, LD, SFC and ST, exposed as the program kinds offered under
            /// libraries.
            /// </summary>
            internal static IECSubItemDescriptor[] _subItemDescriptors = { _subItemDescriptorFBD,
                                                                           _subItemDescriptorLD,
                                                                           _subItemDescriptorSFC,
                                                                           _subItemDescriptorST };


            /// <summary>
            /// Returns the static array above without copying it.
            /// </summary>
            public override IEnumerable<IItemDescriptorBase> SubItemDescriptors { get { return _subItemDescriptors; } }

            /// <summary>
            /// Same thread rule as the task descriptor: when the main window thread has a
            /// dispatcher, the IECLibrary is built there synchronously.
            /// </summary>
            public override IProjectItem CreateProjectItem(IProject project, String name, ProgramStorage_t? storage)
            {
                IECProject newItem = null;

                Dispatcher dispatcher = null;
                if (project != null && project.MainWindow != null)
                    dispatcher = Dispatcher.FromThread(project.MainWindow.OwningThread);

                // A missing project, main window or dispatcher means the library is constructed on
                // the calling thread.
                if (dispatcher == null)
                    newItem = new IEC61331.IECLibrary(project, storage, name);
                else
                    dispatcher.Invoke(() => newItem = new IEC61331.IECLibrary(project, storage, name));

                return newItem;
            }

            public override IDisposable LoadProjectItem(IProject project, String name, ProgramStorage_t? storage, String fileToLoadFrom, out IProjectItem projectItem)
            {
                // Lets the base load the item, then wraps the result in the global variables
                // manager's DisableEventsFrom.
                base.LoadProjectItem(project, name, storage, fileToLoadFrom, out projectItem);
                // Returns null when the base loaded nothing, so a caller must allow for a null
                // disposable.
                return projectItem != null ? GlobalVariablesManager.ManagerForProject(project).DisableEventsFrom(projectItem as IECProject) : null;
            }

            /// <summary>
            /// The file name is built from the library descriptor's GetFileName. If the file is
            /// absent, the checksum is a two-byte array of zeros.
            /// </summary>
            static Byte[] GetItemCRC(String itemName, XmlElement serializedItem, String projectFolder)
            {
                String fileName = Path.Combine(projectFolder, IECControllerItemFactory.IECLibraryItemDescriptor.Instance.GetFileName(itemName));
                return File.Exists(fileName) ? IEC61331.IECProject.GetFileCRC(fileName) : new Byte[2];
            }

            public override Byte[] GetSerializedItemCRC(String itemName, XmlElement serializedItem, String projectFolder)
            {
                // Delegates to the static helper.
                return GetItemCRC(itemName, serializedItem, projectFolder);
            }

            public override bool CanBeItemName(Jalvador.SharedLibrary.IProject project, Jalvador.SharedLibrary.IItemBase item, String name, out String error)
            {
                // The same validation path as for tasks, which needs NameGenerator to have been
                // set by a factory constructor.
                error = IECControllerItemFactory.NameGenerator.ValidateTaskOrLibName(name, null, project, false);
                return String.IsNullOrEmpty(error);
            }

            /// <summary>
            /// Library items get their own tree view style, distinct from the task style.
            /// </summary>
            public override Style GetTreeViewStyle { get { return IECResourceDictionary.GetLibraryTreeViewItemStyle(); } }
            #endregion

            #region IECLibraryItemDescriptor Members

            public override ProjectItemEntry CreateProgramEntry(IProjectItem projectItem)
            {
                // Libraries are also downloaded as binary.
                return new ProjectItemEntry(projectItem, ProgramDownloadType_t.DOWNLOAD_TYPE_BINARY);
            }

            #endregion
        }
        #endregion
    }
}
