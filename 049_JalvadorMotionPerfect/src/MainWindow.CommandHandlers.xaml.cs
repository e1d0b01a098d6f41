using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Runtime.InteropServices;
using AvalonDock.Layout;
using AvalonDock.Layout.Serialization;
using AvalonDock.Themes;
using Pelrorix.Windows.Controls;

using Jalvador.Themes;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.CommunicationsLibrary;
using System.ComponentModel;
using System.Threading;
using SystemVariable = Jalvador.CommunicationsLibrary.SystemVariable;
using ICSharpCode.SharpZipLib.Zip;
using Jalvador.SharedLibrary.XSD;
using FtpLib;
using System.Globalization;
using System.Windows.Threading;

namespace Jalvador.MotionPerfect {
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : TWindow, INotifyPropertyChanged, ILayoutUpdateStrategy, IMainWindow {
		#region Event Handlers

		private void Cmd_ReplaceAllInProject_Execute(object sender, ExecutedRoutedEventArgs e) {
			RunTryCatchBlock(delegate() {
				// Pick up the criteria and perform the operation:
				try {
					// The operation runs in the UI context with a 200 value passed to
					// CancelableOperation; a cancel ends quietly.
					CancelableOperation.ExecuteInUIContext(delegate(ICommunicationsContext oc) {
						// The parameters and synchronization are checked again inside the
						// operation, since the state may change between CanExecute and Execute.
						if ((e.Parameter is SearchParams) && (e.Parameter as SearchParams).IsValid && Controller.IsSynchronized)
							FindAndReplaceManager.ReplaceAllInProject(e.Parameter as SearchParams, Project, oc);
					}, 200);
				}
				catch (CancelableOperationException) {
					// Cancelled, do nothing:
				}
			});
		}

		// Can replace all in project only if we are connected to the controller.
		private void Cmd_ReplaceAllInProject_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
			e.CanExecute = (e.Parameter is SearchParams) && Controller != null && Controller.IsSynchronized && (e.Parameter as SearchParams).IsValid;
			e.ContinueRouting = false;
		}

		/// <summary>
		/// Execute the display of the application option window
		/// </summary>
		private void Cmd_ApplicationOptions_Execute(object sender, ExecutedRoutedEventArgs e) {
			Solution.Instance.DisplayApplicationSettings(e.Parameter as string);
			e.Handled = true;
		}

		/// <summary>
		/// Execute the GoToLine Application command
		/// </summary>
		private void Cmd_GotoLine_Execute(object sender, ExecutedRoutedEventArgs e) {
			RunTryCatchBlock(delegate() {
				if (GoToLineWindow.Factory.CanOpen) {
					IDocumentContainer doc = ActiveDocument;
					// The editor is attached only when a document was active before the tool
					// window opened, since opening it may change the active document.
					GoToLineWindow dlg = OpenToolWindow(GoToLineWindow.Factory, true) as GoToLineWindow;
					if (doc != null) {
						dlg.SetActiveEditor(doc);
						dlg.FocusToEditor();
					}
				}
			});
		}

