using System;
using System.Linq;
using System.Windows;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    /// <summary>
    /// The wizard page of <see cref="EtherCAT_STARTUPProgramEditor"/>: the values written to the
    /// slaves picked, added for the slave chosen in the list and removed by row.
    /// </summary>
    internal partial class EtherCAT_STARTUPProgramEditorPage : WizardPageBase
    {
        private readonly EtherCAT_STARTUPProgramEditor _editor;

        public EtherCAT_STARTUPProgramEditorPage(WizardDialog wizard, EtherCAT_STARTUPProgramEditor editor)
            : base("EtherCAT", "EtherCAT start-up values", "CoE objects written to the EtherCAT slaves when the controller starts", wizard)
        {
            _editor = editor;
            DataContext = editor;
            InitializeComponent();
            // Only the CANopen data types themselves, not their other names.
            __types.ItemsSource = Enum.GetValues(typeof(CO.DataType)).Cast<CO.DataType>().Distinct().ToList();
        }

        private void OnAddClick(object sender, RoutedEventArgs e)
        {
            if (__device.SelectedItem is EtherCATDevice device)
                __entries.SelectedItem = _editor.AddEntry(device);
        }

        private void OnRemoveClick(object sender, RoutedEventArgs e)
        {
            if (__entries.SelectedItem is EtherCATStartupSection.Entry entry)
                _editor.Entries.Remove(entry);
        }
    }
}
