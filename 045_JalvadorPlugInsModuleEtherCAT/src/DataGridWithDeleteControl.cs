/*
 * A DataGrid that disables its Delete command while any selected row is a detected device, and
 * cancels editing for every row whose item is not a custom device.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    public class DataGridWithDeleteControl : DataGrid        
    {
        /// <summary>
        /// True only when at least one row is selected and none is a detected device; the config
        /// page's remove command also reads this.
        /// </summary>
        public bool CanDeleteSelected { get { return SelectedItems.Count > 0 && !SelectedItems.OfType<EtherCATDiagnosticInfoWizard.DeviceInfoDetected>().Any(); } }
        protected override void OnCanExecuteDelete(CanExecuteRoutedEventArgs e)
        {
            base.OnCanExecuteDelete(e);
            // Disallow delete for any detected
            e.CanExecute &= this.CanDeleteSelected;

        }

        protected override void OnBeginningEdit(DataGridBeginningEditEventArgs e)
        {
            base.OnBeginningEdit(e);
            // only custom devices are editable
            e.Cancel = !(e.Row.DataContext is EtherCATDiagnosticInfoWizard.DeviceInfoCustom);
        }
    }
}
