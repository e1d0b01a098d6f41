using System.Windows.Controls;

namespace Jalvador.PlugIns.ModuleEtherCAT.NewStack.Editor.Pages
{
    /// <summary>
    /// The distributed clocks page of a slave in the ENI editor's topology tree: whether the slave
    /// is the reference clock and the DC mode it runs in, edited on its device's settings.
    /// </summary>
    public partial class DCSettings : UserControl
    {
        public DCSettings()
        {
            InitializeComponent();
        }
    }
}
