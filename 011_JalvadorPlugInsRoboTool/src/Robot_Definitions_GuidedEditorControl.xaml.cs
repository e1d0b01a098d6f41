using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Xml.Linq;
using Pelrorix.Windows.Controls;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.PlugIns.RoboTool.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Themes;
using Jalvador.Themes;
using SharedLocalizable = Jalvador.SharedLibrary.Properties.Localizable;

namespace Jalvador.PlugIns.RoboTool
{
    /// <summary>
    /// Interaction logic for Robot_Definitions_GuidedEditorControl.xaml
    /// </summary>
    public partial class ROBOT_DEFINITIONS_GuidedEditorControl : UserControl, IDocumentControl, IHelp, IRunnableDocumentEditor, INotifyPropertyChanged
    {
        // Special ID we use to identify TPS package that support RPS2
        private const string Jalvador_TPS_Package_Id = "8d5f6551-c692-4d2d-84ff-380192facc0f";
        /// <summary>
        /// Name of the MC_CONFIG parameter that GetRPS2EnabledInMC_CONFIG reads and
        /// EnableRPS2InMC_CONFIG writes. Its value is parsed by ValuetoBool, so both numeric and
        /// TRUE/FALSE spellings are accepted.
        /// </summary>
        private const string s_RPS_2_ParameterName = "RPS_KERNEL_V2";

        // ---------------------------------------------------------------------------------------------------------------------
        #region Properties

        /// <summary>
        /// Visual to send help keyword from
        /// </summary>
        public string HelpKeyword
        {
            get { return "MotionPerfect/Robot_Tool_Robot_Definition"; }
        }

        /// <summary>
        /// The object that this Editor is working on
        /// </summary>
        public ROBOT_DEFINITIONS_ProjectItem Item
        {
            get { return _item; }
        }

        /// <summary>
        /// Gets the model this control is working on
        /// </summary>
        public ROBOT_DEFINITIONS_ContentModel Model
        {
            get { return _model; }
        }

        /// <summary>
        /// Document container accessor
        /// </summary>
        public IDocumentContainer Container
        {
            get { return _container; }
        }

        /// <summary>
        /// Implementation of the interface
        /// </summary>
        public IInputElement DefaultFocusedElement
        {
            get { return __toolbar; }
        }

        /// <summary>
        /// Implementation of the interface IDocumentControl
        /// </summary>
        public IToolBarContainer ToolBars
        {
            get { return null; }
        }

        /// <summary>
        /// Implementation of the interface IDocumentControl
        /// </summary>
        public IDocumentControlSettings Settings
        {
            get { return _settings; }
        }

