/*
 * Defines the routed commands for robot programs and robot projects on a connected controller, and
 * binds them to every Window through class command bindings in the static constructor. Each
 * command pairs a CanExecute handler that checks the controller held by MainWindow.Instance
 * (online, synchronized or in channel mode) with an Execute handler that acts on that same main
 * window. Compile-all and delete-all walk the controller's remote states, optionally filtered by a
 * descriptor list passed as the command parameter. Load, save and rename go through the
 * controller's project manager and the shared folder and rename dialogs, and delete and rename
 * finish by saving the project file.
 */
using Aga.Controls.Tree;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.UI;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Commands pertaining to robot programs and robot projects.
    /// </summary>
    public static class RobotProgramCommands
    {
        /// <summary>
        /// Only this command gets a display text and a name; the other commands are created without
        /// them.
        /// </summary>
        public static RoutedUICommand Cmd_ProgramsCompileAll = new RoutedUICommand(StringTable.mhCompileAllRobotPrograms, nameof(Cmd_ProgramsCompileAll), typeof(RobotProgramCommands));
        public static RoutedUICommand Cmd_ProgramsDeleteAll = new RoutedUICommand();
        public static RoutedUICommand Cmd_LoadURP = new RoutedUICommand();
        public static RoutedUICommand Cmd_SaveURP = new RoutedUICommand();
        public static readonly RoutedUICommand Cmd_RenameURP = new RoutedUICommand();
        /// <summary>
        /// Registering on typeof(Window) lets the commands be raised from any window, while the
        /// handlers work on MainWindow.Instance.
        /// </summary>
        static RobotProgramCommands()
        {
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(Cmd_ProgramsCompileAll, Cmd_ProgramsCompileAll_Execute, Cmd_ProgramsCompileAll_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(Cmd_ProgramsDeleteAll, Cmd_ProgramsDeleteAll_Execute, Cmd_ProgramsDeleteAll_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(Cmd_LoadURP, Cmd_LoadURP_Execute, Cmd_LoadURP_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(Cmd_SaveURP, Cmd_SaveURP_Execute, Cmd_SaveURP_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(Cmd_RenameURP, Cmd_RenameURP_Execute, Cmd_RenameURP_CanExecute));
        }

        /// <summary>
        /// Enabled only when a controller is present and reports itself synchronized.
        /// </summary>
        private static void Cmd_CanExecute_IfInSyncMode(object sender, CanExecuteRoutedEventArgs e)
            => e.CanExecute = (MainWindow.Instance?.Controller is Controller c) && c.IsSynchronized;

        #region Compile All RobotPrograms

        /// <summary>
        /// Enabled when the controller is at least Online and holds at least one remote state of an
        /// executable type.
        /// </summary>
        private static void Cmd_ProgramsCompileAll_CanExecute(object sender, CanExecuteRoutedEventArgs e)
            => e.CanExecute = ((MainWindow.Instance?.Controller is Controller c) && (c.ConnectionState >= ConnectionState.Online)
                   && (c.RemoteStates.Count(pr => pr.Type.IsExecutableType()) > 0));

        /// <summary>
        /// If the command parameter is a descriptor sequence, only matching remote states are
        /// compiled; any other parameter or none compiles every runnable state. A compile counts as
        /// failed whether Compile returns false or throws. The tally is then turned into an
        /// exception so the shared catch shows it: for example, 5 runnable states with 2 failures
        /// produce a warning built from 2 and 5.
        /// </summary>
        private static void Cmd_ProgramsCompileAll_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            MainWindow mw = MainWindow.Instance;
            var descriptors = e.Parameter as System.Collections.Generic.IEnumerable<IProjectItemDescriptor>;
            try
            {
                int failed = 0, tried = 0;
                CancelableOperation.ExecuteInUIContext(oc =>
                {
                    foreach (RemoteStateBase rs in mw.Controller.RemoteStates)
                    {
                        CancelableOperation.UpdateUI();
                        if (descriptors == null || descriptors.Contains(rs.Descriptor))
                            if (rs is IRunnableItem r)
                            {
                                // tried counts only runnable states that pass the filter, so it is
                                // the total reported in the failure message.
                                tried++;
                                try
                                {
                                    if (!r.Compile())
                                        failed++;
                                }
                                catch (Exception ex)
                                {
                                    // An exception from one program is logged and counted, so the
                                    // loop continues with the remaining programs.
                                    failed++;
                                    Logger.LogMessage(LogMessageType.Error, ex.Message, ex, LogMessageSystemInfo.AllNonSensitive);
                                }
                            }
                    }
                }, 200);
                // Throwing here reuses the general catch below to show the summary as a warning
                // dialog.
                if (failed > 0)
                    throw new ApplicationException(string.Format(Jalvador.SharedLibrary.Properties.Localizable.Str_0_OutOf_1_ProgramsFailedToCompile, failed, tried));
            }

            // No need to display anything when the user cancels
            catch (CancelableOperationException)
            { }

            // Display any unknown exceptions
            catch (Exception ex)
            {
                MPMessageBox.Show(MPMessageBox.Outlook.Warning, mw, Jalvador.SharedLibrary.Properties.Localizable.TitleCompilationFailed, ex.Message);
            }
        }

        #endregion Compile All RobotPrograms

        #region Deletes (All of all) RobotPrograms off a Controller

        /// <summary>
        /// Enabled only when the controller has remote states and the parameter is a descriptor
        /// sequence naming at least one of them; without that parameter the command stays disabled.
        /// </summary>
        private static void Cmd_ProgramsDeleteAll_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var descriptors = e.Parameter as System.Collections.Generic.IEnumerable<IProjectItemDescriptor>;
            Controller c = MainWindow.Instance?.Controller;
            if ((c == null) || (c.RemoteStates.Count() == 0))
            {
                e.CanExecute = false;
                return;
            }
            if ((c != null) && descriptors != null)
            {
                bool found = false;
                foreach (RemoteStateBase rs in c.RemoteStates)
                {
                    if (descriptors.Contains(rs.Descriptor))
                    {
                        found = true;
                        break;
                    }
                }
                e.CanExecute = found;
            }
            else
                e.CanExecute = false;
        }

        /// <summary>
        /// Asks for confirmation with No as the default and lets the main window stop running
        /// programs and motions. It then removes the selected states in a cancelable background
        /// operation.
        /// </summary>
        private static void Cmd_ProgramsDeleteAll_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            MainWindow mw = MainWindow.Instance;
            var c = mw?.Controller;
            var descriptors = e.Parameter as System.Collections.Generic.IEnumerable<IProjectItemDescriptor>;
            string title = StringTable.TitleDeleteAllRobotPrograms;
            string text = StringTable.StrDoYouReallyWantToDeleteAllTheRobotProgramsOnTheController;

            if ((mw != null) && (MPMessageBox.Show(MPMessageBox.Outlook.Warning, mw, title, text,
               Pelrorix.Windows.Controls.TaskDialogButton.YesNo, Pelrorix.Windows.Controls.TaskDialogResult.No) == Pelrorix.Windows.Controls.TaskDialogResult.Yes))
            {
                try
                {
                    if (!mw.ConfirmStopRunningProgramsAndMotions(StringTable.TitleDeleteAllRobotPrograms))
                        return;
                    CancelableOperation.ExecuteInThread(oc =>
                    {
                        // Before making connection be sure any running programs are halted
                        if (c.HasProgramsRunning)
                            c.HaltRunningPrograms(true);

                        // The helper is created with a flag that is true when any remote state is
                        // of an HMI type.
                        using (c.CreateFileTransferHelper(c.RemoteStates.Any(s => s.Type.IsHMIType())))
                        {
                            // mask ORs together the storage mask of each selected state, so
                            // BeginTransfer is given every storage involved; two states in
                            // different storages give a mask that includes both.
                            StorageMask mask = StorageMask.None;
                            List<RemoteStateBase> remoteStatesToBeRemoved = new List<RemoteStateBase>();
                            // Without a descriptor list, every state whose descriptor is not a
                            // project-item type is selected; with a list, only states whose
                            // descriptor appears in it are selected. The loop runs over a copy of
                            // RemoteStates and only records selections, and removal happens
                            // afterwards.
                            foreach (RemoteStateBase rs in c.RemoteStates.ToList())
                                if (((descriptors == null) && !rs.Descriptor.IsProjectItemType())
                                    || ((descriptors != null) && descriptors.Contains(rs.Descriptor)))
                                {
                                    remoteStatesToBeRemoved.Add(rs);
                                    mask |= Controller.GetStorageMask(rs.Storage);
                                }
                            using (c.BeginTransfer(null, true, mask))
                            {
                                // Removal and the following project save happen only in channel
                                // mode; otherwise the transfer scope ends without removing
                                // anything.
                                if (c.IsInChannelMode)
                                {
                                    CancelableOperation.Progress.LogMessage(StringTable.MsgRemovingAllRobotPrograms);
                                    // When a real project is open, the project items whose
                                    // RemoteState is the same object as a selected state are
                                    // removed inside the DefferPurgeGroups scope, and states with
                                    // no such item are skipped. Without a project, the states are
                                    // removed from the controller directly.
                                    if (mw.Project is IProject urp && urp.IsProject)
                                    {
                                        using (urp.DefferPurgeGroups(true))
                                        {
                                            foreach (RemoteStateBase rs in remoteStatesToBeRemoved)
                                            {
                                                IProjectItem projectItem = urp.Items.FirstOrDefault(p => ReferenceEquals(p.RemoteState, rs));
                                                if (projectItem != null)
                                                    urp.RemoveItem(projectItem, true);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        foreach (RemoteStateBase rs in remoteStatesToBeRemoved)
                                            c.RemoveItem(rs);
                                    }
                                    // The controller's project name is cleared and only the
                                    // project file component is saved.
                                    c.RobotProjectName = string.Empty;
                                    mw.ProjectSave(mw.Project, ProjectComponent.ProjectFile, false, true);
                                }
                            }
                        }
                    }, new SimpleCommunicationsContext(), 500);
                }
                catch (Exception ex)
                {
                    // On any failure the error is logged and the controller's program list is
                    // re-read; if that refresh fails too, the failure is only logged as a warning.
                    Logger.LogMessage(LogMessageType.Error, ex.Message, ex, LogMessageSystemInfo.AllNonSensitive);
                    try { c.UpdateControllerProgramList(); }
                    catch (Exception exc) { Logger.LogMessage(LogMessageType.Warning, exc.Message, exc, LogMessageSystemInfo.AllNonSensitive); }
                }
            }
        }

        #endregion Deletes (All of all) RobotPrograms off a Controller

        #region Load Robot Project

        /// <summary>
        /// Shows the project folder dialog with the desktop-layout and tool-settings options
        /// hidden. Returns null unless the dialog closes with true; otherwise it packs the chosen
        /// path, cleanup mode and load flags into a descriptor.
        /// </summary>
        private static ProjectFolderBrowserDescriptor ProjectSelectFolder(FrameworkElement sender, IMainWindow mw, IProjectManager projectManager, ProjectFolderBrowserDialog.Mode mode, string initialProjectPath, bool forceInitialPath, string defaultName, System.ComponentModel.CancelEventHandler checkIfOKToProceed, EventHandler<ProjectValidationEventArgs> validator)
        {
            ProjectFolderBrowserDialog dlg = new ProjectFolderBrowserDialog(projectManager, mode, initialProjectPath, forceInitialPath, defaultName, validator);
            dlg.DisplayLoadDesktop = false;
            dlg.DisplayLoadToolSettings = false;
            if (checkIfOKToProceed != null)
                dlg.CheckIfOKToProceed += checkIfOKToProceed;
            dlg.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            if (mw.ShowChildDialog(sender, dlg, true, Jalvador.Themes.WindowLocation.CenteredOnParent) != true)
                return null;
            return new ProjectFolderBrowserDescriptor(mode, dlg.ProjectPath, dlg.ProjectFolderCleanupMode, dlg.LoadDesktopLayout, dlg.LoadToolSettings);
        }

        /// <summary>
        /// Load, save and rename are enabled only while the controller is in channel mode.
        /// </summary>
        private static void Cmd_LoadURP_CanExecute(object sender, CanExecuteRoutedEventArgs e)
            => e.CanExecute = (MainWindow.Instance?.Controller is Controller c) && c.IsInChannelMode;

        /// <summary>
        /// After a folder is chosen, if any robot-program state on the controller is running, the
        /// user must answer OK to continue; any other answer aborts before LoadProject. Errors
        /// anywhere in the block are handled by RunTryCatchBlock.
        /// </summary>
        private static void Cmd_LoadURP_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            MainWindow mw = MainWindow.Instance;
            var c = mw?.Controller;
            if ((mw != null) && (c != null) && (c.IsInChannelMode))
            {
                mw.RunTryCatchBlock(() =>
                {
                    ProjectFolderBrowserDescriptor d = ProjectSelectFolder(sender as FrameworkElement, mw, c.URPManager,
                        ProjectFolderBrowserDialog.Mode.LoadProject, string.Empty, false, string.Empty, null, c.URPManager.CreateValidator());
                    if (d != null)
                    {
                        bool ProgramsRunning = false;
                        foreach (RemoteStateBase rs in c.RemoteStates)
                        {
                            // Only states whose descriptor is one of the robot program descriptors
                            // are checked, and the first running one ends the search.
                            if (UserRobotProjectManager.RobotProgramDescriptors.Contains(rs.Descriptor))
                            {
                                if (rs is IRunnableItem r && r.IsRunning)
                                {
                                    ProgramsRunning = true;
                                    break;
                                }
                            }
                        }
                        if (ProgramsRunning)
                        {
                            if (MPMessageBox.Show(MPMessageBox.Outlook.Question, mw, StringTable.TitleLoadProject, string.Format(StringTable.AskStopRunningProgramsOnControllerX, c.ConnectionInfo), Pelrorix.Windows.Controls.TaskDialogButton.OKCancel, Pelrorix.Windows.Controls.TaskDialogResult.None) != Pelrorix.Windows.Controls.TaskDialogResult.OK)
                                return;
                        }
                        c.URPManager.LoadProject(d.ProjectFile, mw);
                    }
                });
            }
        }

        #endregion Load Robot Project

        #region Save Robot Project

        private static void Cmd_SaveURP_CanExecute(object sender, CanExecuteRoutedEventArgs e)
            => e.CanExecute = (MainWindow.Instance?.Controller is Controller c) && c.IsInChannelMode;

        /// <summary>
        /// Proposes a save location and lets the user pick one. It then builds a fresh project from
        /// the controller, saves all components to the chosen file and shows a message with a link
        /// to it.
        /// </summary>
        private static void Cmd_SaveURP_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            MainWindow mw = MainWindow.Instance;
            var c = mw?.Controller;
            if ((mw != null) && (c != null) && (c.IsInChannelMode))
            {
                mw.RunTryCatchBlock(() =>
                {
                    string projFilePath = string.Empty;
                    bool addSuffix = false;
                    string controllerProjectName = c.RobotProjectName;
                    var projectWorkHistory = c.URPManager.RecentProjects.FirstOrDefault();
                    // When there is both a recent project and a controller project name, the
                    // proposal moves to a sibling folder named after the controller project, and
                    // the dialog is told to force that path. For example, if FolderFromFile
                    // returns Work/Old and the controller name is Cell, the proposal is
                    // Work/Cell/Cell plus the current format extension.
                    if ((projectWorkHistory != null) && (!string.IsNullOrEmpty(controllerProjectName)))
                    {
                        projFilePath = Project.FolderFromFile(projectWorkHistory.Path);
                        if (!string.IsNullOrEmpty(projFilePath))
                        {
                            // The path returned from 'FolderFromFile' is one level lower then path required, if the name comming back from the controller is different then the project currently on disc then we must add an extra folder to create.
                            projFilePath = Directory.GetParent(projFilePath).FullName;
                            projFilePath = Path.Combine(projFilePath, controllerProjectName);
                            projFilePath = Path.Combine(projFilePath, $"{controllerProjectName}{c.URPManager.CurrentFormatFileExtension}");
                            addSuffix = true;
                        }
                        else
                            projFilePath = string.Empty;
                    }
                    else
                        projFilePath = projectWorkHistory != null ? projectWorkHistory.Path : string.Empty;
                    ProjectFolderBrowserDescriptor d = ProjectSelectFolder(sender as FrameworkElement, mw, c.URPManager,
                        ProjectFolderBrowserDialog.Mode.SaveProject, projFilePath, addSuffix, controllerProjectName, null, c.URPManager.CreateValidator());
                    if (d != null)
                    {
                        // A new project is created and synchronized from the controller instead of
                        // saving the project that is currently open.
                        IProject urp = c.URPManager.CreateProject();
                        c.URPManager.SynchronizeProject(urp, mw);
                        // Always save all components to a project file saved to disc
                        c.URPManager.SaveProjectAs(urp, d.ProjectFile, ProjectComponent.All, d.ProjectFolderCleanupMode, false, true);
                        System.Windows.Documents.Hyperlink hyperlink = new System.Windows.Documents.Hyperlink(new System.Windows.Documents.Run(d.ProjectFile)) { NavigateUri = new System.Uri(d.ProjectFile, System.UriKind.Absolute) };
                        hyperlink.Click += OnProjectLocationLinkClick;
                        TextBlock tb = new TextBlock();
                        tb.Inlines.Add(new System.Windows.Documents.Run(StringTable.StrRobotProjectSavedTo_));
                        tb.Inlines.Add(hyperlink);
                        MPMessageBox.Show(MPMessageBox.Outlook.Information, mw, StringTable.StrRobotProjectSaved, tb);
                    }
                });
            }
        }
        /// <summary>
        /// Opens the folder that holds the saved project file: a file URI is turned into its local
        /// path, and Process.Start is given that path's directory.
        /// </summary>
        private static void OnProjectLocationLinkClick(object sender, RoutedEventArgs e)
        {
            if (sender is System.Windows.Documents.Hyperlink hyperlink)
            {
                Uri navigateUri = hyperlink.NavigateUri;
                if (navigateUri != null)
                {
                    MainWindow.Instance.RunTryCatchBlock(() =>
                    {
                        System.Diagnostics.Process.Start(Path.GetDirectoryName(navigateUri.IsFile ? navigateUri.LocalPath : navigateUri.ToString()));
                    });
                }
            }
        }

        #endregion Save Robot Project

        #region Rename Controller Project

        private static void Cmd_RenameURP_CanExecute(object sender, CanExecuteRoutedEventArgs e)
            => e.CanExecute = (MainWindow.Instance?.Controller is Controller c) && c.IsInChannelMode;

        /// <summary>
        /// Renames the robot-programs group, using the open project only when the controller is
        /// synchronized, and then saves the project file.
        /// </summary>
        private static void Cmd_RenameURP_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            MainWindow mw = MainWindow.Instance;
            var c = mw?.Controller;
            if ((mw != null) && (c != null) && (c.IsInChannelMode))
            {
                ItemGroupRobotPrograms group = ItemGroupRobotPrograms.GetOrCreate(c.IsSynchronized ? mw.Project : null, c, null);
                if (group != null)
                {
                    mw.RunTryCatchBlock(() =>
                    {
                        // The rename box is placed over the header of the tree view item that
                        // raised the command.
                        FrameworkElement header = (e.OriginalSource as TreeViewItem).GetTreeViewItemPartHeader();
                        string initialName = group.DisplayName;
                        // The check accepts an empty or null name, treated as a cancel. Otherwise
                        // it accepts only names the project manager allows, and on rejection shows
                        // the manager's reason in a tooltip.
                        RenameDlg.CheckNameDelegate myCheckName = (dlg, name) =>
                        {
                            bool result = false;
                            if (!string.IsNullOrEmpty(name))
                            {
                                string whyBad = string.Empty;
                                if (c.URPManager.CanBeProjectName(name, out whyBad))
                                {
                                    result = true;  // it's OK.
                                }
                                else
                                {
                                    dlg.ShowNameProblemTooltip(whyBad);
                                    result = false;
                                }
                            }
                            else
                                result = true;  // Assume name is null (user cancel)
                            return result;
                        };

                        string newName = RenameDlg.ShowRenameDlg(header, initialName, myCheckName, mw);
                        group.Rename(newName);
                        mw.ProjectSave(mw.Project, ProjectComponent.ProjectFile, false, true);
                    });
                }
            }
        }

        #endregion Rename Controller Project
    }
}
