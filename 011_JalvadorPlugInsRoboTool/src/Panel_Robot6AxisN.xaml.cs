using System;
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.PlugIns.RoboTool
{
    /// <summary>
    /// Interaction logic for Panel_Robot6AxisN.xaml
    /// </summary>


    internal partial class Panel_Robot6AxisN : RobotDefPage
    {
        /// <summary>
        /// The style's event setters name handlers that must resolve on RobotDefPage, or the XAML
        /// load fails.
        /// </summary>
        public Panel_Robot6AxisN()
        {
            InitializeComponent();
        }

        private static Type _myType = typeof(Panel_Robot6AxisN);
    }
}
