/*
 * Part of the main window that serves as the application's shell for shared components and routes
 * menu and toolbar commands. UI pieces offered by other modules are matched by a destination path
 * string to a menu, context menu or toolbar, inserted in order and recorded in
 * _installedComponents. UninstallComponent and FindInstalledComponent later look records up in
 * that list by path and key. Each routed command pairs a CanExecute handler, which checks
 * Controller, Project or settings state, with an Execute handler that usually runs its work inside
 * RunTryCatchBlock.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    ///  MainWindow
    /// </summary>
    public partial class MainWindow : Jalvador.Themes.TWindow, System.ComponentModel.INotifyPropertyChanged, AvalonDock.Layout.ILayoutUpdateStrategy, SharedLibrary.IMainWindow, SharedLibrary.IComponentHost
    {

        #region SharedLibrary.IMainWindow implementation

        /// <summary>
        /// Asks the user to choose an item type and a name for a new item. A single candidate type
        /// goes to the simpler SelectItemNameUI. Otherwise a ProgramAddControl is opened at the
        /// path in descriptorChain, with its last entry as the current type. On OK, itemName,
        /// descriptorChain and itemStorage are replaced with the user's choices and true is
        /// returned. On cancel, only itemStorage is reset and false is returned.
        /// </summary>
        public bool SelectNewItemUI(FrameworkElement sender, string title, ref string itemName, System.Collections.Generic.IEnumerable<SharedLibrary.IItemDescriptorBase> possibleDescriptors, System.Collections.Generic.IList<SharedLibrary.IItemDescriptorBase> descriptorChain, ref System.Nullable<CommunicationsLibrary.ProgramStorage_t> itemStorage, bool canSelectStorage, SharedLibrary.SelectItemGroupInfo groupInfo, Jalvador.Themes.WindowLocation windowLocation = Jalvador.Themes.WindowLocation.CenterOwner, SharedLibrary.NameDialog.NameCheckerDelegate? nameCheckerDelegate = null)
        {

            // The using declaration disposes the object returned by DefferPurgeGroups(true) when
            // the method exits, whether by either return or by an exception. The deferral
            // therefore covers the whole time the dialog is open.
            using var pdRef = this.Project.DefferPurgeGroups(true);

            if (descriptorChain is null)
            {
                throw new ArgumentNullException(nameof(descriptorChain));
            }
            if (possibleDescriptors is null)
            {
                // A null list means every descriptor of project item types registered for this
                // controller is offered.
                possibleDescriptors = SharedLibrary.RegistryProjectItemDescriptors.DescriptorsOfProjectItemTypes(this.Controller).OfType<SharedLibrary.IItemDescriptorBase>();
            }

            // This path passes groupInfo and windowLocation on, but not possibleDescriptors or
            // nameCheckerDelegate.
            if (possibleDescriptors.Count() == 1)
            {
                //Only one possible item so don't use the program tree
                return ((SharedLibrary.IMainWindow)this).SelectItemNameUI(sender, title, ref itemName, descriptorChain, ref itemStorage, canSelectStorage, groupInfo, windowLocation);
            }

            var ctrl = new SharedLibrary.ProgramAddControl(this.Project, false, false, possibleDescriptors, groupInfo, false, nameCheckerDelegate);
            ctrl.SelectPath(descriptorChain);
            if (!string.IsNullOrEmpty(title))
            {
                ctrl.NameDialog.Title = title;
            }
            ctrl.NameDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ctrl.CanChangeItemDescriptor = true;
            // Last() throws InvalidOperationException on an empty list, so callers must pass a
            // chain with at least one descriptor.
            ctrl.ItemDescriptor = descriptorChain.Last();
            ctrl.ItemName = itemName;
            ctrl.ItemStorage = itemStorage!;
            ctrl.CanSelectStorage = canSelectStorage;

            // ShowChildDialog returns a nullable bool. GetValueOrDefault turns null (the dialog
            // closed without a result) into false, so it is handled like Cancel.
            if (!this.ShowChildDialog(sender, ctrl.NameDialog, true, windowLocation).GetValueOrDefault())
            {
                itemStorage = default;
                return false;
            }
            itemName = ctrl.ItemName;
            if (descriptorChain != null)
            {
                // The caller's list is emptied and refilled in place, so the caller reads the
                // selected path from the same list object it passed in. A read-only list would
                // throw on Clear.
                descriptorChain.Clear();
                foreach (var p in ctrl.SelectedPath)
                {
                    descriptorChain.Add(p);
                }
            }
            itemStorage = ctrl.ItemStorage;
            return true;
        }
        /// <summary>
        /// This is the dispatcher thread of this window. Callers can compare it with
        /// Thread.CurrentThread to tell whether they are on the UI thread.
        /// </summary>
        public Thread OwningThread => this.Dispatcher.Thread;
        public Window Window => this;

        public SharedLibrary.IProjectManager ProjectManager => _projectManager;
        public SharedLibrary.IProgramSectionEditHelper CreateProgramSectionEditHelper(
            string programName, CommunicationsLibrary.ProgramType_t programType,
            SharedLibrary.ProgramSectionAccessMode access)
        {
            return SharedLibrary.ProgramSectionEditHelper.Create(this, programName, programType, access);
        }

        /// <summary>
        /// Created on first access; later reads return the same instance.
        /// </summary>
        public SharedLibrary.IItemContentsManager ItemContentsManager
        {
            get
            {
                if (_itemContentsManager == null)
                {
                    _itemContentsManager = new ItemContentsManagerImpl(this);
                }
                return _itemContentsManager;
            }
        }
        /// <summary>
        /// Created on first access with this window as owner; later reads return the same instance.
        /// </summary>
        public SharedLibrary.IToolBarPositionService ToolBarManager
        {
            get
            {
                if (this._toolbarManager is null)
                {
                    this._toolbarManager = new ToolBarPositionService(this);
                }
                return this._toolbarManager;
            }
        }
        /// <summary>
        /// Callers through the interface always get the variant called with true.
        /// </summary>
        void SharedLibrary.IMainWindow.SaveRemoteProjectData() => SaveRemoteProjectData(true);
        #endregion

        #region Command executions
        /// <summary>
        /// Removes either every program or only the items of one group. If the user declines to
        /// stop running programs and motions, it returns without changes. An exception is logged
        /// and ends the method. Check_MC_CONFIG_ChangedAndRestart runs only when the whole deletion
        /// and the project save succeed.
        /// </summary>
        public void DeleteAllPrograms(SharedLibrary.IItemGroup? grp = null)
        {
            try
            {

                if (!ConfirmStopRunningProgramsAndMotions(SharedLibrary.Properties.Localizable.TitleDeleteAllPrograms)) { return; }

                if (this.Controller.HasProgramsRunning)
                {
                    this.Controller.HaltRunningPrograms(true);
                }

                if (grp != null)
                {
                    // The id is read before the group may be removed, so the change notification
                    // below still carries it.
                    var grpId = grp.Id;
                    var project = this.Project;
                    // Items match only when their Group is this very instance. ToList takes a
                    // snapshot before RemoveItems changes project.Items.
                    var itemsToDelete = project.Items.Where(it => ReferenceEquals(it.Group, grp)).ToList();
                    if (!grp.CanBeModified)
                    {
                        // When the group cannot be modified, each item's Group is cleared before
                        // the items are removed.
                        itemsToDelete.ForEach(item => item.Group = null);
                    }
                    project.RemoveItems(itemsToDelete);
                    project.RaisePackageChanged(SharedLibrary.PackageSupportEventArgs.Actions.Remove, grpId);
                    if (grp.CanBeDeleted)
                    {
                        project.RemoveGroup(grp);
                    }
                }
                else
                {
                    // With no group given, programs in every storage area are removed from the
                    // controller, the project's program list is cleared and the remote project
                    // data is saved.
                    this.Controller.RemoveControllerPrograms(SharedLibrary.StorageMask.all);
                    this.Project.ClearPrograms();
                    SaveRemoteProjectData(true);
                }
                ProjectSave(this.Project, SharedLibrary.ProjectComponent.MotionPerfectProject);
            }
            catch (System.Exception ex)
            {
                SharedLibrary.Logger.LogMessage(SharedLibrary.LogMessageType.Error, ex.Message, ex);
                return;
            }
            Check_MC_CONFIG_ChangedAndRestart();
        }

        /// <summary>
        /// Adds a component at a named place in the window. Empty paths and null keys or components
        /// throw. An unrecognised path throws ArgumentException. Only paths handled by
        /// InsertByOrder are recorded. Breakpoint navigators and MC_CONFIG page factories are not,
        /// so UninstallComponent and FindInstalledComponent never find them.
        /// </summary>
        public void InstallComponent(string destinationPath, object key, object component)
        {
            if (string.IsNullOrEmpty(destinationPath))
                throw new ArgumentException(LocalResources.StringTable.StrArgumentNullOrEmpty, nameof(destinationPath));
            if (component == null)
                throw new ArgumentNullException(nameof(component));
            if (key == null)
                throw new ArgumentNullException(nameof(key));

            // Paths must match exactly, with case. For example, the help menu path is
            // "MainWindow.Help.Help", not "MainWindow.Menu.Help".
            switch (destinationPath)
            {
                case "MainWindow.Menu":
                    InsertByOrder(destinationPath, __MainMenu, key, component);
                    break;
                case "MainWindow.Menu.Tools":
                    InsertByOrder(destinationPath, __miTools, key, component);
                    break;
                case "MainWindow.Menu.Tools.Diagnostics":
                    InsertByOrder(destinationPath, __miToolsDiagnostics, key, component);
                    break;
                case "MainWindow.Menu.Program":
                    InsertByOrder(destinationPath, __miProgram, key, component);
                    break;
                case "MainWindow.Menu.Build/Run":
                    InsertByOrder(destinationPath, __miBuildRun, key, component);
                    break;
                case "MainWindow.Menu.Controller":
                    InsertByOrder(destinationPath, __miController, key, component);
                    break;
                case "MainWindow.Menu.Edit":
                    InsertByOrder(destinationPath, __miEdit, key, component);
                    break;
                case "MainWindow.Help.Help":
                    InsertByOrder(destinationPath, __miHelp, key, component);
                    break;
                case "MainWindow.Menu.Project":
                    InsertByOrder(destinationPath, __miProject, key, component);
                    break;
                case "MainWindow.Menu.RemoteDevices":
                    InsertByOrder(destinationPath, __miExternalDevices, key, component);
                    break;
                case "MainWindow.Menu.Search":
                    InsertByOrder(destinationPath, __miSearch, key, component);
                    break;
                case "MainWindow.Menu.Window":
                    InsertByOrder(destinationPath, __miWindow, key, component);
                    break;
                case "MainWindow.ContextMenu.Project":
                    InsertByOrder(destinationPath, __contextMenuSB, key, component);
                    break;
                case "MainWindow.ToolBar":
                    InsertByOrder(destinationPath, __ToolBar, key, component);
                    break;
                // A component that does not implement the breakpoint navigator interface is
                // ignored without error.
                case "MainWindow.Navigator.Breakpoints":
                    if (component is SharedLibrary.INavigator<SharedLibrary.IBreakpoint>)
                    {
                        _breakpointNavigators.Add(component as SharedLibrary.INavigator<SharedLibrary.IBreakpoint>);
                    }
                    break;
                // Page factories are registered with the MC_CONFIG editor itself, not with this
                // window.
                case "App.McConfigPage":
                    if (component is SharedLibrary.IMCConfigEditorPageFactory)
                    {
                        Editor.MC_CONFIG.MC_CONFIGEditor.RegisterPageFactory(component as SharedLibrary.IMCConfigEditorPageFactory);
                    }
                    break;
                default:
                    throw new ArgumentException(LocalResources.StringTable.StrUnknownTarget, nameof(destinationPath));
            }
        }

        private void InsertByOrder(string destinationPath, System.Windows.Controls.ItemsControl control, object key, object component)
        {
            object comp1 = component;
            // A delegate is called with the target control to build the actual UI object, and
            // that UI object is what gets recorded as the component.
            if (component is SharedLibrary.FetchUIObjectDelegate del)
            {
                comp1 = del(control);
            }

            // The component is placed in the control by the shared ordering helper. The record
            // keeps the control and the exact inserted object, so an uninstall removes that object
            // from the same control.
            SharedLibrary.ItemsControlExtesions.InsertByOrder(control, comp1);
            // Installing twice with the same path and key adds a second record. Uninstall and Find
            // use FirstOrDefault, so they act on the earliest record first.
            _installedComponents.Add(new SharedLibrary.InstalledUIComponentInfo(destinationPath, control, key, comp1));
        }

        public void UninstallComponent(string destinationPath, object key)
        {
            if (string.IsNullOrEmpty(destinationPath))
                throw new ArgumentException(LocalResources.StringTable.StrArgumentNullOrEmpty, nameof(destinationPath));
            if (key == null)
                throw new ArgumentNullException(nameof(key));

            var item = _installedComponents.FirstOrDefault(ic => ic.DestinationPath == destinationPath && ic.Key == key);
            // An unknown path or key is ignored without error.
            if (item != null)
            {
                // The recorded component is removed; when it was a FetchUIObjectDelegate this is
                // the object the delegate inserted into the control.
                item.TargetControl.Items.Remove(item.Component);
                _installedComponents.Remove(item);
            }
        }

        /// <summary>
        /// Returns the object that was inserted (a delegate's result, not the delegate) or null
        /// when nothing matches. Arguments are not validated here.
        /// </summary>
        public object? FindInstalledComponent(string destination, object key)
        {
            var item = _installedComponents.FirstOrDefault(ic => ic.DestinationPath == destination && ic.Key == key);
            if (item != null)
            {
                return item.Component;
            }
            return null;
        }
        private void IfProjectExists_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled only when a controller exists and the current Project reports IsProject.
            e.CanExecute = (this.Controller != null && this.Project != null && this.Project.IsProject);
        }

        private void IfSyncModeEnabled_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Needs a connected controller and the SyncModeDisabled setting to be false.
            e.CanExecute = (this.Controller != null && this.Controller.IsConnected && Properties.Settings.Default.SyncModeDisabled == false);
        }

        private void IfSyncModeEnabledAndInToolMode_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Same as the sync check above, and the controller must also be in channel mode.
            e.CanExecute = (this.Controller != null &&
                this.Controller.IsConnected && Properties.Settings.Default.SyncModeDisabled == false &&
                this.Controller.IsInChannelMode);
        }

        /// <summary>
        /// Exceptions that IsCancel recognises end the command quietly. Any other exception is
        /// logged and shown in an error box with all of its messages.
        /// </summary>
        private void Cmd_ProjectNew_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                ProjectCreate(ProjectCreateMethod.NewProject);
            }
            catch (System.Exception ex)
            {
                if (!ex.IsCancel())
                {
                    SharedLibrary.Logger.LogMessage(SharedLibrary.LogMessageType.Error, ex.Message, ex);
                    SharedLibrary.MPMessageBox.Show(SharedLibrary.MPMessageBox.Outlook.Error, this,
                        LocalResources.StringTable.MsgCreateNewProject, ex.GetMessages(), true);
                }
            }
        }

        private void Cmd_ProjectCreate_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            this.RunTryCatchBlock(() =>
            {
                ProjectCreate(ProjectCreateMethod.CreateFromController);
            }
            );
        }
        private void Cmd_ProjectLoad_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            this.RunTryCatchBlock(() =>
            {
                // Passes a null path to ProjectLoad and marks the command handled.
                ProjectLoad(null, true, true, ProjectCreateMethod.LoadOntoController);
            });
            e.Handled = true;
        }

        private void Cmd_ProjectChange_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            this.RunTryCatchBlock(() =>
            {
                ProjectLoad(null, true, true, ProjectCreateMethod.SyncExisting);
            });
        }

        /// <summary>
        /// The parameter must be a WorkHistoryEntry, as the CanExecute handler requires; anything
        /// else would make entry null here. If the entry's folder no longer holds a project, the
        /// entry is removed from the history and the history is saved. The user is then asked
        /// whether to browse or close.
        /// </summary>
        private void Cmd_ProjectOpenRecent_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            WorkHistoryEntry entry = (e.Parameter as WorkHistoryEntry)!;
            var projectPath = entry.Path;
            if (!this.ProjectManager.FolderContainsProject(Jalvador.MotionPerfect.Project.FolderFromFile(projectPath)))
            {
                this.RunTryCatchBlock(() => { WorkHistory.Remove(entry); WorkHistory.Save(); }, false);
                // The second button is the default. Only the first button (Browse) goes on to the
                // load below; every other result returns.
                if (SharedLibrary.MPMessageBox.Show(SharedLibrary.MPMessageBox.Outlook.OKCancel, this,
                    string.Format(LocalResources.StringTable.StrProjectPath_0_DoesNotExist, projectPath),
                        LocalResources.StringTable.StrMissingProjectWasRemoved, new string[] { LocalResources.StringTable.StrBrowse, LocalResources.StringTable.StrClose }, Pelrorix.Windows.Controls.TaskDialogResult.CommandButton2, true)
                        != Pelrorix.Windows.Controls.TaskDialogResult.CommandButton1)
                {
                    return;
                }
            }

            this.RunTryCatchBlock(() => ProjectLoad(projectPath, true, true, ProjectCreateMethod.LoadOntoController));
        }

        private void Cmd_ProjectOpenRecent_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (e.Parameter is not null) && (e.Parameter is WorkHistoryEntry) && (Properties.Settings.Default.SyncModeDisabled == false);
            // Routing stops here, so handlers higher in the tree never decide this command.
            e.ContinueRouting = false;
        }

        private void Cmd_ProjectClose_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            this.RunTryCatchBlock(() =>
            {
                ProjectClose(true);
                // The solution's project path is cleared only after ProjectClose returns without
                // throwing inside the block.
                this.SolutionItem.ProjectPath = null;
            });
        }

        private void Cmd_ProjectSave_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            this.RunTryCatchBlock(() => ProjectSave(this.Project, SharedLibrary.ProjectComponent.All, true, true));
        }

        private void Cmd_ProjectSaveAs_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            this.RunTryCatchBlock(() =>
            {
                // A null result means no folder was chosen, and nothing is saved.
                var d = ProjectSelectFolder(SharedLibrary.UI.ProjectFolderBrowserDialog.Mode.SelectProjectFolder, string.Empty);
                if (d is not null)
                {
                    ProjectPrepareForProjectCheck(null, false);
                    ProjectSave(Project, d.ProjectFile, d.ProjectFolderCleanupMode, SharedLibrary.ProjectComponent.All, true, true);
                }
            });
        }

        /// <summary>
        /// Re-checks the open project against the controller with a forced status report. On
        /// failure, the connection is set back to ConnTool in its own try block, so an error there
        /// does not hide the first one. Cancellations are not reported.
        /// </summary>
        private void Cmd_ProjectCheck_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                ProjectPrepareForProjectCheck(null, true);
                ProjectSynchronize(Project, ProjectCreateMethod.SyncExisting, ProjectCheckStatusReport.Force);
            }
            catch (System.Exception ex)
            {
                this.RunTryCatchBlock(() => SetConnectionState(SharedLibrary.ConnectionState.ConnTool));
                if (!ex.IsCancel())
                {
                    SharedLibrary.MPErrorReport.ReportError(this, SharedLibrary.Properties.Localizable.StrError, ex);
                }
            }
            e.Handled = true;
        }

        private void Cmd_ProjectCheck_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.Controller != null && this.Controller.IsSynchronized;
        }

        private void Cmd_ControllerConnect_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (this.Controller != null && !this.Controller.IsConnected);
        }

        /// <summary>
        /// Keeps trying to connect. The loop ends only when ConnectToController returns normally or
        /// throws an exception that IsCancel recognises. Any other exception starts another
        /// attempt.
        /// </summary>
        private void Cmd_ControllerConnect_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var retry = true;
            while (retry)
            {
                try
                {
                    ConnectToController();
                }
                catch (Exception ex)
                {
                    retry = !ex.IsCancel();
                    if (retry)
                    {
                        continue;
                    }
                }
                break;
            }
        }

        private void Cmd_ControllerConnectTo_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.Controller != null;
            e.ContinueRouting = false;
        }

        /// <summary>
        /// Lets the user pick connection settings and connect. An existing connection is broken
        /// only after the user confirms. If setting IsConnected to false throws, the command stops
        /// without a message. The settings editor is reopened after each non-cancel connection
        /// failure.
        /// </summary>
        private void Cmd_ControllerConnectTo_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var state = this.Controller.ConnectionState;

            if (state != SharedLibrary.ConnectionState.Disconnected)
            {
                if (SharedLibrary.MPMessageBox.Show(SharedLibrary.MPMessageBox.Outlook.OKCancel, this,
                            LocalResources.StringTable.StrBreakConnection,
                            string.Format(LocalResources.StringTable.AskBreakExistingConnectionX, this.Controller.ConnectionInfo),
                            Pelrorix.Windows.Controls.TaskDialogButton.OKCancel,
                            Pelrorix.Windows.Controls.TaskDialogResult.None, true) != Pelrorix.Windows.Controls.TaskDialogResult.OK)
                {
                    return;
                }
            }
            if (state == SharedLibrary.ConnectionState.Disconnected)
            {
                // With no current connection, the editor starts with a direct connection
                // preselected.
                state = SharedLibrary.ConnectionState.ConnDirect;
            }
            try
            {
                this.Controller.IsConnected = false;

            }
            catch (System.Exception)
            {
                return;
            }

            while (EditConnectionSettings(this.Controller, ref state, this))
            {
                // This relies on the order of the ConnectionState values: anything above
                // Disconnected is a state that can be connected directly.
                if (state > SharedLibrary.ConnectionState.Disconnected)
                {
                    try
                    {
                        this.SetConnectionState(state);
                    }
                    catch (Exception ex)
                    {
                        if (ex.IsCancel())
                        {
                            break;
                        }
                        continue;
                    }
                    break;
                }
                else
                {
                    // Reached when the chosen state is Disconnected or below. If the settings can
                    // create a comms port, nothing more is done. Otherwise the remote device tool
                    // is opened at its default gateway, with External telling it which kind.
                    if (this.Controller.ConnectionSettings!.CanCreateCommsPort)
                    {
                        break;
                    }
                    var remoteDeviceTool = this.OpenToolWindow("tool_RemoteDeviceTreeControl", true) as RemoteDeviceTreeControl;
                    if (remoteDeviceTool is null)
                    {
                        break;
                    }
                    remoteDeviceTool.OpenDefaultGateway(state == SharedLibrary.ConnectionState.External);
                    break;
                }
            }
        }
        private void Cmd_Terminal_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.Controller != null && this.Controller.ConnectionSettings != null && this.Controller.ConnectionSettings.CanCreateCommsPort;
        }

        /// <summary>
        /// The parameter is a channel number as a string. For "0", the controller is first
        /// connected directly if needed. For "3", the terminal opens only when the controller is in
        /// channel mode. A null, non-string or non-numeric parameter does nothing. A negative
        /// number meets neither check and goes straight to ShowTerminalWindow.
        /// </summary>
        private void Cmd_Terminal_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            this.RunTryCatchBlock(() =>
            {
                var iChannel = 0;
                if (e.Parameter is null)
                {
                    return;
                }
                if (e.Parameter is not string param || !int.TryParse(param, out iChannel))
                {
                    return;
                }
                if (this.Controller is null)
                {
                    return;
                }

                if (iChannel == 0 && !this.Controller.IsConnected)
                {
                    SetConnectionState(SharedLibrary.ConnectionState.ConnDirect);
                }
                if (iChannel > 0 && !this.Controller.IsInChannelMode)
                {
                    return;
                }

                ShowTerminalWindow(iChannel);
            });
            e.Handled = true;
        }

        private void Cmd_ToolsConfiguration_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            this.RunTryCatchBlock(() =>
            {
                ShowToolsConfigurationWindow();
            });
        }

        /// <summary>
        /// The tools (functionalities) configuration window is not part of this build, and the
        /// functionalities manager keeps its configuration tool disabled (EnableFM is false).
        /// </summary>
        private void ShowToolsConfigurationWindow()
        {
            throw new NotSupportedException("Tools configuration : the functionalities configuration tool is disabled and its window is not part of this build");
        }

        private void Cmd_WatchVariable_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled when the connection state is not below ConnTool, by enum order.
            e.CanExecute = (this.Controller != null) && (!(this.Controller.ConnectionState < SharedLibrary.ConnectionState.ConnTool));
        }
        /// <summary>
        /// Opens one of four watch windows. The parameter "2", "3" or "4" selects the numbered
        /// window. Null, blank, non-numeric or any other number, such as "7", opens the default
        /// one. r is set back to 1 because TryParse writes 0 on failure.
        /// </summary>
        private void Cmd_WatchVariable_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            this.RunTryCatchBlock(() =>
            {
                var s = (e.Parameter is not null) ? e.Parameter.ToString() : string.Empty;
                var r = 1;
                if (string.IsNullOrWhiteSpace(s) || !int.TryParse(s, out r))
                {
                    r = 1;
                }
                string tool = "tool_WatchVariablesControl";
                switch (r)
                {
                    case 2:
                        tool = "tool_WatchVariablesControl_2";
                        break;
                    case 3:
                        tool = "tool_WatchVariablesControl_3";
                        break;
                    case 4:
                        tool = "tool_WatchVariablesControl_4";
                        break;
                }
                OpenToolWindow(tool, true);

            });
            e.Handled = true;
        }

        /// <summary>
        /// The parameter is a FrameworkElement whose Tag holds the ToolFactory. An open tool is
        /// hidden, a hidden one is shown, and a tool without a container is opened.
        /// </summary>
        public void Cmd_ShowHideTool_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            this.RunTryCatchBlock(() =>
            {
                var fe = e.Parameter as FrameworkElement;
                var tf = fe!.Tag as SharedLibrary.ToolFactory;

                var toolName = tf!.CreateToolName();
                var toolContainer = this.GetToolContainer(toolName);
                if (toolContainer is not null)
                {
                    if (toolContainer.IsHidden)
                    {
                        toolContainer.Show(true);
                    }
                    else
                    {
                        toolContainer.Hide(true);
                    }
                    return;
                }
                this.OpenToolWindow(toolName, true);
            }); // RunTryCatchBlock
        } // Cmd_ShowHideTool_Execute

        /// <summary>
        /// Besides enabling the command when the connection state meets the tool's required state,
        /// this syncs the IsChecked state of the menu item or toggle button with whether the tool
        /// is open and visible. Each CanExecute requery updates the check mark.
        /// </summary>
        public void Cmd_ShowHideTool_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var fe = e.Parameter as FrameworkElement;
            e.ContinueRouting = false;
            var tf = fe?.Tag as SharedLibrary.ToolFactory;
            if (tf is null)
            {
                e.CanExecute = false;
                return;
            }

            var toolName = tf.CreateToolName();

            e.CanExecute = this.Controller != null && fe != null && tf != null && !(this.Controller.ConnectionState < tf.GetRequiredState(toolName));
            var toolContainer = this.GetToolContainer(toolName);
            var open = toolContainer is not null && (!toolContainer.IsHidden);
            if (fe is MenuItem)
            {
                (fe as MenuItem)!.IsChecked = open;
            }

            if (fe is System.Windows.Controls.Primitives.ToggleButton)
            {
                (fe as System.Windows.Controls.Primitives.ToggleButton)!.IsChecked = open;
            }
        }

        private void OpenFindReplace(Editor.FindReplaceWindow.MainMode mode)
        {
            this.RunTryCatchBlock(() =>
            {
                // The current selection is loaded before the mode is set, and only when the opened
                // window is a FindReplaceWindow.
                var win = this.OpenToolWindow(Editor.FindReplaceWindow.Factory, true) as Editor.FindReplaceWindow;
                if (win != null)
                {
                    FindAndReplaceManager.LoadCurrentSelection();
                    win.SetGUIMode(mode);
                }
            });
        }


        private void Cmd_OpenFind_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            this.OpenFindReplace(Editor.FindReplaceWindow.MainMode.QuickFind);
        }

        private void Cmd_OpenFind_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enablement is decided by the find manager. Routing stops here so the result is not
            // overridden higher up.
            FindAndReplaceManager.Cmd_Find_CanExecute(sender, e);
            e.ContinueRouting = false;
        }

        private void Cmd_OpenReplace_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            this.OpenFindReplace(Editor.FindReplaceWindow.MainMode.QuickReplace);
        }

        private void Cmd_OpenReplace_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            FindAndReplaceManager.Cmd_Find_CanExecute(sender, e);
            e.ContinueRouting = false;
        }

        private void Cmd_OpenFindInProject_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            this.OpenFindReplace(Editor.FindReplaceWindow.MainMode.FindInProject);
        }

        private void Cmd_OpenFindInProject_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Project-wide search needs a synchronised controller.
            e.CanExecute = this.Controller != null && this.Controller.IsSynchronized;
            e.ContinueRouting = false;
        }

        private void Cmd_OpenReplaceInProject_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            this.OpenFindReplace(Editor.FindReplaceWindow.MainMode.ReplaceInProject);
        }

        private void Cmd_OpenReplaceInProject_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.Controller != null && this.Controller.IsSynchronized;
            e.ContinueRouting = false;
        }

        /// <summary>
        /// Searches the whole project with the SearchParams in the parameter and shows the hits in
        /// the results tool. The search runs as a cancelable operation in the UI context and gets
        /// the operation object oc for progress and cancellation. The 200 is passed to
        /// ExecuteInUIContext as given. Nothing happens unless the controller is synchronised and
        /// the parameters are valid. A CancelableOperationException is caught and ignored, so a
        /// cancelled search ends quietly.
        /// </summary>
        private void Cmd_FindAllInProject_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            this.RunTryCatchBlock(() =>
            {
                try
                {
                    SharedLibrary.CancelableOperation.ExecuteInUIContext(oc =>
                    {
                        if (e.Parameter is SharedLibrary.SearchParams searchParams)
                        {
                            if (this.Controller.IsSynchronized && searchParams.IsValid)
                            {
                                var res = FindAndReplaceManager.FindAllInProject(searchParams, this.Project, oc!);
                                var win = this.OpenToolWindow(FindInProjectResultsControl.Factory, true) as FindInProjectResultsControl;
                                win!.SetSearchResults(res);
                            }
                        }
                    }, 200);

                }
                catch (SharedLibrary.CancelableOperationException)
                {
                }
            }); // RunTryCatchBlock
        }

        private void Cmd_FindAllInProject_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var r = e.Parameter as SharedLibrary.SearchParams;
            // The same checks as the Execute handler, so the command is enabled only when a search
            // would run.
            e.CanExecute = r is not null && this.Controller != null && this.Controller.IsSynchronized && r.IsValid;
            e.ContinueRouting = false;
        }
        #endregion

    }
}
