/*
 * Code-behind for a user control that only loads its XAML layout and holds no logic or state.
 */
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    /// <summary>
    /// Interaction logic for HwDefUpdateFailureMessage.xaml
    /// </summary>
    public partial class HwDefUpdateFailureMessage : UserControl
    {
        public HwDefUpdateFailureMessage()
        {
            InitializeComponent();
        }
    }
}
