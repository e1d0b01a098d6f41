/*
 * Checks a project against the connected controller and moves the controller between disconnected,
 * direct, tool and sync modes. SetConnectionState runs a retry loop inside a cancelable UI
 * operation. The loop connects, sets channel mode and, in sync mode, compares the controller's
 * project name with the stored path and work history. It then loads, creates or synchronizes a
 * project. The guard methods ending in AndThrow abort a load by raising ProjectLoadException, and
 * cancelled dialogs raise OperationCanceledException. Most prompts are TaskDialogs owned by this
 * window, and the user's choice is read back from the action control placed in their content.
 */
using System.ComponentModel;
using System.Linq;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;
using System;
using System.Windows.Controls;
using System.IO;
using System.Collections.Generic;
using Process = System.Diagnostics.Process;
using System.Xml.Serialization;
using AvalonDock;
using AvalonDock.Controls;
using AvalonDock.Layout.Serialization;
using AvalonDock.Layout;
using Microsoft.Win32;
using Pelrorix.Windows.Controls;
using System.Runtime.CompilerServices;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Editing;
using System.Diagnostics.CodeAnalysis;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.MotionPerfect.ProjectCheck;


namespace Jalvador.MotionPerfect
{
    partial class MainWindow
    {
        /// <summary>
        /// Runs in two stages. First, any package whose SupportedProductIDs list lacks the
        /// controller's product ID rejects the whole project; a package with a null list passes.
        /// Second, only when the warning setting is on, a dialog is repeated until the project's
        /// ProductId matches the controller or the user picks ModifyProject. With the setting off,
        /// a product ID mismatch is accepted silently.
        /// </summary>
        private void ResolveControllerID(Project project)
        {
            foreach (ItemGroupPackage pkg in project.Groups.OfType<ItemGroupPackage>())
            {
                if (pkg.SupportedProductIDs != null)
                {
                    // One failing package is enough to throw; the remaining packages are not
                    // examined.
                    if (!pkg.SupportedProductIDs.Contains(Controller.ProductId))
                    {
                        // This package is not supported in this assembly version on this platform.
                        throw new ApplicationException(String.Format(StringTable.StrCannotLoad_0_DueTo_1_, project.FriendlyName, StringTable.StrProjectWasCreatedOnADifferentControllerType));
                    }
                }
            }
            if(Properties.Settings.Default.DisplayControllerTypeChangeWarning)
            {
                // Whenever a choice is neither ChangeProject nor ModifyProject, the same project
                // is re-tested, so the dialog comes back unless the action itself changed the
                // project's ProductId.
                while (Controller.ProductId != project.ProductId)
                {
                    TaskDialog taskDialog = new TaskDialog();
                    taskDialog.TaskDialogWindow.Title = StringTable.TitleResolveDifferences;
                    taskDialog.TaskDialogWindow.IsCloseButtonEnabled = true;
                    taskDialog.TaskDialogWindow.ShowInTaskbar = false;
                    taskDialog.TaskDialogWindow.Owner = this;
                    taskDialog.Header = StringTable.StrProjectWasCreatedOnADifferentControllerType;
                    MPMessageBox.SetOutlook(taskDialog, MPMessageBox.Outlook.Warning);
                    taskDialog.ParentWindowHandle = new System.Windows.Interop.WindowInteropHelper(this).Handle;
                    taskDialog.TaskDialogButton = TaskDialogButton.OK;
                    // The action control gets the dialog window, the controller and the project,
                    // and the user's decision is read back from its properties once Show returns.
                    ControllerTypeResolveAction action = new ControllerTypeResolveAction(taskDialog.TaskDialogWindow, Controller, project);
                    taskDialog.Content = action;
                    taskDialog.Show();
                    // The setting is saved before the dialog result is checked, so ticking the box
                    // takes effect even when the user then cancels.
                    if (action.DontShowThisWarningAgain)
                    {
                        Properties.Settings.Default.DisplayControllerTypeChangeWarning = false;
                        Properties.Settings.Default.Save();
                        Solution.PropagateSettingsChangesCrossDomains<Jalvador.MotionPerfect.Properties.Settings>();
                    }

                    // A null DialogResult, as when the window is closed with its close button, is
                    // treated the same as an explicit cancel.
                    if (!(taskDialog.TaskDialogWindow.DialogResult ?? false))
                    {
                        // User cancelled the operation.
                        throw new OperationCanceledException();
                    }
                    // After a new project is created, the loop condition is checked again against
                    // the new project.
                    if (action.UserChoice == ControllerTypeResolveAction.Action.ChangeProject)
                    {
                        // Create a default project
                        ProjectCreate(null);
                        // ProjectCreate replaces the window's Project. Reassigning the local
                        // variable makes the next test of the loop compare the new project's
                        // ProductId rather than the old one's.
                        project = Project;
                    }
                    else if (action.UserChoice == ControllerTypeResolveAction.Action.ModifyProject)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns false only when the user cancels. It returns true when the project has no
        /// SD-card items, the card is present, or the user chooses to continue without it. Retry
        /// refreshes the card state and loops back to the presence test.
        /// </summary>
        private bool CheckSDCardStorageItems(Project project)
        {
            // Only items whose Storage is sdcardStorage count. A project with none skips the loop
            // entirely.
            bool storageItemsOnSDCard = project.Items.Any(p => p.Storage == CommunicationsLibrary.ProgramStorage_t.sdcardStorage);
            while (storageItemsOnSDCard && !Controller.IsSDCardPresent)
            {
                TaskDialog taskDialog = new TaskDialog();
                taskDialog.TaskDialogWindow.Title = StringTable.TitleProjectCheck;
                taskDialog.TaskDialogWindow.IsCloseButtonEnabled = true;
                taskDialog.TaskDialogWindow.ShowInTaskbar = false;
                taskDialog.TaskDialogWindow.Owner = this;
                // Picks the header in three cases: SD cards not supported by the controller;
                // supported but reporting an error, with the error text filled in; or simply not
                // present.
                taskDialog.Header = Controller.StaticData.Memory.SupportsSDMemoryCard
                                        ? (Controller.HasSDCardError
                                               ? String.Format(StringTable.StrSDCardNotAccessible_0_,
                                                               Controller.SDCardError)
                                               : SharedLibrary.Properties.Localizable.StrSDCardNotPresent)
                                        : StringTable.
                                              StrSDCardNotSupported;
                ;
                MPMessageBox.SetOutlook(taskDialog, MPMessageBox.Outlook.Warning);
                taskDialog.ParentWindowHandle = new System.Windows.Interop.WindowInteropHelper(this).Handle;
                // The three custom buttons come back as TaskDialogResult values. The code below
                // treats RadioButton2 as Cancel and RadioButton1 as Continue, and any other
                // result, including Retry, falls through to the refresh.
                taskDialog.TaskDialogButton = TaskDialogButton.Custom;
                taskDialog.Button1Text = SharedLibrary.Properties.Localizable.StrRetry;
                taskDialog.Button2Text = SharedLibrary.Properties.Localizable.StrContinue;
                taskDialog.Button3Text = SharedLibrary.Properties.Localizable.StrCancel;
                taskDialog.Content = StringTable.StrProjectContainsItemsWithStorageOnSDCard;
                // The controller's SD card check is switched off just for the time the modal
                // dialog is open, and switched on again right after Show returns.
                Controller.EnableSDCardCheck = false;
                TaskDialogResult result = taskDialog.Show();
                Controller.EnableSDCardCheck = true;
                if (result == TaskDialogResult.RadioButton2)
                {
                    // User cancelled the operation.
                    return (false);
                }
                if (result == TaskDialogResult.RadioButton1)
                {
                    // User chose to continue without the SD card
                    break;
                }
                // Retry pressed.
                CancelableOperation.ExecuteInThread(oc =>
                                                        {
                                                            _controller.UpdateSDCardPresence(oc, true);
                                                            _controller.UpdateControllerProgramList(StorageMask.sdcardStorage);
                                                        }, new CommunicationsLibrary.
                                                                SimpleCommunicationsContext(), 200);
            }
            return (true);
        }

        /// <summary>
        /// The duplicate check runs before the path is stored. A rejected file therefore throws and
        /// leaves SolutionItem.ProjectPath unchanged. The project name is written to the controller
        /// only when savePathOnly is false, a controller exists and the application setting allows
        /// it.
        /// </summary>
        private void ProjectStorePathAndName(bool savePathOnly)
        {
            // When the stored path already equals the file name, the duplicate check is skipped,
            // so saving a project in place never trips it.
            if (SolutionItem.ProjectPath != Project.FileName)
            {
                // Project file name has changed, check for duplicates in case it is being moved to a project folder.
                CheckForDuplicateProjectAndThrow(Project.FileName);
            }

            SolutionItem.ProjectPath = Project.FileName;
            if (!savePathOnly && Controller != null && Properties.Settings.Default.SetProjectNameOnController)
            {
                // We would not change this if there was a problem because an exception would be thrown in the above operations.
                Controller.ProjectName = Project.FriendlyName;
            }
        }

        public void ConnectToController()
        {
            // Sync mode is chosen when a real project is open or a project path is remembered for
            // this solution item; otherwise the controller goes to direct Connected mode.
            SetConnectionState(Project.IsProject || !String.IsNullOrEmpty(SolutionItem.ProjectPath) ? ConnectionState.ConnSync : ConnectionState.Connected);
        }

        public void SetConnectionState(ConnectionState newState)
        {
            // The controller is read once, so the loop, the catch handling and the gateway step
            // after the using block all act on the same instance.
            Controller controller = Controller;

            using(Controller.CreateConnectionStateChangeSequenceHelper())
            {
                CancelableOperation.ExecuteInUIContext(oc =>
                {
                    CancelableOperation.Progress.LogMessage(StringTable.MsgChangingConnectionState);
                    // A fatal error takes the connection offline like a disconnection.
                    if (newState == ConnectionState.Disconnected || newState == ConnectionState.FatalError)
                    {
                        if (controller.ConnectionState != ConnectionState.Disconnected)
                        {
                            controller.IsConnected = false;
                        }
                    }
                    else
                    {
                        // In direct and tool mode the loop ends once setting IsConnected and
                        // IsInChannelMode brings ConnectionState to newState. The sync paths leave
                        // by an explicit break after loading, creating or synchronizing a project.
                        // Cancelling the operation also ends the loop.
                        while ((controller.ConnectionState != newState) && (!oc.Cancel))
                        {
                            // Lets the UI process pending work between attempts, so a repeated
                            // retry does not freeze the window.
                            CancelableOperation.UpdateUI();
                            try
                            {
                                // A connection type of ConnectionType.Type counts as having no
                                // settings. The catch block recognises this exception by its
                                // message and skips the failure prompt, going straight to editing
                                // the connection settings.
                                if (controller.ConnectionSettings.ConnectionType ==
                                    ConnectionType.Type)
                                {
                                    // This can only happen when a script has changed the connection string but has not called script command ConnectEx.
                                    throw new ApplicationException(StringTable.StrNoConnectionSettings);
                                }

                                controller.IsConnected = true;
                                // This relies on the enum order. Any state ordered at or after
                                // ConnTool puts the controller in channel mode, and states before
                                // it leave channel mode off.
                                controller.IsInChannelMode = (newState >= ConnectionState.ConnTool);
                                try
                                {
                                    // A failure to record the connection in work history is
                                    // swallowed, so a history file problem never blocks
                                    // connecting.
                                    WorkHistory.AddConnection(Controller.ConnectionSettings);
                                }
                                catch (Exception)
                                {
                                    // Error in saving work history file... just ignore.
                                }
                                // A locked controller cannot be synchronized. The target is
                                // lowered to tool mode with a warning, and the loop then waits for
                                // ConnTool instead.
                                if (controller.IsLocked && (newState == ConnectionState.ConnSync))
                                {
                                    Logger.LogMessage(LogMessageType.Warning, StringTable.StrCannotConnectInSyncModeWhenControllerIsLocked, LogMessageSystemInfo.None);
                                    newState = ConnectionState.ConnTool;
                                }
                                if (controller.IsInChannelMode)
                                {
                                    if (newState == ConnectionState.ConnSync)
                                    {
                                        // Switching State to Sync Mode
                                        String controllerProjectName = String.Empty;
                                        // Failing to read the name only logs a warning. The name
                                        // stays empty, which skips the mismatch prompt below.
                                        try
                                        {
                                            controllerProjectName = controller.ProjectName;
                                        }
                                        catch (Exception ex)
                                        {
                                            Logger.LogMessage(LogMessageType.Warning, ex.Message, ex, LogMessageSystemInfo.None);
                                        }
                                        if (!String.IsNullOrEmpty(controllerProjectName))
                                        {
                                            // A mismatch means either no project path is stored,
                                            // or the friendly name derived from the path differs
                                            // from the controller's name ignoring case. For
                                            // example, if FriendlyNameFromPath yields "Mixer" and
                                            // the controller reports "MIXER", Compare returns 0
                                            // and no prompt is shown.
                                            if (String.IsNullOrEmpty(SolutionItem.ProjectPath) ||
                                                (String.Compare(Project.FriendlyNameFromPath(SolutionItem.ProjectPath), controllerProjectName, true) !=
                                                 0))
                                            {
                                                // Two candidate lists are built from work history:
                                                // entries whose title equals the controller's
                                                // project name, and entries recorded for the same
                                                // connection description. Both comparisons ignore
                                                // case.
                                                IEnumerable<WorkHistoryEntry> nameMatch = WorkHistory.ProjectItems.Where(
                                                    i => String.Compare(i.Title, controllerProjectName, true) ==
                                                         0);
                                                IEnumerable<WorkHistoryEntry> pathMatch =
                                                    WorkHistory.ProjectItems.Where(
                                                        i => String.Compare(i.ConnectionDescription,
                                                                            controller.ConnectionSettings.
                                                                                Description, true) == 0);
                                                // The prompt appears only when at least one history
                                                // entry matches by name or by connection. Otherwise
                                                // the code falls through to the generic load, create
                                                // or sync handling.
                                                if (nameMatch != null && nameMatch.FirstOrDefault() != null ||
                                                    pathMatch != null && pathMatch.FirstOrDefault() != null)
                                                {
                                                    #region Offer solution to the user when better matches are found
                                                    // The current project doesnt match the controller name. If we know of the controller name... offer it as a possible match.
                                                    // If we know of a project path matching the connection... also offer it.
                                                    TaskDialog taskDialog = new TaskDialog();
                                                    MPMessageBox.SetOutlook(taskDialog, MPMessageBox.Outlook.Question);
                                                    taskDialog.TaskDialogWindow.IsCloseButtonEnabled = true;
                                                    taskDialog.Header =
                                                        String.IsNullOrEmpty(SolutionItem.ProjectPath)
                                                            ? StringTable.TitleNoProjectSelected
                                                            : StringTable.TitleProjectNameMismatch;
                                                    taskDialog.ParentWindowHandle =
                                                        new System.Windows.Interop.WindowInteropHelper(this).
                                                            Handle;
                                                    taskDialog.TaskDialogButton = TaskDialogButton.OK;
                                                    taskDialog.TaskDialogWindow.SizeToContent =
                                                        SizeToContent.WidthAndHeight;
                                                    taskDialog.MaxWidth = 800;
                                                    taskDialog.TaskDialogWindow.Owner = this;
                                                    // The action control receives both candidate lists,
                                                    // the current path and the controller's name. It
                                                    // reports which choice was made and which path was
                                                    // selected.
                                                    var action = new ProjectNameMismatchAction(taskDialog.TaskDialogWindow, this, nameMatch, pathMatch, SolutionItem.ProjectPath, controllerProjectName);
                                                    taskDialog.Content = action;
                                                    taskDialog.Show();
                                                    // Only proceed if the user pressed ok. If not throw
                                                    if (!(taskDialog.TaskDialogWindow.DialogResult ?? false))
                                                    {
                                                        // User cancelled the operation.
                                                        throw new OperationCanceledException();
                                                    }
                                                    // Choosing the controller's project loads the
                                                    // selected path with SyncExisting. Any other
                                                    // accepted choice forgets the stored path, and
                                                    // ProjectCreate is called with no method, so it asks
                                                    // the user how to obtain the project.
                                                    if (action.Action == ProjectNameMismatchAction.ActionType.UseControllerProject)
                                                    {
                                                        ProjectLoad(action.SelectedProjectPath, true, true, ProjectCreateMethod.SyncExisting);
                                                        break;
                                                    }
                                                    // Accepted the new project... set path to null and create new project.
                                                    SolutionItem.ProjectPath = null;
                                                    ProjectCreate(null);
                                                    break;
                                                    #endregion
                                                }
                                            }
                                        }
                                        // Reached when the names match, when no name was read, or
                                        // when work history held no candidate. It loads the
                                        // remembered path, creates a project if there is none, or
                                        // synchronizes the one already open.
                                        if (!Project.IsProject)
                                        {
                                            // No valid or matching project loaded... attempt loading or create...
                                            String targetProject = SolutionItem.ProjectPath;
                                            if (!String.IsNullOrEmpty(targetProject))
                                            {
                                                // There was a target defined... lets load that one.
                                                ProjectLoad(targetProject, true, true, ProjectCreateMethod.SyncExisting);
                                                break;
                                            }
                                            else
                                            {
                                                // There was no target defined... lets create a new one.
                                                ProjectCreate(null);
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            // Matching or valid project... lets sync
                                            ProjectSynchronize(Project, ProjectCreateMethod.SyncExisting, ProjectCheckStatusReport.UseAppSettings);
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        // Switching State to Tool Mode
                                        controller.IsSynchronized = false;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Under a script, errors are passed to the caller instead of
                                // raising dialogs.
                                if (SharedLibrary.MPSingletons.App.ScriptingContext != null)
                                {
                                    throw;
                                }
                                // Cancellations are rethrown unchanged, so a user cancel never
                                // turns into a failure prompt or a settings edit.
                                if (ex.IsCancel())
                                {
                                    throw;
                                }
                                // The failure prompt is skipped only when both the Type connection
                                // type and the exact "no connection settings" message are present.
                                // In that one case the code goes straight to the settings editor.
                                if ((controller.ConnectionSettings.ConnectionType !=
                                     ConnectionType.Type) ||
                                    (ex.Message != StringTable.StrNoConnectionSettings))
                                {
                                    Logger.LogMessage
                                        (LogMessageType.Error, StringTable.ErrModeTransitionFailed + "\n" + ex.Message,
                                         ex, LogMessageSystemInfo.None);
                                    {
                                        // EditSettings falls through to the settings editor below,
                                        // Retry starts the next loop pass, and every other choice
                                        // cancels the whole operation.
                                        switch (ConnectionFailedAction.PromptForConnectionFailure(
                                            String.Format(StringTable.ErrUnableToChangeToX,
                                                          Connection.GetStateUIName(newState)), ex.Message,
                                            controller.ConnectionSettings.Description))
                                        {
                                            case ConnectionFailedAction.ActionType.EditSettings:
                                                break;
                                            case ConnectionFailedAction.ActionType.Retry:
                                                continue;
                                            default:
                                                throw new OperationCanceledException();
                                        }
                                    }
                                }
                                // The editor can change the target state through the ref
                                // parameter. Returning false cancels the operation.
                                if (!EditConnectionSettings(controller, ref newState, this))
                                {
                                    throw new OperationCanceledException();
                                }
                                // Update the solution so we serialize the connection settings change... do this before the connection is made succesfully so they are even saved if it is not
                                Project.IsDirty = true;
                                // A Disconnected choice on a connection that can create a comms
                                // port cancels the state change. An External choice leaves the
                                // loop, and the gateway is opened after the using block.
                                if (newState == ConnectionState.Disconnected)
                                {
                                    if (controller.ConnectionSettings.CanCreateCommsPort)
                                    {
                                        // Cancel the target change if it is a COM port type
                                        throw new OperationCanceledException();
                                    }
                                }
                                else if (newState == ConnectionState.External)
                                {
                                    // No comms port (external link): the gateway is set up below
                                    break;
                                }
                            }
                        }
                    }
                }, 0);
            }

            // After we connect.. if we are close to the bootloader or in smartserve, bring that window up.
            if (controller.ConnectionSettings != null)
            {
                // Reached only when the operation above finishes without throwing. For connections
                // that cannot create a comms port, the remote device tree window is opened and
                // told to open the default gateway. The argument passed is true only when the
                // target state is External.
                if (!controller.ConnectionSettings.CanCreateCommsPort)
                {
                    CancelableOperation.ExecuteInUIContext(oc =>
                                                           {
                                                               var window =
                                                                   OpenToolWindow("tool_RemoteDeviceTreeControl", true)
                                                                   as RemoteDeviceTreeControl;
                                                               if (window != null)
                                                               {
                                                                   window.OpenDefaultGateway(newState ==
                                                                                             ConnectionState.External);
                                                               }
                                                           }, 500);
                }
            }
        }

        /// <summary>
        /// Maps a command string to a state: "Disconnect" gives Disconnected, "DirectMode" gives
        /// Connected, "ToolMode" gives ConnTool and "SyncMode" gives ConnSync. Any other string is
        /// ignored, and a request for the current state does nothing. For example, "ToolMode" while
        /// already in ConnTool returns without calling the overload.
        /// </summary>
        private void SetConnectionState(string stateAsString)
        {
            ConnectionState newState;

            switch (stateAsString)
            {
                case "Disconnect":
                    newState = ConnectionState.Disconnected;
                    break;
                case "DirectMode":
                    newState = ConnectionState.Connected;
                    break;
                case "ToolMode":
                    newState = ConnectionState.ConnTool;
                    break;
                case "SyncMode":
                    newState = ConnectionState.ConnSync;
                    break;
                default:
                    return;
            }

            if (Controller.ConnectionState == newState)
                return;

            SetConnectionState(newState);
        }



        /// <summary>
        /// With a null method, asks the user how to obtain the project and throws
        /// OperationCanceledException unless OK was pressed. The chosen or given method is then
        /// passed to ProjectLoad with a null path.
        /// </summary>
        public void ProjectCreate(ProjectCreateMethod? method)
        {
            ProjectCreateMethod methodType;

            if (method == null)
            {
                TaskDialog actionDialog = new TaskDialog();
                actionDialog.TaskDialogWindow.Title = StringTable.TitleControllerProject;
                actionDialog.TaskDialogWindow.IsCloseButtonEnabled = true;
                actionDialog.TaskDialogWindow.ShowInTaskbar = false;
                actionDialog.TaskDialogWindow.Owner = this;
                actionDialog.Header = StringTable.TitlePleaseChooseHowTheProjectForThatControllerShouldBeObtained;

                MPMessageBox.SetOutlook(actionDialog,MPMessageBox.Outlook.Question);
                actionDialog.ParentWindowHandle = new System.Windows.Interop.WindowInteropHelper(this).Handle;
                actionDialog.TaskDialogButton = TaskDialogButton.OKCancel;

                var action = new CreateProjectAction(actionDialog.TaskDialogWindow);
                actionDialog.Content = action;

                // Change owner so it pops in the right place
                actionDialog.TaskDialogWindow.Owner = this;

                actionDialog.Show();
                // The test is against true, so a null DialogResult from closing the window also
                // cancels.
                if (actionDialog.TaskDialogWindow.DialogResult != true)
                {   // Dialog was cancelled
                    throw new OperationCanceledException();
                }

                methodType = action.Method;
            }
            else
            {
                methodType = method.Value;
            }
            ProjectLoad(null, true, true, methodType);
        }

        /// <summary>
        /// Prompts only when a remote state on the controller carries one of the robot program
        /// descriptors. The message depends on whether the project is being loaded onto the
        /// controller or created new. The save command runs only when Show returns No, and no
        /// answer raises an exception, so the caller always continues.
        /// </summary>
        private void StoreRobotProject(ProjectCreateMethod createMethod)
        {
            if (Controller.RemoteStates.Any(rs => UserRobotProjectManager.RobotProgramDescriptors.Contains(rs.Descriptor)))
            {
                // One of the Robot programs are present
                if (MPMessageBox.Show(MPMessageBox.Outlook.Question, this, StringTable.TitleSaveRobotProject,
                                  (createMethod == ProjectCreateMethod.LoadOntoController) ?
                                      StringTable.StrSaveRobotProjectDetails_LoadProject : StringTable.StrSaveRobotProjectDetails_NewProject, 
                                      TaskDialogButton.YesNoCancel, TaskDialogResult.No, true) == TaskDialogResult.No)
                {
                    RobotProgramCommands.Cmd_SaveURP.Execute(null, null);
                }

            }
        }

        // Uses the controller loaded Path
        private void CheckForDuplicateProjectAndThrow(String projectFile)
        {
            // The file is compared with the controller's own project path, or with an empty string
            // when there is no controller. A duplicate found by the solution raises
            // ProjectLoadException with the "already in use" message.
            if (Solution.Instance.CheckDuplicateProject(projectFile, Controller != null? Controller.SolutionItem.ProjectPath
                                                                         : String.Empty))
            {
                throw new ProjectLoadException(StringTable.ErrProjectIsBeingUsedAlready);
            }
        }

        private void CheckForLoadedProjectAndThrow(String projectFile)
        {
            String controllerProjectFile = String.Empty;
            // Throws only when the file is loaded on a controller and is not the current project.
            // The message names the other controller's project file when one is reported.
            if (Project.IsProjectLoadedOnController(projectFile, out controllerProjectFile) && (!ProjectManager.IsCurrentProject(projectFile)))
            {
                if (String.IsNullOrEmpty(controllerProjectFile))
                {
                    throw new ProjectLoadException(StringTable.StrCanNotSyncWithThisProjectBecauseItIsCurrentlyLoadedOnAController);
                }
                else
                {
                    throw new ProjectLoadException(String.Format(StringTable.StrCanNotSyncWithThisProjectBecauseItIsCurrentlyLoadedOnAController_0_, controllerProjectFile));
                }
            }
        }

        private void LockProjectAndThrow(Project project)
        {
            try
            {
                // Any failure to lock is wrapped in a ProjectLoadException with the "loaded on a
                // controller" message, and the original exception is kept as the inner exception.
                project.LockProject(true);
            }
            catch (Exception ex)
            {
                throw new ProjectLoadException(StringTable.StrCanNotSyncWithThisProjectBecauseItIsCurrentlyLoadedOnAController, ex);
            }
        }

        /// <summary>
        /// Checks whether the connected controller reports a valid serial number
        /// </summary>
        /// <returns>True if a numeric serial number is available</returns>
        public bool HasValidSerialNumber()
        {
            // Gives false without reading the serial number unless the controller is connected in
            // channel mode.
            if (Controller.IsConnected && Controller.IsInChannelMode)
            {
                int serialNumber = -1;
                // For example, "12345" parses and gives true, while "", "A12" and "-1" all leave
                // -1 and give false.
                if (String.IsNullOrEmpty(Controller.SerialNumber) || !int.TryParse(Controller.SerialNumber, out serialNumber))
                {   // Serial number not available
                    serialNumber = -1;
                }
                return (serialNumber != -1);
            }
            return false;
        }

        private void CheckForEncryptedItemsNoSerialNumberAndThrow(Project project)
        {
            // A project with encrypted programs can be sent only to a controller that reports a
            // numeric serial number, so the project count is checked first.
            if ((project.GetEncryptedProgramCount() > 0) && (!HasValidSerialNumber()))
            {
                throw new ProjectLoadException(StringTable.StrLoadingEncryptedProjectToControllerWithNoSerialNumber);
            }
        }

        private void CheckForUnsupportedPackagesAndThrow(SharedLibrary.IProject project)
        {
            string support = String.Empty;
            // The validator's out string carries the explanation, which becomes the exception
            // message.
            if ((DefaultProjectValidator.ProjectContainsUnsupportedPackages(project, Controller, out support)))
            {
                throw new ProjectLoadException(support);
            }
        }

        private void CheckForDamagedPackagesAndThrow(SharedLibrary.IProject project)
        {
            // The callback throws, so the first damaged package reported ends the check, with that
            // package's display name in the message.
            DefaultProjectValidator.ProjectContainsDamagedPackages(project, pkg => { throw new ProjectLoadException(String.Format(StringTable.StrPackage_0_IsDamaged, pkg.DisplayName)); });
        }

        private Boolean CheckForEncryptedItemsOnController(SharedLibrary.IController controller)
        {
            // Returns true at once when no remote state has an encrypted type. Otherwise the
            // result is the user's answer, where Yes is the default and means go on.
            if (controller.RemoteStates.FirstOrDefault(rs => rs.Type.IsEncrypted()) != null)
            {
                // FindResource throws if the brush is not found. If the resource is not a
                // SolidColorBrush, the "as" cast leaves the second line's Foreground null.
                Object warningColor = FindResource("JalvadorErrorBrush");
                StackPanel sp = new StackPanel();
                sp.Children.Add(new TextBlock() { Text = StringTable.StrTheResultProjectWillNotBeLoadedOnOtherControllers, Margin = new Thickness(0, 0, 0, 6), TextWrapping = TextWrapping.Wrap });
                sp.Children.Add(new TextBlock() { Text = StringTable.StrTheProjectWillNotFunctionOnAnotherMC, Margin = new Thickness(0, 0, 0, 6), Foreground = warningColor as System.Windows.Media.SolidColorBrush, TextWrapping = TextWrapping.Wrap });
                return MPMessageBox.Show(MPMessageBox.Outlook.Question, this, StringTable.TitleThereAreEncryptedProgramsOnTheController, sp,
                                  TaskDialogButton.YesNo, TaskDialogResult.Yes, true) == TaskDialogResult.Yes;
            }
            return true;
        }

    }
}
