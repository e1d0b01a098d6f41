/*
 * Final page, which waits for the controller to come back after programming and reports the
 * combined outcome. Activation resets the page, sets HasReconnected to false, installs this page
 * in the CancelableOperation globals and queues Reconnect on the dispatcher. Reconnect waits
 * through the context's ReconnectHelper and then shows a result built from its own outcome
 * together with the FPGAProgramError left by the Program page. OnDeactivatePage restores the
 * globals and re-enables Cancel.
 */
using System;

using System.Windows;
using System.Windows.Controls;

using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;
using Jalvador.MotionPerfect.LocalResources;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for ProgramFPGAWizardPage_Reconnect.xaml
    /// </summary>
    public partial class ProgramFPGAWizardPage_Reconnect : WizardPageBase, CancelableOperation.IUIHelper
    {
        private bool _isReady;
        private bool _oldDisplayReadyAtTheEnd;
        private ProgressIndicator nullProgress = new ProgressIndicator();

        public ProgramFPGAWizardPage_Reconnect(WizardDialog dlg)
            : base(StringTable.StrReconnect, StringTable.StrReconnectingToController, dlg)
        {
            Progress = new ProgressIndicator();

            DataContext = this;
            InitializeComponent();
        }

        public ProgramFPGAContext Context { get { return this.Wizard.DataContext as ProgramFPGAContext; } }

        public ProgressIndicator Progress { get; private set; }

        void CancelableOperation.IUIHelper.ShowUIAndContinue()
        {
        }

        private void OnMessageLogged(string message)
        {
            Logger.LogMessage(LogMessageType.Information, message);
        }

        public override bool CanMoveToNextPage 
        { 
            get 
            {
                return _isReady;
            } 
        }

        public override bool CanMoveToPrevPage 
        { 
            get 
            {
                return _isReady; 
            } 
        }

        public override void OnResetPage()
        {
            //reset text of the textbox
            TextBox.Text = string.Empty;

            ShowHideMessage(false, null, null);

            EnableNavigation(false);
        }

        /// <summary>
        /// Ties Next/Back to _isReady and switches Finish and Cancel together, notifying so that
        /// bound buttons refresh.
        /// </summary>
        private void EnableNavigation(bool enable)
        {
            _isReady = enable;
            Wizard.EnableFinishButton = Wizard.EnableCancelButton = enable;
            NotifyPropertyChanged("CanMoveToNextPage");
            NotifyPropertyChanged("CanMoveToPrevPage");
        }

        public override void OnActivatePage()
        {
            OnResetPage();

            // Cleared first so that setting it to true at the end of Reconnect always raises a
            // change, even on a second visit.
            Context.HasReconnected = false;

            CancelableOperation.UIHelper = this;
            _oldDisplayReadyAtTheEnd = CancelableOperation.DisplayReadyAtTheEnd;
            CancelableOperation.DisplayReadyAtTheEnd = false;

            CancelableOperation.Progress = Progress;

            Progress.MessageLogged += OnMessageLogged;

            this.Dispatcher.BeginInvoke(new Action(Reconnect));
        }

        public override void OnDeactivatePage()
        {
            Progress.MessageLogged -= OnMessageLogged;
            CancelableOperation.Progress = null;
            CancelableOperation.UIHelper = null;
            CancelableOperation.DisplayReadyAtTheEnd = _oldDisplayReadyAtTheEnd;
            Wizard.EnableCancelButton = true;
        }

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

        /// <summary>
        /// If programming succeeded, the given message and icon are shown and Cancel is disabled,
        /// leaving Finish. Otherwise Finish is disabled and the programming error comes first,
        /// followed by a blank line and then the message, always with the stop icon.
        /// </summary>
        private void ShowFinalResult(string message, ResourceKey imageKey)
        {
            if (Context.FPGAProgrammed)
            {
                ShowHideMessage(true, message, imageKey);

                Wizard.EnableCancelButton = false;
            }
            else
            {
                Wizard.EnableFinishButton = false;
                string completeError = Context.FPGAProgramError + "\n\n" + message;
                ShowHideMessage(true, completeError, IconStopKey);
            }

        }
        
        private void Reconnect()
        {
            this.TextBox.AsyncAppendMessage(StringTable.MsgReconnectingToController);
            Description = StringTable.MsgReconnectingToController;

            bool success = false;
            bool operationCancelled = false;
            // Stays empty if WaitForResetToComplete returns false without throwing, and the
            // failure text is then formatted with an empty reason.
            string lastError = string.Empty;

            try
            {
                EnableNavigation(false);

                Progress.IsVisible = true;

                // IsDumping is set for the whole wait and cleared only on success, so after a
                // failure or exception it stays true.
                Context.ReconnectHelper.IsDumping = true;
                success = Context.ReconnectHelper.WaitForResetToComplete(Progress);
                if (success)
                {
                    Context.ReconnectHelper.IsDumping = false;

                    this.TextBox.AsyncAppendMessage(StringTable.StrDone + "\n");
                }
            }
            catch (Exception exc)
            {
                this.TextBox.AsyncAppendMessage("\n" + exc.Message);
                lastError = exc.Message;
                // Only the exact cancellation type counts as a user cancel. For a cancel, the raw
                // exception text is shown instead of the formatted failure message.
                if (exc.GetType() == typeof(CancelableOperationException))
                {
                    operationCancelled = true;
                }
            }
            finally
            {
                // Navigation is re-enabled whatever the outcome, and ShowFinalResult then turns
                // off Finish or Cancel according to FPGAProgrammed.
                EnableNavigation(true);
                Progress.IsVisible = false;
            }

            if (!success)
            {
                this.TextBox.AsyncAppendMessage("\n" + StringTable.ErrFailedToRestoreConnection + "\n");
                // The warning icon applies only when programming succeeded. After a programming
                // error, ShowFinalResult replaces it with the stop icon.
                ShowFinalResult(operationCancelled ? lastError : string.Format(StringTable.StrFailedToReconnect, lastError), IconWarningKey);
            }
            else
                ShowFinalResult(Context.FPGAProgrammed? StringTable.StrProgramFPGASuccessfull: StringTable.StrConnectionRestored, IconInformationKey);

            // Set on every path, success or failure, so it only marks that the attempt has
            // finished.
            Context.HasReconnected = true;
        }
    }
}
