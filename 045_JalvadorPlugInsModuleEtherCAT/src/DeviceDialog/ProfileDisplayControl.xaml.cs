using System.Windows;
using System.Windows.Controls;

namespace Jalvador.PlugIns.ModuleEtherCAT.DeviceDialog
{
    /// <summary>
    /// Shows the profiles of a device: the list to pick one from, and the picked profile's vendor,
    /// product, axis type, I/O counts, PDO entries and CoE start-up values.
    /// </summary>
    public partial class ProfileDisplayControl : UserControl
    {
        /// <param name="profileInfo">The tool whose profiles are shown.</param>
        /// <param name="selectorVisibility">Whether the list to pick a profile from is shown.</param>
        internal ProfileDisplayControl(IEtherCATDisplayProfileInfo profileInfo, Visibility selectorVisibility)
        {
            DataContext = profileInfo;
            InitializeComponent();
            __profileSelector.Visibility = selectorVisibility;
        }
    }
}
