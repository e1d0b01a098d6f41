/*
 * Final wizard page that offers three mutually exclusive finish choices, exposed as bool
 * properties for data binding and backed by _finishAction. Setting one of the properties to true
 * does four things in turn: it detaches all three handlers from Wizard.Finish, stores the choice,
 * raises change notifications for all three properties, and attaches only the matching handler.
 * Pressing Finish therefore runs exactly the currently selected action. The constructor calls
 * OnResetPage, so the page starts with DoNothing selected and its handler attached.
 */
using System;
using Jalvador.SharedLibrary;
using Jalvador.MotionPerfect.LocalResources;
using System.Windows;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for PageEncryptionFinished.xaml
    /// </summary>
    public partial class PageEncryptionFinished : ProjectEncryptWizardPage
    {
        #region Member Data

        /// <summary>
        /// The integer values follow the declaration order of FinishAction, and the getters compare
        /// against them through casts. For example, EncryptAnotherProject is 2.
        /// </summary>
        private int _finishAction = 0; // 0 = DoNothing, 1 = LoadEncryptedProject, 2 = EncryptAnotherProject

        private enum FinishAction { DoNothing, LoadEncryptedProject, EncryptAnotherProject }

        #endregion

        #region Constructors

        public PageEncryptionFinished(WizardDialog wizard, string helpTopic)
            : base(StringTable.StrFinish, StringTable.StrEncryptFinishedDescription, helpTopic, wizard)
        {
            // The DataContext is set before InitializeComponent, so the XAML bindings resolve
            // against this page's own properties from the start.
            this.DataContext = this;
            InitializeComponent();

            OnResetPage();
        }

        #endregion

        #region Properties

        public bool CanLoadEncryptedProject
        {
            get
            {
                // Returns false when no controller exists, so loading the encrypted project is
                // only offered while a connected controller is present.
                return this.ProjectEncryptor.MainWindow.Controller != null && this.ProjectEncryptor.MainWindow.Controller.IsConnected == true;
            }
        }

        #endregion

        /// <summary>
        /// Once encryption has finished, the wizard cannot step back to earlier pages.
        /// </summary>
        public override bool CanMoveToPrevPage
        {
            get { return false; }
        }

        #region Event Handlers

        private void OnDoNothing(object sender, EventArgs e)
        {
            ((Window)this.Wizard).Close();
        }

        private void OnEncryptAnotherProject(object sender, EventArgs e)
        {
            // Both paths are cleared before Wizard.Reset, so the restarted wizard begins without
            // the previous source and destination.
            ProjectEncryptor.SourceProjectPath = string.Empty;
            ProjectEncryptor.DestinationProjectPath = string.Empty;
            this.Wizard.Reset();
        }

        private void OnLoadEncryptedProject(object sender, EventArgs e)
        {
            IMainWindow mainWindow = this.ProjectEncryptor.MainWindow;

            // The window and path are copied into locals first, because the queued load runs
            // later, after setting DialogResult has closed the dialog.
            string destinationProject = this.ProjectEncryptor.DestinationProjectPath;
            ((Window)this.Wizard).DialogResult = true;
            // BeginInvoke queues the load so that it runs after this Finish handler returns,
            // rather than while the wizard is still closing.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // We need to got through the project manager to correctly load the project for PC communications
                mainWindow.RunTryCatchBlock(() => mainWindow.ProjectManager.LoadProject(destinationProject, mainWindow));
            }));

        }
        #endregion

        public override void OnResetPage()
        {
            // Removing a handler that is not attached does nothing, so calling this repeatedly
            // leaves no duplicate subscriptions before DoNothing re-adds its handler.
            Wizard.Finish -= OnDoNothing;
            Wizard.Finish -= OnEncryptAnotherProject;
            Wizard.Finish -= OnLoadEncryptedProject;

            DoNothing = true;
        }

        public bool DoNothing
        {
            get { return _finishAction == (int)FinishAction.DoNothing; }
            set
            {
                // Setting false is ignored. A choice is cleared only when another one is selected,
                // which changes _finishAction and notifies all three properties.
                if (value == true)
                {
                    // All three handlers are detached first, so after the add below, exactly one
                    // finish handler from this page remains attached.
                    Wizard.Finish -= OnDoNothing;
                    Wizard.Finish -= OnEncryptAnotherProject;
                    Wizard.Finish -= OnLoadEncryptedProject;

                    _finishAction = (int)FinishAction.DoNothing;

                    NotifyPropertyChanged("DoNothing");
                    NotifyPropertyChanged("LoadEncryptedProject");
                    NotifyPropertyChanged("EncryptAnotherProject");
                    Wizard.Finish += OnDoNothing;
                }
            }
        }

        public bool LoadEncryptedProject
        {
            get { return _finishAction == (int)FinishAction.LoadEncryptedProject; }
            set
            {
                // Same sequence as DoNothing: detach all three, store the choice, notify, then
                // attach only OnLoadEncryptedProject.
                if (value == true)
                {
                    Wizard.Finish -= OnDoNothing;
                    Wizard.Finish -= OnLoadEncryptedProject;
                    Wizard.Finish -= OnEncryptAnotherProject;

                    _finishAction = (int)FinishAction.LoadEncryptedProject;

                    NotifyPropertyChanged("LoadEncryptedProject");
                    NotifyPropertyChanged("DoNothing");
                    NotifyPropertyChanged("EncryptAnotherProject");

                    Wizard.Finish += OnLoadEncryptedProject;
                }
            }
        }

        public bool EncryptAnotherProject
        {
            get { return _finishAction == (int)FinishAction.EncryptAnotherProject; }
            set
            {
                // Same sequence again, so Finish will clear the paths and reset the wizard instead
                // of closing it.
                if (value == true)
                {
                    Wizard.Finish -= OnDoNothing;
                    Wizard.Finish -= OnLoadEncryptedProject;
                    Wizard.Finish -= OnEncryptAnotherProject;

                    _finishAction = (int)FinishAction.EncryptAnotherProject;
                    NotifyPropertyChanged("EncryptAnotherProject");
                    NotifyPropertyChanged("DoNothing");
                    NotifyPropertyChanged("LoadEncryptedProject");
                    Wizard.Finish += OnEncryptAnotherProject;
                }
            }

        }
    }
}
