/*
 * Wizard page for the collection step of the EtherCAT diagnostic wizard. Its data context is the
 * wizard itself. It holds its own back and next navigation flags, which other code switches
 * through the Enable methods. Each real change raises a property-change notification so bound
 * navigation controls update.
 */
using Jalvador.BaseLib;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    /// <summary>
    /// Interaction logic for EtherCATDiagnosticInfoWizard_CollectPage.xaml
    /// </summary>
    public partial class EtherCATDiagnosticInfoWizard_CollectPage : Jalvador.SharedLibrary.WizardPageBaseWithHelp
    {
        public override string HelpKeyword => "MotionPerfect/EtherCAT_Diagnostics";

        internal EtherCATDiagnosticInfoWizard_CollectPage(EtherCATDiagnosticInfoWizard wizard)
            : base(wizard.Dialog)
        {
            // The DataContext is set before InitializeComponent, so XAML bindings resolve against
            // the wizard from the start.
            DataContext = wizard;
            InitializeComponent();

            PageName = Properties.Localizable.StrCollect;
            Title = Properties.Localizable.StrCollectDiagnosticInformation;
        }

        /// <summary>
        /// Backing flag for CanMoveToPrevPage. It starts true, so backward navigation is allowed
        /// until disabled.
        /// </summary>
        private bool _canMoveToPrevPage = true;

        public override bool CanMoveToPrevPage
        {
            get { return _canMoveToPrevPage; }
        }

        public void EnableMoveToPrevPage(bool enable)
        {
            // A notification is raised only on an actual change, so repeated calls with the same
            // value cause no rebinding.
            if (_canMoveToPrevPage != enable)
            {
                _canMoveToPrevPage = enable;
                NotifyPropertyChanged("CanMoveToPrevPage");
            }
        }

        /// <summary>
        /// Backing flag for CanMoveToNextPage. It starts true, like the back flag.
        /// </summary>
        private bool _canMoveToNextPage = true;

        public override bool CanMoveToNextPage
        {
            get { return _canMoveToNextPage; }
        }

        public void EnableMoveToNextPage(bool enable)
        {
            if (_canMoveToNextPage != enable)
            {
                _canMoveToNextPage = enable;
                NotifyPropertyChanged("CanMoveToNextPage");
            }
        }

        public override bool SkipBackward => true;
    }
}
