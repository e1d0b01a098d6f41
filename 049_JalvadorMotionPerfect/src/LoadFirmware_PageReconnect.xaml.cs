/*
 * Drives the firmware-load wizard page that re-establishes contact with the controller after it
 * resets. OnActivatePage installs this page as CancelableOperation's UI helper and progress sink,
 * then queues Reconnect on the dispatcher; OnDeactivatePage restores those globals. Reconnect may
 * first switch a serial boot-mode link to a newly chosen connection, then waits for the reset
 * through ReconnectHelper and runs NEW ALL after a store; on failure it retries once after a
 * power-cycle prompt. On success after flash programming it compares the controller's FPGA version
 * with the available images and may set Context.ProgramFPGA, which ends the wizard with a true
 * result. Navigation stays disabled until the attempt finishes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

using Jalvador.SharedLibrary;
using Jalvador.CommunicationsLibrary;
using Pelrorix.Windows.Controls;
using static Jalvador.SharedLibrary.CancelableOperation;
using Jalvador.SharedLibrary.XSD;
using System.Globalization;
using System.Linq;

namespace Jalvador.MotionPerfect
{
	/// <summary>
	/// Interaction logic for LoadFirmwareWizardPage_Reconnect.xaml
	/// </summary>
	public partial class LoadFirmwareWizardPage_Reconnect : LoadFirmwareWizardPage, IUIHelper
	{
		/// <summary>
		/// Gets the progress information
		/// </summary>
		public ProgressIndicator Progress { get; private set; } = new ProgressIndicator();
		/// <summary>
		/// Forwards each message raised by Progress to the log as Info; it is subscribed in
		/// OnActivatePage and removed in OnDeactivatePage, so only the active page logs.
		/// </summary>
		void OnMessageLogged(string message)
		{
			Logger.LogMessage(LogMessageType.Info, message);
		}
		ProgressIndicator nullProgress = new ProgressIndicator();
		/// <summary>
		/// Initializes a new instance of the <see cref="LoadFirmwareWizardPage_Reconnect"/> class.
		/// </summary>
		/// <param name="dlg">The Wizard Dialog.</param>
		public LoadFirmwareWizardPage_Reconnect(WizardDialog dlg) : base(LocalResources.StringTable.StrReconnect, LocalResources.StringTable.StrReconnectingToController, dlg)
		{
			// The XAML bindings resolve against this page, so Progress and the navigation
			// properties come from this instance.
			DataContext = this;

			PromptText = null;
			InitializeComponent();
		}

		void IUIHelper.ShowUIAndContinue()
		{
		}

		/// <see cref="WizardPageBase.CanMoveToNextPage"/>
		public override bool CanMoveToNextPage { get { return _isReady; } }

		/// <see cref="WizardPageBase.CanMoveToPrevPage"/>
		public override bool CanMoveToPrevPage { get { return _isReady; } }

		/// <summary>
		/// Backs both CanMoveToNextPage and CanMoveToPrevPage; only EnableNavigation changes it, so
		/// the user cannot leave the page while Reconnect is running.
		/// </summary>
		private bool _isReady;

		/// <see cref="WizardPageBase.OnResetPage"/>
		public override void OnResetPage()
		{
			// Cleared here and again at the start of Reconnect; only the FPGA check after a
			// successful reconnect can set it back to true.
			Context.ProgramFPGA = false;

			__TextBox.Text = string.Empty;
			ShowHideMessage(false, null, null, null);
			EnableNavigation(false);
		}

		/// <summary>
		/// Sets the ready flag and the Finish and Cancel buttons together, then raises change
		/// notifications so the wizard re-reads CanMoveToNextPage and CanMoveToPrevPage.
		/// </summary>
		void EnableNavigation(bool enable)
		{
			_isReady = enable;
			Wizard.EnableFinishButton = Wizard.EnableCancelButton = enable;
			NotifyPropertyChanged("CanMoveToNextPage");
			NotifyPropertyChanged("CanMoveToPrevPage");
		}

		#region FLASH Programming
		bool ControllerFPGAhasFlash
		{
			get
			{
				// Without static data, the value cached in Context is used instead of the
				// controller's own.
				if (Controller.StaticData == null)
				{
					return Context.ControllerFPGAhasFlash;
				}
				else
				{
					return Controller.StaticData.FPGAhasFlash;
				}
			}
		}
		bool ControllerSupportsFPGAProgramming
		{
			get
			{
				// With no static data the capability is worked out live: the VERSION and CONTROL
				// variables are read on a worker thread and the "FPGA_Programming" feature is
				// tested against them. If either read or parse fails, an ApplicationException is
				// thrown to the caller.
				if (Controller.StaticData == null)
				{
					return CancelableOperation.ExecuteWithResultInThread<SimpleCommunicationsContext, bool>(oc =>
					{
						double firmwareVersion;
						var versionInfo = new SystemVariable.Info_t("VERSION");
						// The version is parsed with the invariant culture and allows a sign, a
						// decimal point and surrounding spaces, so " 2.05" parses as 2.05 whatever
						// the user's locale.
						if (!SystemVariable.ExecuteGet(Controller.CommandQueue, versionInfo, null, oc) || !double.TryParse(versionInfo.value, NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out firmwareVersion))
						{
							throw new ApplicationException(LocalResources.StringTable.StrFailedToGetControllerFirmwareVersion);
						}

						int controllerType;
						var typeInfo = new SystemVariable.Info_t("CONTROL");
						if (!SystemVariable.ExecuteGet(Controller.CommandQueue, typeInfo, null, oc) || !int.TryParse(typeInfo.value, out controllerType))
						{
							throw new ApplicationException(LocalResources.StringTable.ErrFailedToGetControllerType);
						}

						// If the firmware version and controller type do not support the feature,
						// the result is false; otherwise the answer still depends on the flag kept
						// in Context.
						if (!FeaturesHelper.IsFeatureSupported("FPGA_Programming", firmwareVersion, controllerType))
						{
							return false;
						}
						else
						{
							return Context.ControllerSupportsFPGAProgramming;
						}
					}, new SimpleCommunicationsContext(), 500);
				}
				else
				{
					// With static data, both the controller flag and the presence of an FPGA
					// version must hold.
					return Controller.SupportsFPGAProgramming && Controller.StaticData.HasFPGAVersion;
				}
			}
		}

		#endregion
		#region Page Activation
		bool _oldDisplayReadyAtTheEnd;

		/// <see cref="WizardPageBase.OnActivatePage"/>
		public override void OnActivatePage()
		{
			// Resetting first disables navigation and clears the log, so every activation starts a
			// fresh attempt.
			OnResetPage();
			Context.HasReconnected = false;

			// Warn customer that flash is being programmed
			if (Context.FlashProgrammed)
			{
				__TextBox.Text = LocalResources.StringTable.StrWARNINGFlashProgrammingInProgress;
			}

			CancelableOperation.UIHelper = this;
			// The previous global setting is saved here and put back in OnDeactivatePage; the two
			// methods must stay paired, or other pages inherit this page's settings.
			_oldDisplayReadyAtTheEnd = CancelableOperation.DisplayReadyAtTheEnd;
			CancelableOperation.DisplayReadyAtTheEnd = false;
			CancelableOperation.Progress = Progress;
			Progress.MessageLogged += OnMessageLogged;

			// Queued rather than called so the page finishes activating and can render before the
			// blocking reconnect starts.
			Dispatcher.BeginInvoke(new Action(Reconnect));
		}

		/// <see cref="WizardPageBase.OnDeactivatePage"/>
		public override void OnDeactivatePage()
		{
			Progress.MessageLogged -= OnMessageLogged;
			CancelableOperation.Progress = null;
			CancelableOperation.UIHelper = null;

			CancelableOperation.DisplayReadyAtTheEnd = _oldDisplayReadyAtTheEnd;

			// Cancel is re-enabled on leaving, since ShowFinalResult may have disabled it.
			Wizard.EnableCancelButton = true;
		}
		#endregion

		/// <summary>
		/// Switches between the log view and the result message view. In message mode the close
		/// button reads Close, and the icon is hidden when imageKey is null; in log mode it reads
		/// Cancel. The prompt is always replaced, so passing null clears it.
		/// </summary>
		void ShowHideMessage(bool showMessage, string message, ResourceKey imageKey, string promptText)
		{
			if (showMessage)
			{
				__log.Visibility = Visibility.Hidden;
				__message.Visibility = Visibility.Visible;

				__messageText.Text = message;
				if (imageKey != null)
				{
					ImageHelper.SetSourceResourceKey(__messageIcon, imageKey);
					__messageIcon.Visibility = Visibility.Visible;
				}
				else
				{
					__messageIcon.Source = null;
					__messageIcon.Visibility = Visibility.Hidden;
				}
				CloseButtonText = LocalResources.StringTable.StrClose;
			}
			else
			{
				__message.Visibility = Visibility.Hidden;
				__log.Visibility = Visibility.Visible;

				CloseButtonText = Jalvador.SharedLibrary.Properties.Localizable.StrCancel;
			}

			PromptText = promptText;
			UpdateLayout();
		}
		/// <summary>
		/// A general error recorded in Context overrides the success path: Finish is disabled and
		/// the error text is shown above the message with a stop icon, whatever image was
		/// requested.
		/// </summary>
		void ShowFinalResult(string message, ResourceKey image)
		{
			if (!Context.HasGeneralError)
			{
				ShowHideMessage(true, message, image, LocalResources.StringTable.StrPressFinishToCompleteSequence);
				Wizard.EnableCancelButton = false;
			}
			else
			{
				Wizard.EnableFinishButton = false;

				PromptText = null;
				string err = Context.GeneralError + "\n\n" + message;
				ShowHideMessage(true, err, IconStopKey, null);
			}
		}

		/// <summary>
		/// Gives up on reconnecting. It disconnects on a worker thread, sending a CR first when a
		/// serial link was in boot mode, and logs any error rather than propagating it. It then
		/// records MsgFailedToReconnect as the general error so that ShowFinalResult takes its
		/// error branch.
		/// </summary>
		void FinishWizardWithCancel()
		{
			try
			{
				CancelableOperation.ExecuteInThread(oc =>
				{
					ConnectionSettings settings = Controller.ConnectionSettings;
					try
					{
						if (Controller.ConnectionSettings is ConnectionSettingsSerial && Context.WasInBootMode)
						{
							ReconnectHelper.SendCR();
						}
						Connection.Disconnect();
					}
					catch (Exception ex)
					{
						Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
					}
				}, new TimeoutCommunicationsContext(Controller.ConnectionSettings.TimeoutCommand), 500);
			}
			catch (Exception ex)
			{
				Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
			}

			Context.GeneralError = LocalResources.StringTable.MsgFailedToReconnect;
			ShowFinalResult(Jalvador.SharedLibrary.Properties.Localizable.StrOperationCancelled, IconWarningKey);
			Wizard.EnableCancelButton = true;
		}

		/// <summary>
		/// Runs on the UI thread and may call itself. A failed FirstAttempt moves to
		/// ConfirmSecondAttempt and recurses; that call moves to SecondAttempt and, on Yes,
		/// recurses again for the real retry. Any later failure goes straight to ShowFinalResult.
		/// </summary>
		void Reconnect()
		{
			Context.ProgramFPGA = false;
			// Second pass after a failed first attempt: ask for a power cycle, then retry once;
			// any answer but Yes cancels the wizard.
			if (Context.ReconnectionPhase == LoadFirmwareContext.ReconnectPhase.ConfirmSecondAttempt)
			{
				// The phase is advanced before prompting, so the recursive retry below runs the
				// normal reconnect path and cannot ask again.
				Context.ReconnectionPhase = LoadFirmwareContext.ReconnectPhase.SecondAttempt;
				__TextBox.AsyncAppendMessage(LocalResources.StringTable.MsgPowerCycleAndReconnect + "\n");
				var outlook = MPMessageBox.Outlook.Question;
				var button = TaskDialogButton.YesNo;
				var result = TaskDialogResult.Yes;
				if (MPMessageBox.Show(outlook, Wizard, LocalResources.StringTable.TitleLoadSystemSoftware, LocalResources.StringTable.MsgPowerCycleAndReconnect, button, result, true) == TaskDialogResult.Yes)
				{
					// retry
					Reconnect();
				}
				else
				{
					FinishWizardWithCancel();
				}
				// Returns before HasReconnected is set; the caller that recursed into this pass
				// continues and sets it.
				return;
			}

			__TextBox.AsyncAppendMessage(LocalResources.StringTable.MsgReconnectingToController);

			Description = LocalResources.StringTable.MsgReconnectingToController;

			// After a store from boot mode over a serial link, the user is asked for an Ethernet
			// connection to use for the restarted controller.
			if (Context.FlashProgrammed && Context.WasInBootMode && Controller.ConnectionSettings is ConnectionSettingsSerial)
			{
				// We're in boot mode so we need to prompt for the correct connection options
				ConnectionSettings connectionSettings = ConnectToPortAction.PromptForConnectionPort(this, Controller, ConnectionType.Ethernet);
				if (connectionSettings != null)
				{
					// If we got back the same controller info then skip the reconnect
					if (connectionSettings != Controller.ConnectionSettings)
					{
						try
						{
							Progress.IsVisible = true;
							CancelableOperation.ExecuteInThread(oc =>
							{
								ConnectionSettings oldSettings = Controller.ConnectionSettings;
								try
								{
									__TextBox.AsyncAppendMessage("\n" + string.Format(LocalResources.StringTable.MsgConnectingTo, connectionSettings.DescriptionNoType) + "\n");
									ReconnectHelper.SendCR();
									Connection.Disconnect();
									// Settings are swapped before connecting; the catch puts the
									// old settings back if disconnect or connect throws.
									Controller.ConnectionSettings = connectionSettings;
									Connection.Connect(Controller.ConnectionSettings, oc);
								}
								catch (Exception ex)
								{
									Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
									Controller.ConnectionSettings = oldSettings;
								}
							}, new TimeoutCommunicationsContext(Controller.ConnectionSettings.TimeoutCommand), 500);
							Progress.IsVisible = false;
						}
						catch (Exception ex)
						{
							Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
						}
					}
				}
				else
				{
					// User cancelled
					FinishWizardWithCancel();
					return;
				}
			}

			bool ok = false;
			bool cancelled = false;
			string error = string.Empty;

			try
			{
				EnableNavigation(false);
				Progress.IsVisible = true;
				// Kept on while waiting for the reset and cleared only if the wait succeeds.
				ReconnectHelper.IsDumping = true;

				// Controller has reset, attempt to reconnect
				ok = ReconnectHelper.WaitForResetToComplete(Progress);

				if (ok)
				{
					ReconnectHelper.IsDumping = false;
					__TextBox.AsyncAppendMessage(LocalResources.StringTable.StrDone + "\n");

					// NEW ALL runs only when the store page has reached After, and only outside
					// boot mode according to both the context and ReconnectHelper.
					if (Context.StoringPhase == LoadFirmwareContext.StorePhase.After)
					{
						var oc = new TimeoutCommunicationsContext();
						if ((!Context.InBootMode) && (!ReconnectHelper.IsInBootMode))
						{
							__TextBox.AsyncAppendMessage(LocalResources.StringTable.MsgInitializingDirectory);
							bool newAllOk = CancelableOperation.ExecuteWithResultInThread(oc0 =>
							{
								return LoadFirmwareWizard.CommandWithTimeout.Execute(Connection.CommandQueue, "NEW ALL", NewAllTimeoutMS, oc0);
							}, oc, 0);
							// Prints Done on success, Skipped when the controller reported the
							// command as unknown, and Failed otherwise.
							__TextBox.AsyncAppendMessage((newAllOk ? LocalResources.StringTable.StrDone : (LoadFirmwareContext.IsUnknownCommand(oc) ? LocalResources.StringTable.StrSkipped : Jalvador.SharedLibrary.Properties.Localizable.StrFailed)));
						}
					}
				}
			}
			catch (Exception ex)
			{
				__TextBox.AsyncAppendMessage("\n" + ex.Message);
				error = ex.Message;
				// Only the exact CancelableOperationException type counts as a user cancel; it
				// suppresses the second attempt below.
				if (ex.GetType() == typeof(CancelableOperationException))
				{
					cancelled = true;
				}
			}
			finally
			{
				EnableNavigation(true);
				Progress.IsVisible = false;
			}

			// Reconnection outcome
			if (!ok)
			{
				// Display a warning suggesting a power cycle followed by a restart attempt
				__TextBox.AsyncAppendMessage("\n" + LocalResources.StringTable.ErrFailedToRestoreConnection + "\n");
				// A retry is offered only once, from FirstAttempt, and never after a cancel.
				if ((Context.ReconnectionPhase == LoadFirmwareContext.ReconnectPhase.FirstAttempt) && !cancelled)
				{
					Context.ReconnectionPhase = LoadFirmwareContext.ReconnectPhase.ConfirmSecondAttempt;
					Reconnect();
				}
				else
				{
					ShowFinalResult(string.Format(LocalResources.StringTable.StrFailedToReconnect, error), IconWarningKey);
				}
			}
			else
			{
				if (Context.FlashProgrammed)
				{
					ShowFinalResult(LocalResources.StringTable.StrLoadFirmwareSuccessfull, IconInformationKey);

					// Check if the controller supports FPGA programming
					try
					{
						// The FPGA check runs inside its own try, so any failure here is logged as
						// a warning and leaves the success message and ProgramFPGA unchanged.
						Connection.Disconnect();
						Controller.IsConnected = true;
						if ((Controller.IsConnected) && (ControllerSupportsFPGAProgramming))
						{
							IEnumerable<FPGA_PROGRAM.FPGAImage_t> images = null;
							CancelableOperation.ExecuteInThread(oc =>
							{
								FPGA_PROGRAM.ExecuteEnumImages(Controller.CommandQueue, out images, oc);
							}, new SimpleCommunicationsContext(), 500);
							int controllerVersion = ProgramFPGAWizard.ControllerFPGAVersion(Controller);
							// The low byte holds the FPGA version and bits 8 to 14 hold the
							// program number; 0x0312 gives version 0x12 (18) and program 3.
							int controllerFPGA_Version = controllerVersion & 0xFF;
							int controllerFPGA_Program = (controllerVersion & 0x7F00) >> 8;

							// Stays true when no image matches the controller's program, so no
							// prompt is shown in that case.
							bool fpgaVersionLessThanUpdate = true;
							foreach (var image in images)
							{
								if (image.Program == controllerFPGA_Program)
								{
									// For version 18 against an image of version 20, 18 >= 20 is
									// false, which leads to the prompt below.
									fpgaVersionLessThanUpdate = controllerFPGA_Version >= image.Version;
									break;
								}
							}
							if (fpgaVersionLessThanUpdate == false)
							{
								// The prompt needs either an FPGA with flash or more than one
								// image; only a Yes answer sets ProgramFPGA, while No and Cancel
								// leave it false.
								if ((ControllerFPGAhasFlash) || (images.Count() > 1))
								{
									var outlook = MPMessageBox.Outlook.Question;
									var button = TaskDialogButton.YesNoCancel;
									var result = TaskDialogResult.Yes;
									if (MPMessageBox.Show(outlook, Wizard, LocalResources.StringTable.TitleProgramFPGA, LocalResources.StringTable.StrNewerFPGAVersionAvailable, button, result, true) == TaskDialogResult.Yes)
									{
										Context.ProgramFPGA = true;
									}
								}
							}
						}
					}
					catch (Exception ex)
					{
						Logger.LogMessage(LogMessageType.Warning, ex.Message, ex);
					}
				}
				else
				{
					ShowFinalResult(LocalResources.StringTable.StrConnectionRestored, IconInformationKey);
				}
			}

			Context.HasReconnected = true;
			// Setting DialogResult ends the wizard with a true result, which carries the FPGA
			// programming request out of this page.
			if (Context.ProgramFPGA)
			{
				Wizard.DialogResult = true;
			}
		}

	}
}