        /// <summary>
        /// The Editing state of the project
        /// </summary>
        public bool IsEditing
        {
            get
            {
                // After DetachItem disposes the model, this reports false, so IsLocked then
                // reports true.
                if (_model == null)
                    return false;

                return _model.IsEditing;
            }
            // Acts only when a model exists and the value actually changes. When CanEdit is false,
            // every request, including a request to enable, ends with editing off.
            private set
            {
                if (_model != null && _model.IsEditing != value)
                {
                    // No Editing -> Ensure no editing is true
                    if (CanEdit == true)
                    {
                        // Now setting to false -> must check if useful to save before
                        if (value == false)
                        {
                            // SaveDocument returns true when nothing is modified or a save is
                            // already running, so only a failed save keeps editing on. In that
                            // case no change notification is raised.
                            if (SaveDocument(false) == false)
                                return;
                        }
                        // ShowEditingHint depends on both CanEdit and IsEditing, so it is raised
                        // whenever either one changes.
                        _model.IsEditing = value;
                        // Special case
                        NotifyPropertyChanged("ShowEditingHint");
                    }
                    else // No edit -> ensure no edit
                    {
                        if (_model.IsEditing == true)
                        {
                            _model.IsEditing = false;
                            NotifyPropertyChanged("ShowEditingHint");
                        }
                    }
                    // CallerMemberName supplies "IsEditing" here. The model's own IsEditing change
                    // is also forwarded by OnModel_PropertyChanged.
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// True when Edit command is Enabled
        /// </summary>
        public bool CanEdit
        {
            get { return _canEdit; }
            set
            {
                // ShowEditingHint is derived from CanEdit, so both names are raised on a change.
                if (_canEdit != value)
                {
                    _canEdit = value;
                    NotifyPropertyChanged();
                    NotifyPropertyChanged("ShowEditingHint");
                }
            }
        }

        /// <summary>
        /// True when we should show "Enable editing' hint
        /// </summary>
        public bool ShowEditingHint
        {
            get { return CanEdit && !IsEditing; }
        }

        /// <summary>
        /// Extract a Robot Configuration from any object bound to our UI
        /// </summary>
        /// <param name="obj">
        /// Typically the DataContext, CommandParamter or SelectedChild against
        /// which command's execution state is evaluated
        /// </param>
        /// <returns>
        /// Robot if found or null
        /// </returns>
        private static RobotVM RobotFromObject(object obj)
        {
            // Returns null for null and for any object that is not a BaseVM.
            if (obj == null)
                return null;

            // Walks up the Parent chain so a page or axis bound as a command parameter still
            // resolves to its owning robot.
            for (BaseVM x = obj as BaseVM; x != null; x = x.Parent)
            {
                if (x is RobotVM robot)
                    return robot;
            }
            return null;
        }


        /// <summary>
        /// Get the list of Navigate back actions
        /// </summary>
        public ObservableCollectionEx<NavigateAction> NavigateBackList
        {
            get { return _navigateBackList; }
        }

        /// <summary>
        /// Get the list of navigate forward options
        /// </summary>
        public ObservableCollectionEx<NavigateAction> NavigateForeList
        {
            get { return _navigateForeList; }
        }

        #endregion

        // ---------------------------------------------------------------------------------------------------------------------
        #region Data Members

        private IDocumentContainer _container;
        private IDocumentControlSettings _settings;
        private ROBOT_DEFINITIONS_ProjectItem _item;
        private ROBOT_DEFINITIONS_ContentModel _model;

        // Navigation action currently shown
        private NavigateAction _currentNavigateAction;

        // Owner type of the routed commands
        private static Type ThisType = typeof(ROBOT_DEFINITIONS_GuidedEditorControl);

        // True when editing is allowed
        private bool _canEdit = true;

        // List of NavigateActions used by the back and forward buttons
        private ObservableCollectionEx<NavigateAction> _navigateBackList = new ObservableCollectionEx<NavigateAction>();
        private ObservableCollectionEx<NavigateAction> _navigateForeList = new ObservableCollectionEx<NavigateAction>();

        // Used to prevent user action from being logged when setting editing on automatically
        private bool _notInNavigationAction = true;

        #endregion

        #region Construction

        /// <summary>
        /// Primary constructor
        /// </summary>
        /// <param name="item">The Guided editor item we are opening/editing</param>
        /// <param name="container">The document container we are installed in</param>
        /// <param name="line">Line to scroll to on edit window open</param>
        public ROBOT_DEFINITIONS_GuidedEditorControl(ROBOT_DEFINITIONS_ProjectItem item, IDocumentContainer container,
            int? line)
        {
            // Order matters: the model is loaded and set as DataContext before
            // InitializeComponent, so the XAML bindings resolve against it. LoadFromFile may
            // throw. AwakeIn catches that and offers the text editor instead.
            if (item == null)
                throw new ArgumentNullException("item");
            if (container == null)
                throw new ArgumentNullException("container");

            // Prepare our data context and set up PropertyChanged events
            _item = item;
            _container = container;
            _model = new ROBOT_DEFINITIONS_ContentModel();
            _model.LoadFromFile(_item.FileNameAndPath);

            _model.PropertyChanged += OnModel_PropertyChanged;
            _model.UndoStack.PropertyChanged += OnModelUndoStack_PropertyChanged;
            DataContext = _model;

            // Prepare document control settings handling
            _settings = new DocumentControlSettingsBase(null,
                new DocumentControlSettingsSerializer(x => FromXml(x), n => ToXml(n)));

            if (line != null)
                ShowObjectOnLine(line.Value);

            // Select the first child if none currently selected
            if (Model.SelectedChild == null)
            {
                // Selects the first page of the first robot. With no robots the selection stays
                // null.
                RobotVM firstRobot = (_model.Children.FirstOrDefault(x => x is RobotVM) as RobotVM);
                if (firstRobot != null)
                    Model.SelectedChild = firstRobot.Children.FirstOrDefault();
            }

            // Locate the document container we will be installed in and update its bindings to reflect our document
            container.Content = this;
            container.Title = item.DisplayName;
            container.DataContext = item;

            // Set up event handlers to close us when items are deleted/configs change
            container.Closing -= OnContainer_Closing;
            // Removing before adding keeps a handler from being registered twice if the same
            // container is reused.
            container.Closing += OnContainer_Closing;
            container.Closed -= OnContainer_Closed;
            container.Closed += OnContainer_Closed;

            // Observe project items changing...
            if (item.Project != null)
            {
                // Closes the editor when the associated running program is removed
                if (item.Project.Items is INotifyCollectionChanging c)
                {
                    c.CollectionChanging -= OnProgramsCollectionChanging;
                    // The same remove-then-add pattern avoids duplicate handlers on the project
                    // item collection.
                    c.CollectionChanging += OnProgramsCollectionChanging;
                }
                // Closes the Editor when disconnected from controller
                if (item.Project.Controller != null)
                {
                    item.Project.Controller.ConnectionStateChanging -= OnControllerConnectionStateChanging;
                    // Connection and package handlers are attached only when a controller exists.
                    // DetachItem detaches them under the same condition.
                    item.Project.Controller.ConnectionStateChanging += OnControllerConnectionStateChanging;
                    item.Project.PackageChanged -= OnProjectPackageChanged;
                    item.Project.PackageChanged += OnProjectPackageChanged;
                }
            }

            InitializeComponent();
            // CanEdit follows the CanRun capability of the item type. When it is false, the
            // IsEditing setter forces editing off.
            CanEdit = ROBOT_DEFINITIONS_ProjectItemDescriptor.Instance.IsCapabilityEnabled(ProjectItemTypeCapabilities.CanRun);
        }

        /// <summary>
        /// Model change handling
        /// </summary>
        private void OnModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Forward this event to our listeners
                case nameof(Model.IsModified):
                    // Forwarded so hosts bound to this control see save-state changes.
                    NotifyPropertyChanged(e.PropertyName);
                    break;

                case nameof(Model.IsEditing):
                    NotifyPropertyChanged(nameof(IsEditing));
                    // IsLocked is derived from IsEditing, so it must be raised together with it.
                    NotifyPropertyChanged(nameof(IsLocked));
                    break;
            }
        }

        private void OnModelUndoStack_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(_model.UndoStack.CanUndo):
                case nameof(_model.UndoStack.CanRedo):
                    // Requery makes the Undo/Redo buttons update as soon as the stack changes, not
                    // on the next input event.
                    CommandManager.InvalidateRequerySuggested();
                    break;
            }
        }
        #endregion
        // ---------------------------------------------------------------------------------------------------------------------
        #region Implementation of the interface IDocumentControl

        /// <summary>
        /// Implementation of the interface IDocumentControl
        /// </summary>
        private void FromXml(XElement element)
        {
        }

        /// <summary>
        /// Implementation of the interface IDocumentControl
        /// </summary>
        private XElement ToXml(string elementName)
        {
            return null;
        }

        /// <summary>
        /// Path is group then item, or just the item when there is no group. With no item it holds
        /// a single null.
        /// </summary>
        public IEnumerable DataPath
        {
            get
            {
                if (Item == null || Item.Group == null)
                    return new object[] { Item };
                return new object[] { Item.Group, Item };
            }
        }

        #endregion

        // ---------------------------------------------------------------------------------------------------------------------
        #region Implementation of INotifyPropertyChanged interface

#pragma warning disable 0067
        /// <summary>
        /// INotifyPropertyChanged.PropertyChanged.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
#pragma warning restore 0067

        /// <summary>
        /// Mecanism to minimize property name errors
        /// Ok with .NET 4.5 or higher
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region LifeTime

        // Handle deleting projects and configurations...

        /// <summary>
        /// Close us if our program is deleted
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Parameters</param>
        private void OnProgramsCollectionChanging(object sender, NotifyCollectionChangingEventArgs e)
        {
            // Only removals are checked. This runs before the removal happens, so the item is
            // still inside the reported StartIndex/Count range. A non-negative result from
            // ContainsInRange means our item is being removed.
            if (e.Action == NotifyCollectionChangingAction.Remove)
            {
                if ((sender as IEnumerable<IProjectItem>).ContainsInRange(_item, e.StartIndex, e.Count) >= 0)
                    ThreadSafeClose();
            }
        }


