/*
 * Handles the main window's reaction to controller and window events: connection state
 * transitions, closing, reconnection, communication errors, program state, SD card changes and
 * directory corruption. Connection handlers come in pairs. OnControllerConnectionStateChanging
 * uploads pending items, saves and resets the project, and dismisses dialogs when the state drops.
 * OnControllerConnectionStateChanged then reloads tool-mode data and shows or closes the test
 * firmware warning. The _reconnectionCancelled flag is shared: the reconnect loop sets it on user
 * cancel, and OnControllerError reads and clears it to decide whether to restore the previous
 * state.
 */
using Pelrorix.Windows;
using Pelrorix.Windows.Controls;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using Jalvador;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.MotionPerfect.Properties;
using Jalvador.SharedLibrary;
using Jalvador.UI;
using Windows.Native;
using SettingsProxy = Jalvador.SharedLibrary.SharedLib_SettingsProxy;
using ProgramEntry = Jalvador.CommunicationsLibrary.ProgramProtocol.ProgramEntry;

namespace Jalvador.MotionPerfect
{
    partial class MainWindow
    {
        /// <summary>
        /// Passes the current Project to each descriptor registered in
        /// RegistryProjectItemDescriptors so it can react to synchronization.
        /// </summary>
        void NotifyProjectSynchronized()
        {
            foreach (IProjectItemDescriptor descriptor in RegistryProjectItemDescriptors.Descriptors)
            {
                descriptor.OnProjectSynchronized(Project);
            }
        }

        void NotifyDesktopLoaded()
        {
            // Raises DesktopLoaded with empty arguments, and only when at least one handler is
            // attached.
            if (DesktopLoaded != null)
                DesktopLoaded(this, EventArgs.Empty);
        }

        public event ControllerRemovedHandle ControllerRemoved;
        internal void RaiseControllerRemovedEvent()
        {
            // Copying to a local means the delegate being invoked is the one that was checked,
            // even if handlers change during the call.
            var tmp = ControllerRemoved;
            if (tmp != null)
            {
                // Handlers receive the current Controller. Clearing the event afterwards drops
                // every attached handler, so handlers must attach again for the next connection.
                tmp(Controller);

                // Raise this event only once per controller connection.
                ControllerRemoved = null;
            }
        }

        void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // _isClosing makes the handler run once. A second Closing event returns at once
            // without cancelling anything.
            if (_isClosing)
                return;
            _isClosing = true;
            // The full project is saved only while synchronized. A failed save is logged as a
            // warning and closing continues.
            if (Controller.ConnectionState == ConnectionState.ConnSync)
            {
                try
                {
                    ProjectSave(Project, ProjectComponent.All, true);
                }
                catch (Exception ex)
                {
                    Logger.LogMessage(LogMessageType.Warning, ex.Message, ex);
                }
            }
            // Turned off before the disconnect below, so solution items no longer raise needs-save
            // events during the teardown that follows.
            SolutionItem.RaiseItemNeedsSaveEvent = false;
            try
            {
                // Disconnecting runs through the connection state handlers in this file. Any error
                // is logged so the window still closes.
                SetConnectionState(ConnectionState.Disconnected);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogMessageType.Warning, ex.Message, ex);
            }
            //Main window will be closed
            WindowPosition.SaveWindowPositionToFile(this, GetWindowPositionPathName());
            // The window position is written to file first, then the main-window-open registry is
            // invoked with false.
            RegistryMainWindowOpen.InvokeAll(this, false);
            // The project is disposed only after disconnecting, since the state-changing handler
            // still uses it to save and reset.
            Project.Dispose();

