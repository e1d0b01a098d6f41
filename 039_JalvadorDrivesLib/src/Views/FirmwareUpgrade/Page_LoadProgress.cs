/*
 * Progress page for the load and send states, with the close button relabeled as abort. Log
 * messages from the function are appended to the page's text box. Next stays disabled while the
 * context is busy. Each IsBusy change raises a CanMoveToNextPage notification, so anything bound
 * to it reads the value again.
 */
using System.ComponentModel;
using Jalvador.SharedLibrary;
using Jalvador.DrivesLib.Models.Functions.FirmwareUpgrade;
using Jalvador.DrivesLib.Properties;
using Jalvador.DrivesLib.Models;

namespace Jalvador.DrivesLib.Views.FirmwareUpgrade
{
    /// <summary>
    /// Interaction logic for Page_LoadProgress.xaml
    /// </summary>
    public partial class Page_LoadProgress : FirmwareUpgradePageBase
    {
        public Page_LoadProgress(WizardDialog parent)
            : base(Localizable.StrLoad, Localizable.StrLoadingFileOnDevice, parent, true)
        {
            this.CloseButtonText = Localizable.btnTextAbort;
            PromptText = string.Empty;
            // The handler is attached before InitializeComponent, so busy changes are tracked from
            // construction.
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
            return (state is State_Load) || (state is State_Send);
        }

        //This logs messages to the wizard window
        protected override void OnMessageLogged(string message)
        {
            base.OnMessageLogged(message);

            if (!string.IsNullOrWhiteSpace(message))
            {
                // A message gets CRLF appended unless it already ends with a newline. Blank or
                // whitespace-only messages are skipped. For example, "Loading" becomes
                // "Loading\r\n", while "Done\n" is appended as is.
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
            // The setter is empty because the value comes only from IsBusy, so assignments are
            // ignored.
            set
            {
            }
        }
  }
}
