using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.RoboTool
{
    /// <summary>
    /// Tool manager page: the controller's tool offsets; a tool is modified (or calibrated) in the
    /// tool dialog and written to the controller with its collision box.
    /// </summary>
    public partial class Page_ToolManager : UserControl
    {
        public static RoutedUICommand Cmd_Modify = new RoutedUICommand(Jalvador.SharedLibrary.Properties.Localizable.StrModify_, "Cmd_Modify", typeof(Page_ToolManager));

        public Page_ToolManager()
        {
            InitializeComponent();
        }

        private RoboData.ToolOffset Selected => __dataGrid.SelectedItem as RoboData.ToolOffset;

        private void Cmd_Modify_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // tool 0 is the flange itself
            e.CanExecute = Selected != null && Selected.Index > 0;
        }

        private void Cmd_Modify_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var tool = Selected;
            var data = this.GetDataContext<RoboDataService>();
            if (tool == null || data == null)
            {
                return;
            }
            var dlg = new RoboToolPropertyWindow(data, data.ControllerData.RobotTools, tool.Index, null) { Owner = Window.GetWindow(this) };
            if (MPSingletons.MainWindow.ShowChildDialog(this, dlg, true).GetValueOrDefault())
            {
                MPSingletons.MainWindow.RunTryCatchBlock(() =>
                {
                    var offset = new robo_data.named_orientation_t();
                    dlg.Result.ToCommData(offset);
                    var collision = new robo_data.named_orientation_t();
                    dlg.Result.CollisionInfoToCommData(collision);
                    CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(oc =>
                    {
                        if (!TOOL_OFFSET.ExecuteSet(MPSingletons.CommandQueue, offset, oc)
                            || (RoboToolPlugIn.IsCollisionSupported && !TOOL_COLLISION.ExecuteSet(MPSingletons.CommandQueue, collision, oc)))
                        {
                            oc.ThrowCommandError();
                        }
                    }, new SimpleCommunicationsContext(), 500);
                    tool.Set(dlg.Result);
                });
            }
        }
    }
}
