using System.Windows.Controls;

namespace Jalvador.PlugIns.ModuleEtherCAT.NewStack
{
    /// <summary>
    /// The modules (slots) of a modular device in the ENI editor; the data context is the device.
    /// </summary>
    public partial class SlotView : UserControl
    {
        public SlotView()
        {
            InitializeComponent();
        }
    }
}
