using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    /// <summary>
    /// The EtherCAT slaves of a module that are not drives; double-clicking one opens its tool window.
    /// </summary>
    public partial class EtherCATOtherDevicesListView : IntelligentDevicesListViewBase
    {
        public EtherCATOtherDevicesListView()
        {
            InitializeComponent();
        }
    }
}
