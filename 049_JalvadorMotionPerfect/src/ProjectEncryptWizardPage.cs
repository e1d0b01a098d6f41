using System;
using System.Windows;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.UI;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Base of the pages of the project encryption wizards (ProjectEncryptWizard). The wizard's
    /// DataContext is the encryption context (a ProjectEncryptor), which the pages reach through
    /// ProjectEncryptor; the help topic is the one the wizard gives each of its pages.
    /// </summary>
    public class ProjectEncryptWizardPage : WizardPageWithErrorToolTipBase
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

        #region Methods

        /// <summary>
        /// Lets the user choose a project folder (an existing project when openExisting is set)
        /// that validateProject accepts. Returns the chosen project file, or an empty string with
        /// FolderCleanupMode.None when the user cancels.
        /// </summary>
        protected string BrowseForProjectPath(FrameworkElement sender, bool openExisting, string path, out FolderCleanupMode cleanUp, EventHandler<ProjectValidationEventArgs> validateProject)
        {
            IMainWindow mainWindow = ProjectEncryptor != null ? ProjectEncryptor.MainWindow : MPSingletons.MainWindow;
            var dlg = new ProjectFolderBrowserDialog(mainWindow.ProjectManager, openExisting ? ProjectFolderBrowserDialog.Mode.OpenExisting : ProjectFolderBrowserDialog.Mode.OpenOrCreate, path, true, string.Empty, validateProject)
            {
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };

            // A null dialog result counts as cancel.
            if (mainWindow.ShowChildDialog(sender, dlg, true, Jalvador.Themes.WindowLocation.Center) == true)
            {
                cleanUp = dlg.ProjectFolderCleanupMode;
                return dlg.ProjectPath;
            }
            cleanUp = FolderCleanupMode.None;
            return string.Empty;
        }

        #endregion
    }
}
