/*
 * Code-behind for the dialog that edits a Modbus configuration: the window binds to the
 * ModbusConfigVM it is given and forwards button clicks to that view model or to the device,
 * timer, server or binding found in the clicked element's DataContext. Register bindings (on a
 * server) and periodic actions (on a timer) are handled in parallel, choosing the branch by
 * DataContext or ItemsSource type. The insert bar filter computes an insert position into the view
 * model's InsertInfo, which ButtonInsertRow_Click later consumes. Rows added with the plus or
 * insert buttons continue the register range of a neighbouring row.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.DataGridTools;
using Jalvador.Themes;

namespace Jalvador.PlugIns.HMIDesigner.Modbus
{
    /// <summary>
    /// Interaction logic for HMIModbusConfigWindow.xaml
    /// </summary>
    public partial class HMIModbusConfigWindow : TWindow
    {
        public ModbusConfigVM Config { get; }

        /// <summary>
        /// DataContext is set before InitializeComponent so bindings in the XAML resolve against
        /// the config as soon as they are created.
        /// </summary>
        public HMIModbusConfigWindow(ModbusConfigVM config)
        {
            this.DataContext = Config = config;
            this.InitializeComponent();
        }

        /// <summary>
        /// Only cells whose DataContext is a ModbusValueRangeBaseVM are passed to the shared
        /// single-click handler; all other cells keep the grid's default mouse handling.
        /// </summary>
        private void DataGridCell_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is DataGridCell cell && cell.DataContext is ModbusValueRangeBaseVM)
                DataGridSingleClickExtensions.DataGridCell_PreviewMouseLeftButtonDown(this, sender, e);
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog and makes that call
            // return true.
            this.DialogResult = true;
        }

        /// <summary>
        /// The enclosing TabControl's Tag string names the kind of item to create; when the config
        /// returns a new item it becomes the selected tab, and a null result leaves the selection
        /// as it was.
        /// </summary>
        private void AddNewItem_Click(object sender, RoutedEventArgs e)
        {
            var tabControl = (sender as FrameworkElement).FindVisualParent<TabControl>();
            var itemType = tabControl.Tag as string;
            var result = Config.AddNewItem(this, itemType);
            if (result != null)
                tabControl.SelectedItem = result;
        }

        /// <summary>
        /// The same handler serves device and timer tabs; the element's DataContext decides which
        /// collection of the owning config loses the item.
        /// </summary>
        private void RemoveItem_Click(object sender, RoutedEventArgs e)
        {
            var fe = sender as FrameworkElement;
            if (fe?.DataContext is ModbusDeviceVM dvc)
            {
                dvc.Config.RemoveDevice(this, dvc);
            }
            else if (fe?.DataContext is ModbusTimerVM timer)
            {
                timer.Config.RemoveTimer(this, timer);
            }
        }

        private void RenameItem_Click(object sender, RoutedEventArgs e)
        {
            var fe = sender as FrameworkElement;
            if (fe?.DataContext is ModbusDeviceVM dvc)
            {
                dvc.Config.RenameDevice(this, dvc);
            }
            else if (fe.DataContext is ModbusTimerVM timer)
            {
                timer.Config.RenameTimer(this, timer);
            }
        }

        private void CopyItem_Click(object sender, RoutedEventArgs e)
        {
            var fe = sender as FrameworkElement;
            if (fe?.DataContext is ModbusDeviceVM dvc)
            {
                dvc.Config.CopyDevice(this, dvc);
            }
            else if (fe?.DataContext is ModbusTimerVM timer)
            {
                timer.Config.CopyTimer(this, timer);
            }
        }

        /// <summary>
        /// The grid's ItemsSource type picks the generic drag manager, so a drag started from a
        /// binding grid can only reorder bindings and one from an action grid only actions.
        /// </summary>
        private void DragGripper_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is System.Windows.Controls.Button button)
            {
                var grid = button.FindVisualParent<DataGrid>();
                if (grid != null)
                {
                    if (grid.ItemsSource is System.Collections.ObjectModel.ObservableCollection<ModbusValueBindingVM> oc)
                        DragAndMoveManager<ModbusValueBindingVM>.StartDragging(grid, e);
                    if (grid.ItemsSource is System.Collections.ObjectModel.ObservableCollection<ModbusPeriodicActionVM> oc2)
                        DragAndMoveManager<ModbusPeriodicActionVM>.StartDragging(grid, e);
                }
            }
        }

        /// <summary>
        /// The drop mirrors the drag start: the same ItemsSource type test decides which collection
        /// receives the moved row.
        /// </summary>
        private void DataGrid_Drop(object sender, DragEventArgs e)
        {
            var grid = sender as DataGrid;
            if (grid is DataGrid)
            {
                if (grid.ItemsSource is System.Collections.ObjectModel.ObservableCollection<ModbusValueBindingVM> oc)
                    DragAndMoveManager<ModbusValueBindingVM>.DoDrop(e, oc);
                if (grid.ItemsSource is System.Collections.ObjectModel.ObservableCollection<ModbusPeriodicActionVM> oc2)
                    DragAndMoveManager<ModbusPeriodicActionVM>.DoDrop(e, oc2);
            }
        }

        /// <summary>
        /// Reject starts as true and is cleared only when the pointer is over a near or far area of
        /// a row holding a binding or action. The insert position is that row's index, plus one for
        /// the far area; for example the far area of row 2 gives InsertPos 3, placing the new row
        /// after it. Outside a row the button is hidden and InsertPos is reset to -1. A grid whose
        /// DataContext is neither a server nor a timer keeps Reject true and touches no InsertInfo.
        /// </summary>
        private void InsertBar_Filter(object sender, InsertRowControlBar.IFilterCheckArgs e)
        {
            e.Reject = true; // default: Always reject...
            if (e.DataGrid.DataContext is ModbusServerVM serv)
            {
                var insertInfo = serv.InsertInfo;
                if (e.ActiveArea != InsertItemControlBar.Area.None && e.Row?.Item is ModbusValueBindingVM rowBind)
                {
                    insertInfo.InsertButtonVisibility = Visibility.Visible;
                    insertInfo.InsertPos = serv.IndexOfBinding(rowBind);
                    if (e.ActiveArea == InsertItemControlBar.Area.Far)
                        insertInfo.InsertPos++;
                    e.Reject = false;
                }
                else
                {
                    insertInfo.InsertButtonVisibility = Visibility.Collapsed;
                    insertInfo.InsertPos = -1;
                }
            }
            else if (e.DataGrid.DataContext is ModbusTimerVM tim)
            {
                var insertInfo = tim.InsertInfo;
                if (e.ActiveArea != InsertItemControlBar.Area.None && e.Row?.Item is ModbusPeriodicActionVM rowAct)
                {
                    insertInfo.InsertButtonVisibility = Visibility.Visible;
                    insertInfo.InsertPos = tim.IndexOfAction(rowAct);
                    if (e.ActiveArea == InsertItemControlBar.Area.Far)
                        insertInfo.InsertPos++;
                    e.Reject = false;
                }
                else
                {
                    insertInfo.InsertButtonVisibility = Visibility.Collapsed;
                    insertInfo.InsertPos = -1;
                }
            }
        }

        /// <summary>
        /// One handler serves both the trash button inside a row and the plus button below the
        /// grid, so the row-item checks must come first; only when the DataContext is no binding or
        /// action is the click treated as adding a new row.
        /// </summary>
        private void ButtonAddRemoveRow_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as FrameworkElement;
            if (button is null)
                return;
            if (button.DataContext is ModbusValueBindingVM regBinding && regBinding.Server is ModbusServerVM server)
            {   // Trash button pressed
                server.RemoveBinding(regBinding);
            }
            else if (button.DataContext is ModbusPeriodicActionVM act && act.Timer is ModbusTimerVM tim)
            {   // Trash button pressed
                tim.RemoveAction(act);
            }
            else if ((sender as FrameworkElement).FindVisualParent<DataGrid>() is DataGrid grid)
            {   // New entry plus was pressed
                // A new binding continues after the last one: last RegisterStartIndex 10 with
                // RegisterCount 2 and StartIndex 100 with Count 2 gives a new binding at register
                // 12 and index 102. An empty list starts with a UInt16 holding register at 0.
                if (grid.DataContext is ModbusServerVM parentSrv1)
                {
                    var parentBind1 = parentSrv1.Bindings.LastOrDefault();
                    if (parentBind1 != null)
                        parentSrv1.AddBinding(parentBind1.RegisterType, parentBind1.ValueType,
                            (ushort)(parentBind1.RegisterStartIndex + parentBind1.RegisterCount), parentBind1.StartIndex + parentBind1.Count, 0);
                    else
                        parentSrv1.AddBinding(ModbusRegisterType.HoldingRegisters, ModbusValueType.UInt16, 0, 0, 0);
                }
                else if (grid.DataContext is ModbusTimerVM parentTim)
                {
                    // Actions advance the same way, except that a bit range steps by a single
                    // register and index; an empty list starts with a read of holding register 0
                    // on server address 1 using the config's first client name, or null when there
                    // is none.
                    var parentAct = parentTim.Actions.LastOrDefault();
                    if (parentAct != null)
                        ((ModbusTimerVM)grid.DataContext).AddAction(parentAct.ClientName, parentAct.ServerAddress, parentAct.Command, parentAct.RegisterType, parentAct.ValueType,
                            (ushort)(parentAct.RegisterStartIndex + (parentAct.IsBitRange ? 1 : parentAct.RegisterCount)), parentAct.StartIndex + (parentAct.IsBitRange ? 1 : parentAct.Count), 0);
                    else
                        ((ModbusTimerVM)grid.DataContext).AddAction(parentTim.Config?.ClientNames?.FirstOrDefault(), 1, ModbusCommand.Read, ModbusRegisterType.HoldingRegisters, ModbusValueType.UInt16, 0, 0, 0);
                }
            }
        }

        /// <summary>
        /// The parent row is the one just above InsertPos: InsertPos 3 skips two rows and takes
        /// Bindings[2]. With InsertPos 0 (or -1) Math.Max keeps the skip at 0, so the first row is
        /// used as the template; an empty list falls back to the same defaults as the plus button.
        /// </summary>
        private void ButtonInsertRow_Click(object sender, RoutedEventArgs e)
        {
            var button = (Button)sender;
            if (button?.DataContext is ModbusServerVM regServer)
            {
                var insertPos = regServer.InsertInfo.InsertPos;
                var parent = regServer.Bindings.Skip(Math.Max(0, insertPos - 1)).FirstOrDefault();
                if (parent != null)
                    regServer.InsertBinding(insertPos, parent.RegisterType, parent.ValueType, (ushort)(parent.RegisterStartIndex + parent.RegisterCount),
                        parent.StartIndex + parent.Count, 0);
                else
                    regServer.InsertBinding(insertPos, ModbusRegisterType.HoldingRegisters, ModbusValueType.UInt16, 0, 0, 0);
            }
            else if (button?.DataContext is ModbusTimerVM regTimer)
            {
                // Actions are inserted with the same parent selection, copying the parent's
                // client, address, command and types and stepping by one for bit ranges.
                var insertPos = regTimer.InsertInfo.InsertPos;
                var parent = regTimer.Actions.Skip(Math.Max(0, insertPos - 1)).FirstOrDefault();
                if (parent != null)
                    regTimer.InsertAction(insertPos, parent.ClientName, parent.ServerAddress, parent.Command, parent.RegisterType, parent.ValueType,
                        (ushort)(parent.RegisterStartIndex + (parent.IsBitRange ? 1 : parent.RegisterCount)), parent.StartIndex + (parent.IsBitRange ? 1 : parent.Count), 0);
                else
                    regTimer.InsertAction(insertPos, regTimer.Config?.ClientNames?.FirstOrDefault(), 1, ModbusCommand.Read, ModbusRegisterType.HoldingRegisters, ModbusValueType.UInt16, 0, 0, 0);
            }
        }

    }
}
