/*
 * Runs the actual reprogramming. OnActivatePage resets the page, makes this page the
 * CancelableOperation UI helper and progress sink, and saves and clears DisplayReadyAtTheEnd. It
 * then queues DoProgram on the dispatcher. DoProgram connects the wizard's own connection in a
 * background operation, sends the program command for the selected image, then disconnects and
 * reconnects, and it records the outcome in the context's FPGAProgramError. Navigation stays
 * disabled until success, a failure jumps to the finish page, and OnDeactivatePage restores the
 * global CancelableOperation settings.
 */
using System;

using System.Windows;
using System.Windows.Controls;

using Interop = Jalvador.CommunicationsLibrary.FPGA_PROGRAM;

using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.LocalResources;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for ProgramFPGAWizardPage_Program.xaml
    /// </summary>
    public partial class ProgramFPGAWizardPage_Program : WizardPageBase, CancelableOperation.IUIHelper
    {
        private bool _isReady;
        private bool _oldDisplayReadyAtTheEnd;
        /// <summary>
        /// Swapped in as the global progress only while controller.IsConnected is cleared, so
        /// anything reported by that step stays off the visible Progress indicator.
        /// </summary>
        private ProgressIndicator nullProgress = new ProgressIndicator();

        public ProgramFPGAWizardPage_Program(WizardDialog dlg) : base(StringTable.StrReProgram, StringTable.StrProgrammingInProgress, dlg)
        {
            Progress = new ProgressIndicator();
            this.DataContext = this;
            InitializeComponent();
        }

        /// <summary>
        /// Null if the wizard's DataContext is not a ProgramFPGAContext. The page assumes the
        /// factory in ProgramFPGAWizard set it.
        /// </summary>
        public ProgramFPGAContext Context { get { return this.Wizard.DataContext as ProgramFPGAContext; } }

        public ProgressIndicator Progress { get; private set; }

        void CancelableOperation.IUIHelper.ShowUIAndContinue()
        {
        }

        private void OnMessageLogged(string message)
        {
            Logger.LogMessage(LogMessageType.Information, message);
        }

        /// <summary>
        /// Both directions are gated by _isReady, which only EnableNavigation and a successful
        /// DoProgram change.
        /// </summary>
        public override bool CanMoveToNextPage 
        { 
            get { return _isReady; } 
        }

        public override bool CanMoveToPrevPage 
        { 
            get { return _isReady; } 
        }

        public override string NextButtonText
        {
            get { return StringTable.StrReconnect; }
        }

        /// <summary>
        /// Clearing the error makes FPGAProgrammed true again, so a repeated visit starts from
        /// success rather than from the previous failure.
        /// </summary>
        public override void OnResetPage()
        {
            Context.FPGAProgramError = null;

            //reset text of the textbox
            TextBox.Text = string.Empty;
            
            ShowHideMessage(false, null, null);

            // Disables Next/Back together with Finish and Cancel, so the user cannot leave the
            // page before DoProgram decides the outcome.
            EnableNavigation(false);
            Progress.IsVisible = false;
        }

        private void EnableNavigation(bool enable)
        {
            _isReady = enable;
            Wizard.EnableFinishButton = Wizard.EnableCancelButton = enable;
            
            NotifyPropertyChanged("CanMoveToNextPage");
            NotifyPropertyChanged("CanMoveToPrevPage");
        }

        public override bool SkipBackward
        {
            get
            {
                return true;
            }
        }

        public override void OnActivatePage()
        {
            OnResetPage();

            TextBox.Text = StringTable.StrWARNINGFPGAProgrammingInProgress;
            
            CancelableOperation.UIHelper = this;
            // The old value is kept so OnDeactivatePage can put it back. These globals are shared,
            // so activate and deactivate must stay paired.
            _oldDisplayReadyAtTheEnd = CancelableOperation.DisplayReadyAtTheEnd;
            CancelableOperation.DisplayReadyAtTheEnd = false;

            CancelableOperation.Progress = Progress;

            Progress.MessageLogged += OnMessageLogged;
            
            // Queued rather than called directly, so activation returns and the page is displayed
            // before the long blocking operation begins.
            this.Dispatcher.BeginInvoke(new Action(DoProgram));
        }

        public override void OnDeactivatePage()
        {
            Progress.MessageLogged -= OnMessageLogged;
            CancelableOperation.Progress = null;
            CancelableOperation.UIHelper = null;
            CancelableOperation.DisplayReadyAtTheEnd = _oldDisplayReadyAtTheEnd;
        }

        /// <summary>
        /// Switches between the log view and the message panel. Showing a message also relabels the
        /// close button to Close, and a null imageKey hides the icon.
        /// </summary>
        private void ShowHideMessage(bool showMessage, string message, ResourceKey imageKey)
        {
            if (showMessage)
            {
                log.Visibility = Visibility.Collapsed;
                this.message.Visibility = Visibility.Visible;
                this.messageText.Text = message;
                if (imageKey != null)
                {
                    ImageHelper.SetSourceResourceKey(this.messageIcon, (ResourceKey)imageKey);
                    this.messageIcon.Visibility = Visibility.Visible;
                }
                else
                {
                    this.messageIcon.Source = null;
                    this.messageIcon.Visibility = Visibility.Collapsed;
                }
                this.CloseButtonText = StringTable.StrClose;
            }
            else
            {
                this.message.Visibility = Visibility.Collapsed;
                log.Visibility = Visibility.Visible;
                this.CloseButtonText = Localizable.StrCancel;
            }
            UpdateLayout();
        }
        
        private void DoProgram()
        {
            int imageVersion;

            var controller = Context.Controller;
            var connection = Context.Connection;

            // Progress is redirected to nullProgress only for the IsConnected change, and the real
            // indicator is reinstated straight after.
            CancelableOperation.Progress = nullProgress;
            controller.IsConnected = false;
            CancelableOperation.Progress = Progress;

            Progress.IsIndeterminate = true;
            Progress.IsVisible = true;

            // Need to open the output window so we can see the logging it writes when we execute the program commands,
            // so it seems an easy accessible route to give the use that info.
            Context.MainWindow.OpenOutputWindow();

            // Set only inside the operation, right before a throw. After a normal finish it is
            // still null, so the assignment below stores null and FPGAProgrammed stays true.
            string pendingError = null;
            try
            {
                // Cancel stays off for the whole run, and the finally block turns it back on on
                // both paths.
                Wizard.EnableCancelButton = false;

                if (Context.SelectedImage == null)
                    throw new ApplicationException(StringTable.StrFPGAVariantNotSelected);

                imageVersion = Context.SelectedImage.Program;

                CancelableOperation.ExecuteInThread(
                    (oc) =>
                    {
                        // Uses the wizard's separate connection with the controller's settings.
                        // The controller itself was marked disconnected above.
                        connection.Connect(controller.ConnectionSettings, oc);

                        this.TextBox.AsyncAppendMessage("\n");
                        this.TextBox.AsyncAppendMessage(StringTable.StrProgrammingInProgress);
                        Description = StringTable.StrProgrammingInProgress;

                        if (!Interop.ExecuteProgram(
                                connection.CommandQueue,
                                imageVersion,
                                oc))
                        {
                            pendingError = oc.Error.ErrorString;

                            throw new ApplicationException(pendingError);
                        }

                        this.TextBox.AsyncAppendMessage(StringTable.StrDone + "\n");

                        //disconnect
                        connection.Disconnect();
                        // After programming, the connection is dropped and reopened after a 100 ms
                        // pause, so a failure to reconnect also lands in the catch block.
                        System.Threading.Thread.Sleep(100);
                        connection.Connect(controller.ConnectionSettings, oc);
                    },
                    new SimpleCommunicationsContext(), // Use the form of the function that can be cancelled: since the whole operation is in a
                        // dialog box, the user will expect to be able to cancel if the connection is lost
                    0);                 // Infinite timeout: this can take a very long time. E.g. on a new controller with a full set of profiles
                                        // it takes about 1 minute 50 seconds to write the FPGA image to flash

                Context.FPGAProgramError = pendingError;

                // On success the user is told to power-cycle and press Reconnect. Navigation is
                // enabled by setting _isReady directly, which leaves the Finish button state as it
                // is.
                ShowHideMessage(true, StringTable.StrPowerCycleAndPressReconnect, IconWarningKey);

                _isReady = true;
                NotifyPropertyChanged("CanMoveToNextPage");
                NotifyPropertyChanged("CanMoveToPrevPage");
            }
            catch (Exception exc)
            {
                // Any non-empty message makes FPGAProgrammed false and selects the stop icon. The
                // warning icon appears only if the exception message is empty.
                Context.FPGAProgramError = exc.Message;

                ShowHideMessage(true, exc.Message, Context.FPGAProgrammed ? IconWarningKey : IconStopKey);
                
                // The exact-type check means only a plain CancelableOperationException, which is
                // the user cancelling, skips the error report. Subclasses are still reported.
                if (exc.GetType() != typeof(CancelableOperationException))
                    MPErrorReport.ReportError(Wizard, Localizable.StrError, exc);

                Wizard.GotoFinishPage();
            }
            finally
            {
                Progress.IsVisible = false;
                Wizard.EnableCancelButton = true;
            }
        }
    }
}
