/*
 * Shows the ESC setup page only when the context's current device has at least one sync manager
 * and simple mode is off. The check is repeated whenever the context reports Device or
 * IsSimpleMode.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Jalvador.EtherCATLib.Models;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModuleEtherCAT.ESI.Views
{
    /// <summary>
    /// Interaction logic for PageESC.xaml
    /// </summary>
    public partial class PageESC : PageBase
    {
        public PageESC(WizardDialog parent)
            : base(@"ESC", Properties.Localizable.StrSetupESC, parent)
        {
            InitializeComponent();

            Context.PropertyChanged += OnContextPropertyChanged;
            // Evaluated once at construction so that IsIncluded is correct before any change
            // arrives.
            OnContextPropertyChanged(null, new PropertyChangedEventArgs(nameof(Context.Device)));
        }

        #region CodeBehind

        void OnContextPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Context.Device) || e.PropertyName == nameof(Context.IsSimpleMode))
                IsIncluded = Context != null && Context.Device != null && Context.Device.SyncManagers != null && Context.Device.SyncManagers.Any() && !Context.IsSimpleMode;
        }

        #endregion
    }
}
