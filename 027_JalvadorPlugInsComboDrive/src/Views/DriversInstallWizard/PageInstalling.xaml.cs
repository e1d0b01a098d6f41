/*
 * Installing step of the driver wizard. When activated, it runs the model's InstallDrivers through
 * CancelableOperation and then jumps to the finish page. The finish page reports the outcome from
 * the model's error state.
 */
using System;
using System.Windows.Controls;
using System.Runtime.CompilerServices;

using Jalvador.SharedLibrary;

using Jalvador.CommunicationsLibrary;

using Jalvador.PlugIns.ComboDrive.Properties;

namespace Jalvador.PlugIns.ComboDrive.Views.DriversInstallWizard
{
    public partial class PageInstalling : WizardPageBase
    {
        public PageInstalling(WizardDialog dialog)
        : base(Localizable.StrInstall, Localizable.StrInstallingDrivers_, dialog)
        {
            InitializeComponent();
        }

        #region Overriden

        public override void OnActivatePage()
        {
            base.OnActivatePage();

            var context = Wizard.DataContext as DriversInstallWizard;

            if(context != null)
            {
                try
                {
                    // InstallDrivers catches its own installer errors into Error. This outer catch
                    // only logs exceptions raised around it by the operation itself.
                    CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>((oc) =>
                    {
                        context.InstallDrivers(oc);
                    }, new SimpleCommunicationsContext());
                }
                catch(Exception ex)
                {
                    Logger.LogMessage(LogMessageType.Error, ex.Message, ex, LogMessageSystemInfo.None);
                }
            }

            // The jump happens whether or not a context was present or the install failed, so the
            // done page is always reached from here.
            Wizard.GotoFinishPage();
        }

        #endregion
    }
}
