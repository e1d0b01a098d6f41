/*
 * Presents a WPF dialog in which the user picks a folder in a shell tree, or types its path, to
 * open an existing project or to choose where one is saved. A tree selection flows through
 * OnSelectedPathChange into the ProjectFolder, ProjectPath and ProjectName setters. The path
 * setter reads any project found at that path, and outside read modes the name setter re-targets
 * the folder to parent\name. After each change the ValidateProject handlers collect issues that
 * fill the warnings list and decide whether OK is enabled. Accepting raises CheckIfOKToProceed,
 * offers an overwrite choice for non-empty folders in save modes, and sets DialogResult. Folder
 * icons get a cached overlay for folders that hold a project.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Windows.Native;
using Jalvador.SharedLibrary.Cloud;
using Jalvador.SharedLibrary.Properties;
using Jalvador.Themes;

namespace Jalvador.SharedLibrary.UI
{
    public partial class ProjectFolderBrowserDialog : TWindow, System.ComponentModel.INotifyPropertyChanged, IHelp
    {
        /// <summary>
        /// Name proposed for a new project when the selected folder holds none: the caller's
        /// defaultName, or the localized untitled text when that is null or empty.
        /// </summary>
        private readonly string _strDefaultNewProject;
        /// <summary>
        /// Root shell item of the tree, built in the tree view's Loaded handler; it is null before
        /// that, so the handlers that use it check for null.
        /// </summary>
        private ShellFolderInfo _desktop;
        /// <summary>
        /// Project object reused for every read; it is disposed through the manager before each new
        /// read and when the dialog closes.
        /// </summary>
        private IProject _project;
        /// <summary>
        /// Content kind from the last FolderContainsProjectOfType query; it is handed to the
        /// validation handlers.
        /// </summary>
        private FolderContent _projectFolderContent;
        /// <summary>
        /// Currently selected tree item; its PropertyChanged is subscribed so a later Path change
        /// on the same item is picked up.
        /// </summary>
        private ShellFolderInfo _sfiSelected;
        /// <summary>
        /// Shows the app-starting cursor while the tree view signals it is busy.
        /// </summary>
        private CursorHelper _waitCursor;

        /// <summary>
        /// Multicast handler list run on every state update; the constructor adds the caller's
        /// handler first and ValidateProjectLocation last, and every issue they add ends up in the
        /// warnings list.
        /// </summary>
        public System.EventHandler<ProjectValidationEventArgs> ValidateProject;

        #region [Enumeration] Mode

        /// <summary>
        /// Aliases share the numeric value of their base member, so each check against Load, Open,
        /// SaveAs or New also matches that member's aliases.
        /// </summary>
        public enum Mode
        {
            Load,
            Open,
            SaveAs,
            New,
            // the names the program's callers use: picking an existing project reads it, the
            // others pick the folder a project is written to
            Existing = Load,
            SyncExisting = Load,
            LoadProject = Load,
            OpenExisting = Open,
            Save = SaveAs,
            SaveProject = SaveAs,
            SelectProjectFolder = SaveAs,
            NewProjectFromController = New,
            CreateFromController = New,
            OpenOrCreate = New,
            NewProject = New
        }

        #endregion

        #region [Properties]

        /// <summary>
        /// Fixed in the constructor; it decides between read and write behaviour everywhere below.
        /// </summary>
        private Mode _mode;

        private bool _isOKEnabled;
        private string _projectFolder;
        private string _projectPath;
        private string _projectName;
        private string _projectTitle;
        /// <summary>
        /// User-side switches for showing the load options; the matching getters also require Load
        /// mode.
        /// </summary>
        private bool _displayLoadDesktop = true;
        private bool _displayLoadToolSettings = true;
        private bool _loadingProject;
        /// <summary>
        /// Message of the last failed read, otherwise empty; CheckPathForProject resets it at the
        /// start of each check.
        /// </summary>
        private string _projectLoadError = string.Empty;
        private bool _loadDesktopLayout = true;
        private bool _loadToolSettings = true;

        /// <summary>
        /// Fixed help topic key returned for IHelp.
        /// </summary>
        public string HelpKeyword
        {
            get
            {
                return "MotionPerfect";
            }
        }

        /// <summary>
        /// Raised just before the dialog accepts a folder; a handler that sets Cancel keeps the
        /// dialog open.
        /// </summary>
        public event System.ComponentModel.CancelEventHandler CheckIfOKToProceed;

        #endregion

        #region [Properties] Project

        /// <summary>
        /// The private setter raises a change notification only when the reference changes.
        /// </summary>
        public IProject Project
        {
            get
            {
                return _project;
            }
            private set
            {
                if (_project != value)
                {
                    _project = value;
                    NotifyPropertyChanged("Project");
                }
            }
        }

        #endregion

        #region [Read-Only properties]

        public ProjectFolderBrowserDialog.Mode OperationMode
        {
            get
            {
                return _mode;
            }
        }

        /// <summary>
        /// True for Load and Open and all of their aliases; SaveAs and New are write modes.
        /// </summary>
        public bool IsInReadMode
        {
            get
            {
                return _mode == Mode.Open || _mode == Mode.Load;
            }
        }

        /// <summary>
        /// Shown only in Load mode and never while importing an older format, so the desktop-layout
        /// option is hidden for imports.
        /// </summary>
        public bool DisplayLoadDesktop
        {
            get
            {
                return _displayLoadDesktop && _mode == Mode.Load && !IsImporting;
            }
            set
            {
                _displayLoadDesktop = value;
                NotifyPropertyChanged("DisplayLoadDesktop");
            }
        }

        /// <summary>
        /// Unlike DisplayLoadDesktop, this option stays visible while importing.
        /// </summary>
        public bool DisplayLoadToolSettings
        {
            get
            {
                return _displayLoadToolSettings && _mode == Mode.Load;
            }
            set
            {
                _displayLoadToolSettings = value;
                NotifyPropertyChanged("DisplayLoadToolSettings");
            }
        }

        /// <summary>
        /// A read mode with a path whose format the manager does not report as current; having no
        /// field of its own, its change is announced by the ProjectPath setter.
        /// </summary>
        public bool IsImporting
        {
            get
            {
                return IsInReadMode && !String.IsNullOrEmpty(ProjectPath) && !ProjectManager.IsCurrentFormat(ProjectPath);
            }
        }

        /// <summary>
        /// Bound to the OK button and recomputed by UpdateProjectStateRelatedUIElements.
        /// </summary>
        public bool IsOKEnabled
        {
            get
            {
                return _isOKEnabled;
            }
            set
            {
                if (_isOKEnabled != value)
                {
                    _isOKEnabled = value;
                    NotifyPropertyChanged("IsOKEnabled");
                }
            }
        }

        /// <summary>
        /// Set once by the constructor; every folder query and project read goes through it.
        /// </summary>
        public IProjectManager ProjectManager
        {
            get;
            private set;
        }

        /// <summary>
        /// Setting a new value pushes it into the path text box; the guard in UpdatePathTextBox
        /// keeps that from echoing back through OnProjectFolderPathChanged.
        /// </summary>
        public string ProjectFolder
        {
            get
            {
                return _projectFolder;
            }
            set
            {
                if (_projectFolder == value)
                {
                    return;
                }
                _projectFolder = value;
                NotifyPropertyChanged("ProjectFolder");

                UpdatePathTextBox();
            }
        }

        public string ProjectPath
        {
            get
            {
                return _projectPath;
            }
            set
            {
                if (_projectPath == value)
                {
                    return;
                }
                _projectPath = value;
                NotifyPropertyChanged("ProjectPath");

                // These getters are computed from the path, so their bindings are told to refresh.
                if (IsInReadMode)
                {
                    NotifyPropertyChanged("IsImporting");
                    NotifyPropertyChanged("DisplayLoadDesktop");
                }

                // Each new path triggers an immediate read, so ProjectTitle, ProjectLoadError and
                // the OK state follow every path change.
                CheckPathForProject();
            }
        }

        public string ProjectName
        {
            get
            {
                return _projectName;
            }
            set
            {
                if (_projectName != value)
                {
                    _projectName = value;
                    NotifyPropertyChanged("ProjectName");
                }
                // Runs even when the name is unchanged, so assigning the same name again still
                // re-derives ProjectFolder and ProjectPath from the selection.
                CorrectSelectedFolder();
            }
        }

        /// <summary>
        /// Title read from the project file; it is empty when nothing was read.
        /// </summary>
        public string ProjectTitle
        {
            get
            {
                return _projectTitle;
            }
            set
            {
                _projectTitle = value;
                NotifyPropertyChanged("ProjectTitle");
            }
        }

        #endregion

        #region [Properties] ProjectLoadError

        public string ProjectLoadError
        {
            get
            {
                return _projectLoadError;
            }
            set
            {
                _projectLoadError = value;
                NotifyPropertyChanged("ProjectLoadError");
            }
        }

        #endregion

        #region Properties]

        /// <summary>
        /// Set by TryAcceptFolder from the user's overwrite choice; it stays None for empty folders
        /// and in read modes, and the caller reads it after the dialog closes.
        /// </summary>
        public FolderCleanupMode ProjectFolderCleanupMode
        {
            get;
            private set;
        }

        /// <summary>
        /// User choices for what to load with the project; change notification is raised only on a
        /// real change.
        /// </summary>
        public bool LoadDesktopLayout
        {
            get
            {
                return _loadDesktopLayout;
            }
            set
            {
                if (value != _loadDesktopLayout)
                {
                    _loadDesktopLayout = value;
                    NotifyPropertyChanged("LoadDesktopLayout");
                }
            }
        }

        public bool LoadToolSettings
        {
            get
            {
                return _loadToolSettings;
            }
            set
            {
                if (value != _loadToolSettings)
                {
                    _loadToolSettings = value;
                    NotifyPropertyChanged("LoadToolSettings");
                }
            }
        }

        /// <summary>
        /// Passed straight through from the manager and may be null, which GetRecentProjectsFolder
        /// checks for.
        /// </summary>
        public IEnumerable<IWorkHistoryEntry> RecentProjects
        {
            get
            {
                return ProjectManager.RecentProjects;
            }
        }

        /// <summary>
        /// True while CheckPathForProject reads a project.
        /// </summary>
        public bool LoadingProject
        {
            get
            {
                return _loadingProject;
            }
            private set
            {
                if (_loadingProject != value)
                {
                    _loadingProject = value;
                    NotifyPropertyChanged("LoadingProject");
                }
            }
        }

        #endregion

        #region Statics

        /// <summary>
        /// On every call, creates Documents\&lt;localized product folder&gt;\&lt;localized
        /// Projects&gt; if it is missing, even when only the relative form is asked for. With
        /// absolutePath the real folder path is returned; otherwise a shell-namespace-prefixed form
        /// is returned, which GetRecentProjectsFolder hands to the constructor for the tree's
        /// expand call.
        /// </summary>
        public static string GetDefaultProjectsFolder(bool absolutePath)
        {
            String subFolder = LocalizationHelper.StrMotionPerfectV_0_ + "\\" + Localizable.StrProjects;
            String relativePath = "::{450d8fba-ad25-11d0-98a8-0800361b1103}\\" + subFolder;

            // create the folder
            // not under C:\Users\Public (makes more sense in a mapped file system):
            // use the current user instead
            DirectoryInfo rootFolder = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.Personal));
            // CreateSubdirectory creates any intermediate folders and succeeds when they already
            // exist.
            DirectoryInfo info = rootFolder.CreateSubdirectory(subFolder);

            return absolutePath
                ? info.FullName
                : relativePath;
        }

        #endregion

        #region Retrieving path for the folder containing the recent project

        /// <summary>
        /// Picks the folder the tree first expands to. With no initPath, the first recent entry
        /// that has a path is used. The file path becomes its folder, and in save and new modes,
        /// unless forceInitialPath is set, it steps up one level to the folder containing the last
        /// project folder. Example: if FolderFromFile gives D:\Work\Arm, save modes start at
        /// D:\Work. The default projects folder is the fallback, and any exception yields null.
        /// </summary>
        public static string GetRecentProjectsFolder(IProjectManager projectManager, string initPath, bool isInReadMode, bool forceInitialPath)
        {
            if (string.IsNullOrEmpty(initPath) && projectManager.RecentProjects != null)
            {
                IWorkHistoryEntry entry = projectManager.RecentProjects.FirstOrDefault((phe) => !string.IsNullOrEmpty(phe.Path));
                if (entry != null)
                {
                    initPath = entry.Path;
                }
            }
            try
            {
                if (!string.IsNullOrEmpty(initPath))
                {
                    initPath = projectManager.FolderFromFile(initPath);

                    if (!isInReadMode && !string.IsNullOrEmpty(initPath) && !forceInitialPath)
                    {
                        String parentFolder = Path.GetDirectoryName(initPath);
                        if (!string.IsNullOrEmpty(parentFolder))
                        {
                            initPath = parentFolder;
                        }
                    }
                }

                if (string.IsNullOrEmpty(initPath))
                {
                    initPath = GetDefaultProjectsFolder(false);
                }
            }
            catch (Exception)
            {
                // With null, the constructor only expands the desktop item instead of expanding to
                // a folder.
                initPath = null;
            }

            return initPath;
        }

        #endregion

        #region [Constructor]

        /// <summary>
        /// forceInitialPath is ignored when no projectPath is given. A null or empty defaultName
        /// falls back to the localized untitled text.
        /// </summary>
        public ProjectFolderBrowserDialog(IProjectManager projectManager, Mode mode, string projectPath, bool forceInitialPath, string defaultName, EventHandler<ProjectValidationEventArgs> validateHandler)
        {
            this._strDefaultNewProject = string.IsNullOrEmpty(defaultName) ? Localizable.StrUntitled : defaultName;
            ProjectFolderCleanupMode = FolderCleanupMode.None;

            ProjectManager = projectManager;
            // A project object exists from the start, so validation and the OK check can read
            // Project before any folder is chosen.
            Project = ProjectManager.CreateProject();

            if (validateHandler != null)
            {
                ValidateProject += validateHandler;
            }
            // Added after the caller's handler, so location warnings follow the caller's issues.
            ValidateProject += ValidateProjectLocation;

            _mode = mode;

            // The dialog's XAML binds to the dialog's own properties.
            this.DataContext = this;

            if (String.IsNullOrEmpty(projectPath))
            {
                forceInitialPath = false;
            }

            // The named controls exist only after InitializeComponent, so the event hooks below
            // must come after it.
            InitializeComponent();

            this.__FolderTreeView.SelectedItemChanged += SelectedFolderChanged;
            _waitCursor = new CursorHelper(this, System.Windows.Input.Cursors.AppStarting, false);
            __FolderTreeView.WaitCursor += delegate(FrameworkElement s, bool set)
            {
                if (set)
                    _waitCursor.Set();
                else
                    _waitCursor.Reset();
            };

            // Computed before the tree has loaded; the Loaded handler below captures it.
            string initPath = GetRecentProjectsFolder(ProjectManager, projectPath, IsInReadMode, forceInitialPath);

            // The shell root is built only after the tree view has loaded. The tree then expands
            // to the starting folder, and DesktopExpandCompleted brings that folder into view.
            __FolderTreeView.Loaded += delegate
            {
                _desktop = ShellFolderInfo.CreateRoot(__FolderTreeView, new ShellIconsHelperWithProjects(ProjectManager),
                    CSIDL.CSIDL_NETWORK, CSIDL.CSIDL_CONTROLS, CSIDL.CSIDL_BITBUCKET);
                __FolderTreeView.Items.Add(_desktop);

                if (string.IsNullOrEmpty(initPath))   // on first load expand desktop only to change it for folder children if found
                {
                    _desktop.IsExpanded = true;
                }
                else
                {
                    _desktop.ExpandToFolderWithAction(initPath, DesktopExpandCompleted, true, true, true);
                }

                __projectFolderTextBox.Desktop = _desktop;
            };

            // Detaches the text box from the shell root before removing and disposing the root,
            // then disposes the cursor helper and the current project.
            this.Closed += delegate
            {
                __projectFolderTextBox.Desktop = null;

                if (_desktop != null)
                {
                    __FolderTreeView.Items.Remove(_desktop);
                    _desktop.Dispose();
                }

                _waitCursor.Dispose();
                ProjectManager.DisposeProject(Project);
            };

            // Puts the initial, still empty ProjectFolder into the text box before any selection
            // is made.
            UpdatePathTextBox();
        }

        /// <summary>
        /// Runs when the initial expansion finishes; bringing the item into view is queued at
        /// ApplicationIdle priority, after pending layout and input work.
        /// </summary>
        private void DesktopExpandCompleted(ShellFolderInfo sfi)
        {
            __FolderTreeView.AsyncEnsureVisible(DispatcherPriority.ApplicationIdle, sfi, true, sfi.IsSelected);
        }

        /// <summary>
        /// Adds an issue naming the cloud store when the project's parent folder is registered as a
        /// cloud-mapped location; blank paths are skipped.
        /// </summary>
        private void ValidateProjectLocation(object sender, ProjectValidationEventArgs args)
        {
            if (!string.IsNullOrWhiteSpace(args.ProjectPath))
            {
                ICloudManager cloudManager = CloudsLocalStorageManager.Instance.GetCloudByPath(Path.GetDirectoryName(args.ProjectPath));
                if (cloudManager != null)
                {
                    args.AddIssue(String.Format(Localizable.StrSelectedLocationIsMappedTo_0, cloudManager.Name), false);
                }
            }
        }

        #endregion

        /// <summary>
        /// Moves the PropertyChanged subscription from the old selection to the new one, so only
        /// the current item reports path changes. Resetting _keepSubfolderLevel lets each selection
        /// start fresh; CorrectSelectedFolder sets it again after its own programmatic selections.
        /// </summary>
        private void SelectedFolderChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (_sfiSelected != null)
            {
                _sfiSelected.PropertyChanged -= OnSelectedFolderInfoPropertyChanged;
            }

            _keepSubfolderLevel = false;
            _sfiSelected = e.NewValue as ShellFolderInfo;
            if (_sfiSelected == null)
                return;

            _sfiSelected.PropertyChanged += OnSelectedFolderInfoPropertyChanged;

            OnSelectedPathChange();
        }

        /// <summary>
        /// ExecuteInUIContext runs the update on the dialog's dispatcher.
        /// </summary>
        private void OnSelectedFolderInfoPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Path")
            {
                UIExtensions.ExecuteInUIContext(Dispatcher, OnSelectedPathChange);
            }
        }

        /// <summary>
        /// Order matters: ProjectFolder is set first, then ProjectPath, which reads the project,
        /// then ProjectName, which outside read mode re-targets the folder.
        /// </summary>
        private void OnSelectedPathChange()
        {
            String path = _sfiSelected == null ? null : _sfiSelected.Path;
            ProjectFolder = path;
            String projectPath;

            _projectFolderContent = ProjectManager.FolderContainsProjectOfType(path, out projectPath);
            // When the folder holds a project, the folder's own name becomes the project name.
            if (_projectFolderContent != FolderContent.Unknown)
            {
                ProjectPath = projectPath;
                ProjectName = Path.GetFileName(path);

                UpdateProjectStateRelatedUIElements();
            }
            else
            {
                // Only a selection made by the user resets the name; CorrectSelectedFolder clears
                // _directSelectionChange around its own selections so the name just entered is
                // kept.
                if (_directSelectionChange)
                {
                    ProjectPath = null;
                    // This flag tells CorrectSelectedFolder not to jump the tree to a child that
                    // happens to have the default name.
                    _settingProjectNameToDefault = true;
                    // In read mode the name is left empty instead of taking the default.
                    ProjectTitle = ProjectName = (IsInReadMode ? string.Empty : _strDefaultNewProject);
                    _settingProjectNameToDefault = false;
                }
            }
        }

        /// <summary>
        /// Set only around the default-name assignment in OnSelectedPathChange.
        /// </summary>
        private bool _settingProjectNameToDefault = false;
        /// <summary>
        /// When set, the selected item is taken as the project folder itself, so the target is
        /// rebuilt as its parent plus ProjectName.
        /// </summary>
        private bool _keepSubfolderLevel;

        // Correct selected folder if not containing any project (IS NOT DONE IN READ MODE)
        private void CorrectSelectedFolder()
        {
            if (IsInReadMode)
                return;

            ShellFolderInfo ancestor = _sfiSelected;
            String path = ancestor == null ? null : ancestor.Path;

            if (String.IsNullOrEmpty(path))
            {
                ProjectFolder = ProjectPath = String.Empty;
                return;
            }

            // A selected folder that already holds a project is treated as the project folder, not
            // as a place to create one under.
            if (ProjectManager.FolderContainsProject(path))   // is containing directly a project
            {
                _keepSubfolderLevel = true;
            }

            if (_keepSubfolderLevel)    // keep path for project files
            {
                ancestor = ancestor == null ? null : ancestor.Parent;
                path = Path.GetDirectoryName(path);
            }

            // Example: selecting D:\Work with the name Untitled gives D:\Work\Untitled. Selecting
            // D:\Work\Arm, which holds a project named Arm, goes up to D:\Work and gives
            // D:\Work\Arm again.
            String newProjectFolder = Path.Combine(path, ProjectName);
            ShellFolderInfo projectFolderTreeViewItem = null;

            if (ancestor != null)
            {
                // Children are listed only after enumeration, so an unexpanded parent is
                // enumerated here without being expanded in the view.
                if (!ancestor.IsExpanded)
                {
                    if (!ancestor.EnumerateSubfolders(true))
                    {
                        // nothing to show
                        ProjectFolder = ProjectPath = String.Empty;
                        return;
                    }
                }

                // navigate inside the folder only in the tree, using internal list, do not expand to prevent users navigation
                projectFolderTreeViewItem = ancestor.Children.FirstOrDefault((sftvi) => sftvi.DisplayName == ProjectName);
            }

            // A child with the project's name exists, so the tree selects it to show where the
            // project will go, except when the name is only the default.
            if (projectFolderTreeViewItem != null)
            {
                if (!_settingProjectNameToDefault)
                {
                    // show selection
                    _directSelectionChange = false;
                    // _directSelectionChange is false during this selection, so
                    // OnSelectedPathChange keeps the name. _keepSubfolderLevel is set afterwards
                    // because SelectedFolderChanged clears it.
                    projectFolderTreeViewItem.IsSelected = true;
                    projectFolderTreeViewItem.EnsureVisible(false, true);
                    _directSelectionChange = true;
                    _keepSubfolderLevel = true; // the new folder contains a project
                }
            }
            else if (_keepSubfolderLevel && ancestor != null) // accept to seek project files in parent folder
            {
                // show that we are working on project files one level bellow
                _directSelectionChange = false;
                // The parent is reselected in the same guarded way.
                ancestor.IsSelected = true;
                ancestor.EnsureVisible(false, true);
                _directSelectionChange = true;
            }

            ProjectFolder = newProjectFolder;

            String projectPath;

            // Queries the derived folder. When it holds no project, the path is named after the
            // folder with the current extension, for example D:\Work\Untitled\Untitled plus
            // CurrentFormatFileExtension.
            _projectFolderContent = ProjectManager.FolderContainsProjectOfType(newProjectFolder, out projectPath);
            if (projectPath == null)
            {
                String projectFileName = Path.GetFileName(newProjectFolder);
                projectPath = Path.Combine(newProjectFolder, projectFileName + ProjectManager.CurrentFormatFileExtension);
            }
            ProjectPath = projectPath;
        }

        /// <summary>
        /// Does nothing while the selected item is being renamed. Otherwise the previous project is
        /// disposed first, so after a skipped or failed read Project holds nothing loaded.
        /// </summary>
        private void CheckPathForProject()
        {
            if ((object)_sfiSelected != null && _sfiSelected.IsRenaming)
                return;

            ProjectLoadError = string.Empty;

            String title = string.Empty;

            ProjectManager.DisposeProject(Project);

            if (ProjectManager.FolderContainsProject(ProjectFolder))
            {
                LoadingProject = true;
                // Pushing a nested frame that ends when a Background-priority callback runs lets
                // pending higher-priority work, such as rendering the LoadingProject state, finish
                // before the blocking read.
                DispatcherFrame df = new DispatcherFrame();
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => { df.Continue = false; }), DispatcherPriority.Background);
                Dispatcher.PushFrame(df);

                try
                {
                    if (!String.IsNullOrEmpty(ProjectPath))
                    {
                        // Only the project-file component is read; the title comes back through
                        // the out parameter.
                        ProjectManager.ReadProject(ProjectPath, Project, out title, ProjectComponent.ProjectFile);
                    }
                }
                catch (Exception ex)
                {
                    // On failure the message is shown through ProjectLoadError and the partly read
                    // project is disposed.
                    ProjectLoadError = ex.Message;

                    ProjectManager.DisposeProject(Project);
                }
                finally
                {
                    LoadingProject = false;
                }
            }

            // Empty when no project was read.
            ProjectTitle = title;

            Focus();

            UpdateProjectStateRelatedUIElements();
        }

        /// <summary>
        /// Rebuilds the warnings list from the ValidateProject handlers on every call. In read
        /// modes OK needs a successfully read project and no error. In save and new modes it needs
        /// a non-empty path and name and no error.
        /// </summary>
        private void UpdateProjectStateRelatedUIElements()
        {
            __Warnings.Items.Clear();
            __BtnOK.ClearValue(FrameworkElement.ToolTipProperty);

            ProjectValidationEventArgs args = new ProjectValidationEventArgs(Project, ProjectPath, _projectFolderContent, IsInReadMode);
            if (ValidateProject != null)
            {
                ValidateProject(this, args);
            }
            foreach (String issue in args.Issues)
            {
                __Warnings.Items.Add(issue);
            }

            if (IsInReadMode)
            {
                IsOKEnabled = Project != null && Project.IsProject && !args.HasError;

                if (!Project.IsProject)
                {
                    // Explains why OK is disabled; the tooltip service is switched on for the
                    // button whenever the button has a tooltip.
                    __BtnOK.ToolTip = Jalvador.SharedLibrary.Properties.Localizable.ttSelectedFolderDoesNotContainProject;
                }
                if (__BtnOK.ToolTip != null)
                {
                    ToolTipService.SetIsEnabled(__BtnOK, true);
                }
            }
            else
            {
                IsOKEnabled = !string.IsNullOrEmpty(ProjectPath) && !string.IsNullOrEmpty(ProjectName) && !args.HasError;
            }
        }

        private void OnOK_Click(object sender, RoutedEventArgs e)
        {
            // Commits a pending text edit first, so a typed but unconfirmed path takes effect
            // before acceptance.
            if (__projectFolderTextBox.IsInEditMode)
            {
                __projectFolderTextBox.EndEdit(true);
            }
            TryAcceptFolder(false);
        }

        /// <summary>
        /// Static counterpart of TryAcceptFolder for callers without the dialog: it runs the same
        /// empty-folder, CheckIfOKToProceed, overwrite and extension steps but returns a descriptor
        /// with the mode, path and cleanup choice. Null means give up: an empty folder with
        /// giveUpOnEmptyFolder, a cancel, a dismissed overwrite prompt, or an exception.
        /// </summary>
        public static ProjectFolderBrowserDescriptor ValidateFolder(string projectPath, bool giveUpOnEmptyFolder, System.ComponentModel.CancelEventHandler checkIfOKToProceed, bool isInReadMode, Mode mode, IProjectManager projectManager, Window parent)
        {
            try
            {
                String folder = Path.GetDirectoryName(projectPath);
                // A folder counts as non-empty when it exists and has at least one file or
                // subfolder.
                bool isNotEmpty = Directory.Exists(folder) && Directory.EnumerateFileSystemEntries(folder).Any();
                if (giveUpOnEmptyFolder && !isNotEmpty)
                {
                    return null;
                }

                if (checkIfOKToProceed != null)
                {
                    System.ComponentModel.CancelEventArgs e = new System.ComponentModel.CancelEventArgs();
                    checkIfOKToProceed(parent, e);
                    if (e.Cancel)
                    {
                        return null;
                    }
                }
                ActionOverwriteProjectFolder content;
                FolderCleanupMode cleanupMode = FolderCleanupMode.None;
                if (!isInReadMode)
                {
                    if (isNotEmpty)
                    {
                        content = null;
                        MPMessageBox.Show(parent, delegate (MPMessageBox.Initializer init)
                        {
                            init.button = Pelrorix.Windows.Controls.TaskDialogButton.YesNoCancel;
                            init.defaultResult = Pelrorix.Windows.Controls.TaskDialogResult.No;
                            init.header = Localizable.StrFolderIsNotEmpty;
                            init.outlook = MPMessageBox.Outlook.Warning;
                            content = new ActionOverwriteProjectFolder(init.dlg.TaskDialogWindow, folder);
                            init.content = content;
                        });
                        // content is read after Show returns; a null Action means the user made no
                        // choice, and the method gives up.
                        if (!content.Action.HasValue)
                        {
                            return null;
                        }
                        cleanupMode = content.Action.Value;
                    }
                    else
                    {
                        cleanupMode = FolderCleanupMode.None;
                    }

                    // Save targets are forced to the current format by swapping the file extension
                    // for CurrentFormatFileExtension.
                    if (!projectManager.IsCurrentFormat(projectPath))
                    {
                        projectPath = Path.ChangeExtension(projectPath, projectManager.CurrentFormatFileExtension);
                    }
                }
                return new ProjectFolderBrowserDescriptor(mode, projectPath, cleanupMode);
            }
            catch (Exception) { } // From here, there is nothing we can do but return an invalid path in the object.
            return null;
        }

        /// <summary>
        /// Needs a selected item that has a file-system path. giveUpOnEmptyFolder is true for
        /// double-clicks, so double-clicking an empty folder does not accept it. Any exception
        /// leaves the dialog open.
        /// </summary>
        private void TryAcceptFolder(bool giveUpOnEmptyFolder)
        {
            try
            {
                if (!(__FolderTreeView.SelectedItem is ShellFolderInfo selectedFolder) || string.IsNullOrEmpty(selectedFolder.Path))
                    {
                        return;
                    }

                // The folder of ProjectPath; in save modes this is the project folder to be
                // written, which can differ from the selected item.
                String selectedProjectFolder = Path.GetDirectoryName(ProjectPath);
                bool isNotEmpty = Directory.Exists(selectedProjectFolder) && Directory.EnumerateFileSystemEntries(selectedProjectFolder).Any();
                if (giveUpOnEmptyFolder && !isNotEmpty)
                {
                    return;
                }

                if (CheckIfOKToProceed != null)
                {
                    System.ComponentModel.CancelEventArgs e = new System.ComponentModel.CancelEventArgs();
                    CheckIfOKToProceed(this, e);
                    if (e.Cancel)
                    {
                        return;
                    }
                }

                if (!IsInReadMode)
                {
                    if (isNotEmpty)
                    {

                        ActionOverwriteProjectFolder content = null;
                        MPMessageBox.Show(this, delegate (MPMessageBox.Initializer init)
                        {
                            init.button = Pelrorix.Windows.Controls.TaskDialogButton.YesNoCancel;
                            init.defaultResult = Pelrorix.Windows.Controls.TaskDialogResult.No;
                            init.header = Localizable.StrFolderIsNotEmpty;
                            init.outlook = MPMessageBox.Outlook.Warning;
                            content = new ActionOverwriteProjectFolder(init.dlg.TaskDialogWindow, selectedProjectFolder);
                            init.content = content;
                        });
                        // A null Action means the prompt was dismissed without a choice, so the
                        // dialog stays open.
                        if (!content.Action.HasValue)
                            return;

                        ProjectFolderCleanupMode = content.Action.Value;
                    }
                    else
                    {
                        ProjectFolderCleanupMode = FolderCleanupMode.None;
                    }

                    if (!ProjectManager.IsCurrentFormat(ProjectPath))
                    {
                        // Setting ProjectPath here runs CheckPathForProject again for the renamed
                        // file.
                        ProjectPath = Path.ChangeExtension(ProjectPath, ProjectManager.CurrentFormatFileExtension);
                    }
                }
                    
                    // Setting DialogResult closes the modal dialog with success.
                    DialogResult = true;
            }
            catch (Exception) { } // From here, there is nothing we can do but return an invalid path in the object.
        }

        /// <summary>
        /// Shows an error box and stops when the entry's folder no longer holds a project.
        /// Otherwise it sets folder, path and name directly and expands the tree to that folder.
        /// </summary>
        private void OnRecentProject_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is MenuItem menuItem))
            {
                return;
            }
            if (!(menuItem.DataContext is IWorkHistoryEntry phe))
            {
                return;
            }
            String folder = ProjectManager.FolderFromFile(phe.Path);
            if (!ProjectManager.FolderContainsProject(folder))
            {
                MPMessageBox.Show(MPMessageBox.Outlook.Error, this, Jalvador.SharedLibrary.Properties.Localizable.TitleProjectManager, string.Format(Jalvador.SharedLibrary.Properties.Localizable.Str_0_ProjectNoLongerExist, phe.Path));
                return;
            }
            ProjectFolder = folder;
            ProjectPath = phe.Path;
            ProjectName = Path.GetFileName(folder);

            _desktop.ExpandToFolder(folder, true, true, true);
            e.Handled = true;
        }

        /// <summary>
        /// Creates a new folder under the selected item; does nothing when there is no selection.
        /// </summary>
        private void OnNewFolder_Click(object sender, RoutedEventArgs e)
        {
            if (!(__FolderTreeView.SelectedItem is ShellFolderInfo selected))
                return;

            selected.CreateNewFolder();
        }

        #region INotifyProperty implementation

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills propName when it is omitted; every caller in this class passes
        /// the name explicitly.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] String propName = null)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
        }

        #endregion

        /// <summary>
        /// True except while CorrectSelectedFolder makes its own selections; OnSelectedPathChange
        /// reads it.
        /// </summary>
        private bool _directSelectionChange = true;

        /// <summary>
        /// Accepts only for the left button, only when OK is enabled, and only when the click lands
        /// on an item's header as IsPointingOnHeader reports it; acceptance gives up on empty
        /// folders.
        /// </summary>
        private void OnFolderTreeView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // double click with button 1 (left button)
            if (e.ChangedButton != MouseButton.Left || e.ClickCount != 1)
            {
                return;
            }

            if (!IsOKEnabled)  // strange but, can happen ! ...
            {
                return;
            }

            FrameworkElement source = e.OriginalSource as FrameworkElement;

            ShellFolderTreeViewItem sftvi = source == null ? null : source.FindVisualParent<ShellFolderTreeViewItem>();

            if (sftvi == null)
            {
                return;
            }

            Point pos = e.GetPosition(sftvi);   // we want to react only for double clicks on the item header

            if (!sftvi.IsPointingOnHeader(pos))
            {
                return;
            }

            TryAcceptFolder(true);
        }

        #region [Accept navigation of the TreeView by typing chars]

        /// <summary>
        /// Collects typed characters for type-ahead navigation; the timer clears them 1000 ms after
        /// the last key.
        /// </summary>
        private StringBuilder _keyStrokes = new StringBuilder();
        private DispatcherTimer _timerEmptyKeyStrokes = new DispatcherTimer();

        /// <summary>
        /// Each key stops the timer and restarts it, and unsubscribing before subscribing keeps a
        /// single Tick handler. Keys are left alone while an item is being renamed.
        /// </summary>
        private void OnFolderTreeViewKeyDown(object sender, KeyEventArgs e)
        {
            if (_timerEmptyKeyStrokes.IsEnabled)
            {
                _timerEmptyKeyStrokes.IsEnabled = false;
            }

            if (_desktop != null && _desktop.RenamedChild != null) // handling keys for renaming
                return;

            _timerEmptyKeyStrokes.Tick -= OnTimerEmptyKeyStrokes_Tick;
            _timerEmptyKeyStrokes.Tick += OnTimerEmptyKeyStrokes_Tick;

            _timerEmptyKeyStrokes.Interval = TimeSpan.FromMilliseconds(1000);
            _timerEmptyKeyStrokes.IsEnabled = true;

            // For space, digits and A to Z the virtual-key codes equal their ASCII characters, so
            // only those keys extend the buffer, always in upper case.
            Char i = (Char)KeyInterop.VirtualKeyFromKey(e.Key);

            if (i == ' ' || (i >= '0' && i <= '9') || (i >= 'A' && i <= 'Z'))
            {
                _keyStrokes.Append(i);

                string path = _keyStrokes.ToString();
                // Navigation is queued on the dispatcher with the buffer copied now, so later keys
                // cannot change this call's text.
                Dispatcher.BeginInvoke((Action)delegate()
                {
                    NavigateToChildPath(path);
                });
                e.Handled = true;
            }
            else if (e.Key == Key.Back)
            {
                _keyStrokes.Clear();
                Dispatcher.BeginInvoke((Action)delegate ()
                {
                    NavigateToChildPath(null);
                });
                e.Handled = true;
            }
        }

        /// <summary>
        /// Searches the siblings of the selected item, meaning the children of its parent, or its
        /// own children at the root, for the best WeightedStringMatch score above zero; on a tie
        /// the first match is kept. A null or empty path targets the parent itself. Example: after
        /// typing P then R, each sibling name is scored against "PR".
        /// </summary>
        private void NavigateToChildPath(string path)
        {
            if ((object)_sfiSelected != null)
            {
                String strPath = _sfiSelected.Path;
                ShellFolderInfo sfi = _sfiSelected;

                if (String.IsNullOrEmpty(strPath))
                {
                    return;
                }

                if (_sfiSelected.Parent != null)
                {
                    String parentPath = _sfiSelected.Parent.Path;
                    sfi = _sfiSelected.Parent;
                }

                ShellFolderInfo matchedChild = null;
                double matchWeight = -1;

                if (!String.IsNullOrEmpty(path))
                {
                    if (sfi.Children != null)
                    {
                        foreach ( ShellFolderInfo child in sfi.Children)
                        {
                            if ((object)child != null)
                            {
                                string label = child.DisplayName;
                                double weight = WeightedStringMatch.Match(path, label);

                                if (weight > 0 && weight > matchWeight)
                                {
                                    matchWeight = weight;
                                    matchedChild = child;
                                }
                            }
                        }
                    }
                }
                else
                {
                    matchedChild = sfi;
                }

                if ((object)matchedChild != null)
                {
                    // Brings the matched item into view through the tree at Input priority.
                    __FolderTreeView.AsyncEnsureVisible(DispatcherPriority.Input, matchedChild, false, true);
                }
            }
        }

        /// <summary>
        /// Ends the type-ahead sequence, so the next key starts a new one.
        /// </summary>
        private void OnTimerEmptyKeyStrokes_Tick(object sender, EventArgs e)
        {
            _timerEmptyKeyStrokes.IsEnabled = false;
            _keyStrokes.Clear();
        }

        #endregion

        #region [Path as text]

        /// <summary>
        /// Typing a path sets ProjectFolder and expands the tree to it. The guard flag keeps the
        /// setter's UpdatePathTextBox from writing back into the box being edited.
        /// </summary>
        private void OnProjectFolderPathChanged(object sender, TextChangedEventArgs e)
        {
            if (_disableFolderTextBoxEvents)
                return;

            _disableFolderTextBoxEvents = true;

            if (_desktop != null)
            {
                ProjectFolder = __projectFolderTextBox.Path;
                _desktop.ExpandToFolder(__projectFolderTextBox.Path, true, false, true);
            }

            _disableFolderTextBoxEvents = false;
        }

        private bool _disableFolderTextBoxEvents;

        /// <summary>
        /// Cancels any edit in progress before overwriting the text; it is skipped while the text
        /// box itself is driving the change.
        /// </summary>
        private void UpdatePathTextBox()
        {
            if (_disableFolderTextBoxEvents)
                return;

            _disableFolderTextBoxEvents = true;

            if (__projectFolderTextBox != null)
            {
                __projectFolderTextBox.EndEdit(false);
                __projectFolderTextBox.Path = ProjectFolder;
            }

            _disableFolderTextBoxEvents = false;
        }

        #endregion

        #region [Class ShellIconsHelperWithProjects]

        /// <summary>
        /// Adds a project-type overlay to the icons of folders the manager reports as holding a
        /// project, and caches one composed bitmap per base icon and content kind.
        /// </summary>
        private class ShellIconsHelperWithProjects : ShellFolderInfo.ShellIconsCache
        {
            #region [Icons for project]

            bool _iconsInitialized = false;
            private ImageSource _iconMPV2;
            private ImageSource _iconMPV3;
            private ImageSource _iconRobot;
            /// <summary>
            /// Loads the three overlay images once; the flag makes repeat calls do nothing.
            /// </summary>
            private void InitializeIcons(IProjectManager manager)
            {
                if (_iconsInitialized)
                    return;

                _iconsInitialized = true;

                _iconMPV2 = CreateFromKey(manager.FileIconFor(FolderContent.MPV2));
                _iconMPV3 = CreateFromKey(manager.FileIconFor(FolderContent.MPV3));
                _iconRobot = CreateFromKey(manager.FileIconFor(FolderContent.RobotProject));
            }

            private ImageSource CreateFromKey(ComponentResourceKey key)
            {
                return ImageHelper.LoadCurrentImageFromResources(key);
            }

            #endregion

            #region [Cache for images]

            /// <summary>
            /// Compares the base image by reference and the content kind by value.
            /// </summary>
            private struct CacheKey : IEquatable<CacheKey> {
                public BitmapSource baseImage;
                public FolderContent folderContent;

                public CacheKey(BitmapSource baseImage, FolderContent folderContent)
                {
                    this.baseImage = baseImage;
                    this.folderContent = folderContent;
                }

                public bool Equals(CacheKey other)
                {
                    return (baseImage == other.baseImage) && (folderContent == other.folderContent);
                }
            }

            /// Cache for icons with overlay
            private Dictionary<CacheKey, BitmapSource> _cacheOverlaid = new Dictionary<CacheKey, BitmapSource>();
            #endregion

            public ShellIconsHelperWithProjects(IProjectManager projectManager)
            {
                InitializeIcons(projectManager);
                ProjectManager = projectManager;
            }

            private IProjectManager ProjectManager { get; set; }

            /// <summary>
            /// Both overrides pass their icon through AddOverlay, so tree icons and default icons
            /// get the same overlay.
            /// </summary>
            public override BitmapSource GetIcon(ShellFolderInfo sf, bool open)
            {
                BitmapSource img = base.GetIcon(sf, open);
                return AddOverlay(img, sf.Path);
            }

            public override BitmapSource GetDefaultIcon(string path)
            {
                BitmapSource img = base.GetDefaultIcon(path);
                return AddOverlay(img, path);
            }

            /// <summary>
            /// Returns bs unchanged for a null image, an empty path, a folder without a project, or
            /// any exception. Otherwise it draws the base image and then the overlay into a bitmap
            /// with the same pixel size and DPI, freezes it and caches it.
            /// </summary>
            private BitmapSource AddOverlay(BitmapSource bs, string path)
            {
                try
                {
                    // first look if we have an overlay cached
                    if (bs != null && !string.IsNullOrEmpty(path))
                    {
                        // find what do we have in folder
                        String absolutePath;
                        FolderContent content = ProjectManager.FolderContainsProjectOfType(path.ToString(), out absolutePath);
                        if (content != FolderContent.Unknown)
                        {
                            // have folder content -- search for already initialized image
                            CacheKey key = new CacheKey(bs, content);
                            BitmapSource imageSource;
                            if (_cacheOverlaid.TryGetValue(key, out imageSource))
                            {
                                return imageSource;
                            }

                            // prepare image not in cache with the overlay
                            RenderTargetBitmap rtb = new RenderTargetBitmap(bs.PixelWidth, bs.PixelHeight, bs.DpiX, bs.DpiY, PixelFormats.Pbgra32);
                            double width = bs.Width;
                            double height = bs.Height;
                            DrawingVisual dv = new DrawingVisual();
                            using (DrawingContext dc = dv.RenderOpen())
                            {
                                dc.DrawImage(bs, new Rect(0, 0, width, height));
                            }

                            rtb.Render(dv);
                            // When several flags are set, MPV3 wins over RobotProject, and
                            // RobotProject wins over MPV2.
                            ImageSource icon = (content & FolderContent.MPV3) != 0 ? _iconMPV3 : (content & FolderContent.RobotProject) != 0 ? _iconRobot : _iconMPV2;

                            // The effect is set on the visual before its second render, when the
                            // visual holds only the overlay drawing.
                            if ((content & FolderContent.Achive) != 0)
                            {
                                // render gray for the folder handled with an archived project
                                dv.Effect = new GrayEffect();
                            }

                            using (DrawingContext dc = dv.RenderOpen())
                            {
                                // Example: a 16 by 16 icon gets an overlay 10 high; a square
                                // overlay is then 10 wide and drawn at (6, 6), in the bottom-right
                                // corner.
                                double overLayHeight = height * 5 / 8;
                                double overLayWidth = overLayHeight * icon.Width / icon.Height;   // keep aspect ratio for the overlay
                                dc.DrawImage(icon, new Rect(width - overLayWidth, height - overLayHeight, overLayWidth, overLayHeight));
                            }

                            rtb.Render(dv);
                            // Freezing makes the cached bitmap immutable, so one instance can be
                            // shared by every tree item that uses it.
                            rtb.Freeze();

                            _cacheOverlaid[key] = rtb;
                            return rtb;
                        }
                    }
                }
                catch (System.Exception) { }

                return bs;
            }
        }

        #endregion
    }
}
