/*
 * Code-behind for a ModePanel whose content comes from its XAML markup, loaded in the constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.PlugIns.Visualization3D.Modes
{
    /// <summary>
    /// Interaction logic for JointEditPanel.xaml
    /// </summary>
    internal partial class JointEditPanel : ModePanel
    {
        public JointEditPanel()
        {
            InitializeComponent();
        }
    }
}
