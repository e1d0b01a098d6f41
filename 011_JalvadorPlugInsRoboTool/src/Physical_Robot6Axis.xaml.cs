/*
 * Code-behind for a XAML page derived from RobotDefPage; its constructor only builds the
 * markup-defined content through InitializeComponent.
 */
using System;
using System.Windows.Controls;

namespace Jalvador.PlugIns.RoboTool
{
    /// <summary>
    /// Interaction logic for Physical_Robot6Axis.xaml
    /// </summary>
    partial class Physical_Robot6Axis : RobotDefPage
    {
        static Type _myType = typeof(Physical_Robot6Axis);

        public Physical_Robot6Axis()
        {
            this.InitializeComponent();
        }
    }
}
