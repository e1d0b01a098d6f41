/*
 * Final page of the driver install wizard. On activation it chooses the success or failure
 * description from the model's HasError. Going back is disabled. Its commission button closes the
 * dialog with a true result and starts the commission screen.
 */
using System.Windows;
using System.Runtime.CompilerServices;

using Jalvador.SharedLibrary;

using Jalvador.CommunicationsLibrary;

using Jalvador.PlugIns.ComboDrive.Properties;

namespace Jalvador.PlugIns.ComboDrive.Views.DriversInstallWizard
{
    public partial class PageDone : WizardPageBase
    {
        #region Privates

        private static readonly string DriversInstalledSuccessfully = Localizable.StrDriversInstalledSuccessfully;
        private static readonly string DriversInstallationFailed = Localizable.StrDriversInstallationFailed;

        #endregion

        #region Constructors

        public PageDone(WizardDialog dialog)
        : base(Localizable.StrDone, DriversInstalledSuccessfully, dialog)
        {
            InitializeComponent();
        }

        #endregion

        #region Overrides

        /// <summary>
        /// The install step has already run by this point, so moving back is blocked.
        /// </summary>
        public override bool CanMoveToPrevPage
        {
            get { return false; }
        }

        public override void OnActivatePage()
        {
            base.OnActivatePage();

            // The context is used without a null check, so this page assumes the wizard's
            // DataContext is a DriversInstallWizard.
            var context = Wizard.DataContext as DriversInstallWizard;

            // The constructor starts with the success text; it is replaced here on each activation
            // according to the install result.
            this.Description = !context.HasError ? DriversInstalledSuccessfully : DriversInstallationFailed;

            Wizard.Activate();
        }

        #endregion

        #region Event handlers

        private void OnCommissionClick(object sender, RoutedEventArgs e)
        {
            var context = Wizard.DataContext as DriversInstallWizard;
            // DialogResult is set before the commission screen starts; exceptions from that start
            // are handled by RunTryCatchBlock.
            Wizard.DialogResult = true;
            MPSingletons.MainWindow.RunTryCatchBlock(() => context.StartCommissionScreen());
        }
        #endregion
    }
}