        /// <summary>
        /// Close us when the connection state changes away from connected
        /// </summary>
        private void OnControllerConnectionStateChanging(object sender, ConnectionStateChangeArgs e)
        {
            // Any state other than Connected closes the editor, not only a full disconnect.
            // Closing saves silently through OnContainer_Closing.
            if (e.NewState != ConnectionState.Connected)
                ThreadSafeClose();
        }

        /// <summary>
        /// Close us in UI thread
        /// </summary>
        private void ThreadSafeClose()
        {
            // The events above can arrive off the UI thread, so the close is marshalled. The null
            // check covers an editor that was already detached by the time the call runs.
            this.ExecuteInUIContext(() =>
            {
                if (_container != null)
                    _container.Close();
            });
        }

        /// <summary>
        /// Break the link with the data item and container in preparation of un-installed and destruction of this editor object
        /// </summary>
        private void DetachItem()
        {
            // A second call returns here once _item has been cleared.
            if (_item == null)
                return;

            if (_item.Project != null)
            {
                if (_item.Project.Items is INotifyCollectionChanging c)
                    c.CollectionChanging -= OnProgramsCollectionChanging;
                if (_item.Project.Controller != null)
                {
                    _item.Project.Controller.ConnectionStateChanging -= OnControllerConnectionStateChanging;
                    _item.Project.PackageChanged -= OnProjectPackageChanged;
                }
                _item = null;
            }

            // Container handlers are removed before the container is cleared, so later container
            // events no longer reach this editor.
            _container.Closing -= OnContainer_Closing;
            _container.Closed -= OnContainer_Closed;
            _container.DataContext = null;
            _container.Content = null;
            _container = null;

            if (_model != null)
            {
                // The model is disposed last. Afterwards IsEditing and IsModified report false.
                _model.Dispose();
                _model = null;
            }
        }

        #endregion

        #region Implementation of the interface IRunnableDocumentEditor

        // Set to true when in SaveDocument
        private bool _inSaveDocument;

        /// <summary>
        /// Set true accordingly (or do your own Save dialog)
        /// </summary>
        public bool SaveDocument(bool messageOnError)
        {
            // Try to prevent recursion for sure
            if (_inSaveDocument || !IsModified)
                return true;
            // The flag is set for the whole RunTryCatchBlock call and is cleared in finally, even
            // if saving throws.
            try
            {
                _inSaveDocument = true;
                return
                    MPSingletons.MainWindow.RunTryCatchBlock(
                        () =>
                        {
                            // Save it...
                            var item = _item;
                            // _item and Model are re-read inside the block because DetachItem may
                            // already have cleared them.
                            var model = Model;
                            if (item != null && model != null && model.IsModified)
                            {
                                model.SaveToFile(item.FileNameAndPath);
                            }
                        }, messageOnError);
            }
            finally
            {
                _inSaveDocument = false;
            }
        }

        /// <summary>
        /// True if been modified not saved
        /// </summary>
        public bool IsModified
        {
            get
            {
                if (_model == null)
                    return false;
                return _model.IsModified;
            }
        }

        /// <summary>
        /// True if Locked (Editing not enable)
        /// </summary>
        public bool IsLocked
        {
            // Locked is simply the inverse of IsEditing, so a detached editor is always locked.
            get { return !IsEditing; }
        }

        /// <summary>
        /// True if any program running this included program
        /// </summary>
        public bool IsIncludedByRunningProgram
        {
            get { return false; }
        }

        /// <summary>
        /// Return the corresponding IProjectItem
        /// </summary>
        public IProjectItem Document
        {
            get { return Item; }
        }

        /// <summary>
        /// The one of the controller processes this program is associated with
        /// </summary>
        public int Process
        {
            get { return -1; }
        }

        /// <summary>
        /// Prepare for Run
        /// </summary>
        public bool PrepareForRun(bool messageOnError)
        {
            // Running only requires that pending changes are saved first.
            return SaveDocument(messageOnError);
        }

        #endregion

        #region Container events

