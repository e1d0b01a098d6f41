using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    /// <summary>
    /// Asks for the slot and the slave position of an EtherCAT node to configure. The slots
    /// offered are those of the controller's EtherCAT modules, or all its comms slots when it has
    /// none; a slot and position that already have a node cannot be chosen.
    /// </summary>
    public partial class PromptForNodeWindow : Jalvador.Themes.TWindow
    {
        private readonly List<KeyValuePair<int, int>> _existingSlavesSlots;

        public PromptForNodeWindow(IController controller, List<KeyValuePair<int, int>> existingSlavesSlots, bool hasEtherCATModules)
        {
            _existingSlavesSlots = existingSlavesSlots ?? new List<KeyValuePair<int, int>>();
            InitializeComponent();

            IEnumerable<int> slots = hasEtherCATModules
                ? controller.Modules.Where(m => m.Control is EtherCATModuleControl).Select(m => m.Slot)
                : Enumerable.Range(0, controller.StaticData.CommsBus.CommsSlots);
            __slot.ItemsSource = slots.ToArray();
            __slot.SelectedIndex = 0;
            Slave = 0;
            while (_existingSlavesSlots.Contains(new KeyValuePair<int, int>(Slot, Slave)))
                Slave++;
            __slave.Text = Slave.ToString();
        }

        public int Slot => __slot.SelectedItem is int slot ? slot : 0;

        public int Slave { get; private set; }

        private void OnOKClick(object sender, RoutedEventArgs e)
        {
            if (!int.TryParse(__slave.Text, out int slave) || slave < 0)
            {
                __error.Text = Properties.Localizable.StrNegativeAxisNumberIsNotAllowed_;
                return;
            }
            if (_existingSlavesSlots.Contains(new KeyValuePair<int, int>(Slot, slave)))
            {
                __error.Text = string.Format(Properties.Localizable.StrAddress_0_IsAlreadyInUse_, slave);
                return;
            }
            Slave = slave;
            DialogResult = true;
        }
    }
}
