/*
 * Shows the robot definitions of a RoboDataService data context in a data grid and lets the user
 * delete them or edit them through dialogs. Each time the data context changes, the robots are
 * validated and the grid is bound to RobotDefs. Deleting and editing first check that no robot is
 * moving. Controller writes then run on a background cancelable operation, inside the main
 * window's try/catch handler. ApplyChanges is the shared write step; for an empty slot,
 * ModifyRobot first creates a definition with NewRobotWindow and then opens the same property
 * dialog.
 */
using System;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Jalvador.CommunicationsLibrary;
using Jalvador.PlugIns.RoboTool.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.RoboTool
{
    public partial class Page_RobotDefManager : UserControl
    {
        private static Type ThisType = typeof(Page_RobotDefManager);

        public Page_RobotDefManager()
        {
            DataContextChanged += (s, e) =>
            {
                // If the context holds no RoboDataService, or its ControllerData is null, the code
                // below is skipped and the grid is left with no items.
                RoboDataService container = UIExtensions.GetDataContext<RoboDataService>(this);
                RoboData data = container == null ? null : container.ControllerData;
                if (data != null)
                {
                    data.ValidateRobots();
                    __dataGrid.ItemsSource = data.RobotDefs;
                    // Picks the first defined robot and falls back to slot 0 when none is defined,
                    // so RobotDefs must hold at least one entry.
                    __dataGrid.SelectedItem = data.RobotDefs.FirstOrDefault(robot => robot.IsDefined) ?? data.RobotDefs[0];
                    return;
                }
                __dataGrid.ItemsSource = null;
            };
            InitializeComponent();
        }

        private void ButtonDelete_Click(object sender, RoutedEventArgs e)
        {
            IList selected = __dataGrid.SelectedItems;
            // Confirmation is asked only when at least one row is selected; the grid is redrawn
            // only after a confirmed removal.
            if (selected != null && selected.Count > 0 && RoboToolMainControl.AskConfirmDelete(this))
            {
                RemoveRobots(selected);
                __dataGrid.Items.Refresh();
            }
        }

        private void RemoveRobots(IList selected)
        {
            RoboDataService data = UIExtensions.GetDataContext<RoboDataService>(this);
            if (data == null)
            {
                return;
            }

            // Exceptions raised inside, such as the one from ThrowCommandError, reach the main
            // window's RunTryCatchBlock handler.
            MainWindowExtensions.RunTryCatchBlock(MPSingletons.MainWindow, () =>
            {
                CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(oc =>
                {
                    // If robot movement cannot be ruled out, nothing is deleted.
                    if (!data.EnsureNoRobotMovement(oc))
                    {
                        return;
                    }
                    CancelableOperation.Progress.LogMessage(Localizable.StrWritingControllerData_);
                    // Selected items that are not RobotDef are skipped, and the selection is
                    // copied to an array before the loop.
                    foreach (RoboData.RobotDef robot in selected.OfType<RoboData.RobotDef>().ToArray())
                    {
                        // Undefined slots and negative indexes are skipped; the first failed
                        // delete throws, so the robots after it in the array are not deleted.
                        if (robot.IsDefined)
                        {
                            int index = robot.Index;
                            if (index >= 0 && !KINEMATIC_GROUP.ExecuteDelete(MPSingletons.Controller.CommandQueue, index, oc))
                            {
                                Extensions.ThrowCommandError(oc);
                            }
                        }
                    }
                }, new SimpleCommunicationsContext(), 500);
            });
        }

        /// <summary>
        /// Edits the slot at index. An empty slot is first given a new definition, and then both
        /// new and existing robots go through RobotPropertyWindow.
        /// </summary>
        private void ModifyRobot(int index, string focusedProperty)
        {
            RoboDataService container = UIExtensions.GetDataContext<RoboDataService>(this);
            if (container == null || !container.EnsureNoRobotMovement(null))
            {
                return;
            }

            RoboData data = container.ControllerData;
            // A default RobotType marks an empty slot, so the user first chooses a kinematic type
            // and axes for it.
            if (data.RobotDefs[index].RobotType == default(robo_data.RobotType))
            {
                NewRobotWindow newRobotWindow = new NewRobotWindow(index, 0, data) { Owner = Window.GetWindow(this) };
                if (newRobotWindow.ShowDialog() != true)
                {
                    return;
                }

                robo_data.robot_def definition = new robo_data.robot_def
                {
                    address = index,
                    kinematic_number = newRobotWindow.RobotType,
                    table_address = 0,
                    axes = newRobotWindow.AxisList
                };
                data.RobotDefs[index] = RoboData.RobotDef.CreateInstance(definition, null, data);
                // The same instance is passed as target and new data, and the returned robot is
                // not stored, so RobotDefs[index] keeps the instance created just above.
                ApplyChanges(data.RobotDefs[index], data.RobotDefs[index]);
                CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(oc =>
                {
                    // Loads the controller's axis parameters into the axes of the new robot.
                    RoboDataProvider.ReadAxisParametersControllerData(data.RobotDefs[index].Axes, null, oc);
                }, new SimpleCommunicationsContext(), 500);
                __dataGrid.Items.Refresh();
            }

            RoboData.RobotDef robot = data.RobotDefs[index];
            robot.CheckValidity();
            RobotPropertyWindow propertyWindow = new RobotPropertyWindow(container, robot) { Owner = Window.GetWindow(this) };
            bool? dialogResult = MPSingletons.MainWindow.ShowChildDialog(propertyWindow, true);
            // Changes are written only when the dialog is confirmed and the edited result is
            // defined; afterwards every robot is validated again.
            if (dialogResult == true && propertyWindow.Result.IsDefined)
            {
                ApplyChanges(robot, propertyWindow.Result);
                data.ValidateRobots();
            }
        }

        /// <summary>
        /// Writes newData to the controller and merges it into target. If newData is null or
        /// undefined, kinematic group target.Index is deleted through PushIgnoreCLEAR_If and a
        /// DummyRobot is returned. If newData equals target, nothing is written. Otherwise the
        /// controller is written before target is updated.
        /// </summary>
        private RoboData.RobotDef ApplyChanges(RoboData.RobotDef target, RoboData.RobotDef newData)
        {
            RoboDataService data = UIExtensions.GetDataContext<RoboDataService>(this);
            // Starts as target and is replaced only in the delete branch; the background lambda
            // assigns it and it is read after that operation.
            RoboData.RobotDef result = target;
            MainWindowExtensions.RunTryCatchBlock(MPSingletons.MainWindow, () =>
            {
                CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(oc =>
                {
                    CancelableOperation.Progress.LogMessage(Localizable.StrWritingControllerData_);
                    if (newData == null || !newData.IsDefined)
                    {
                        Channel9Parser parser = data.Channel9Parser;
                        if (!parser.PushIgnoreCLEAR_If(
                                () => KINEMATIC_GROUP.ExecuteDelete(MPSingletons.Controller.CommandQueue, target.Index, oc),
                                Msg9IgnoreList.ObjectType.KG, target.Index, target.Index))
                        {
                            Extensions.ThrowCommandError(oc);
                        }
                        result = new DummyRobot(target.Index, target.Context);
                        return;
                    }
                    if (!target.Equals(newData))
                    {
                        // The controller is written first, so if the write throws, target keeps
                        // its old values.
                        RoboDataProvider.WriteRobotToController(newData, data.Channel9Parser, oc);
                        target.CopyFrom(newData);
                        target.CalculateExpressions(oc);
                    }
                }, new SimpleCommunicationsContext(), 500);
            });

            // Only robots with a non-default RobotType that still lack dynamic data get a new
            // DynamicData_t.
            if (result.RobotType != default(robo_data.RobotType) && result.DynamicData == null)
            {
                result.DynamicData = new RoboData.RobotDef.DynamicData_t(result, null);
            }
            return result;
        }

        private void ButtonModify_Click(object sender, RoutedEventArgs e)
        {
            int index = __dataGrid.SelectedIndex;
            if (index >= 0)
            {
                ModifyRobot(index, null);
            }
        }

        /// <summary>
        /// Walks up the visual tree from the clicked element to the nearest cell or column header.
        /// A header, or no match at all, does nothing. A cell opens the editor and passes the
        /// binding path of its column.
        /// </summary>
        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            int index = __dataGrid.SelectedIndex;
            if (index < 0)
            {
                return;
            }

            DependencyObject element = (DependencyObject)e.OriginalSource;
            while (element != null && !(element is DataGridCell) && !(element is DataGridColumnHeader))
            {
                element = VisualTreeHelper.GetParent(element);
            }
            if (element == null)
            {
                return;
            }

            DataGridCell cell = element as DataGridCell;
            if (cell != null)
            {
                DataGridBoundColumn column = cell.Column as DataGridBoundColumn;
                string propertyPath = null;
                // Columns that are not DataGridBoundColumn leave propertyPath null.
                if (column != null)
                {
                    Binding binding = column.Binding as Binding;
                    propertyPath = binding.Path.Path;
                }
                ModifyRobot(index, propertyPath);
            }
        }
    }
}
