/*
 * First page of the driver wizard, asking the user to plug in the drive. Next is allowed only
 * after the device is found and, if drivers are already present, the user confirms a reinstall.
 * Any failure or refusal keeps the wizard on this page.
 */
using System;
using System.Windows.Controls;
using System.Runtime.CompilerServices;

using Pelrorix.Windows.Controls;

using Jalvador.SharedLibrary;

using Jalvador.CommunicationsLibrary;


using Jalvador.PlugIns.ComboDrive.Properties;

namespace Jalvador.PlugIns.ComboDrive.Views.DriversInstallWizard
{
    public partial class PagePlugDrive : WizardPageBase
    {
        public PagePlugDrive(WizardDialog dialog)
        : base(Localizable.StrConnectDrive, Localizable.StrPlugInTheDriveToAUsbPortOnThePC_, dialog)
        {
            this.PromptText = Localizable.StrPressNextToInstallDrivers;
            InitializeComponent();
        }

        #region Overriden

        /// <summary>
        /// Steps run in order: search for the device, check for installed drivers, ask about a
        /// reinstall. Returning false at any point blocks navigation. Only after all three succeed
        /// does the base page move on.
        /// </summary>
        public override bool OnNextPage()
        {
            var context = Wizard.DataContext as DriversInstallWizard;
            if (context == null)
            {
                return false;
            }

            try
            {
                CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>((oc) =>
                {
                    if (!context.SearchForDevice(oc))
                    {
                        // Throwing here turns "device not found" into an exception so the shared
                        // catch below reports it and stays on the page.
                        throw new ApplicationException("Device not found.");
                    }
                }, new SimpleCommunicationsContext());

                // The driver check runs with a timeout context, while the device search uses a
                // simple one.
                bool driversInstalled = CancelableOperation.ExecuteWithResultInThread<TimeoutCommunicationsContext, bool>((oc) =>
                {
                    return context.IsDriverInstalled(oc);
                }, new TimeoutCommunicationsContext());

                if(driversInstalled == true)
                {
                    if (MPMessageBox.Show(MPMessageBox.Outlook.Normal,
                                          Wizard,
                                          Localizable.StrDriversAlreadInstalled,
                                          Localizable.StrDriversAreAlreadyInstalled_AreYouSureYouWantToRe_installTheDrivers_,
                                          TaskDialogButton.YesNo,
                                          buttonLabelsLocalized: true) != TaskDialogResult.Yes)
                    {
                        // Any answer other than Yes becomes an OperationCanceledException, so the
                        // reinstall is abandoned through the same catch path.
                        throw new OperationCanceledException();
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions that IsCancel flags skip the error report. Either way the method
                // returns false.
                if (!ex.IsCancel())
                {
                    MPErrorReport.ReportError(this, Jalvador.SharedLibrary.Properties.Localizable.StrError, ex);
                }

                return false;
            }

            return base.OnNextPage();
        }
        #endregion
    }
}