            Controller = null;
            // Application.Current is read into a local before _instance is cleared. Both the
            // static instance and the application's MainWindow end up null.
            var application = Application.Current;
            _instance = null;
            application.MainWindow = null;
        }

        private void OnClosed(object sender, EventArgs e)
        {
        }

        void OnControllerConnectionStateChanged(object sender, ConnectionStateChangeArgs e)
        {
            _reconnectionCancelled = false;
            var currentState = e.NewState;
            var previousState = e.OldState;
            if (currentState == ConnectionState.ConnTool && 
                previousState == ConnectionState.ConnSync)
            {
                // Falling from ConnSync back to ConnTool means controller-side project data
                // must be reloaded into the tool-mode cache.
                Controller.ProjectDataManager.LoadRemoteProjectData(ControllerProjectDataManager.CreateCacheFileHandler(Controller));
            }

            // Disconnected is the threshold. The warning appears once when the state rises above it
            // and is closed when the state falls back to it or below, so repeated changes above
            // the threshold do not show it again.
            if (currentState > ConnectionState.Disconnected && previousState <= ConnectionState.Disconnected)
            {
                // Shown only for a test firmware build and only while ShowTestFirmwareWarning, the
                // setting bound to the dialog's checkbox, is still true.
                if (Controller.IsTestFirmwareBuild && Settings.Default.ShowTestFirmwareWarning)
                {
                    ShowTestFirmwareWarning();
                }
            }
            else if (currentState <= ConnectionState.Disconnected && previousState > ConnectionState.Disconnected)
            {
                // Closes an open warning on disconnect. Its Closed handler also clears the field
                // and may save settings, and the assignment below clears it again.
                if (_currentTestFirmwareWarning != null)
                {
                    _currentTestFirmwareWarning.TaskDialogWindow.Close();
                    _currentTestFirmwareWarning = null;
                }
            }
        }

        public void ShowTestFirmwareWarning()
        {
            // Queued on the dispatcher, so the field check and the dialog creation run on the UI
            // thread. While a warning is open, later calls only activate it.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (_currentTestFirmwareWarning != null)
                {
                    _currentTestFirmwareWarning.TaskDialogWindow.Activate();
                    return;
                }

                TaskDialog dlg = new TaskDialog();
                MPMessageBox.SetOutlook(dlg, MPMessageBox.Outlook.Default);
                dlg.Header = StringTable.StrWarning;
                dlg.ParentWindowHandle = new WindowInteropHelper(this).Handle;
                dlg.TaskDialogButton = TaskDialogButton.None;
                dlg.TaskDialogWindow.IsCloseButtonEnabled = true;
                dlg.TaskDialogWindow.ShowInTaskbar = false;
                dlg.TaskDialogWindow.IsModal = false;

                // TaskDialogButton was set to None above. This later assignment wins, so the
                // dialog shows an Ok button.
                dlg.TaskDialogButton = TaskDialogButton.Ok;
                // Unlike the directory-corruption dialog, this one is non-modal and owned by the
                // main window, so the code after Show keeps running.
                dlg.TaskDialogWindow.Owner = this;

                // Save the current state. We will only save setting when closing if different.
                _currentShowTestFirmwareWarning = Settings.Default.ShowTestFirmwareWarning;

                StackPanel stackPanel = new StackPanel();

                Label lb = new Label();
                lb.Content = StringTable.StrWarningTestFirmwareActive;
                lb.Margin = new Thickness(0);
                stackPanel.Children.Add(lb);
                
                CheckBox chkBoxDNSWNA = new CheckBox();
                chkBoxDNSWNA.Content = StringTable.StrShowThisMessageWhenTestFirmwareIsDetected;
                chkBoxDNSWNA.VerticalContentAlignment = VerticalAlignment.Center;
                chkBoxDNSWNA.Margin = new Thickness(0, 10, 0, 0);
                // IsChecked binds two-way by default, and the PropertyChanged trigger writes each
                // tick straight into Settings.Default. On close, the saved copy is compared to
                // decide whether to persist.
                Binding binding = new System.Windows.Data.Binding("ShowTestFirmwareWarning");
                binding.Source = Settings.Default;
                binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                chkBoxDNSWNA.SetBinding(CheckBox.IsCheckedProperty, binding);
                stackPanel.Children.Add(chkBoxDNSWNA);

                dlg.Content = stackPanel;
                dlg.Show();
                

                // Stored after Show. TaskDialogWindow_Closed clears it, so the next call builds a
                // fresh dialog.
                this._currentTestFirmwareWarning = dlg;
                dlg.TaskDialogWindow.Closed += TaskDialogWindow_Closed;
            }));
        }

        /// <summary>
        /// Shows the software update notification, unless the update was ignored, the user turned the
        /// notification off, or a notification or the updates window is already open.
        /// </summary>
        public void SoftwareUpdateAvailable(bool ignored)
        {
            if (ignored || _updateNotificationIsDisplayed || _updatesWindowOpen || !Settings.Default.ShowUpdateNotificationWindow)
                return;
            // Takes the first software update action that reports NeedsUpdate; other kinds of
            // update component are not considered here.
            IUpdateComponent software = Jalvador.BaseLib.Singleton<Jalvador.SharedLibrary.UpdateService>.Instance.UpdateActions
                .OfType<Jalvador.MotionPerfect.Updates.SoftwareUpdateAction>().FirstOrDefault(a => a.NeedsUpdate);
            if (software == null)
                return;

            TaskDialog dlg = new TaskDialog();
            MPMessageBox.SetOutlook(dlg, MPMessageBox.Outlook.Information);
            dlg.Header = StringTable.TitleUpdateAvailable;
            dlg.ParentWindowHandle = new WindowInteropHelper(this).Handle;
            dlg.TaskDialogButton = TaskDialogButton.None;
            dlg.TaskDialogWindow.IsCloseButtonEnabled = true;
            dlg.TaskDialogWindow.ShowInTaskbar = false;
            dlg.TaskDialogWindow.IsModal = false;
            dlg.TaskDialogWindow.Owner = this;
            // Skipping the version is stored by the component itself; there is nothing more to do here.
            dlg.Content = new Jalvador.MotionPerfect.Updates.UpdateNotificationControl(dlg.TaskDialogWindow, software, () => { });
            // Set before Show and cleared by the Closed lambda, so calls made while the
            // notification is open return early.
            _updateNotificationIsDisplayed = true;
            dlg.TaskDialogWindow.Closed += (sender, e) => _updateNotificationIsDisplayed = false;
            dlg.Show();
        }

        /// <summary>
        /// Opens the updates window, which checks every update component; no update notification
        /// shows while it is open.
        /// </summary>
        private void Cmd_CheckForUpdates_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // Reset in finally, so an exception from the updates window does not leave update
            // notifications suppressed.
            _updatesWindowOpen = true;
            try
            {
                ShowChildDialog(this, new Jalvador.MotionPerfect.Updates.UpdatesWindow(true), false, Jalvador.Themes.WindowLocation.CenterOwner);
            }
            finally
            {
                _updatesWindowOpen = false;
            }
        }

        public void ShowRightHandedSettingWarning()
        {
            // Same single-instance pattern as the test firmware warning, but the system metric and
            // setting checks also run inside the dispatched action.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (_currentRightHandedSettingWarning != null)
                {
                    _currentRightHandedSettingWarning.TaskDialogWindow.Activate();
                    return;
                }

                // Non-zero when pop-up menus are right-aligned (right-handed setting).
                if (User32.GetSystemMetrics(SystemMetric.SM_MENUDROPALIGNMENT) == 0 ||
                    Settings.Default.DoNotShowRightHandWindowSettingWarning)
                    return;

                TaskDialog dlg = new TaskDialog();
                MPMessageBox.SetOutlook(dlg, MPMessageBox.Outlook.Default);
                dlg.Header = StringTable.StrWarning;
                dlg.ParentWindowHandle = new WindowInteropHelper(this).Handle;
                dlg.TaskDialogButton = TaskDialogButton.None;
                dlg.TaskDialogWindow.IsCloseButtonEnabled = true;
                dlg.TaskDialogWindow.ShowInTaskbar = false;
                dlg.TaskDialogWindow.IsModal = false;

                dlg.TaskDialogButton = TaskDialogButton.Ok;
                dlg.TaskDialogWindow.Owner = this;

                // Save the current state. We will only save setting when closing if different.
                _currentShowRightHandedSettingWarning = Settings.Default.DoNotShowRightHandWindowSettingWarning;

                StackPanel stackPanel = new StackPanel();

                TextBlock textBlock = new TextBlock();
                textBlock.TextWrapping = TextWrapping.WrapWithOverflow;
                // The hyperlink carries its own command binding, so clicking it runs
                // Cmd_OpenTabletPCSettings_Execute directly.
                Hyperlink link = new Hyperlink(new Run(StringTable.StrSwitchThisSetting));
                link.CommandBindings.Add(new CommandBinding(Cmd_OpenTabletPCSettings, Cmd_OpenTabletPCSettings_Execute));
                link.Command = Cmd_OpenTabletPCSettings;
                Run textBefore = new Run(StringTable.StrWarningForRightHandedSetting1);
                Run textAfter = new Run(StringTable.StrWarningForRightHandedSetting2);
                // Inlines are added in reading order: leading text, link, trailing text.
                textBlock.Inlines.Add(textBefore);
                textBlock.Inlines.Add(link);
                textBlock.Inlines.Add(textAfter);
                stackPanel.Children.Add(textBlock);

                CheckBox chkBoxDoNotShow = new CheckBox();
                chkBoxDoNotShow.Content = StringTable.StrDoNotShowWarnMeAnymore;
                chkBoxDoNotShow.VerticalContentAlignment = VerticalAlignment.Center;
                chkBoxDoNotShow.Margin = new Thickness(0, 10, 0, 0);
                Binding binding = new System.Windows.Data.Binding("DoNotShowRightHandWindowSettingWarning");
                binding.Source = Settings.Default;
                binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                chkBoxDoNotShow.SetBinding(CheckBox.IsCheckedProperty, binding);
                stackPanel.Children.Add(chkBoxDoNotShow);

                dlg.Content = stackPanel;
                dlg.Show();

                this._currentRightHandedSettingWarning = dlg;
                dlg.TaskDialogWindow.Closed += WarningRightHandedDialogWindow_Closed;
            }));
        }

        void Cmd_OpenTabletPCSettings_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // Starts explorer on the fixed shell location through a hidden cmd.exe. /C makes the
            // console exit after running it, and the Process is disposed right after Start,
            // without waiting.
            using (Process process = new Process())
            {
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                startInfo.FileName = "cmd.exe";
                startInfo.Arguments = "/C explorer shell:::{80F3F1D5-FECA-45F3-BC32-752C152E456E}";
                process.StartInfo = startInfo;
                process.Start();
            }
        }

        void WarningRightHandedDialogWindow_Closed(object sender, EventArgs e)
        {
            // Returns focus to the main window and clears the tracking field so a later call
            // builds a new dialog. It then saves only if the checkbox changed the setting.
            this.Focus();
            _currentRightHandedSettingWarning = null;

            // Save the settings only if different of what it was when creating the control;
            if (_currentShowRightHandedSettingWarning != Jalvador.MotionPerfect.Properties.Settings.Default.DoNotShowRightHandWindowSettingWarning)
            {
                Jalvador.MotionPerfect.Properties.Settings.Default.Save();
                // After saving, the Settings changes are propagated across domains through the
                // solution.
                Solution.PropagateSettingsChangesCrossDomains<Settings>();
            }
        }

        void TaskDialogWindow_Closed(object sender, EventArgs e)
        {
            // Mirror of WarningRightHandedDialogWindow_Closed for the test firmware warning and
            // its ShowTestFirmwareWarning setting.
            this.Focus();
            _currentTestFirmwareWarning = null;

            // Save the settings only if different of what it was when creating the control;
            if (_currentShowTestFirmwareWarning != Jalvador.MotionPerfect.Properties.Settings.Default.ShowTestFirmwareWarning)
            {
                Jalvador.MotionPerfect.Properties.Settings.Default.Save();
                Solution.PropagateSettingsChangesCrossDomains<Settings>();
            }
        }

        /// <summary>
        /// Gathers a program entry for each project item with FileNeedsUpload and sends them all in
        /// one transfer. entries stays null until the first such item, so a project with nothing to
        /// upload makes no controller calls. mask ORs the storage mask of every entry, so the
        /// transfer opens each storage touched.
        /// </summary>
        void SaveUploadProjectItems(IProject project)
        {
            List<ProgramEntry> entries = null;
            StorageMask mask = 0;

            foreach (IProjectItem item in project.Items)
            {
                try
                {
                    // Called before FileNeedsUpload is read. An item that throws here or while
                    // building its entry is logged and left out; the rest still upload.
                    item.PrepareForProjectCheck(null);

                    if (item.FileNeedsUpload)
                    {
                        if (entries == null)
                            entries = new List<ProgramEntry>();
                        var entry = item.Descriptor.CreateProgramEntry(item);
                        entries.Add(entry);
                        mask |= Controller.GetStorageMask(entry.programStorage);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                }
            }

            if (entries != null && entries.Count > 0)
            {
                // The helper is created in HMI mode when any entry has an HMI program type. The
                // transfer scope is disposed before the helper.
                using (Controller.CreateFileTransferHelper(entries.Any(i => i.programType.IsHMIType())))
                {
                    using (Controller.BeginTransfer(null, false, mask))
                    {
                        var ctx = new TransferToControllerContext(TransferToControllerFlags.None, null);
                        // On failure, the context's error string is logged when present, otherwise
                        // a generic message.
                        if (!Controller.TransferToController(entries, ctx))
                        {
                            if (ctx.error != null)
                                Logger.LogMessage(LogMessageType.Error, ctx.error.ErrorString);
                            else
                                Logger.LogMessage(LogMessageType.Error, StringTable.StrSomeItemsFailedToSaveToController);
                        }
                    }
                }
            }
        }

        void OnControllerConnectionStateChanging(object sender, ConnectionStateChangeArgs e)
        {
            var currentState = e.NewState;
            var previousState = e.OldState;
            _reconnectionCancelled = false; // Reset the flag on any state change.

            // Any state below ConnSync matches, so both a drop to tool mode and a disconnect from
            // a synchronized project run this block. The steps run in order: upload pending items,
            // save the project, save remote data, close editors, then reset.
            if (currentState < ConnectionState.ConnSync &&
                previousState == ConnectionState.ConnSync &&
                Project.IsProject)
            {
                // Upload all marked down for upload
                // items that are not controller only.
                SaveUploadProjectItems(Project);

                try
                {
                    // The inner try keeps a failed project save from skipping the remote data save
                    // and editor cleanup. The outer try catches failures in those later steps,
                    // including Reset.
                    try
                    {
                        ProjectSaveIfDirty();
                    }
                    catch (Exception ex)
                    {
                        Logger.LogMessage(LogMessageType.Error, StringTable.StrFailedToSaveProject, ex);
                    }

                    SaveRemoteProjectData(true);

                    foreach (IProjectItem projectItem in Project.Items)
                    {
                        try
                        {
                            // Each item is handled in its own try, so one failing item does not
                            // keep the others' editors open before Reset.
                            projectItem.CloseOpenedContentEditors(new UserCancelEventArgs());
                        }
                        catch (Exception ex)
                        {
                            Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                        }
                    }

                    Project.Reset();
                }
                catch (Exception ex)
                {
                    Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                }
            }

            // At or below Disconnected, this thread's dialogs are dismissed: native common dialogs
            // by class name, tracked modal windows by cancelling them, and modeless windows by
            // hiding them.
            if (currentState <= ConnectionState.Disconnected)
            {
                // Close common dialogs
                try
                {
                    // EnumThreadWindows calls CloseCommonDialogs for each top-level window of the
                    // current thread. IntPtr.Zero is the unused callback parameter.
                    User32.EnumThreadWindows(Kernel32.GetCurrentThreadId(), CloseCommonDialogs, IntPtr.Zero);
                }
                catch (Exception ex)
                {
                    Logger.LogMessage(LogMessageType.Warning, ex.Message, ex);
                }

                // Close modal dialog boxes.
                // Notify 'closing' event.
                while (_currentModalWindows.Count > 0)
                {
                    // Popped until empty, so the most recently opened modal window closes first.
                    // Dead references are just discarded.
                    WeakReference wr = _currentModalWindows.Pop();
                    if (wr.IsAlive)
                    {
                        Window w = (Window)wr.Target;
                        w.DialogResult = false;     // Cancel the dialog
                        w.Close();
                    }
                }

                // Hide all modeless dialogs.
                for (int i = 0; i < _currentModelessWindows.Count;)
                {
                    // The index advances only when an entry survives; dead references are removed
                    // in place. Example: [dead, live] removes index 0, then hides the live window
                    // now at index 0 and stops at 1.
                    WeakReference wr = _currentModelessWindows[i];
                    if (!wr.IsAlive)
                    {
                        _currentModelessWindows.RemoveAt(i);
                        continue;
                    }
                    Window w = (Window)wr.Target;
                    w.Hide();       // Hide the dialog
                    i++;
                }
            }

            if (currentState == ConnectionState.Disconnected)
            {
                // Only the exact Disconnected state clears the interfaces menu source; any state
                // below it closes dialogs but leaves the source set.
                __miInterfacesRoot.ItemsSource = null;
            }

            // Every state change is logged with its localized name, whichever branches ran.
            Logger.LogMessage(LogMessageType.Message, currentState.ToLocalize());
        }

        static bool CloseCommonDialogs(IntPtr wnd, IntPtr lp)
        {
            // WM_CLOSE is the standard Win32 close message. SendMessage waits until the dialog has
            // handled it.
            const uint WM_CLOSE = 0x0010;
            // GetClassName writes at most Capacity characters, so a longer class name would be cut
            // off and not match.
            StringBuilder className = new StringBuilder(260);
            User32.GetClassName(wnd, className, className.Capacity);
            if (className.ToString() == COMMON_DIALOGS_CLASS_NAME)
            {
                User32.SendMessage(wnd, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
            }
            // Returning true continues the enumeration, so every matching dialog on the thread is
            // closed.
            return true;
        }

        void OnConnectionStateChangeSequenceChanged(object sender, ConnectionStateChangeSequenceArgs e)
        {
            // p is the project only while synchronized, otherwise null. Both the desktop save and
            // the later load use this value.
            Project p = this.Controller.IsSynchronized ? this.Project : null;
            if (e.SequenceState == ConnectionStateChangeSequenceState.Enter)
            {
                // While not closing, the desktop is saved on each Enter. While closing, it is
                // saved once. Example: the first Enter while closing sees false != true, saves,
                // and sets the flag to true; later Enters then skip.
                if (!IsClosing || _desktopSavedOnClosing != IsClosing)
                {
                    this.ExecuteInUIContext(() => DesktopSave(p));

                    if (SettingsProxy.Default.SynchronizeToolsSettingsForToolAndSyncMode)
                    {
                        if (this.Controller.IsSynchronized)
                        {
                            // Files with the .mpv3ic extension are copied from the sync location
                            // to the tools location when synchronized, and the other way in tool
                            // mode. In any other state nothing is copied.
                            DesktopLayoutMergeHelper.CopySyncFilesToTools(this.Project, new[] { ".mpv3ic" });
                        }
                        else if (this.Controller.ConnectionState == ConnectionState.ConnTool)
                        {
                            DesktopLayoutMergeHelper.CopyToolFilesToSync(this.Controller, this.SolutionItem?.ProjectPath, new[] { ".mpv3ic" });
                        }
                    }
                    _desktopSavedOnClosing = IsClosing;
                }
            }

            // Exit does nothing while closing, so no layout is loaded into a window that is
            // shutting down.
            if (e.SequenceState == ConnectionStateChangeSequenceState.Exit && !IsClosing)
            {
                this.ExecuteInUIContext(() =>
                {
                    DesktopLoad(p);
                    Check_MC_CONFIG_ChangedAndRestart();
                });
            }
        }

        void OnControllerPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Reacts only to SD card presence changes, and only while synchronized.
            if (e.PropertyName == nameof(Controller.IsSDCardPresent))
            {
                if (this.Controller.IsSynchronized)
                {
                    var isSDCardPresent = this.Controller.IsSDCardPresent;
                    // Sync is lost when a card appears while the controller has remote states on
                    // SD storage, or when it disappears while project items use SD storage. &&
                    // binds tighter than ||, so each line is one case.
                    if (isSDCardPresent && this.Controller.RemoteStates.Any(rs => rs.Storage == ProgramStorage_t.sdcardStorage) ||
                        (!isSDCardPresent) && this.Project.Items.Any(p => p.Storage == ProgramStorage_t.sdcardStorage))
                    {
                        // The message and the drop to ConnTool run on the UI thread.
                        // SetConnectionState is called after MPMessageBox.Show returns, and its
                        // errors go through RunTryCatchBlock.
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            MPMessageBox.Show(
                                MPMessageBox.Outlook.Default,
                                this,
                                isSDCardPresent ? StringTable.StrSDCardInserted : StringTable.StrSDCardRemoved,
                                StringTable.StrProjectNoLongerSynchronizedWithControllerSwitchingToToolMode);
                            this.RunTryCatchBlock(() => SetConnectionState(ConnectionState.ConnTool));
                        }));
                    }
                }
            }
        }

        void OnProgramStateChanged(ProgramStateEvent e)
        {
            // Command states are requeried for every program event, whatever its state.
            this.Dispatcher.BeginInvoke(new Action(CommandManager.InvalidateRequerySuggested));

            if (e._programState == ProgramStateEvent.State.Error)
            {
                // Errors with code 31 are not added to the runtime error window.
                if (e._programError != 31)
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // The error window is created on the first error and reused afterwards. A
                        // released program later removes its entry by name and process ID.
                        if (_runtimeErrorWnd == null)
                            _runtimeErrorWnd = new RuntimeErrorWindow(this);
                        string s = e._programName;
                        _runtimeErrorWnd.AddError(s, e._processID, e._programLine, e._programError, e._programErrorMsg, true);
                    }));
                }
            }
            else if (e._programState == ProgramStateEvent.State.Released)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // If no error was ever shown, the window does not exist and nothing needs
                    // removing.
                    if (_runtimeErrorWnd != null)
                        _runtimeErrorWnd.RemoveError(e._programName, e._processID);
                }));
            }
        }

        void OnControllerDirectoryCorrupted(object sender, EventArgs args)
        {
            // recoverContent is written inside the UI delegate and read after ExecuteInUIContext
            // returns.
            bool recoverContent = false;
            this.ExecuteInUIContext(() =>
            {
                var msgDlg = new TaskDialog();
                msgDlg.TaskDialogWindow.Title = StringTable.TitleControllerError;
                msgDlg.TaskDialogWindow.IsCloseButtonEnabled = true;
                msgDlg.TaskDialogWindow.ShowInTaskbar = false;
                msgDlg.Header = StringTable.TitleDirectoryCorrupted;
                MPMessageBox.SetOutlook(msgDlg, MPMessageBox.Outlook.Default);
                msgDlg.Detail = null;
                msgDlg.ParentWindowHandle = new WindowInteropHelper(this).Handle;
                msgDlg.TaskDialogWindow.Owner = this;
                msgDlg.TaskDialogButton = TaskDialogButton.None;
                var ra = new CorruptedDirectoryRecoveryAction(msgDlg.TaskDialogWindow);
                msgDlg.Content = ra;
                // DialogResult is read right after Show. Anything other than true throws
                // ApplicationException with the corrupted-directory message instead of recording a
                // choice.
                msgDlg.Show();
                if (!msgDlg.TaskDialogWindow.DialogResult.GetValueOrDefault(false))
                {
                    throw new ApplicationException(StringTable.StrControllerDirectoryCorrupted);
                }
                // The recovery control's choice is passed to RecoverControllerDirectory on the
                // sending Controller.
                recoverContent = ra.RecoverContent;
            });

            (sender as Controller).RecoverControllerDirectory(recoverContent);
        }

        //Signals the reconnection loop started by OnControllerReconnectStart that we are done reconnecting.
        private void OnControllerReconnectStop(object sender, JalvadorEventArgs e)
        {
            // The loop in OnControllerReconnectStart sees this on its next check, roughly 50 ms
            // later at most.
            _isReconnecting = false;
        }

        //This handler runs an input loop while the controller is reconnecting.
        //The loop has to run on the primary gui thread. The Dispatcher.BeginInvoke
        //does this for us.
        //_isReconnecting tells the loop when to stop
        private void OnControllerReconnectStart(object sender, JalvadorEventArgs e)
        {
            // A stop that arrives before the queued loop starts sets the flag back to false first,
            // so the loop body never runs.
            _isReconnecting = true;
            _reconnectionCancelled = false;
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    CancelableOperation.ExecuteInUIContext(
                    delegate(ICommunicationsContext oc)
                    {
                        CancelableOperation.Progress.LogMessage(StringTable.StrReconnecting);
                        while (_isReconnecting)
                        {
                            // On user cancel, the controller is told to cancel and
                            // _reconnectionCancelled is set. OnControllerError later reads that
                            // flag to skip restoring the old state.
                            if (oc.Cancel)
                            {
                                Controller.ConnectionCancel = true;
                                CancelableOperation.Progress.LogMessage(StringTable.StrCancelReconnecting);
                                _reconnectionCancelled = true;
                                break;
                            }
                            // UpdateUI keeps the progress display responsive while this loop holds
                            // the UI thread; Sleep(50) sets the polling interval.
                            CancelableOperation.UpdateUI();

                            // Give some cpu time for the other background thread.
                            System.Threading.Thread.Sleep(50);
                        }
                    },
                    0);
                }
                catch (CancelableOperationException)
                {
                    // A CancelableOperationException is logged as a user cancel; any other
                    // exception ends the loop silently.
                    Logger.LogMessage(LogMessageType.Info, StringTable.StrReconnectionWasCancelledByUser);
                }
                catch (Exception)
                {
                    // Ignore all other exceptions.
                }
            }));
        }

        void OnControllerError(object sender, JalvadorEventArgs e)
        {
            // The flag is read and cleared at once, so only the first error after a cancelled
            // reconnect sees it.
            bool reconnectionCancelled = _reconnectionCancelled;
            _reconnectionCancelled = false;

            // While one handler operation is queued or running, _controllerErrorHandlerInProgress
            // is non-null and further errors are dropped. It is cleared at the end of the action.
            if (_controllerErrorHandlerInProgress == null)
            {
                _controllerErrorHandlerInProgress = Dispatcher.BeginInvoke(new Action(() =>
                {
                    AppendTextToOutput(LogMessageType.Error, StringTable.ErrFatalCommError);

                    // Output logging stays off from just before ForceDisconnect until the end of
                    // the handler.
                    DisableOutputLogging = true;
                    var oldState = Controller.ConnectionState;
                    // The last cancel time is captured before disconnecting. If it is unchanged
                    // afterwards and the state did change, the old state is restored. Example:
                    // ConnSync forced to Disconnected with no cancel in between leads to
                    // SetConnectionState(ConnSync).
                    var t = CancelableOperation.LastCancelTime;
                    Controller.ForceDisconnect();

                    // No message box is shown while the session is ending, but the state restore
                    // below still runs.
                    if (!Solution.Instance.IsSessionEnding)
                    {
                        MPMessageBox.Show(
                            MPMessageBox.Outlook.Error,
                            this,
                            StringTable.ErrFatalCommError,
                            StringTable.StrFatalCommErrorMessage,
                            string.IsNullOrEmpty(e.eventString) ? null : new ErrorDescriptionContent(e.eventString),
                            null);
                    }
                    if (!reconnectionCancelled)
                    {
                        if (oldState != Controller.ConnectionState && t == CancelableOperation.LastCancelTime)
                            this.RunTryCatchBlock(() => SetConnectionState(oldState), false);
                    }
                    DisableOutputLogging = false;
                    _controllerErrorHandlerInProgress = null;
                })); 
            }
        }
    }
}
