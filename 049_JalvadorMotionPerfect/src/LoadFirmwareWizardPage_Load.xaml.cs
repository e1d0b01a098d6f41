/*
 * Drives the firmware-load step of a wizard. Activating the page wires this page into the shared
 * CancelableOperation state and then queues LoadSystem on the dispatcher. LoadSystem connects to
 * the controller and, unless it is in boot mode, halts its programs and motion; it then deletes
 * the stored programs, transfers the system software, and reconnects. If halting fails, the page
 * shows a warning and waits for the user to confirm. Next then runs ContinueLoading, which repeats
 * only the delete, transfer and reconnect steps. Deactivating the page undoes the shared wiring
 * and restores the saved display flag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using Jalvador.MotionPerfect.LocalResources;

namespace Jalvador.MotionPerfect
{
    public partial class LoadFirmwareWizardPage_Load : LoadFirmwareWizardPage, CancelableOperation.IUIHelper
    {
        /// <summary>
        /// Progress sink that bindings and CancelableOperation report into while this page is
        /// active; OnDeactivatePage detaches it again.
        /// </summary>
        public ProgressIndicator Progress { get; private set; }
        /// <summary>
        /// Throwaway indicator that LoadSystem swaps in while it marks the controller disconnected,
        /// so that step's progress stays out of the page's own Progress.
        /// </summary>
        private ProgressIndicator nullProgress = new ProgressIndicator();

        /// <summary>
        /// Set only after a full load succeeds; it enables both Next and Back.
        /// </summary>
        private bool _isReady;
        /// <summary>
        /// True when halting programs and motion failed before the load; this drives
        /// NeedsConfirmation and the confirm-to-continue path.
        /// </summary>
        private bool _preLoadFailed;

        private void OnMessageLogged(string message)
        {
            // Copies every message raised by Progress into the application log as information.
            Logger.LogMessage(LogMessageType.Information, message, LogMessageSystemInfo.None);
        }

        public LoadFirmwareWizardPage_Load(WizardDialog dlg)
            : base(StringTable.StrLoad, StringTable.MsgLoadingSystemSoftware, dlg)
        {
            // Progress is assigned before InitializeComponent, and DataContext points at this
            // page, so XAML bindings find it on their first evaluation.
            Progress = new ProgressIndicator();
            DataContext = this;

            InitializeComponent();
        }

        #region IUIHelper Members

        void CancelableOperation.IUIHelper.ShowUIAndContinue()
        {
        }

        #endregion

        #region Overrides

        public override bool OnNextPage()
        {
            // When the pre-load step failed and the user confirmed, Next does not leave the page.
            // It clears the flag, refreshes Next, queues ContinueLoading, and returns false to
            // stay here.
            if (_preLoadFailed)
            {
                _preLoadFailed = false;
                NotifyPropertyChanged("CanMoveToNextPage");
                Dispatcher.BeginInvoke(new Action(ContinueLoading), new object[0]);

                return false;
            }

            return base.OnNextPage();
        }

        public override bool CanMoveToNextPage
        {
            // Because && binds tighter than ||, this reads as _isReady || (_preLoadFailed &&
            // ConfirmationDone). Next is allowed after a good load, or after a halt failure that
            // the user has confirmed.
            get { return _isReady || _preLoadFailed && ConfirmationDone ; }
        }

        public override bool CanMoveToPrevPage
        {
            get { return _isReady; }
        }

        public override bool SkipBackward
        {
            get { return true; }
        }

        public override void OnResetPage()
        {
            base.OnResetPage();

            // Clears the log, the flash flag, the error text, the flags and the confirmation, then
            // notifies every bound property so that Next, Back and the confirmation UI go back to
            // their initial state.
            __TextBox.Text = String.Empty;

            Context.FlashProgrammed = false;
            Context.GeneralError = String.Empty;

            ShowHideMessage(false, null, null, null);
            _isReady = false;
            _preLoadFailed = false;
            _confirmationDone = false;

            NotifyPropertyChanged("CanMoveToNextPage");
            NotifyPropertyChanged("CanMoveToPrevPage");
            NotifyPropertyChanged("NeedsConfirmation");
        }

        /// <summary>
        /// Holds the CancelableOperation.DisplayReadyAtTheEnd value from before activation, so that
        /// OnDeactivatePage can put it back.
        /// </summary>
        private bool _oldDisplayReadyAtTheEnd;

        public override void OnActivatePage()
        {
            // Every activation starts from a reset page, so a second pass through the wizard never
            // sees flags left over from the previous one.
            OnResetPage();

            CancelableOperation.UIHelper = this;

            _oldDisplayReadyAtTheEnd = CancelableOperation.DisplayReadyAtTheEnd;
            CancelableOperation.DisplayReadyAtTheEnd = false;

            CancelableOperation.Progress = Progress;
            Progress.MessageLogged += OnMessageLogged;
            // Queued rather than called directly, so that activation returns and the page can
            // render before loading starts.
            Dispatcher.BeginInvoke(new Action(LoadSystem), new object[0]);
        }

        public override void OnDeactivatePage()
        {
            // Mirrors OnActivatePage in reverse: it unsubscribes the logger, detaches the shared
            // progress and helper, and restores the saved flag.
            Progress.MessageLogged -= OnMessageLogged;
            CancelableOperation.Progress = null;
            CancelableOperation.UIHelper = null;

            CancelableOperation.DisplayReadyAtTheEnd = _oldDisplayReadyAtTheEnd;
        }


        #endregion

        #region Helpers

        private void ShowHideMessage(bool showMessage, string message, ResourceKey imageKey, string promptText)
        {
            // Safe to call from worker threads. Off the UI thread, the call re-posts itself to the
            // dispatcher asynchronously with the same arguments.
            if (CheckAccess())
            {
                if (showMessage)
                {
                    // Showing a message replaces the log panel. The icon is shown only when a
                    // resource key is given, and the close button becomes Close. Hiding brings the
                    // log back and sets the button to Cancel.
                    __log.Visibility = Visibility.Collapsed;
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
                        __messageIcon.Visibility = Visibility.Collapsed;
                    }
                    CloseButtonText = StringTable.StrClose;
                }
                else
                {
                     __message.Visibility = Visibility.Collapsed;
                    __log.Visibility = Visibility.Visible;
                    CloseButtonText = Jalvador.SharedLibrary.Properties.Localizable.StrCancel;
                }

                PromptText = promptText;
                UpdateLayout();
            }
            else
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    ShowHideMessage(showMessage, message, imageKey, promptText);}), 
                    new object[0]);
            }
        }

        private void LoadSystemCore(ICommunicationsContext oc)
        {
            // In boot mode the delete step is skipped here entirely. Otherwise, a failed delete
            // aborts the load with its error text as the exception message.
            if (!Context.InBootMode)
            {
                string errorMessage = String.Empty;
                if (!ExecuteDeleteAllPrograms(ref errorMessage))
                    throw new ApplicationException(errorMessage);
            }
            __TextBox.AsyncAppendMessage(StringTable.MsgLoadingSystemSoftware);
            Description = StringTable.MsgLoadingSystemSoftware;

            // ConnectionProgressHelper ties connection events to the shared progress for the
            // duration of the transfer; it is disposed before the reconnect below.
            using (new ConnectionProgressHelper(Connection.Events, CancelableOperation.Progress))
            {
                using (FirmwareLoaderProtocolWrapper ftpPutter = new FirmwareLoaderProtocolWrapper(Connection,
                    Context.SystemSoftwareConfig?.FtpUser,
                    Context.SystemSoftwareConfig?.FtpPassword,
                    Context.SystemSoftwareConfig?.FtpDirectory))
                {
                    // UseFtp falls back to false when SystemSoftwareConfig is null, and the FTP
                    // credentials are then passed as null.
                    if (!ftpPutter.TransferSystemSoftwareFromPcToController(Context.SystemSoftwareConfig?.UseFtp ?? false, 
                            Controller.ConnectionSettings, Context.FileName, oc))
                    {
                        __TextBox.AsyncAppendMessage(Jalvador.SharedLibrary.Properties.Localizable.StrFailed + "\n");
                        // A failed transfer logs Failed and throws, so the caller's catch reports
                        // the error and jumps to the finish page.
                        throw new ApplicationException(StringTable.ErrLoadingSoftwareToControllerFailed);
                    }
                }
            }
            __TextBox.AsyncAppendMessage(StringTable.StrDone + "\n");

            // Деактивираме връзката, за да извършим последваща инициализация
            Connection.Disconnect();

            System.Threading.Thread.Sleep(100); //Wait for disconnection

            // Reconnects with the same settings and operation context, after the short pause
            // above.
            Connection.Connect(Controller.ConnectionSettings, oc);
        }

        private void ContinueLoading()
        {
            try
            {
                // Skips the halt step that already failed and the user chose to ignore. It runs
                // only the delete, transfer and reconnect, then shows the same power-off warning
                // as a normal load.
                _preLoadFailed = false;

                NotifyPropertyChanged("NeedsConfirmation");
                ShowHideMessage(false, null, null, null);
                // ExecuteInThread is used synchronously here: the code after it runs only when
                // LoadSystemCore has finished, and an exception it throws lands in the catch
                // below.
                CancelableOperation.ExecuteInThread((SimpleCommunicationsContext oc) =>
                    {
                        LoadSystemCore(oc);
                    }, new SimpleCommunicationsContext()
                );

                ShowHideMessage(true, StringTable.StrWarningNotToPowerOffControllerDuringStoreOperation,
                    IconWarningKey, DefaultPromptText);
                _isReady = true;
                NotifyPropertyChanged("CanMoveToNextPage");
                NotifyPropertyChanged("CanMoveToPrevPage");
            }
            catch (System.Exception ex)
            {
                Context.GeneralError = ex.Message;
                ShowHideMessage(true, ex.Message, IconStopKey, null);

                // За CancelableOperationException не се издава съобщение, защото не е
                // грешка, а статус, че действието е прекъснато от потребителя.

                if (ex.GetType() != typeof(CancelableOperationException))
                {
                    // Every other exception is also reported through MPErrorReport before the
                    // wizard jumps to its finish page.
                    MPErrorReport.ReportError(Wizard, Jalvador.SharedLibrary.Properties.Localizable.StrError, ex);
                }

                Wizard.GotoFinishPage();
            }
        }

        private void LoadSystem()
        {
            // Progress is swapped for nullProgress only while IsConnected is set to false, then
            // restored before loading starts.
            CancelableOperation.Progress = nullProgress;
            Controller.IsConnected = false;
            CancelableOperation.Progress = Progress;

            Context.MainWindow.OpenOutputWindow();

            try
            {
                CancelableOperation.ExecuteInThread((SimpleCommunicationsContext oc) =>
                    {
                        if (Context.InBootMode)
                            __TextBox.AsyncAppendMessage(StringTable.StrControllerInBootLoaderMode + "\n");

                        Connection.Connect(Controller.ConnectionSettings, oc);

                        // A halt failure sets the flag and returns early from the worker delegate
                        // instead of throwing. No error report is made, and the page waits for
                        // confirmation.
                        _preLoadFailed = false;
                        if (!Context.InBootMode)
                        {
                            string errorMessage = String.Empty;
                            if (!ExecuteStopProgramsAndMovement(ref errorMessage))
                            {
                                _preLoadFailed = true;
                                ShowHideMessage(true, String.Format(StringTable.StrStopProgramsFailedWith, errorMessage),
                                    IconWarningKey, null);
                                return;
                            }
                        }

                        LoadSystemCore(oc);
                    }, new SimpleCommunicationsContext()
                );

                // When the halt failed, _isReady stays false. The notifications below still run,
                // so the confirmation UI and the Next state pick up _preLoadFailed.
                if (!_preLoadFailed)
                {
                    ShowHideMessage(true, StringTable.StrWarningNotToPowerOffControllerDuringStoreOperation,
                        IconWarningKey, DefaultPromptText);
                    _isReady = true;
                }
                NotifyPropertyChanged("NeedsConfirmation");
                NotifyPropertyChanged("CanMoveToNextPage");
                NotifyPropertyChanged("CanMoveToPrevPage");
            }
            catch (System.Exception ex)
            {
                Context.GeneralError = ex.Message;
                ShowHideMessage(true, ex.Message, IconStopKey, null);

                // За CancelableOperationException не се издава съобщение, защото не е
                // грешка, а статус, че действието е прекъснато от потребителя.

                if (ex.GetType() != typeof(CancelableOperationException))
                {
                    MPErrorReport.ReportError(Wizard, Jalvador.SharedLibrary.Properties.Localizable.StrError, ex);
                }

                Wizard.GotoFinishPage();
            }
        }

        private bool ExecuteStopProgramsAndMovement(ref string errorMessage)
        {
            // Halts the controller and then runs RS and MPE(0). On any failure it returns false,
            // with the context's error text in errorMessage.
            errorMessage = String.Empty;

            __TextBox.AsyncAppendMessage(StringTable.MsgStopProgramsAndMovement___);
            Description = StringTable.MsgStopProgramsAndMovement___;

            TimeoutCommunicationsContext context = new TimeoutCommunicationsContext();

            bool result = CancelableOperation.ExecuteWithResultInThread(delegate(TimeoutCommunicationsContext oc)
            {
                try
                {
                    // The first HALT is written raw and waits for a "\r\n>>" prompt. If that
                    // throws for any reason, HALT is retried through the command queue with three
                    // times the command timeout; for example, a TimeoutCommand of 2000 gives 6000.
                    Connection.WriteDataAndWaitForTerminator("\u001B0HALT\r", oc, new string[] { "\r\n>>" });
                }
                catch
                {
                    if (!LoadFirmwareWizard.CommandWithTimeout.Execute(Connection.CommandQueue, "HALT", Controller.ConnectionSettings.TimeoutCommand * 3, oc))
                        return false;
                }

                // RS uses the same tripled timeout, and a failure ends the delegate with false.
                if (!LoadFirmwareWizard.CommandWithTimeout.Execute(Connection.CommandQueue, "RS", Controller.ConnectionSettings.TimeoutCommand * 3, oc))
                    return false;

                // MPE(0) is written raw with no result check; only an exception from it would stop
                // the delegate.
                Connection.WriteDataAndWaitForTerminator("\u001B0MPE(0)\r", oc, new string[] { "\r\n>>" });

                return true;
            }, context
            );

            if (result)
            {
                __TextBox.AsyncAppendMessage(StringTable.StrDone + "\n");
                return true;
            }
            else
            {
                __TextBox.AsyncAppendMessage(Jalvador.SharedLibrary.Properties.Localizable.StrFailed + "\n");
                errorMessage = context.Error.ErrorString;
            }

            return false;
        }

        /// <summary>
        /// Deletes all programs with NEW ALL. A failure still counts as success in boot mode, or
        /// when the controller reports the command as unknown; it is then logged as Skipped.
        /// </summary>
        private bool ExecuteDeleteAllPrograms(ref string errorMessage)
        {
            errorMessage = String.Empty;

            __TextBox.AsyncAppendMessage(StringTable.MsgInitializingDirectory);
            Description = StringTable.MsgInitializingDirectory;

            try
            {
                TimeoutCommunicationsContext context = new TimeoutCommunicationsContext();

                bool result = CancelableOperation.ExecuteWithResultInThread(delegate(TimeoutCommunicationsContext oc)
                {
                    // Uses NewAllTimeoutMS rather than the tripled command timeout used by the
                    // halt commands.
                    return LoadFirmwareWizard.CommandWithTimeout.Execute(Connection.CommandQueue, "NEW ALL", NewAllTimeoutMS, oc);
                }, context
                );
                if (result)
                {
                    __TextBox.AsyncAppendMessage(StringTable.StrDone + "\n");
                    return true;
                }
                else if (context.Error != null)
                    errorMessage = context.Error.ErrorString;

                if (Context.InBootMode || LoadFirmwareContext.IsUnknownCommand(context))
                {
                    __TextBox.AsyncAppendMessage(StringTable.StrSkipped + "\n");
                    return true;
                }

                __TextBox.AsyncAppendMessage(Jalvador.SharedLibrary.Properties.Localizable.StrFailed + "\n");
            }
            catch (ApplicationException ex)
            {
                __TextBox.AsyncAppendMessage(Jalvador.SharedLibrary.Properties.Localizable.StrFailed + "\n" + ex.Message);
                errorMessage = ex.Message;
            }

            return false;
        }

        #endregion

        public bool NeedsConfirmation
        {
            // Bound by the view to show the confirmation control whenever the pre-load halt
            // failed.
            get { return _preLoadFailed; }
        }

        private bool _confirmationDone;

        public bool ConfirmationDone
        {
            get { return _confirmationDone; }
            set
            {
                // Only a real change raises notifications. Confirming restores the default prompt
                // and clearing empties it, and both cases refresh Next because CanMoveToNextPage
                // depends on this value.
                if (_confirmationDone != value)
                {
                    _confirmationDone = value;
                    NotifyPropertyChanged("ConfirmationDone");
                    if (_confirmationDone)
                        PromptText = WizardPageBase.DefaultPromptText;
                    else
                        PromptText = String.Empty;
                    NotifyPropertyChanged("CanMoveToNextPage");
                }
            }
        }
    }
}
