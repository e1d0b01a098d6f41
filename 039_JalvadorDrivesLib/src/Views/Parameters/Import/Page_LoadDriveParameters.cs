using System.ComponentModel;
using System.Windows;
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Models.Parameters.Import;
using Jalvador.DrivesLib.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.DrivesLib.Views.Parameters.Import
{
    public partial class Page_LoadDriveParameters : ImportParametersPageBase
    {
        private string _progressText;

        private ImportParameters _importParameters;
        
        /// <summary>
        /// Text indicating progress - bound to the message text in xaml
        /// </summary>
        public string ProgressText 
        {
            get { return _progressText; }
            set
            {
                if (_progressText != value)
                {
                    _progressText = value;
                    NotifyPropertyChanged();
                }
            }
        }
        
        public Page_LoadDriveParameters(WizardDialog parent) : base(Localizable.StrLoadParameters, Localizable.StrLoadParametersFromDevice, parent, true)
        {
            InitializeComponent();
            // Progress events from the context drive both the message text and the cancelable
            // operation's percentage.
            Context.Progress += Context_Progress;
            DataContextChanged += State_LoadDriveParameters_DataContextChanged;
            // The context is cached here and refreshed whenever the DataContext changes, so the
            // field follows the current model.
            _importParameters = Context;
        }

        /// <summary>
        /// Sets the cancel button text to Abort for the duration of this import step
        /// </summary>
        public override void OnActivatePage()
        {
            // The text is set before the base activation so the button shows Abort as soon as the
            // page appears.
            CloseButtonText = Localizable.btnTextAbort;
            base.OnActivatePage();
        }

        /// <summary>
        /// Resets the cancel button text
        /// </summary>
        public override void OnDeactivatePage()
        {
            // The default close text is restored on leaving so later pages do not inherit Abort.
            CloseButtonText = WizardPageBase.DefaultCloseButtonText;
            base.OnDeactivatePage();
        }

        /// <summary>
        /// Updates the message text when progress is reported
        /// </summary>
        /// <param name="message">Formatted message</param>
        /// <param name="percentage">Percentage, between 0 and 100, indicating the progress of the operation</param>
        private void Context_Progress(string message, int percentage)
        {
            ProgressText = message;
            CancelableOperation.Progress.Percentage = percentage;
        }

        private void State_LoadDriveParameters_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (_importParameters != null)
                _importParameters.Progress -= Context_Progress;
            _importParameters = Context;
            if (_importParameters != null)
                _importParameters.Progress += Context_Progress;
        }

        protected override bool RecognizeState(IFunctionState state) => state is State_LoadDriveParameters;

        /// <summary>
        /// Updates the message text when messages are logged
        /// </summary>
        /// <param name="message">Formatted message</param>
        protected override void OnMessageLogged(string message)
        {
            base.OnMessageLogged(message);
            // Blank logged messages are ignored so they never wipe out the last useful progress
            // text.
            if (!string.IsNullOrWhiteSpace(message))
                ProgressText = message;
        }

    }
}
