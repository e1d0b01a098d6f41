/*
 * Handles WPF routed commands: each CanExecute handler enables a command, and each Execute handler
 * performs it, for copying program items, stopping motion, managing project backups, exiting,
 * running autorun programs, reporting problems, opening release notes or web links, and switching
 * the controller connection state. Handlers take their context from e.Parameter (a Controller,
 * ProjectBackup, project item, item list or remote state) or from the MainWindow.Instance and
 * Solution.Instance singletons. Most Execute handlers do not recheck what CanExecute tested.
 * Backup restore relies on a strict order: save, back up, close, restore files, then reload onto
 * the controller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Aga.Controls.Tree;
using Pelrorix.Windows.Controls;
using Jalvador.CommunicationsLibrary;
using Jalvador.RemoteDeviceLib;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.UI;
using Jalvador.Themes;

using System.Text.RegularExpressions;
using System.Security.Policy;

namespace Jalvador.MotionPerfect
{
    public static partial class StaticCommands
    {
        /// <summary>
        /// Runs in one of two modes. With a Controller parameter it only opens a picker of copyable
        /// items. With any other parameter it copies a single item, either inside the project or
        /// directly on the controller. The outer catch discards every exception that escapes the
        /// inner handler.
        /// </summary>
        private static void Cmd_ProgramCopy_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                Controller controller = e.Parameter as Controller;
                if (controller != null)
                {
                    IMainWindow mainWindow = controller.MainWindow;
                    // The picker is given this same command, and its filter lambda decides which
                    // tree entries can be chosen.
                    ProgramSelectorWnd wnd = new ProgramSelectorWnd(LocalResources.StringTable.TitleCopyItem, LocalResources.StringTable.StrSelectItemToCopy, SharedLibrary.Themes.IconSet.ProgramCopy, LocalResources.StringTable.StrCopy, Commands.Cmd_ProgramCopy, mainWindow.Project,
                        SelectionMode.Single, (o, f) =>
                        {
                            IProjectItem item = f.Item as IProjectItem;
                            IController itemController = (item != null && item.Project != null) ? item.Project.Controller : null;
                            // An entry is accepted only when its project's controller is connected
                            // and synchronized, and the item is not encrypted, is not a collection
                            // type, and has user creation enabled.
                            f.Accepted = itemController != null && itemController.IsConnected && itemController.IsSynchronized && !item.IsItemEncrypted && !item.Descriptor.Capabilities.IsSet(ProjectItemTypeCapabilities.Collection) && item.Descriptor.IsCapabilityEnabled(ProjectItemTypeCapabilities.UserCanCreate);
                        });
                    mainWindow.ShowChildDialog(sender as FrameworkElement, wnd);
                }
                else
                {
                    // Declared outside the inner try so that the catch block can undo a partially
                    // added item.
                    IProjectItem newItem = null;
                    IProject project = null;
                    try
                    {
                        // The item is resolved in order from a single project item, then from the
                        // first element of a list, and finally from a controller remote state.
                        var item = ProjectItemFromParameter(e.Parameter);
                        IProjectItemRemoteState remoteState = null;
                        IProjectItemDescriptor descriptor = null;
                        if (item == null)
                        {
                            var items = e.Parameter as IList;
                            if (items != null && items.Count > 0)
                            {
                                item = items[0] as IProjectItem;
                            }
                        }
                        if (item == null)
                        {
                            remoteState = RemoteStateFromParameter(e.Parameter);
                            // A remote state whose type is not supported is cleared here, so the
                            // null check below ends the command quietly.
                            if (remoteState != null && remoteState.Type.IsSupportedType())
                            {
                                descriptor = remoteState.Descriptor;
                            }
                            else
                            {
                                remoteState = null;
                            }
                        }
                        else
                        {
                            remoteState = item.RemoteState;
                            descriptor = item.Descriptor;
                            // Copy of embedded items is not supported
                            if (remoteState.Storage != ProgramStorage_t.None)
                            {
                                // Returns silently, with no message to the user.
                                return;
                            }
                        }
                        // At this point a project item supplies both values. A controller-only
                        // entry supplies both only if its type is supported.
                        if (descriptor == null || remoteState == null)
                        {
                            return;
                        }
                        if (item != null)
                        {
                            project = item.Project;
                            // The controller is taken from the item's project, which replaces the
                            // Controller cast from the parameter, which was null on this branch.
                            controller = project.Controller as Controller;
                        }
                        else // Just loaded controller item
                        {
                            controller = remoteState.Controller as Controller;
                        }
                        var mw = MainWindow.Instance;
                        var sourceName = remoteState.DisplayName;
                        // Made nullable so SelectNewItemUI can set or change it by ref. The copy
                        // calls below read .Value and rely on it being set.
                        var programStorage = (ProgramStorage_t?)remoteState.Storage;
                        // A group to preselect is offered only when a source project item exists
                        // and its descriptor is a project item type. Controller-only copies pass
                        // null.
                        SelectItemGroupInfo groupToSelect = (descriptor.IsProjectItemType() && item != null) ? new SelectItemGroupInfo(true, item.Group) : null;

                        // Starts with the source descriptor. SelectNewItemUI can append the user's
                        // chosen target type, and that choice is read back from the last entry.
                        List<IItemDescriptorBase> descriptors = new List<IItemDescriptorBase>(new IItemDescriptorBase[] { descriptor });

                        // The dialog edits sourceName and programStorage in place, offering only
                        // the copy-to types registered for this descriptor. A false result means
                        // the user cancelled, so nothing is copied or saved.
                        if (!controller.MainWindow.SelectNewItemUI(((sender as TreeViewItem)?.GetTreeViewItemPartHeader()), LocalResources.StringTable.TitleCopyItem, ref sourceName, RegistryProjectItemDescriptors.GetCopyToDescriptors(descriptor), descriptors, ref programStorage, true, groupToSelect))
                            return;
                        if (item != null)
                        {
                            // If the last list entry is not a project item descriptor, the source
                            // descriptor is used. This makes an unchanged type take the plain
                            // CopyItem path.
                            IProjectItemDescriptor newDescriptorType = (descriptors.Count > 0 && descriptors[descriptors.Count - 1] is IProjectItemDescriptor) ? (IProjectItemDescriptor)descriptors[descriptors.Count - 1] : descriptor;
                            if (newDescriptorType == descriptor)
                            {
                                // Same type: the project copies the item under the new name and
                                // storage, into the preselected group.
                                newItem = project.CopyItem(item, sourceName, programStorage.Value, groupToSelect);
                            }
                            else if (newDescriptorType != null)
                            {
                                // The type changed: the source file is loaded as the new type,
                                // then added to the project, its content loaded, and OnAddedByUser
                                // raised with the Imported origin.
                                using (var newItemBase = newDescriptorType.LoadProjectItem(mw.Project, sourceName, programStorage, item.FileNameAndPath, out newItem))
                                {
                                    if (newItem != null)
                                    {
                                        project.AddItem(newItem, groupToSelect);
                                        newItem.LoadContent();
                                        (newItem as IItemBase)?.OnAddedByUser(sender as FrameworkElement, ItemOrigin.Imported);
                                    }
                                }
                                // Opens a transfer context covering internal storage only when the
                                // new item has no storage, and all storage otherwise. The item is
                                // then pushed with the Forced and User flags.
                                using (var context = controller.BeginTransfer(null, true, (newItem.Storage == ProgramStorage_t.None) ? StorageMask.internalStorage : StorageMask.all))
                                {
                                    TransferToControllerContext c = new TransferToControllerContext(TransferToControllerFlags.Forced | TransferToControllerFlags.User, null);
                                    if (!controller.TransferToController(newItem, c))
                                    {
                                        // A failed transfer is logged, using the context's error
                                        // text if there is one and otherwise a formatted "failed
                                        // to transfer" message with the item name. The command is
                                        // not aborted.
                                        Jalvador.SharedLibrary.Logger.LogMessage(LogMessageType.Error, c.error?.ErrorString ?? String.Format(Jalvador.SharedLibrary.Properties.Localizable.StrFailedToTransfer_0_ToController, ((INamedItem)newItem).ItemName));
                                    }
                                }
                            }
                        }
                        else
                        {
                            // With no project item, the copy is made on the controller itself and
                            // runs through CancelableOperation.ExecuteInThread with a fresh
                            // communications context. An empty string is passed as the last
                            // argument.
                            CancelableOperation.ExecuteInThread((oc) =>
                            {
                                controller.CopyItem(remoteState, sourceName, programStorage.Value, String.Empty);
                            }, new SimpleCommunicationsContext());
                        }
                        // Reached on both copy paths, so the project file is saved after every
                        // copy that was not cancelled.
                        mw.ProjectSave(mw.Project, ProjectComponent.ProjectFile);
                    }
                    catch (Exception ex)
                    {
                        // Removes the item added above so the project does not keep a half-created
                        // copy. The project is then resynchronised with the controller, with the
                        // exception passed in.
                        if (newItem != null)
                        {
                            project.RemoveItem(newItem, true);
                        }
                        controller.MainWindow.ResyncProject(ex);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Stop Motion Button
        /// </summary>
        private static void Cmd_MotionStop_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled only for a connected controller and only when the functionality manager
            // exposes "Controller.MotionStop". ContinueRouting is set to false so the query is not
            // routed further.
            Controller controller = e.Parameter as Controller;
            e.CanExecute = (controller != null && controller.IsConnected && App.Current.FunctionalitiesManager.IsAvailable("Controller.MotionStop"));
            e.ContinueRouting = false;
        }

        /// <summary>
        /// Asks the controller to halt its running programs. The warning box that follows states
        /// that this is not an emergency stop.
        /// </summary>
        private static void Cmd_MotionStop_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            Controller controller = e.Parameter as Controller;
            if (controller != null)
            {
                try
                {
                    controller.HaltRunningPrograms(true);
                }
                catch (ApplicationException exc)
                {
                    // Only ApplicationException is caught and logged. The warning is still shown
                    // afterwards; other exception types leave the handler before it.
                    Logger.LogMessage(LogMessageType.Error, exc.Message, exc);
                }
                MPMessageBox.Show(MPMessageBox.Outlook.Warning, MainWindow.Instance, LocalResources.StringTable.TitleSoftwareStopSequenceIssuedToController,
                    LocalResources.StringTable.StrWARNINGThisIsNOTAnEmergencyStop, true);
            }
        }

        private static void Cmd_ProjectBackupCreate_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled only while the main window holds an open project, meaning IsProject is true.
            var mw = MainWindow.Instance;
            var project = (mw == null) ? null : mw.Project;
            e.CanExecute = (project != null && project.IsProject);
            e.ContinueRouting = false;
        }

        private static void Cmd_ProjectBackupCreate_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var mw = MainWindow.Instance;
            var project = (mw == null) ? null : mw.Project;
            // Every project component is saved before the name prompt, so the backup captures the
            // current state even if the user then cancels.
            mw.ProjectSave(project, ProjectComponent.All, true, true);
            BackupCreate content = new BackupCreate();

            // The BackupCreate control is embedded in the question box. Only an OK result
            // continues.
            if (MPMessageBox.Show(MPMessageBox.Outlook.Question, mw, LocalResources.StringTable.StrCreateBackup, content, TaskDialogButton.OKCancel, TaskDialogResult.Ok, true) != TaskDialogResult.Ok)
                return;

            var name = (content.__BackupName).Text;
            // An empty or missing name falls back to the localized default user-backup name.
            name = String.IsNullOrEmpty(name) ? LocalResources.StringTable.StrUserBackup : name;
            project.CreateBackup(name, true, true);
        }

        private static void Cmd_ProjectBackupDelete_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled for any ProjectBackup parameter. Execute repeats the null check.
            ProjectBackup backup = e.Parameter as ProjectBackup;
            e.CanExecute = (backup != null);
            e.ContinueRouting = false;
        }

        private static void Cmd_ProjectBackupDelete_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                var backup = e.Parameter as ProjectBackup;
                // The backup is removed through its owning project. Any failure is shown in an
                // error report rather than propagated.
                if (backup != null)
                    backup.Project.RemoveBackup(backup, true);
            }
            catch (Exception ex)
            {
                MPErrorReport.ReportError(MainWindow.Instance, Jalvador.SharedLibrary.Properties.Localizable.StrError, ex);
            }
        }

        private static void Cmd_ProjectBackupDeleteAll_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var mw = MainWindow.Instance;
            var project = (mw == null) ? null : mw.Project;
            e.CanExecute = (project != null && project.IsProject);
            e.ContinueRouting = false;
        }

        private static void Cmd_ProjectBackupDeleteAll_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var mw = MainWindow.Instance;
            try
            {
                // The confirmation defaults to Cancel, and anything other than OK leaves all
                // backups in place.
                if (MPMessageBox.Show(MPMessageBox.Outlook.Warning, mw, LocalResources.StringTable.TitleDeleteBackup, LocalResources.StringTable.StrDeleteAllTheProjectBackups, TaskDialogButton.OKCancel, TaskDialogResult.Cancel, true) != TaskDialogResult.Ok)
                    return;
                // Removal runs as a cancelable operation in the UI context, logs a progress
                // message, and passes the operation context on to RemoveAllBackups.
                CancelableOperation.ExecuteInUIContext((oc) =>
                {
                    CancelableOperation.Progress.LogMessage(LocalResources.StringTable.StrRemovingBackups);
                    mw.Project.RemoveAllBackups(oc);
                }, 500);
            }
            catch (CancelableOperationException)
            {
            }
            catch (Exception ex)
            {
                // A user cancel raises CancelableOperationException, which the catch above
                // ignores. Only other failures reach this error report.
                MPErrorReport.ReportError(mw, Jalvador.SharedLibrary.Properties.Localizable.StrError, ex);
            }
        }

        private static void Cmd_ProjectBackupManage_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var mw = MainWindow.Instance;
            var project = (mw == null) ? null : mw.Project;
            e.CanExecute = (project != null && project.IsProject);
            e.ContinueRouting = false;
        }

        private static void Cmd_ProjectBackupManage_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // Opens the backup manager for the main window's project manager. MainWindow.Instance
            // is used without a null check, so this relies on CanExecute having found it.
            BackupManagerWindow wnd = new BackupManagerWindow(MainWindow.Instance.ProjectManager);
            MainWindow.Instance.ShowChildDialog(sender as FrameworkElement, wnd);
        }

        private static void Cmd_ProjectBackupRename_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            ProjectBackup backup = e.Parameter as ProjectBackup;
            e.CanExecute = (backup != null);
            e.ContinueRouting = false;
        }

        private static void Cmd_ProjectBackupRename_Execute(object sender, ExecutedRoutedEventArgs e)
        {

            ProjectBackup backup = e.Parameter as ProjectBackup;
            if (backup != null)
            {
                // The rename dialog is prefilled with the current backup name and centred on its
                // owner.
                var wnd = new RenameDlg();
                wnd.ItemName = backup.Name;
                wnd.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                var mw = MainWindow.Instance;
                if (mw != null)
                {
                    // A null or false dialog result counts as cancel, and the backup keeps its
                    // name.
                    if (mw.ShowChildDialog(sender as FrameworkElement, wnd).GetValueOrDefault())
                    {
                        backup.Rename(wnd.ItemName);
                    }
                }
            }
        }

        private static void Cmd_ProjectBackupLoad_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            ProjectBackup backup = e.Parameter as ProjectBackup;
            e.CanExecute = (backup != null);
            e.ContinueRouting = false;
        }

        private static void Cmd_ProjectBackupLoad_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // Delegates to the public restore method. A parameter that is not a ProjectBackup
            // becomes null there, and nothing happens.
            ProjectRestoreBackup(e.Parameter as ProjectBackup);
        }

        /// <summary>
        /// Publicly callable restore that asks for two confirmations. It then replaces the open
        /// project with the backup's content and reloads it onto the controller.
        /// </summary>
        public static void ProjectRestoreBackup(ProjectBackup backup)
        {
            if (backup != null)
            {
                var mw = MainWindow.Instance;
                if (mw != null)
                {
                    BackupRestoreWarning content = new BackupRestoreWarning();
                    // The first dialog embeds BackupRestoreWarning for the user's restore choices.
                    // Only OK continues.
                    if (MPMessageBox.Show(MPMessageBox.Outlook.Question, mw, Jalvador.MotionPerfect.LocalResources.StringTable.StrRestoreProjectFromBackup, content,
                        TaskDialogButton.OKCancel, TaskDialogResult.Cancel, true) != TaskDialogResult.Ok)
                        return;
                    // Called before the second dialog and before ProjectBackupSettings.Default is
                    // read below.
                    content.UpdateSettings();
                    // The second warning continues only on FilesOnly. Cancel or closing the box
                    // stops the restore before anything is saved or closed.
                    if (MPMessageBox.Show(MPMessageBox.Outlook.Warning, mw, Jalvador.MotionPerfect.LocalResources.StringTable.TitleEraseControllerContent, Jalvador.MotionPerfect.LocalResources.StringTable.StrWARNINGTheCurrentProjectOnTheControllerWillBeLost,
                        TaskDialogButton.CancelFilesOnly, TaskDialogResult.Cancel, true) != TaskDialogResult.FilesOnly)
                        return;
                    try
                    {
                        // A project with no file name is skipped silently, since there would be no
                        // path to restore into or reload from.
                        if (!String.IsNullOrEmpty(backup.Project.FileName))
                        {
                            var settings = Properties.ProjectBackupSettings.Default;
                            ProjectComponent components = ProjectComponent.All;
                            if (!settings.RestoreFromBackupDesktopLayout)
                                components ^= ProjectComponent.DesktopLayoutFile;
                            if (!settings.RestoreFromBackupItemsContents)
                                components ^= ProjectComponent.ItemsContent;
                            // Save current project
                            var backupProject = backup.Project;
                            // The path is read before ProjectClose and then used both to restore
                            // the files and to reload the project.
                            string filename = backupProject.FileName;
                            // The order matters: the live project is saved, a non-interactive
                            // "before restore" backup is taken, the project is closed, and only
                            // then are its files overwritten.
                            mw.ProjectSave(backupProject, ProjectComponent.All, true, true);
                            // Create backup
                            backupProject.CreateBackup(LocalResources.StringTable.StrBeforeBackupRestore, false, false);
                            // Close current project
                            mw.ProjectClose(false);
                            // Restore project
                            ProjectBackup.RestoreBackup(filename, backup.FolderName, components);
                            // Load project
                            mw.ProjectLoad(filename, false, true, ProjectCreateMethod.LoadOntoController);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Cancellations are not logged. Every failure, including a cancel, resets
                        // the backup's project.
                        if (!ex.IsCancel())
                        {
                            Jalvador.SharedLibrary.Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                        }
                        backup.Project.Reset();
                    }
                }
            }
        }

        private static void Cmd_AppExit_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Exit is always available. Execute delegates shutdown to the Solution singleton.
            e.CanExecute = true;
        }

        private static void Cmd_AppExit_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            Solution.Instance.ExitApp();
        }

        private static void Cmd_RunPowerupPrograms_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            Controller controller = e.Parameter as Controller;
            // Requires channel mode and the "Controller.RunAutorunPrograms" functionality. Unlike
            // most query handlers here, it leaves ContinueRouting unchanged.
            e.CanExecute = (controller != null && controller.IsInChannelMode && App.Current.FunctionalitiesManager.IsAvailable("Controller.RunAutorunPrograms"));
        }

        private static void Cmd_RunPowerupPrograms_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            Controller controller = e.Parameter as Controller;
            // Connection is checked here rather than in CanExecute. Any exception from RunAutorun
            // is logged, not shown.
            if (controller != null && controller.IsConnected)
            {
                try
                {
                    controller.RunAutorun();
                }
                catch (Exception exc)
                {
                    Logger.LogMessage(LogMessageType.Error, exc.Message, exc);
                }
            }
        }
        private static void Cmd_CANIOConfig_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            Controller controller = e.Parameter as Controller;
            // Requires a connected controller in channel mode. Execute repeats both checks.
            e.CanExecute = (controller != null && controller.IsConnected && controller.IsInChannelMode);
        }

        private static void Cmd_CANIOConfig_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            Controller controller = e.Parameter as Controller;
            if (controller != null && controller.IsConnected && controller.IsInChannelMode)
            {
                try
                {
                    MessageBox.Show(LocalResources.StringTable.StrComingSoon_, Jalvador.SharedLibrary.Properties.Localizable.StrNotImplemented);
                }
                catch (Exception exc)
                {
                    Logger.LogMessage(LogMessageType.Error, exc.Message, exc);
                }
            }
        }


        internal static void Cmd_ReportAppProblem_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        /// <summary>
        /// The string parameter selects one of three report presets. Any other value, or a value
        /// that is not a string, returns without showing a wizard.
        /// </summary>
        internal static void Cmd_ReportAppProblem_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            ReportProblemWizard.ReportOptions options = new ReportProblemWizard.ReportOptions();
            if (e.Parameter != null && e.Parameter is string)
            {
                switch (e.Parameter.ToString())
                {
                    case "HandledException":
                        // The handled-exception preset keeps the session log but excludes the
                        // application log and turns off the system info option.
                        options.Title = Jalvador.SharedLibrary.Properties.Localizable.StrMotionPerfectProblemReport;
                        options.AutoGenerated = Jalvador.SharedLibrary.Properties.Localizable.StrThisMailWasGeneratedByMotionPerfectReportSystem;
                        options.RecipientList = Jalvador.SharedLibrary.SharedLib_SettingsProxy.Default.UserProblemReportEmail; ;
                        options.IncludeAppLog = false;
                        options.IncludeSystemInfo = false;
                        options.EnableSystemInfo = false;
                        options.IncludeSessionLog = true;
                        break;
                    case "UserRequest":
                        // The user-request preset includes the application log, system info and
                        // session log. It leaves EnableSystemInfo at its default.
                        options.Title = Jalvador.SharedLibrary.Properties.Localizable.StrMotionPerfectProblemReport;
                        options.AutoGenerated = Jalvador.SharedLibrary.Properties.Localizable.StrThisMailWasGeneratedByMotionPerfectReportSystem;
                        options.RecipientList = Jalvador.SharedLibrary.SharedLib_SettingsProxy.Default.UserProblemReportEmail; ;
                        options.IncludeAppLog = true;
                        options.IncludeSystemInfo = true;
                        options.IncludeSessionLog = true;
                        break;
                    case "Crash":
                        // The crash preset uses the automatic report title and text and sends to
                        // ProblemReportEmail instead of UserProblemReportEmail.
                        options.Title = Jalvador.SharedLibrary.Properties.Localizable.StrMotionPerfectAutomaticErrorReport;
                        options.AutoGenerated = Jalvador.SharedLibrary.Properties.Localizable.StrThisMailWasGeneratedByMotionPerfectAutomaticReportSystem;
                        options.RecipientList = Jalvador.SharedLibrary.SharedLib_SettingsProxy.Default.ProblemReportEmail;
                        options.IncludeAppLog = true;
                        options.IncludeSystemInfo = false;
                        options.EnableSystemInfo = false;
                        options.IncludeSessionLog = true;
                        break;
                    default:
                        return;
                }
                // Whether controller and project files are offered is worked out when the wizard
                // opens, from the main window or, if there is none, from the solution items.
                options.EnableControllerFiles = CanGetControllerFiles();
                options.EnableProjectFiles = CanGetProjectFiles();
                var wizDlg = ReportProblemWizard.CreateReportWizard(options);
                // For crashes the wizard is modal, owned by the window that contains the sender
                // when one can be found, and it does not go through MainWindow.Instance. The other
                // presets open as child dialogs of the main window.
                if (e.Parameter.ToString() == "Crash")
                {
                    DependencyObject dependencyObject = sender as DependencyObject;
                    if (dependencyObject != null)
                    {
                        Window parentWindow = Window.GetWindow(dependencyObject);
                        wizDlg.Owner = parentWindow;
                    }
                    wizDlg.ShowDialog();
                }
                else
                {
                    MainWindow.Instance.ShowChildDialog(sender as FrameworkElement, wizDlg);
                }
            }
        }

        /// <summary>
        /// When a main window exists, only its project decides the result. The solution items are
        /// checked only when there is no main window, and any one open project is enough.
        /// </summary>
        private static bool CanGetProjectFiles()
        {
            if (MainWindow.Instance != null)
            {
                return MainWindow.Instance.Project != null && MainWindow.Instance.Project.IsProject;
            }
            if (Solution.Instance != null)
            {
                return Solution.Instance.Items.Any(item => item.Project_IsProject);
            }
            return false;
        }
        /// <summary>
        /// Uses the same lookup order as CanGetProjectFiles, but requires a controller that is
        /// connected and in channel mode.
        /// </summary>
        private static bool CanGetControllerFiles()
        {
            if (MainWindow.Instance != null)
            {
                return (MainWindow.Instance.Controller != null && MainWindow.Instance.Controller.IsConnected && MainWindow.Instance.Controller.IsInChannelMode);
            }
            if (Solution.Instance != null)
            {
                return Solution.Instance.Items.Any(item => item.Controller_IsConnected && item.Controller_IsInChannelMode);
            }
            return false;
        }

        private static void Cmd_ShowReleaseNotes_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private static void Cmd_ShowReleaseNotes_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // Marked handled before the null check, so the command is consumed even when there is
            // no main window.
            e.Handled = true;

            var mw = MainWindow.Instance;
            if (mw == null)
                return;

            // Opening the release notes tool window is wrapped in the main window's try/catch
            // helper.
            mw.RunTryCatchBlock(() =>
            {
                mw.OpenToolWindow(ReleaseNotesControl.Factory, true);
            });
        }

        private static void Cmd_OpenWeb_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled whenever a parameter is present. Execute passes its string form to
            // Process.Start.
            e.CanExecute = (e.Parameter != null);
        }
        private static void Cmd_OpenWeb_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                if (e.Parameter != null)
                    Process.Start(e.Parameter.ToString());
            }
            catch (Exception)
            {

            }
        }

        private static void Cmd_ChangeConnectionState_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled only when the main window's controller has connection settings that can
            // create a comms port.
            e.ContinueRouting = false;
            var mw = MainWindow.Instance;
            e.CanExecute = (mw != null && mw.Controller != null && mw.Controller.ConnectionSettings != null && mw.Controller.ConnectionSettings.CanCreateCommsPort);
        }

        private static void Cmd_ChangeConnectionState_SyncMode_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            var mw = MainWindow.Instance;
            if (mw == null)
                return;
            Controller controller = mw.Controller;
            if (controller == null)
                return;
            // Skipped when the controller is already in sync mode or a connection state change is
            // in progress, so that transitions do not overlap. The three handlers below repeat
            // this pattern for their own target states.
            if (controller.ConnectionState != ConnectionState.ConnSync && !controller.IsInConnectionStateChangeSequence)
            {
                mw.RunTryCatchBlock(() =>
                {
                    // Errors from the state change are handled by the main window's try/catch
                    // helper.
                    mw.SetConnectionState(ConnectionState.ConnSync);
                });
            }
        }

        private static void Cmd_ChangeConnectionState_ToolMode_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            var mw = MainWindow.Instance;
            if (mw == null)
                return;
            Controller controller = mw.Controller;
            if (controller == null)
                return;
            // Tool mode is requested only if the controller is not already in it and no state
            // change sequence is running.
            if (controller.ConnectionState != ConnectionState.ConnTool && !controller.IsInConnectionStateChangeSequence)
            {
                mw.RunTryCatchBlock(() =>
                {
                    mw.SetConnectionState(ConnectionState.ConnTool);
                });
            }
        }

        private static void Cmd_ChangeConnectionState_DirectMode_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            var mw = MainWindow.Instance;
            if (mw == null)
                return;
            Controller controller = mw.Controller;
            if (controller == null)
                return;
            // Direct mode is requested only if the controller is not already in it and no state
            // change sequence is running.
            if (controller.ConnectionState != ConnectionState.ConnDirect && !controller.IsInConnectionStateChangeSequence)
            {
                mw.RunTryCatchBlock(() =>
                {
                    mw.SetConnectionState(ConnectionState.ConnDirect);
                });
            }
        }

        private static void Cmd_ChangeConnectionState_Disconnected_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            var mw = MainWindow.Instance;
            if (mw == null)
                return;
            Controller controller = mw.Controller;
            if (controller == null)
                return;
            // Disconnecting is requested only from a connected state and only while no state
            // change sequence is running.
            if (controller.ConnectionState != ConnectionState.Disconnected && !controller.IsInConnectionStateChangeSequence)
            {
                mw.RunTryCatchBlock(() =>
                {
                    mw.SetConnectionState(ConnectionState.Disconnected);
                });
            }
        }
    }
}