		/// <summary>
		/// Execute check of GoToLine Application command
		/// </summary>
		private void Cmd_GotoLine_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
			e.CanExecute = GoToLineWindow.Factory.CanOpen && Controller != null && Controller.ConnectionState == ConnectionState.ConnSync;
			e.ContinueRouting = false;
		}

		/// <summary>
		/// Execute check of the simulator manager
		/// </summary>
		private void Cmd_ManageSimulators_Execute(object sender, ExecutedRoutedEventArgs e) {
			ShowChildDialog(this, new SimulatorManagerWindow(), false, WindowLocation.CenterApp);
			e.Handled = true;
		}

		private void Cmd_ShowLastWorkWindow_Execute(object sender, ExecutedRoutedEventArgs e) {
			RunTryCatchBlock(delegate() {
				ShowLastWorkWindow();
			});
			e.Handled = true;
		}

		private void Cmd_ShowLastWorkWindow_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
			e.CanExecute = WorkHistory.HasItems;
		}

		private void Cmd_RestoreLayout_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
			e.CanExecute = Controller != null
					&& Controller.IsConnected
					&& Controller.IsInChannelMode;
		}

		private void Cmd_RestoreLayout_Execute(object sender, ExecutedRoutedEventArgs e) {
			// Display Open File Dialog
			FileOpenDialog dlg = new FileOpenDialog(".mpv4lout");
			dlg.Filter = _filterLayoutBackupFile + "|*.mpv4lout";
			dlg.DefaultExt = ".mpv4lout";
			bool? result = dlg.ShowDialog(this);

			if (result == true) {
				// Check the name and extract the target to a temporary folder:
				string name = Path.GetFileNameWithoutExtension(dlg.FileName);
				// The archive is extracted into a new temporary folder, and the layout file
				// inside carries the archive's name, e.g. "a.mpv4lout" gives "a.mpv3dlt".
				string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
				string file = Path.Combine(folder, name + ".mpv3dlt");
				RunTryCatchBlock(delegate() {
					try {
						// Decompress the file into folder:
						new FastZip().ExtractZip(dlg.FileName, folder, FastZip.Overwrite.Always, null, null, null, true);
						// Now load the layout and related files:
						LoadLayoutAndToolConfigurationQuestion(file);
					}
					finally {
						// Remove the temporary directory:
						if (Directory.Exists(folder))
							Directory.Delete(folder, true);
					}
				});
			}
		}

		private void Cmd_StoreLayout_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
			e.CanExecute = Controller != null
					&& Controller.IsConnected
					&& Controller.IsInChannelMode;
		}

		private void Cmd_StoreLayout_Execute(object sender, ExecutedRoutedEventArgs e) {
			// First display a save file dialog:
			FileSaveDialog sfd = new FileSaveDialog(".mpv4lout");
			sfd.Filter = _filterLayoutBackupFile + "|*.mpv4lout";
			sfd.DefaultExt = ".mpv4lout";
			if (sfd.ShowDialog(this) == true) {
				RunTryCatchBlock(delegate() {
					// Setup temporary folder and file names:
					string name = Path.GetFileNameWithoutExtension(sfd.FileName);
					string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
					// Any existing folder of that name is wiped first so that no stale files end
					// up in the archive.
					if (Directory.Exists(folder))
						Directory.Delete(folder, true);
					// Create the folder:
					Directory.CreateDirectory(folder); // Required for when the user chose a directory that doesn't already exist
					string file = Path.Combine(folder, name + ".mpv3dlt");
					// save the files ready for zipping:
					DesktopSave(file);
					// Compress the file
					new FastZip().CreateZip(sfd.FileName, folder, false, null, (string)null);
					// remove the temporary directory and file:
					Directory.Delete(folder, true);
				}, true, Localizable.StrError, delegate(Exception ex) { return ex.IsCancel(); });
			}

		}
		private void Cmd_OpenChannelSniffer_Execute(object sender, ExecutedRoutedEventArgs e) {
			// Attempt to convert the supplied parameter to an int:
			int channel = 0;
			// The parameter must be a string holding the channel number; anything else makes the
			// command do nothing.
			if (!(e.Parameter is string) || !int.TryParse(e.Parameter as string, out channel)) {
				// Unable to convert to an int so do nothing
				return;
			}

			// Check to see if this channel is already open
			Controller cont = Controller;
			// Channel 0 needs only a connection; channels above 0 need channel mode. Negative
			// numbers match neither rule and are ignored.
			if (cont == null
				|| (channel == 0 && !cont.IsConnected) || (channel > 0 && !cont.IsInChannelMode))
				return;

			ShowSnifferWindow(channel);
			e.Handled = true;
		}

		private void Cmd_OpenChannelSniffer_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
			e.ContinueRouting = false;
			e.CanExecute = false;

			// Attempt to convert the supplied parameter to an int:
			int channel = 0;
			if (!(e.Parameter is string) || !int.TryParse(e.Parameter as string, out channel)) {
				// Unable to convert to an int so do nothing
				return;
			}
			// Check whether we are connected / in channel mode
			Controller cont = Controller;
			e.CanExecute = cont != null
					&& ((channel == 0 && cont.IsConnected) || (channel > 0 && cont.IsInChannelMode));
		}

		private void Cmd_ModifyStartupProgram_Execute(object sender, ExecutedRoutedEventArgs e) {
			Controller cont = Controller;
			try {
				// The editor is disposed by the using block whether the dialog is accepted or
				// cancelled; changes are saved only on acceptance.
				using (var editor = CreateProgramSectionEditHelper(null, ProgramType_t.basic, ProgramSectionAccessMode.ReadWrite)) {
					// Create the GenerateToolWindow with that controller
					StartupProgram.StartupProgramGenerationDlg.Section selectedSection = StartupProgram.StartupProgramGenerationDlg.Section.All;
					if (e.Parameter is StartupProgram.StartupProgramGenerationDlg.Section)
						selectedSection = (StartupProgram.StartupProgramGenerationDlg.Section)e.Parameter;
					var dlg = new StartupProgram.StartupProgramGenerationDlg(this, editor, selectedSection);
					if (ShowChildDialog(this, dlg, true, WindowLocation.CenterApp) != true)
						return;
					editor.SaveChanges();
				}
			}
			catch (Exception ex) {
				// An error has occurred, alert the user:
				MPErrorReport.ReportError(this, StringTable.StrModifySTARTUPProgram, ex, string.Format(StringTable.StrSTARTUPProgramGenerationToolFailed_0_, ex.Message));
			}
			finally {
				// This runs even when the dialog was cancelled or failed. The controller read here
				// is the one captured on entry.
				if (!cont.IsSynchronized) {
					// We were unsynchronized when we started we are either editing the controller directly
					//  or in offline edit mode.  Either way, no changes were made that require an update
					//  so don't send one refresh the system view and return
					// This fixes "Problem programming to disk when in offline mode"
					Project.Reset();
				}
			}
			e.Handled = true;
		}

		private void Cmd_ModifyStartupProgram_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
			// Ensure that a controller is present and the menu is enabled then enable the menu item for this state:
			e.CanExecute = Controller != null
					&& Controller.ConnectionState == ConnectionState.ConnSync;
			e.ContinueRouting = false;
		}

		// This is a temporary function to indicate if something was not implemented:
		private void Click_NotImplemented(object sender, RoutedEventArgs e) {
			MessageBox.Show("Not implemented");
			e.Handled = true;
		}

		/// <summary>
		/// Executes Load System Software command
		/// </summary>
		private void Cmd_LoadSystemSoftware_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
			e.CanExecute = Controller != null && Controller.IsConnected;
			e.ContinueRouting = false;
		}

		private void Cmd_LoadSystemSoftware_Execute(object sender, ExecutedRoutedEventArgs e) {
			// The state is saved before the wizards run, because reloading firmware reconnects the
			// controller and may leave it in another state.
			ConnectionState oldState = Controller.ConnectionState;
			bool reconnected = false;
			try {
				WizardDialog dlg = null;
				// A failure to create the wizard is reported to the user here, then rethrown so
				// the outer handler logs it and the finally block still runs.
				try	{
					dlg = LoadFirmwareWizard.CreateLoadFirmwareWizard(Controller, this);
				}
				catch (Exception ex) {
					MPErrorReport.ReportError(this, Localizable.StrError, ex);
					throw ex.PreserveStack();
				}
				ShowChildDialog(this, dlg, false, WindowLocation.CenterApp);
				LoadFirmwareContext context = dlg.DataContext as LoadFirmwareContext;
				// When FPGA programming follows, its wizard's reconnect flag replaces this one.
				reconnected = context.HasReconnected;
				//If FPGA programming is requested run the FPGA Wizard next
				if (context.ProgramFPGA) {
					dlg = ProgramFPGAWizard.CreateFPGAProgramWizard(Controller, this);
					ShowChildDialog(this, dlg, false, WindowLocation.CenterApp);
					reconnected = (dlg.DataContext as ProgramFPGAContext).HasReconnected;
				}
			}
			catch (Exception ex) {
				Logger.LogMessage(LogMessageType.Error, string.Format(StringTable.ErrLoadSystemSoftwareErrorX, ex.Message), ex);
			}
			finally {
				// The earlier state is restored only when a wizard reconnected and the state
				// actually changed.
				if (reconnected && (Controller.ConnectionState != oldState)) {
					// Synchronize with the UI Thread (since switching state is safer on that thread):
					RunTryCatchBlock(delegate() {
						SetConnectionState(oldState);
					});
				}
			}
		}

		/// <summary>
		/// Executes Program FPGA command
		/// </summary>
		private void Cmd_ProgramFPGA_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
			if (Controller == null || !Controller.IsConnected) {
				e.CanExecute = false;
			}
			else if (Controller.StaticData != null) {
				// We are connected so let's assume that the controller supports FPGA programming:
				e.CanExecute = Controller.SupportsFPGAProgramming;
			}
			else {
				try {
					bool isInBootMode = false;
					// For some reason, this command is called 5 times during initial application load. Directory.Exists helps,
					// but it doesn't work for the P1010 and perhaps others.
					// On the first call pass the hard-coded values from the settings to stop the long delay waiting for timeout.
					if (_isCmd_ProgramFPGAFirstCall && sender == this) {
						_isCmd_ProgramFPGAFirstCall = false;
						// This is the command which was taking a lot of time when the app was first started
						e.CanExecute = false;
						return;
					}

					// We are not connected yet. Let's verify that the controller supports FPGA programming.
					bool isSuported = CancelableOperation.ExecuteWithResultInThread<TimeoutCommunicationsContext, bool>(delegate(TimeoutCommunicationsContext oc) {
						isInBootMode = BootModeCommand.IsInBootMode(Controller, oc);
						if (isInBootMode == false) {
							//We are not in boot mode, we can assume that the controller is working properly.
							//Get version
							SystemVariable.Info_t version = new SystemVariable.Info_t("VERSION");
							// The version is parsed with the invariant culture, so a decimal point
							// is always read as '.', whatever the user's regional settings.
							if (!SystemVariable.ExecuteGet(Controller.CommandQueue, version, null, oc) || !double.TryParse(version.value, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out double dVersion))
								throw new ApplicationException(StringTable.StrFailedToGetControllerFirmwareVersion);

							// Get controller type
							SystemVariable.Info_t systemType = new SystemVariable.Info_t("CONTROL");
							if (!SystemVariable.ExecuteGet(Controller.CommandQueue, systemType, null, oc) || !int.TryParse(systemType.value, out int t))
								throw new ApplicationException(StringTable.ErrFailedToGetControllerType);

							if (!FeaturesHelper.IsFeatureSupported("FPGA_Programming", dVersion, t)) {
								return false;
							}

							return true;
						}
						else
							//We are in boot mode it is not possible yet to determine the FPGA it may be forbidden.
							return false;
					}, new TimeoutCommunicationsContext(Controller.ConnectionSettings.TimeoutCommand),
					// Previous value was 1500.
					//
					// This was a value expecting the worst case, something was slowing the communication with the controller.
					Controller.ConnectionSettings.TimeoutCommand * 5); // 5 = 5 x 3 sec

					// Static data is fetched only outside boot mode; in boot mode the command
					// stays disabled.
					if (!isInBootMode) {
						controllerStaticData_t staticData = Controller.GetStaticData(out string staticDataMessage);
						e.CanExecute = isSuported && staticData != null && staticData.SupportsFPGAProgramming;
					}
					else
						e.CanExecute = false;
				}
				catch (Exception ex) {
					// Could not determine if the controller supports FPGA flashing. Disable the menu
					Logger.LogMessage(LogMessageType.Debug, ex.Message, ex);
					e.CanExecute = false;
				}
			}
			e.ContinueRouting = false;
		}

		private void Cmd_ProgramFPGA_Execute(object sender, ExecutedRoutedEventArgs e) {
			ConnectionState oldState = Controller.ConnectionState;
			bool reconnected = false;
			try {
				WizardDialog dlg = ProgramFPGAWizard.CreateFPGAProgramWizard(Controller, this);
				ShowChildDialog(this, dlg, false, WindowLocation.CenterApp);
				reconnected = (dlg.DataContext as ProgramFPGAContext).HasReconnected;
			}
			catch (Exception ex) {
				// Display an error message and log the reason why the programming process failed
				Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
			}
			finally {
				// Restores the state held before programming if the wizard reconnected and left
				// the controller in another state.
				if (reconnected && (Controller.ConnectionState != oldState)) {
					// Synchronize with the UI Thread (since switching state is safer on that thread):
					RunTryCatchBlock(delegate() {
						SetConnectionState(oldState);
					});
				}
			}
		}

		/// <summary>
		/// Lock or unlock the connected controller with a lock code.
		/// </summary>
		/// <param name="lockController">True to lock or false to unlock the controller</param>
		public void LockUnlockController(bool lockController) {
			string lockHint = string.Empty;
			// Display the dialog box with the current hint code if any for unlock only.
			if (!lockController) {
				try {
					// asking the lock status does not require a channel, use the UI thread.
					CancelableOperation.ExecuteInThread(delegate(SimpleCommunicationsContext oc) {
						lockHint = this.Controller.GetLockCode(oc);
					}, new SimpleCommunicationsContext(), 500);
				}
				catch (Exception ex) {
					Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
					lockHint = ex.Message;
				}
			}

			// Do not ask for a code in direct mode before all the controllers support 
			// MC_GET LOCK_HINT
			if (string.IsNullOrEmpty(lockHint) && Controller.ConnectionState == ConnectionState.ConnDirect) {
				lockHint = StringTable.MsgNotAvailableInDirectMode;
			}

			// Loop until the controller is really locked/unlocked or the user cancels with a time out
			do {
				ControllerLockWindow dlg = new ControllerLockWindow(lockController, lockHint);
				if (ShowChildDialog(this, dlg, true, WindowLocation.CenterApp) != true)
					throw new OperationCanceledException();

				try {
					CancelableOperation.ExecuteInThread(delegate(SimpleCommunicationsContext oc) {
						CancelableOperation.Progress.LogMessage(lockController ? StringTable.StrLockingController : StringTable.StrUnlockingController);
						this.Controller.LockController(lockController, dlg.LockCode, oc);
					}, new SimpleCommunicationsContext(), 500);

					// Controller is now locked/unlocked so we can quit
					break;
				}
				catch (Exception e) {
					if (e.IsCancel())
						throw e.PreserveStack();

					bool lastAttempt = (e is Controller.ControllerLockedException) && (e as Controller.ControllerLockedException).IsLastAttempt;

					MPErrorReport.ReportError(this, Localizable.StrError, e);

					// the user has tried too many times to unlock so give up
					if (lastAttempt)
						throw new OperationCanceledException();
				}
			} while (true);
		}

		#region LockControler Commands

		// Check if we are allowed to lock or unlock the controler
		private void Cmd_LockControler_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
			// The command parameter selects the direction: true locks, false unlocks.
			bool lockController = Convert.ToBoolean(e.Parameter);
			bool canExecute = Controller != null
					// Enable lock and disable unlock
					&& lockController != Controller.IsLocked;
			e.CanExecute = canExecute
					// Check if the upload is complete before trying to lock.
					&& (!lockController || Controller.IsSynchronized);
		}

		// Execute the lock or unlock action on the controler
		private void Cmd_LockControler_Execute(object sender, ExecutedRoutedEventArgs e) {
			bool lockController = Convert.ToBoolean(e.Parameter);

			// Locking is refused unless enabled in settings; unlocking is always allowed so a
			// locked controller can still be recovered.
			if (lockController && !Properties.Settings.Default.ControllerLockEnabled) {
				MPErrorReport.DisplayWarning(this, StringTable.StrLockController, StringTable.StrThisFeatureIsNotEnabledInSettings);
				return;
			}

			RunTryCatchBlock(delegate() {
				LockUnlockController(lockController);

				// Switch to synchronized mode if the project was synchronized
				if (Controller.IsLocked && (Controller.ConnectionState == ConnectionState.ConnSync)) {
					SetConnectionState(ConnectionState.ConnTool);
				}
			});
		}

		#endregion

		#region ResetControler Commands

		// Check if we are allowed to Reset the controler
		private void Cmd_ResetControler_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
			// As reset does not require any exchange with the controller, it only requires to be connected.
			e.CanExecute = Controller != null
				// Note: the direct edit mode used to be disabled here.
				// However as we are moving to a full COMM channel restriction-free environment,
				// we must allow reset even when in direct mode to allow recovery of programs when in exception mode
					&& Controller.IsConnected;
		}

		/// <summary>
		/// Reset the Controller
		/// </summary>
		/// <param name="askConfirmation">Callers indicates if he wants user confirmation before resetting the controller.
		/// In some situation the control delegates this work to the caller.</param>
		/// <returns>True if reset was performed</returns>
		public bool ResetController(bool askConfirmation) {

			bool isInBootMode = false;
			// Check if in boot mode
			try {
				// The boot-mode probe waits for up to three command timeouts; if it throws, the
				// failure is only logged and isInBootMode stays false, so the generic confirmation
				// below is shown instead.
				isInBootMode = CancelableOperation.ExecuteWithResultInThread<TimeoutCommunicationsContext, bool>(delegate(TimeoutCommunicationsContext oc) {
					return BootModeCommand.IsInBootMode(Controller, oc);
				}, new TimeoutCommunicationsContext(Controller.ConnectionSettings.TimeoutCommand * 3), 500);

				// request reset confirmation unless we are sure we are in boot mode (otherwise always ask)
				if (isInBootMode && askConfirmation) {
					if (MPMessageBox.Show(MPMessageBox.Outlook.Question, this, StringTable.StrResetController, StringTable.StrThisWillRunSystem___,
						TaskDialogButton.YesNo, TaskDialogResult.No) != TaskDialogResult.Yes) {
						return false;
					}
				}
			}
			catch (Exception ex) {
				Logger.LogMessage(LogMessageType.Debug, ex.Message, ex);
			}

			// Request reset confirmation if we cannot verify we are in boot mode
			if (!isInBootMode && askConfirmation) {
				if (MPMessageBox.Show(MPMessageBox.Outlook.Question, this, StringTable.StrResetController, StringTable.StrThisWillTerminateCommunications___,
					TaskDialogButton.YesNo, TaskDialogResult.No) != TaskDialogResult.Yes) {
					return false;
				}
			}

			// Open output window if the user wants
			if (Properties.Settings.Default.OpenOutputDuringReset) OpenOutputWindow();

			try {
				// The connection state is captured before the reset so it can be restored
				// afterwards; a Disconnected state is left as it is.
				Controller ctrl = Controller;
				ConnectionState state = ctrl.ConnectionState;
				// The following interface is out-of-date and there is no point in pursuing any sort of comunication with the controller.
				bool extraPrompt = state >= ConnectionState.Connected && ctrl.StaticData?.ID == 400;

				// Perform the actual reset (on a UI context):
				bool cleared = CancelableOperation.ExecuteWithResultInUIContext(delegate(ICommunicationsContext oc) {
					if (!BootModeCommand.IsInBootMode(ctrl, oc)) {
						BootModeCommand.ExecuteBootModeCommand(ctrl, oc);
					}
					// The delegate returns true once the reset command has been sent, so the saved
					// connection state is restored below.
					return true;
				}, 0);
				if (!cleared)
					return false;
				// restore state
				if (state != ConnectionState.Disconnected)
					SetConnectionState(state);
			}
			catch (Exception ex) {
				Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
				return false;
			}
			return true;
		}

		// Check if we are allowed to reset the controler
		private void Cmd_ResetControler_Execute(object sender, ExecutedRoutedEventArgs e) {
			ResetController(true);
		}

		#endregion

		#region DownloadContents Commands

		// Check if we are allowed to download contents
		private void Cmd_DownloadContents_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
			e.CanExecute = Controller != null && Controller.IsConnected && Controller.IsInChannelMode;
			e.ContinueRouting = false;
		}

		private void Cmd_DownloadContents_Execute(object sender, ExecutedRoutedEventArgs e) {
			RunTryCatchBlock(delegate() {
				FolderBrowserDialog dlg = new FolderBrowserDialog("DownloadControllerContents");
				dlg.Description = StringTable.StrChooseWhereToStoreControllerFiles;
				if (dlg.ShowDialog() == true) {
					Controller.DownloadContents(dlg.SelectedPath, true, false);
				}
			});
		}

		#endregion

		#region Commands <Configure Features>

		private void Cmd_EnableFeatures_Execute(object sender, ExecutedRoutedEventArgs e) {
			e.Handled = true;
			FeatureConfigurationWindow dlg = new FeatureConfigurationWindow(Controller);
			ShowChildDialog(this, dlg, true, WindowLocation.CenterApp);
			// Reset the controller if a state has changed
			if (dlg.HasChangedFeatureState) {
				if (MPMessageBox.Show(MPMessageBox.Outlook.Question, this, StringTable.TitleControllerReset,
					StringTable.StrDoYouWantToResetTheControllerNow, TaskDialogButton.YesNo, TaskDialogResult.Yes) == TaskDialogResult.Yes) {
					ResetController(true);
				}
			}
		}

		private void Cmd_EnableFeatures_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
			e.CanExecute = Controller != null && Controller.IsInChannelMode;
			e.ContinueRouting = false;
		}

		#endregion

		#region Additional Tools

		/// <summary>
		/// Clear the output log textbox of all text
		/// </summary>
		public void Cmd_ClearOutputWindow_Execute(object sender, ExecutedRoutedEventArgs e) {

			if (OutputLog != null) OutputLog.Clear();
		}

		/// <summary>
		/// Determine whether we can execute Clear output log window
		/// We can execute only if the textbox holder exists
		/// and it has a length.
		/// </summary>
		public void Cmd_ClearOutputWindow_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
			// Clearing is disabled when the log is empty.
			e.CanExecute = OutputLog != null && !string.IsNullOrEmpty(OutputLog.Text);
			e.ContinueRouting = false;
		}
		#endregion

		// Controller -> Memory Card Manager ...
		private void Cmd_MemoryCardManager_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
			e.CanExecute = Controller != null
				&& Controller.IsInChannelMode
				// Disable SD Card Manager for controllers that do not support this feature
				&& Controller?.StaticData?.Memory?.SupportsSDMemoryCard == true;
			e.ContinueRouting = false;
		}

		private void Cmd_MemoryCardManager_Execute(object sender, ExecutedRoutedEventArgs e) {
			try {
				// The manager is opened only when the card is detected and, for a project, after
				// it has been saved and prepared for comparison; any failure stops here.
				if (!Controller.mcDetect()) {
					MPMessageBox.Show(MPMessageBox.Outlook.Warning, this, StringTable.StrMemoryCardNotInstalled, StringTable.StrMemoryCardIsNotInstalledOrCannotBeDetectedByTheController);
					return;
				}

				if (Project.IsProject) {
					// If the project directory doesn't already exists, then save it.
					ProjectSave(Project, ProjectComponent.All, true, true);
					// Prepare the project for comparison (do not force reset file sizes).
					ProjectPrepareForProjectCheck(null, true);
				}
			}
			catch (Exception ex) {
				// Log the failure and do not open the manager.
				Logger.LogMessage(LogMessageType.Error, string.Format(StringTable.StrFILEDETECTFailed_0_, ex.Message), ex);
				return;
			}

			var memoryManager = new MemoryCardManagerWindow(this);
			ShowChildDialog(this, memoryManager, true, WindowLocation.CenterApp);

			try {
				// After the manager closes, the program list is refreshed, and the project is
				// synchronized again only if it was synchronized before.
				if (memoryManager.UpdateNeeded) {
					Controller.UpdateControllerProgramList();
					if (Controller.IsSynchronized) {
						// The MCOMMAND(s) modified the build. Synchronize again (do not force links check).
						ProjectSynchronize(Project, ProjectCreateMethod.CreateFromController, ProjectCheckStatusReport.UseAppSettings);
					}
				}
			}
			catch (Exception ex) {
				// Generic error. Assume failed synchronization.
				RunTryCatchBlock(delegate () {
					// Any failure during resynchronization drops the connection back to Connected.
					SetConnectionState(ConnectionState.ConnTool);
				});
				Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
			}
		}

		#endregion
	}
}
