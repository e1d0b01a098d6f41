/*
 * Provides the wizard page for the RTEX drives step of modifying the startup program, with a
 * STARTUPProgramEditor as its data context. Next, previous and activation calls are passed to that
 * editor. The page also exposes setters for its title, description, close button text and
 * navigation state, and restores its default title and description on deactivation.
 */
using System.Windows;

using Jalvador.SharedLibrary;
using Jalvador.PlugIns.ModulePanasonicRTEX.Themes;

namespace Jalvador.PlugIns.ModulePanasonicRTEX
{
    /// <summary>
    /// Interaction logic for PanasonicRTEXModifyStartupProgramWizardPage.xaml
    /// </summary>
    public partial class PanasonicRTEXModifyStartupProgramWizardPage : WizardPageBaseWithHelp
    {
        internal PanasonicRTEXModifyStartupProgramWizardPage(WizardDialog dialog, STARTUPProgramEditor startupProgramParser)
            : base(Properties.Localizable.StrRTEXDrives,
                Properties.Localizable.StrProcessParametersOfPanasonicRTEXDrives,
                dialog)
        {
            // The editor is assigned before InitializeComponent, so the page's bindings have it as
            // their source from the outset.
            DataContext = MySTARTUPProgramParser = startupProgramParser;

            this.InitializeComponent();
        }

        #region Public Properties

        public override string HelpKeyword => "MotionPerfect/Modify_STARTUP";

        public void SetTitle(string title)
        {
            Title = title;
        }

        public void SetDescription(string description)
        {
            Description = description;
        }

        public void SetCloseButtonText(string text)
        {
            // A null text restores the default close button caption.
            CloseButtonText = text == null ? DefaultCloseButtonText : text;
        }

        bool _canMoveToPrevPage = true;
        public override bool CanMoveToPrevPage => _canMoveToPrevPage;

        /// <summary>
        /// The change notification is raised only when the value actually changes, so repeated
        /// calls with the same value cause no update.
        /// </summary>
        public void EnableMoveToPrevPage(bool enable)
        {
            if (_canMoveToPrevPage != enable)
            {
                _canMoveToPrevPage = enable;
                NotifyPropertyChanged("CanMoveToPrevPage");
            }
        }

        bool _canMoveToNextPage = true;
        public override bool CanMoveToNextPage => _canMoveToNextPage;

        public void EnableMoveToNextPage(bool enable)
        {
            if (_canMoveToNextPage != enable)
            {
                _canMoveToNextPage = enable;
                NotifyPropertyChanged("CanMoveToNextPage");
            }
        }

        internal STARTUPProgramEditor MySTARTUPProgramParser { get; private set; }

        #endregion

        #region Wizard Page Methods

        /// <summary>
        /// The editor's return value is passed back unchanged as the page's answer.
        /// </summary>
        public override bool OnNextPage()
        {
            return MySTARTUPProgramParser.OnNextPage();
        }

        public override bool OnPrevPage()
        {
            return MySTARTUPProgramParser.OnPrevPage();
        }

        public override void OnActivatePage()
        {
            MySTARTUPProgramParser.OnActivatePage();
        }

        /// <summary>
        /// Restores the default title and description, so any text set through SetTitle or
        /// SetDescription while the page was active does not carry over to the next activation.
        /// </summary>
        public override void OnDeactivatePage()
        {
            SetTitle(Properties.Localizable.StrRTEXDrives);
            SetDescription(Properties.Localizable.StrProcessParametersOfPanasonicRTEXDrives);
        }
        #endregion
    }
}
