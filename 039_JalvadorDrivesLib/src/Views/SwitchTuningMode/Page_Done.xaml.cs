/*
 * Final page of the tuning mode switch wizard, shown while the drive reconnects and then used to
 * report the outcome. RecognizeState accepts two states. State_Reconnect puts the page in its
 * reconnecting form and disables the dialog's cancel button. State_Done shows success or failure
 * based on Context.HasError and enables the cancel button again. Log messages arriving through
 * OnMessageLogged are appended to the page's text box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;
using d = Jalvador.DrivesLib.Properties;
using v = Jalvador.DrivesLib.Models.Functions.SwitchTuningMode;

namespace Jalvador.DrivesLib.Views.SwitchTuningMode
{
    /// <summary>
    /// Interaction logic for Page_Done.xaml
    /// </summary>
    public partial class Page_Done : SwitchTuningModePageBase
    {
        /// <summary>
        /// Starts true, so a first State_Reconnect leaves the value unchanged and raises no change
        /// notice.
        /// </summary>
        private bool _isReconnecting = true;
        private WizardDialog _dialog;

        public Page_Done(WizardDialog dialog)
            : base(d.Localizable.StrReset, d.Localizable.StrResetDrive, dialog, isProgressPage: true)
        {
            // When the mode change needs no drive reset, the page is named Done instead of keeping
            // the reset title.
            if (!Context.Tuning.NeedsResetToChangeMode)
            {
                PageName = SharedLibrary.Properties.Localizable.StrDone;
            }
            InitializeComponent();
            _dialog = dialog;
        }

        public override bool CanMoveToPrevPage => false;

        protected override bool RecognizeState(Models.IFunctionState state)
        {
            if (state is v.State_Reconnect)
            {
                IsReconnecting = true;

                Title = d.Localizable.StrReconnecting;
                Description = d.Localizable.StrReconnectingToDevice;
                CloseButtonText = d.Localizable.btnTextAbort;
                _dialog.EnableCancelButton = false;
                return true;
            }
            else if (state is v.State_Done)
            {
                IsReconnecting = false;

                Title = Localizable.StrDone;
                if (Context.HasError)
                {
                    Description = d.Localizable.StrTuningModeChangeFailed;
                }
                else
                {
                    Description = d.Localizable.StrTuningModeChangeSucceeded;
                }
                CloseButtonText = Localizable.StrClose;
                _dialog.EnableCancelButton = true;
                return true;
            }

            // Any other state is not claimed by this page.
            return false;
        }

        protected override void OnMessageLogged(string message)
        {
            base.OnMessageLogged(message);

            if (!string.IsNullOrWhiteSpace(message))
            {
                // Blank or whitespace-only messages are skipped. A message without a trailing \n
                // gets \r\n added, so "Reset" becomes "Reset\r\n" while "Ok\n" is kept as it is.
                __TextBox.AsyncAppendMessage(message.EndsWith("\n") ? message : message + "\r\n");
            }
        }

        public bool IsReconnecting
        {
            get => _isReconnecting;
            private set
            {
                if (_isReconnecting != value)
                {
                    _isReconnecting = value;
                    NotifyPropertyChanged(nameof(IsReconnecting));
                }
            }
        }
    }
}
