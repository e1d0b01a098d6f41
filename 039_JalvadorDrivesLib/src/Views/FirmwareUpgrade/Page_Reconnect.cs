/*
 * Progress page for the reconnect state, built the same way as the load page. It relabels the
 * close button as abort, appends logged messages to its text box and blocks going back. Next is
 * enabled only once the context is no longer busy.
 */
using Jalvador.SharedLibrary;
using Jalvador.DrivesLib.Models.Functions.FirmwareUpgrade;
using Jalvador.DrivesLib.Properties;
using Jalvador.DrivesLib.Models;
using System.ComponentModel;

namespace Jalvador.DrivesLib.Views.FirmwareUpgrade
{
    /// <summary>
    /// Interaction logic for Page_Reconnect.xaml
    /// </summary>
    public partial class Page_Reconnect : FirmwareUpgradePageBase
    {
        public Page_Reconnect(WizardDialog parent)
            : base(Localizable.StrReconnect, Localizable.StrReconnectingToDevice, parent, true)
        {
            this.CloseButtonText = Localizable.btnTextAbort;
            PromptText = string.Empty;

            // IsBusy changes are forwarded as CanMoveToNextPage notifications, so the Next button
            // state is reevaluated.
            Context.PropertyChanged += OnContextPropertyChanged;

            InitializeComponent();
        }

        private void OnContextPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsBusy")
            {
                NotifyPropertyChanged("CanMoveToNextPage");
            }
        }

        protected override bool RecognizeState(IFunctionState state)
        {
            return state is State_Reconnect;
        }

        protected override void OnMessageLogged(string message)
        {
            base.OnMessageLogged(message);

            if (!string.IsNullOrWhiteSpace(message))
            {
                // Whitespace-only messages are dropped. Any other message is ended with CRLF
                // unless it already ends in "\n".
                this.__TextBox.AsyncAppendMessage(message.EndsWith("\n") ? message : message + "\r\n");
            }
        }

        public override bool CanMoveToPrevPage
        {
            get { return false; }
        }

        public override bool CanMoveToNextPage
        {
            get
            {
                return !Context.IsBusy;
            }
            // Assignments are ignored, and the getter alone decides whether Next is enabled.
            set
            {
            }
        }
   }
}
