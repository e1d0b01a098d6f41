/*
 * Wizard page where the user chooses where a new device is added. Next is allowed only when the
 * wizard context is an ENIGenerateContext that either marks the first device or has a target, a
 * port and a device count from 1 to 128. UpdateState, a routed-event handler, raises the change
 * notice for CanMoveToNextPage so the wizard reads it again after input changes.
 */
using Jalvador.BaseLib;
using Jalvador.PlugIns.ModuleEtherCAT.ESI.Views;
using Jalvador.PlugIns.ModuleEtherCAT.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModuleEtherCAT.NewStack
{
    public partial class PageTargetPort : PageBase
    {
        public PageTargetPort(WizardDialog parent)
            : base(Localizable.StrSelectDestination, Localizable.StrSelectWhereToAddTheNewDevice_, parent)
        {
            InitializeComponent();
        }

        public override bool CanMoveToNextPage
        {
            get
            {
                var ctx = Context as ENIGuidedEditorControl.ENIGenerateContext;
                // FirstDevice skips all other checks. Otherwise a NumDevices of 0 or 129, or a
                // missing target or port, blocks Next.
                return ctx != null && (ctx.FirstDevice ||
                    (ctx.Target != null && ctx.Port != null && ctx.NumDevices > 0 && ctx.NumDevices <= 128));
            }
        }

        public override bool HasExtraButton
        {
            // Always reports no extra button; the setter still passes values to the base.
            get { return false; }
            set { base.HasExtraButton = value; }
        }

        private void UpdateState(object sender, System.Windows.RoutedEventArgs e)
        {
            NotifyPropertyChanged(nameof(CanMoveToNextPage));
        }
    }
}
