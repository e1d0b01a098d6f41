/*
 * Code-behind for the Scara4 robot definition page; its constructor only loads the XAML-defined
 * content.
 */
using System.Windows;
using System.Windows.Controls;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.RoboTool
{
    internal partial class Physical_RobotScara4 : RobotDefPage
    {
        #region Init
        static System.Type _myType = typeof(Physical_RobotScara4);

        public Physical_RobotScara4()
        {
            InitializeComponent();
        }
        #endregion
    }
}
