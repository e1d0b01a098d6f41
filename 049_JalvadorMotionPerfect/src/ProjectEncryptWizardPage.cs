using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Base of the pages of the project encryption wizards (ProjectEncryptWizard). The wizard's
    /// DataContext is the encryption context (a ProjectEncryptor), which the pages reach through
    /// ProjectEncryptor; the help topic is the one the wizard gives each of its pages.
    /// </summary>
    public class ProjectEncryptWizardPage : WizardPageBase
    {
        #region Member Data

        private readonly string _helpTopic;

        #endregion

        #region Constructors

        public ProjectEncryptWizardPage()
        {
        }

        public ProjectEncryptWizardPage(string helpTopic, WizardDialog wizard)
            : base(wizard)
        {
            _helpTopic = helpTopic;
        }

        public ProjectEncryptWizardPage(string title, string description, string helpTopic, WizardDialog wizard)
            : base(title, description, wizard)
        {
            _helpTopic = helpTopic;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The encryption context the wizard was created with (ProjectEncryptWizard.CreateDialog
        /// sets it as the wizard's DataContext).
        /// </summary>
        public ProjectEncryptor ProjectEncryptor
        {
            get { return Wizard != null ? Wizard.DataContext as ProjectEncryptor : null; }
        }

        public override bool SupportsHelp
        {
            get { return !string.IsNullOrEmpty(_helpTopic); }
        }

        public override string HelpKeyword
        {
            get { return _helpTopic; }
        }

        #endregion
    }
}