        /// <summary>
        /// Prompt the user to save if any modifications have been applied to the model
        /// </summary>
        private void OnContainer_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Saves without messages. Cancel is never set, so a failed save does not keep the
            // editor open.
            SaveDocument(false);
        }

        /// <summary>
        /// Detach our item on container closed
        /// </summary>
        private void OnContainer_Closed(object sender, EventArgs e)
        {
            DetachItem();
        }

        #endregion

        #region Switch To Text / Back to Grid

        public static IHibernationManager TextEditorHibernationManager
        {
            // Hibernator registered under "Program". It is used to reopen the same item in a text
            // editor.
            get { return HibernationManagerRegistry.GetHibernatorByKey("Program"); }
        }
        /// <summary>
        /// Save data on command
        /// </summary>
        private void Cmd_Save_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Can only Save if data has been modified
            e.CanExecute = IsModified;
        }

        /// <summary>
        /// Save data on command
        /// </summary>
        private void Cmd_Save_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            SaveDocument(true);
        }

        /// <summary>
        /// Switch to text mode
        /// </summary>
        private void Cmd_SwitchToText_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            MainWindowExtensions.RunTryCatchBlock(MPSingletons.MainWindow, () =>
            {
                // Saves first, so the text editor opens the current file content.
                SaveDocument(true);

                var hibernated = TextEditorHibernationManager.CreateHibernation(_item, null);
                if (hibernated != null)
                {
                    // Closing triggers DetachItem, which clears _item. The hibernation has already
                    // captured the item. Reopening is deferred with BeginInvoke so the close
                    // completes first.
                    Container.Close();
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        MainWindowExtensions.RunTryCatchBlock(MPSingletons.MainWindow,
                            () => { MPSingletons.MainWindow.OpenDocumentContent(hibernated, true, false); });
                    }));
                }
            });
        }
        #endregion

        #region Enable editing

        /// <summary>
        /// Drop on any page
        /// </summary>
        private void Cmd_EnableEditing_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Always enabled because the same command both turns editing on and off. The checks
            // happen in Execute.
            e.CanExecute = true;
        }

        /// <summary>
        /// Get the version of TPS installed
        /// </summary>
        private static string GetInstalled_TPS_Packcage_Version()
        {
            // Returns null when the package manager component is not installed or the package is
            // not present.
            if (((IComponentHost)MPSingletons.App).FindInstalledComponent("App.PackageManager", "App.PackageManager") is IPredefinedObjectsManager<IPackage> packageManager)
            {
                using (packageManager.BeginUse())
                {
                    // Package ids are compared ignoring case.
                    IPackage package = packageManager.Objects.FirstOrDefault(x => x.Id.Equals(Jalvador_TPS_Package_Id, StringComparison.OrdinalIgnoreCase));
                    return package?.VersionString;
                }
            }
            return null;
        }

        /// <summary>
        /// Get the version of TPS desired in the project files
        /// </summary>
        private string GetProject_TPS_Packcage_Version(out string tpsName)
        {
            // Looks for a project group carrying the same package id. tpsName is null when it is
            // absent.
            if (Item.Project.Groups.FirstOrDefault(x => x.Id.Equals(Jalvador_TPS_Package_Id, StringComparison.OrdinalIgnoreCase)) is IItemGroupPackage tpsGroup)
            {
                tpsName = tpsGroup.DisplayName;
                return tpsGroup.VersionString;
            }

            tpsName = null;
            return null;
        }

        /// <summary>
        /// Returns true if the given TPS version string is 1.y.z
        /// </summary>
        private static bool IsTPSV1(string tpsVersion)
        {
            // Examples: "1" and " 1.4.2 " give true. "10.0", "2.1", "" and null give false.
            // Surrounding whitespace is ignored.
            string sanitized = tpsVersion?.Trim();
            return !string.IsNullOrEmpty(sanitized) && sanitized[0] == '1' && (sanitized.Length == 1 || sanitized[1] == '.');
        }

        /// <summary>
        /// Replace RPS2 commands/props by legacy
        /// </summary>
        private void RemoveRPS2InProgram()
        {
            foreach (var robot in Model.Robots)
                robot.RemoveRPSv2Data();
        }

        /// <summary>
        /// Ensure's RPS2 data is made compatible with project's TPS version, firmware, and MC_CONFIG settings
        /// </summary>
        /// <returns>True if action performed or no action needed</returns>
        private bool EnsureEditingPrerequisites()
        {
            // Editing is refused while the item runs in any controller process.
            int process = -1;
            if (Item.Controller.FindProcessOrDefault(ref process, Item.RemoteState) != null)
            {
                MPMessageBox.Show(MPMessageBox.Outlook.Error, Window.GetWindow(this), SharedLocalizable.StrError, SharedLocalizable.StrCannotModifyRunningProgram);
                return false;
            }

            // State is gathered before anything is changed. isRPS2Enabled is null when the
            // parameter is absent, and absent is handled differently from false below.
            bool hasRPS2Data = Model.Robots.Any(r => r.HasRPSv2Data());
            bool firmwareSupportsRPS2 = RoboDataService.GetRPS2_Supported();

            string tpsVersion = GetProject_TPS_Packcage_Version(out string tpsName);
            bool? isRPS2Enabled = GetRPS2EnabledInMC_CONFIG();

            bool modifiedMC_CONFIG = false;

            // Decision table. With a 1.x package, an enabled parameter is removed and v2 data is
            // stripped. With a newer package, the parameter is enabled. With no package and the
            // parameter not true, v2 data is stripped as described below. Every Cancel returns
            // false and leaves editing off. A later Cancel does not undo an MC_CONFIG change or
            // data removal already done.
            if (tpsVersion != null)
            {
                if (IsTPSV1(tpsVersion))
                {
                    if (isRPS2Enabled == true)
                    {
                        if (MPMessageBox.Show(MPMessageBox.Outlook.Question, Window.GetWindow(this), Localizable.StrRPSV2DataFound,
                            string.Format(Localizable.StrTheProjectContainsPackage_0_1_WhichIsIncompatible, tpsName, tpsVersion),
                            TaskDialogButton.OKCancel, TaskDialogResult.Cancel) == TaskDialogResult.Cancel)
                        {
                            return false;
                        }

                        // Disabling releases the parameter rather than writing "0". Without
                        // firmware support it returns true without touching the file.
                        if (!EnableRPS2InMC_CONFIG(enable: false))
                            return false;

                        modifiedMC_CONFIG = true;
                    }

                    if (hasRPS2Data)
                    {
                        if (MPMessageBox.Show(MPMessageBox.Outlook.Question, Window.GetWindow(this), Localizable.StrProgramIncompatibility,
                            string.Format(Localizable.StrProgramContainsRPSV2CommandsTPSPackageCompatibleWithRPSV1, Item.DisplayName),
                            TaskDialogButton.OKCancel, TaskDialogResult.Cancel) == TaskDialogResult.Cancel)
                        {
                            return false;
                        }

                        RemoveRPS2InProgram();
                    }
                }
                else if (isRPS2Enabled != true)
                {
                    if (MPMessageBox.Show(MPMessageBox.Outlook.Question, Window.GetWindow(this), Localizable.StrRPSV2Disabled,
                        string.Format(Localizable.StrPackage_0_1_CompatibleWithRPSV2WhichIsNotEnabledOnTheController, tpsName, tpsVersion),
                        TaskDialogButton.OKCancel, TaskDialogResult.Cancel) == TaskDialogResult.Cancel)
                    {
                        return false;
                    }

                    // Returns false when the firmware lacks support, so editing stays off.
                    if (!EnableRPS2InMC_CONFIG(enable: true)) 
                        return false;

                    modifiedMC_CONFIG = true;
                }
            }
            else if (isRPS2Enabled != true)
            {
                // TPS not found
                if (firmwareSupportsRPS2)
                {
                    // Firmware supports rps2
                    if (hasRPS2Data && isRPS2Enabled == false)
                    {
                        if (MPMessageBox.Show(MPMessageBox.Outlook.Question, Window.GetWindow(this), Localizable.StrProgramIncompatibility,
                            string.Format(Localizable.StrProgramContainsRPSV2CommandsMC_CONFIGDoesNotEnableRPSV2, Item.DisplayName),
                            TaskDialogButton.OKCancel, TaskDialogResult.Cancel) == TaskDialogResult.Cancel)
                        {
                            return false;
                        }

                        RemoveRPS2InProgram();
                    }
                }
                else
                {
                    // Firmware doesn't support rps2
                    if (hasRPS2Data)
                    {
                        if (MPMessageBox.Show(MPMessageBox.Outlook.Question, Window.GetWindow(this), Localizable.StrProgramIncompatibility,
                            string.Format(Localizable.StrProgramContainsRPSV2CommandsFirmwareOnlySupportsRPSV1, Item.DisplayName),
                            TaskDialogButton.OKCancel, TaskDialogResult.Cancel) == TaskDialogResult.Cancel)
                        {
                            return false;
                        }

                        RemoveRPS2InProgram();
                    }
                }
            }

            // The parameter is re-read after any write above. A missing parameter counts as
            // disabled.
            bool currentControllerState = RoboDataService.ReadRPS2EnabledState();
            bool projectRequestedState = GetRPS2EnabledInMC_CONFIG() == true;

            if (currentControllerState != projectRequestedState)
            {
                // The user is asked only when no MC_CONFIG change was already confirmed in this
                // call.
                if (!modifiedMC_CONFIG)
                {
                    if (MPMessageBox.Show(MPMessageBox.Outlook.Question, Window.GetWindow(this), Localizable.StrMC_CONFIGModified,
                        string.Format(Localizable.StrTheMC_CONFIGProgramHasBeenModified, Item.DisplayName),
                        TaskDialogButton.OKCancel, TaskDialogResult.Cancel) == TaskDialogResult.Cancel)
                    {
                        return false;
                    }
                }

                // A mismatch between controller and project is resolved by a controller reset. If
                // the reset fails, editing stays off.
                if (!MPSingletons.MainWindow.ResetController())
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Integers map to nonzero = true. Otherwise only "TRUE", in any case and trimmed, is true.
        /// Examples: "1" and "-3" are true, "0" is false, " true " is true, "yes" is false.
        /// </summary>
        private static bool ValuetoBool(string value)
        {
            bool isEnabled = false;
            if (!int.TryParse(value, out int enableValue))
            {
                isEnabled = string.Equals(value.Trim(), "TRUE", StringComparison.OrdinalIgnoreCase);
            }
            else
            {
                isEnabled = enableValue != 0;
            }

            return isEnabled;
        }

        /// <summary>
        /// Get the RPS2_KERNEL_V2 state in MC_CONFIG, or null if not found
        /// </summary>
        private bool? GetRPS2EnabledInMC_CONFIG()
        {
            // The configuration context is disposed after the read, so nothing is held open.
            using (var editor = Item.Project.CreateConfigurationContext())
            {
                if (editor.FindParameter(s_RPS_2_ParameterName, null) is IMCConfigParameter rpsv2Parameter)
                {
                    return ValuetoBool(rpsv2Parameter.Value);
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Set the RPS2_KERNEL_V2 state in MC_CONFIG
        /// </summary>
        /// <param name="enable">Desired RPS2_KERNEL_V2 state</param>
        /// <param name="explicitState">True to write explicit "0" if it doesn't currently exist. False to not create at all.</param>
        private bool EnableRPS2InMC_CONFIG(bool enable, bool explicitState = false)
        {
            // Enabling without firmware support fails without touching the file. Disabling without
            // support returns true and does nothing. The result is false only when the parameter
            // cannot be created.
            bool firmwareSupportsRPS2 = RoboDataService.GetRPS2_Supported();
            if (!firmwareSupportsRPS2 && enable)
                return false;

            bool modifiedMC_CONFIG = false;
            bool success = true;

            if (enable || firmwareSupportsRPS2)
            {
                using (var editor = Item.Project.CreateConfigurationContext())
                {
                    IMCConfigParameter rpsv2Parameter = editor.FindParameter(s_RPS_2_ParameterName, null);
                    if (rpsv2Parameter != null)
                    {
                        // The parsed value is compared, so an existing "TRUE" already counts as
                        // enabled and is not rewritten.
                        if (ValuetoBool(rpsv2Parameter.Value) != enable)
                        {
                            if (!enable)
                            {
                                if (!explicitState)
                                {
                                    // Disabling removes the parameter. Readers treat an absent
                                    // parameter as disabled.
                                    editor.ReleaseParameter(rpsv2Parameter);
                                }
                                else
                                {
                                    rpsv2Parameter.Value = "0";
                                }
                            }
                            else
                            {
                                rpsv2Parameter.Value = "1";
                            }
                            modifiedMC_CONFIG = true;
                        }
                    }
                    else
                    {
                        if (enable)
                        {
                            // Creating the parameter can fail. That is the only path that returns
                            // false after the file is opened.
                            rpsv2Parameter = editor.RequestParameter(s_RPS_2_ParameterName, null);
                            if (rpsv2Parameter == null)
                            {
                                success = false;
                            }
                            else
                            {
                                rpsv2Parameter.Value = "1";
                                modifiedMC_CONFIG = true;
                            }
                        }
                        else if (explicitState)
                        {
                            rpsv2Parameter = editor.RequestParameter(s_RPS_2_ParameterName, null);
                            if (rpsv2Parameter == null)
                            {
                                success = false;
                            }
                            else
                            {
                                rpsv2Parameter.Value = "0";
                                modifiedMC_CONFIG = true;
                            }
                        }
                    }

                    // The file is saved only when a value changed or a parameter was released or
                    // created.
                    if (modifiedMC_CONFIG)
                    {
                        editor.Save();
                    }
                }
            }

            return success;
        }

        /// <summary>
        /// Toggle editing on/off
        /// </summary>
        private void Cmd_EnableEditing_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // Prerequisites are checked only when turning editing on. Turning it off goes through
            // the setter, which saves first.
            if (!IsEditing)
            {
                if (!EnsureEditingPrerequisites())
                    return;
            }

            // The setter may keep the old state if the save fails or CanEdit is false.
            IsEditing = !IsEditing;
        }
        #endregion

        #region Undo/Redo

        private void Cmd_Undo_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Marked handled so the routed command does not bubble further to outer handlers.
            e.Handled = true;
            e.CanExecute = _model != null && _model.UndoStack.CanUndo;
        }

        private void Cmd_Undo_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            // Relies on CanExecute having confirmed a non-null model with something to undo.
            _model.UndoStack.UndoLast();
        }

        private void Cmd_Redo_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = true;
            e.CanExecute = _model != null && _model.UndoStack.CanRedo;
        }

        private void Cmd_Redo_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            // Relies on CanExecute having confirmed a non-null model with something to redo.
            _model.UndoStack.RedoLast();
        }

        #endregion

        #region Navigation handling and support

        /// <summary>
        /// Static initializers run in textual order within this file, so ThisType is already set as
        /// the owner type here.
        /// </summary>
        public static RoutedUICommand Cmd_EnableEditing = new RoutedUICommand(Localizable.StrEnableEditing, "Cmd_EnableEditing", ThisType);

        /// <summary>
        /// CanExecute for NavigateForward
        /// </summary>
        /// <param name="sender">Not used</param>
        /// <param name="e">Handled command is set true here</param>
        private void Cmd_NavigateForward_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanNavigateForward;
            e.Handled = true;
        }

        /// <summary>
        /// Navigate forward by one step
        /// </summary>
        /// <param name="sender">Not used</param>
        /// <param name="e">Handled is set true here</param>
        private void Cmd_NavigateForward_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            NavigateForward();
            e.Handled = true;
        }

        /// <summary>
        /// CanExecute for NavigateBackward
        /// </summary>
        private void Cmd_NavigateBackward_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanNavigateBackward;
            e.Handled = true;
        }

        /// <summary>
        /// Navigate backward by one step
        /// </summary>
        private void Cmd_NavigateBackward_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            NavigateBackward();
            e.Handled = true;
        }
        #endregion

        #region Delete

        public static RoutedUICommand Cmd_Delete = new RoutedUICommand(SharedLocalizable.StrRemove, "Cmd_Delete", ThisType);

        /// <summary>
        /// CanExecute for Delete
        /// </summary>
        private void Cmd_Delete_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The toolbar passes SelectedChild, which may be a page. RobotFromObject resolves it
            // to its robot.
            e.CanExecute = IsEditing && RobotFromObject(e.Parameter) != null;
        }

        /// <summary>
        /// Execute delete
        /// </summary>
        private void Cmd_Delete_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // Checked again because Execute can be invoked without a prior CanExecute.
            if (!IsEditing)
                return;
            RobotVM robot = RobotFromObject(e.Parameter);
            if (robot != null)
            {
                TextBlockWithInlineStyling textBlockWithInlineStyling = new TextBlockWithInlineStyling()
                {
                    Margin = DefaultSizes.HalfMarginTopBottom,
                    FormattedText = string.Format(Localizable.StrRobotConfig_0_1_WillBeRemoved,
                    robot.Robot.Index, robot.Robot.RobotName),
                    TextWrapping = TextWrapping.WrapWithOverflow
                };

                // Button2 (Cancel) is the default. Only Button1 (Remove) removes the robot.
                if (MPMessageBox.Show(MPMessageBox.Outlook.Question, e.OriginalSource, string.Format(Localizable.StrRemoveRobot_0, robot.Robot.Index), textBlockWithInlineStyling,
                      new[] { SharedLocalizable.StrRemove, SharedLocalizable.StrCancel }, TaskDialogResult.Button2) == TaskDialogResult.Button1)
                {
                    // ... then restore the original index... and unlock the drive...
                    RemoveRobot(robot);
                }
            }
        }

        /// <summary>
        /// Remove robot from document
        /// </summary>
        /// <param name="robot">Robot to remove</param>
        private void RemoveRobot(RobotVM robot)
        {
            // A robot that is no longer among the model children is ignored.
            int index = _model.Children.IndexOf(robot);
            if (index < 0)
                return;

            _model.Children.RemoveAt(index);
            _model.IsModified = true;

            // Did delete the current selection ?
            if (RobotFromObject(_model.SelectedChild) == robot)
            {
                // try to select the first remaining one
                RobotVM firstRobot = _model.Children.OfType<RobotVM>().FirstOrDefault();
                Model.SelectedChild = (firstRobot != null) ? firstRobot.Children.First() : null;
            }

            // All axis renames in the loop happen while the single lock from
            // CreateRemoteProjectDataModifiedEventLock is held.
            using (Item.Controller.CreateRemoteProjectDataModifiedEventLock())
            {
                var ctrl = MPSingletons.Controller;
                foreach (AxisVM axis in robot.Axes)
                {
                    // Controller axes are matched by index. Robot axes not present on the
                    // controller are skipped, and user-given names are kept.
                    var ctrlAxis = ctrl.Axes.FirstOrDefault(x => x.Index == axis.MCAxis);
                    if (ctrlAxis != null)
                    {
                        // Special case: axes with default robot name : restore original name
                        if (AxisNameBuilder.IsDefaultRobotAxisName(ctrlAxis.FriendlyName))
                            ctrlAxis.FriendlyName = null;
                    }
                }
            }
            // Validity is rechecked after the robot and its axis names are gone.
            _model.CheckValidity();
        }

        #endregion

        #region New Robot Support

        public static RoutedUICommand Cmd_Clone = new RoutedUICommand(SharedLocalizable.CmdClone, "Cmd_Clone", ThisType);

        /// <summary>
        /// Add a new robot to current project
        /// </summary>
        /// <param name="refModelName"></param>
        /// <returns></returns>
        private RobotDef AddRobot(string refModelName)
        {
            // Returns null when no robot index is free, the dialog is cancelled, or the controller
            // read is cancelled.
            RobotDef newRobot = null;

            if (_model.NextFreeRobotIndex() < 0)
                return null;

            Window window = Window.GetWindow(this);
            // A robot index of -1 and a null axis list open the dialog for a new robot.
            NewRobotWindow dlg = new NewRobotWindow(_model, -1, refModelName, null) { Owner = window };
            if (MPSingletons.MainWindow.ShowChildDialog(null, dlg, true, WindowLocation.CenterWithinEditor) == true)
            {
                // Create a new robot data to match user request
                var data = new RoboDataProviderN.RobotDefExt(dlg.RobotIndex, dlg.PredefinedConfigFile.RobotType, string.Empty, dlg.AxisList);
                newRobot = RobotDef.CreateInstance(data, _model);

                // TABLE index allocated at controller is just linked to the table start index
                newRobot.TableAddr.Value = NextRobotTABLE_Index();

                try
                {
                    // The controller read runs through CancelableOperation. Cancellation surfaces
                    // as an exception tested with IsCancel.
                    CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>((oc) =>
                        {
                            RoboDataProviderN.ReadAxisParametersControllerData(newRobot.Axes, oc);
                        }, new SimpleCommunicationsContext(), 500);
                    // The predefined configuration is applied after the controller read, on top of
                    // the values just read.
                    newRobot.ApplyPredefinedConfig(dlg.PredefinedConfigFile);
                }
                catch (Exception x)
                {
                    // User canceled, return null; other errors go to the caller...
                    if (x.IsCancel())
                        return null;
                    throw;
                }
            }
            return newRobot;
        }

        /// <summary>
        /// Request a new free table start index
        /// </summary>
        private int NextRobotTABLE_Index()
        {
            // Note: don't change the way TABLE indexes are allocated to be compatible with previous ROBO
            int tableStart = Properties.Settings.Default.DefaultTABLE_StartIndex;
            // Candidate blocks are 100 entries long and start at the configured default. With no
            // robots, the default start is returned unchanged.
            int tableEnd = tableStart + 100;

            // Makes one pass per existing robot and shifts the candidate by 100 on each pass that
            // finds a clash. Example with start 1000 and robots at 1000 and 1100, each spanning
            // 100: pass 1 moves to 1100 and pass 2 moves to 1200, so 1200 is returned.
            for (int length = _model.Robots.Count(); length > 0; --length)
            {
                bool notFullyAvailable = false;
                foreach (RobotDef robot in _model.Robots)
                {
                    int blockStart = robot.TableAddr.Value;
                    int blockEnd = robot.TableAddr.Value + robot.TableSpan;

                    if ((tableStart >= blockStart || tableEnd > blockEnd) &&
                        (tableStart < blockEnd || tableEnd <= blockEnd))
                    {
                        notFullyAvailable = true;
                        break;
                    }
                }

                // When unavailable, try following
                if (notFullyAvailable)
                {
                    tableStart += 100;
                    tableEnd += 100;
                }
            }

            return tableStart;
        }

        /// <summary>
        /// Edit specific list of axes used by a robot
        /// </summary>
        /// <param name="robot">Robot to update</param>
        private void EditRobotAxes(RobotDef robot)
        {
            int robotIndex = robot.Index;

            // The dialog is preloaded with the robot's current axis numbers, in order.
            NewRobotWindow window = new NewRobotWindow(_model, robotIndex, null, robot.AxisNumbers.ToArray()) { Owner = Window.GetWindow(this) };
            window.Title = string.Format(Localizable.StrChangeMCAxes_ForRobot0_1, robot.Index, RobotDefToNameConverter.Convert(robot.RobotName, robot.RobotType));
            bool? dlgstate = MPSingletons.MainWindow.ShowChildDialog(null, window, true, WindowLocation.CenterWithinEditor);
            if (dlgstate == true)
            {
                bool axesConfigurationChanged = false;
                int[] axisList = robot.AxisNumbers.ToArray();
                // Compares position by position against the dialog result. A cancelled dialog
                // changes nothing.
                for (int i = 0; i < axisList.Length; i++)
                {
                    if (axisList[i] != window.AxisList[i])
                    {
                        axesConfigurationChanged = true;
                        break;
                    }
                }

                if (axesConfigurationChanged)
                {
                    int x = 0;
                    // Assigns the new numbers in robot.Axes order, which must match the
                    // AxisNumbers order. IsModified is set only on an actual change.
                    foreach (var axis in robot.Axes)
                    {
                        axis.MCAxis = window.AxisList[x];
                        ++x;
                    }

                    _model.IsModified = true;
                }
            }
        }

        /// <summary>
        /// Can Clone if Editable and Robot item selected
        /// </summary>
        private void Cmd_Clone_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = IsEditing && RobotFromObject(e.Parameter) != null;
        }

        /// <summary>
        /// Clone selected config
        /// </summary>
        /// <remarks>
        /// Auto save will update the controller after user changes
        /// </remarks>
        private void Cmd_Clone_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            RobotVM robot = RobotFromObject(e.Parameter);
            if (IsEditing && robot != null)
            {
                var srcRobot = robot.Robot;
                // The dialog is seeded with the source robot's RefModelName. CopyFrom then copies
                // the source onto the new robot.
                // Errors while adding, as in Cmd_Add, are reported by RunTryCatchBlock.
                RobotDef newRobot = null;
                MPSingletons.MainWindow.RunTryCatchBlock(() => newRobot = AddRobot(srcRobot.RefModelName));
                if (newRobot != null)
                {
                    newRobot.CopyFrom(srcRobot);
                    // Update the view of this document with the new robot
                    RobotVM robotVM = Model.AddRobotItem(newRobot);
                    // The new robot's first page becomes the selection.
                    Model.SelectedChild = robotVM.Children.FirstOrDefault();
                }
            }
        }

        public static RoutedUICommand Cmd_Add = new RoutedUICommand(Localizable.StrDefineNewRobot, "Cmd_Add", ThisType);

        /// <summary>
        /// Can add a Robot if the document is editable
        /// </summary>
        private void Cmd_Add_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Limited by RoboData.MaxRobots. AddRobot also returns null when no robot index is
            // free.
            e.CanExecute = IsEditing && _model.Robots.Count() < RoboData.MaxRobots;
        }

        /// <summary>
        /// Adf new robot to current project
        /// </summary>
        /// <remarks>
        /// Auto save will update the controller after user changes
        /// </remarks>
        private void Cmd_Add_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // Errors from the whole add flow, including calibration and drive prompts, are
            // reported by RunTryCatchBlock.
            MPSingletons.MainWindow.RunTryCatchBlock(() =>
            {
                RobotDef newRobot = AddRobot(null);
                // IsEditing is checked again because it may have changed while the modal dialog
                // was open.
                if (IsEditing && newRobot != null)
                {
                    // Update the view of this document with the new robot
                    RobotVM robotVM = Model.AddRobotItem(newRobot);
                    Model.SelectedChild = robotVM.Children.FirstOrDefault();

                    // Once added to the project, propose to calibrate this new robot
                    if (robotVM.SupportedCalibration != null)
                    {
                        // If they answer cancel in the following dialog, we'll just give up with the calibration
                        if (robotVM.AskToCalibrate(sender as UIElement))
                            robotVM.CalibrateRobot(SharedLocalizable.StrSkip);
                    }

                    // also propose to set drive parameters to drives
                    Drives_VM driveVM = robotVM.GetChildInstance<Drives_VM>();
                    if (driveVM != null)
                    {
                        // Gather all the currently configured drive parameters for this robot
                        var driveParameters = driveVM.GetDriveParametersToApply();
                        if (driveVM.AskToApplyDriveParameters(driveParameters, this, SharedLocalizable.StrSkip))
                            driveVM.ApplyDriveParameters(driveParameters);
                    }
                }
            });
        }
        #endregion

        #region Robot actions

        public static RoutedUICommand Cmd_CalibrationData = new RoutedUICommand(Localizable.StrEnterTheCalibrationData, "Cmd_CalibrationData", ThisType);

        /// <summary>
        /// Can access Calibration data is more than 0 robot
        /// </summary>
        private void Cmd_CalibrationData_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The toolbar button passes no parameter, so the current selection's robot is used.
            RobotVM robot = e.Parameter as RobotVM;
            if (robot == null && Model != null)
                robot = RobotFromObject(Model.SelectedChild);

            e.CanExecute = robot != null && IsEditing && Model.Robots.Count() > 0;
        }

        /// <summary>
        /// Execute CalibrationData action
        /// </summary>
        private void Cmd_CalibrationData_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            RobotVM robot = e.Parameter as RobotVM;
            if (robot == null)
                robot = RobotFromObject(Model.SelectedChild);
            if (robot != null)
                robot.CalibrateRobot(null);
        }

        public static RoutedUICommand Cmd_EditAxisList = new RoutedUICommand(Localizable.StrChangeMCAxes, "Cmd_EditAxisList", ThisType);

        /// <summary>
        /// Can edit Axislist if at least 1 robot exists
        /// </summary>
        private void Cmd_EditAxisList_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = IsEditing && Model.Robots.Count() > 0;
        }

        /// <summary>
        /// Edit axes of of robot
        /// </summary>
        private void Cmd_EditAxisList_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // Requires a FrameworkElement source. The parameter is resolved to its robot through
            // GetInstance.
            RobotVM robot = (e.Parameter as BaseVM).GetInstance<RobotVM>();
            if (robot != null && e.OriginalSource is FrameworkElement)
            {
                EditRobotAxes(robot.Robot);
            }
        }

        public static RoutedUICommand Cmd_RobotRename = new RoutedUICommand(SharedLocalizable.StrRename_, "Cmd_RobotRename", ThisType);

        /// <summary>
        /// Can rename robot if at least 1 robot
        /// </summary>
        private void Cmd_RobotRename_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = IsEditing && Model.Robots.Count() > 0;
        }

        /// <summary>
        /// Execute robot rename action
        /// </summary>
        private void Cmd_RobotRename_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // Our parameter will always be the RobotVM
            RobotVM robot = e.Parameter as RobotVM;
            // Only a RobotVM parameter is accepted here. Pages are not resolved to their robot,
            // unlike Delete.
            if (robot != null && e.OriginalSource is FrameworkElement)
            {
                string caption = string.Format(Localizable.StrRenameRobot0_1, robot.Robot.Index, RobotDefToNameConverter.Convert(robot.Robot.RobotName, robot.Robot.RobotType));
                robot.Robot.RobotName = RenameDlg.ShowRenameDlg(sender as FrameworkElement, robot.Robot.RobotName, null, caption);
                robot.IsModified = true;
            }
        }
        #endregion

        #region Validate
        /// <summary>
        /// Validate Command executed on the menu edit
        /// </summary>
        private void OnValidate_Click(object sender, RoutedEventArgs e)
        {
            _item.Validate();
        }
        #endregion
        #region Navigation Command Support
        /// <summary>
        /// Return true if a navigation backward is possible
        /// </summary>
        private bool CanNavigateBackward
        {
            get { return _navigateBackList.Count > 0; }
        }

        /// <summary>
        /// Execute a backward navigation action
        /// </summary>
        private void NavigateBackward()
        {
            // Index 0 of each list is the most recent step. Going back pushes the current step to
            // the front of the forward list.
            if (_navigateBackList.Count > 0)
            {
                // Move current action to navigate forward
                if (_currentNavigateAction != null)
                    _navigateForeList.Insert(0, _currentNavigateAction);
                // get last added action
                _currentNavigateAction = _navigateBackList[0];
                // Remove it from the back stack
                _navigateBackList.RemoveAt(0);
                // Execute
                ExecuteNavigationAction(_currentNavigateAction.Action);
            }
        }

        /// <summary>
        /// Navigate forward possible
        /// </summary>
        private bool CanNavigateForward
        {
            get { return _navigateForeList.Count > 0; }
        }

        /// <summary>
        /// Execute Navigate forward on command
        /// </summary>
        private void NavigateForward()
        {
            // Mirror of NavigateBackward: the current step goes to the front of the back list.
            if (_navigateForeList.Count > 0)
            {
                // Move current action to navigate backward
                if (_currentNavigateAction != null)
                    _navigateBackList.Insert(0, _currentNavigateAction);
                // get oldest action
                _currentNavigateAction = _navigateForeList[0];
                // Remove it from the forward stack
                _navigateForeList.RemoveAt(0);
                // Execute
                ExecuteNavigationAction(_currentNavigateAction.Action);
            }
        }

        /// <summary>
        /// Add a new navigation cation and clear navigate thisward possibility
        /// </summary>
        /// <param name="description">The 'Undo' text</param>
        /// <param name="action">The action to execute on 'undo'</param>
        public void AddAndExecuteNavigationAction(string description, Action action)
        {
            // Nothing to forward anymore
            _navigateForeList.Clear();
            // if too action is executed, add the current one to the stack 
            if (_currentNavigateAction != null)
                _navigateBackList.Insert(0, _currentNavigateAction);
            // Set new as something to navigate back
            _currentNavigateAction = new NavigateAction(description, action);
            ExecuteNavigationAction(action);
        }

        /// <summary>
        /// Executes a navigation action
        /// </summary>
        /// <param name="action">Action to execute</param>
        private void ExecuteNavigationAction(Action action)
        {
            try
            {
                // The flag is restored in finally, even if the action throws.
                _notInNavigationAction = false;
                action.Invoke();
            }
            finally
            {
                _notInNavigationAction = true;
            }
        }

        /// <summary>
        /// Show the object found at the given line
        /// </summary>
        public void ShowObjectOnLine(int line)
        {

        }

        /// <summary>
        /// Check TPS/RPS2 consistency when the project TPS package is added
        /// </summary>
        private void OnProjectPackageChanged(object sender, PackageSupportEventArgs e)
        {
            // Runs only when this specific package is added. It may show the prompts and reset the
            // controller, but its result is not used and IsEditing is not changed.
            if (e.Action == PackageSupportEventArgs.Actions.Add && e.PackageID == Jalvador_TPS_Package_Id)
            {
                // Ensure TPS/RPS2 consistency with this new config
                EnsureEditingPrerequisites();
            }
        }

        #endregion

        public void OnDbgClearModified(object sender, EventArgs e)
        {
            // Clears the modified flag without saving, so the pending changes are not written on
            // close.
            Model.IsModified = false;
        }

        #region NavigateAction Class

        /// <summary>
        /// A step of the back/forward navigation
        /// </summary>
        public class NavigateAction
        {
            public string Description { get; private set; }

            /// <summary>
            /// Invoked again each time navigation returns to this step.
            /// </summary>
            public Action Action { get; private set; }

            public NavigateAction(string description, Action action)
            {
                Description = description;
                Action = action;
            }
        }

        #endregion
    }
}
