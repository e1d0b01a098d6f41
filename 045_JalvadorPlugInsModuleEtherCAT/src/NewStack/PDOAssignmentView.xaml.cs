/*
 * Code-behind for the PDO assignment control, which only loads its XAML and has no event handlers
 * or data context handling in code.
 */
#region Using Directives

using System.Windows;
using System.Windows.Controls;

#endregion

namespace Jalvador.PlugIns.ModuleEtherCAT.NewStack
{
    /// <summary>
    /// Interaction logic for PDOAssignmentView.xaml
    /// </summary>
    public partial class PDOAssignmentView : UserControl
    {
        #region Construction

        public PDOAssignmentView()
        {
            InitializeComponent();
        }

        #endregion
    }
}
