using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.RoboTool
{
    /// <summary>
    /// Point manager page: the controller's global targets (GTA/GTAJ); a target is modified in the
    /// point dialog (or taught there) and written to the controller, or deleted.
    /// </summary>
    public partial class Page_PointManager : UserControl
    {
        public static RoutedUICommand Cmd_Modify = new RoutedUICommand(Jalvador.SharedLibrary.Properties.Localizable.StrModify_, "Cmd_Modify", typeof(Page_PointManager));
        public static RoutedUICommand Cmd_Delete = new RoutedUICommand(Jalvador.SharedLibrary.Properties.Localizable.StrDelete, "Cmd_Delete", typeof(Page_PointManager));

        public Page_PointManager()
        {
            InitializeComponent();
        }

        private RoboData.RobotTarget Selected => __dataGrid.SelectedItem as RoboData.RobotTarget;

        private void Cmd_Modify_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Selected != null;
        }

        private void Cmd_Modify_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var point = Selected;
            var data = this.GetDataContext<RoboDataService>();
            if (point == null || data == null)
            {
                return;
            }
            var dlg = new RoboPointPropertyWindow(data, point, null) { Owner = Window.GetWindow(this), EnableTeach = true };
            if (MPSingletons.MainWindow.ShowChildDialog(this, dlg, true).GetValueOrDefault())
            {
                MPSingletons.MainWindow.RunTryCatchBlock(() =>
                {
                    var target = new GTA.gta_t();
                    dlg.Result.ToCommData(target);
                    CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(oc =>
                    {
                        if (!GTA.ExecuteSet(MPSingletons.CommandQueue, target, oc))
                        {
                            oc.ThrowCommandError();
                        }
                    }, new SimpleCommunicationsContext(), 500);
                    point.Set(dlg.Result);
                });
            }
        }

        private void Cmd_Delete_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = __dataGrid.SelectedItems.OfType<RoboData.RobotTarget>().Any(p => p.IsValid);
        }

        private void Cmd_Delete_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var selected = __dataGrid.SelectedItems.OfType<RoboData.RobotTarget>().Where(p => p.IsValid).ToArray();
            if (selected.Length == 0 || !RoboToolMainControl.AskConfirmDelete(this))
            {
                return;
            }
            MPSingletons.MainWindow.RunTryCatchBlock(() =>
            {
                CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(oc =>
                {
                    foreach (var point in selected)
                    {
                        if (!GTA.ExecuteDeleteMultiple(MPSingletons.CommandQueue, point.Index, 1, oc))
                        {
                            oc.ThrowCommandError();
                        }
                    }
                }, new SimpleCommunicationsContext(), 500);
                foreach (var point in selected)
                {
                    point.Clear();
                }
            });
        }

        /// <summary>
        /// Move-to-point settings shared between the pages; one per <see cref="RoboDataService"/>.
        /// While a page shows the points (between StartUpdate and StopUpdate) they are kept read
        /// from the controller.
        /// </summary>
        public class MoveToPointConfig
        {
            private readonly RoboDataService _container;
            private int _updates;

            public MoveToPointConfig(RoboDataService container)
            {
                _container = container;
            }

            public bool IsUpdating => _updates > 0;

            public void StartUpdate()
            {
                if (++_updates == 1)
                {
                    MPSingletons.MainWindow.RunTryCatchBlock(() => _container.SynchronizeFromController(RoboData.Options.GTAs, false));
                }
            }

            public void StopUpdate()
            {
                if (_updates > 0)
                {
                    --_updates;
                }
            }
        }
    }
}
