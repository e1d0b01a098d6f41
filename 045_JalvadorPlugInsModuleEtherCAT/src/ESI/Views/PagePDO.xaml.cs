/*
 * Wizard page for receive or transmit PDO setup; the constructor flag picks the direction and its
 * title texts. The page decides for itself whether the wizard shows it, by listening to the shared
 * context. It re-evaluates only when Device or IsSimpleMode changes.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Jalvador.EtherCATLib;
using Jalvador.EtherCATLib.Models;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.ModuleEtherCAT.Properties;
 
namespace Jalvador.PlugIns.ModuleEtherCAT.ESI.Views
{
    /// <summary>
    /// Interaction logic for PagePDO.xaml
    /// </summary>
    public partial class PagePDO : PageBase
    {
        public PagePDO(bool isRxPDO, WizardDialog parent) : base(
            isRxPDO ? Localizable.StrRxPDO : Localizable.StrTxPDO, 
            isRxPDO ? Localizable.StrSetupRxPDO : Localizable.StrSetupTxPDO, 
            parent)
        {
            IsRxPDO = isRxPDO;

            this.InitializeComponent();
            Context.PropertyChanged += OnContextPropertyChanged;

            // Run the handler once by hand so IsIncluded already matches the current device before
            // any change notification arrives.
            this.OnContextPropertyChanged(null, new PropertyChangedEventArgs(nameof(Context.Device)));
        }

        public bool IsRxPDO
        {
            get;
            private set;
        }

        private void OnContextPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Context.Device) || e.PropertyName == nameof(Context.IsSimpleMode))
            {
                // Shown only outside simple mode, with a device loaded that is either modular or
                // has at least one channel in this page's direction; e.g. a non-modular device
                // with TxPDO channels but a null RxPDO hides the Rx page and shows the Tx page.
                this.IsIncluded =
                    (Context != null && Context.Device != null) &&
                    (Context.Device.IsModular || (IsRxPDO && (Context.Device.RxPDO != null && Context.Device.RxPDO.Channels.Any()) || (!IsRxPDO && Context.Device.TxPDO != null && Context.Device.TxPDO.Channels.Any()))) &&
                    !Context.IsSimpleMode;
            }
        }
    }
}
