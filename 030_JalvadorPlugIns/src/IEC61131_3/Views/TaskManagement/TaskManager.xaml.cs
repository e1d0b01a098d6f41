using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Pelrorix.Windows.Controls;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.PlugIns.IEC61131_3.Models.TaskManagement;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary;
using Jalvador.Themes;

namespace Jalvador.PlugIns.IEC61131_3.Views.TaskManagement
{
    /// <summary>
    ///     Represents a window to select and manage the project configurations.
    /// </summary>
    /// <seealso cref="TWindow" />
    public partial class TaskManager : TWindow
    {
        #region Properties

        /// <summary>
        ///     The new configuration command to create a new project configurations.
        /// </summary>
        public static RoutedCommand Cmd_Add = new RoutedUICommand(Localizable.CmdCreateNewConfiguration, "Cmd_Add",
                                                                  typeof(TaskManager));

        /// <summary>
        ///     The delete configuration command to delete existing project configurations.
        /// </summary>
        public static RoutedCommand Cmd_Delete = new RoutedUICommand(Localizable.CmdDeleteSelectedConfiguration,
                                                                     "Cmd_Delete", typeof(TaskManager));

        /// <summary>
        ///     The rename configuration command to rename existing project configurations.
        /// </summary>
        public static RoutedCommand Cmd_Rename = new RoutedUICommand(Localizable.CmdRenameConfiguration, "Cmd_Rename",
                                                                     typeof(TaskManager));

        /// <summary>
        ///     The edit programs command to edit the program list of a task in the active project configuration.
        /// </summary>
        public static RoutedCommand Cmd_EditPrograms = new RoutedUICommand(Localizable.CmdEditPrograms,
                                                                           "Cmd_EditPrograms", typeof(TaskManager));

        /// <summary>
        ///     The IMainWidow reference.
        /// </summary>
        readonly IMainWindow _mw;

        /// <summary>
        ///     The reference to the currently shown popup.
        /// </summary>
        ProgramOrderPopup _currentPopup;

        /// <summary>
        ///     Stores cycle time value at gotfocus event.
        /// </summary>
        double oldValue;

        #endregion



        #region Creator + Destructor

        /// <summary>
        ///     Creates a new instance of the TaskManger class.
        /// </summary>
        /// <param name="config">The project specific task configurations.</param>
        /// <param name="mw">The IMainWindow object.</param>
        public TaskManager(ProjectActiveConfiguration config, IMainWindow mw)
        {
            // The main window reference is stored before InitializeComponent so that it is
            // available to handlers raised while the XAML loads.
            _mw = mw;
            // DataContext is set before InitializeComponent so the bindings to
            // Manager.Configurations, ConfigurationName and Tasks resolve against the
            // configuration when the elements are created.
            DataContext = config;

            InitializeComponent();
        }

        #endregion

        #region Methods

        /// <summary>
        ///     Called when editing starts for a row in the data grid.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        void OnDataGridBeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            // Only the cycle time column is guarded here; the other editable columns begin editing
            // without this check.
            if (e.Column == __colCycleTime)
            {
                // A free-running task has no cycle time to edit, and a row whose item is not a
                // task configuration cannot be edited either, so both cancel the edit before the
                // editing template with its up-down box is shown.
                if (!(e.Row.DataContext is TaskActiveConfiguration ti) || ti.IsFreeRun)
                {
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        ///     The can execute handler for the new configuration command.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        void Cmd_Add_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var config = DataContext as ProjectActiveConfiguration;
            
            // Adding is blocked when there is no manager or the manager is read-only, which also
            // greys out any control bound to this command.
            e.CanExecute = config != null && config.Manager != null && !config.Manager.IsReadOnly;
        }


        /// <summary>
        ///     The execute handler for the new configuration command.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        void Cmd_Add_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // Get configuration
            var config = DataContext as ProjectActiveConfiguration;
            if (config == null)
            {
                return;
            }

            // Get new name
            var newName = config.NewConfigurationName();
            // The rename dialog edits newName in place and returns false when the user cancels.
            // The callback only rejects an empty name, because a duplicate name is handled below
            // by asking whether to overwrite it.
            if (!RenameDlg.ShowRenameDlg(ref newName, sender as FrameworkElement, (s, n) =>
            {
                if (string.IsNullOrEmpty(n))
                {
                    s.ShowNameProblemTooltip(Localizable.StrNameCanNotBeEmpty_);
                    return false;
                }

                return true;
            }, _mw, Localizable.StrNewConfiguration))
            {
                return;
            }

            // Create new configuration
            try
            {
                // User must confirm to overwrite existing configuration
                if (config.Manager.Configurations.FirstOrDefault(c => c.Name == newName) != null)
                {
                    // Only an explicit Ok continues; Cancel or closing the dialog leaves the
                    // existing configuration untouched.
                    if (MPMessageBox.Show(MPMessageBox.Outlook.Outlook1, sender, Localizable.StrOverwriteConfiguration,
                                          string.Format(Localizable.StrOverwriteExistingConfiguration_0_, newName),
                                          TaskDialogButton.Cancel, TaskDialogResult.Ok) != TaskDialogResult.Ok)
                    {
                        return;
                    }
                }

                // StoreAs saves the current configuration under the new name. When the name
                // already exists, the user has just confirmed the overwrite.
                config.StoreAs(newName);
            }
            catch (Exception exp)
            {
                // Any failure while storing is reported to the user rather than propagated, so the
                // dialog stays open.
                MPErrorReport.ReportError(sender, SharedLibrary.Properties.Localizable.StrError, exp);
            }
        }


        /// <summary>
        ///     The can execute handler for the delete configuration command.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        void Cmd_Delete_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The selected value is the configuration name, because the combo box uses Name as its
            // SelectedValuePath. No selection gives an empty string, which disables the command.
            string current = __comboConfigurations.SelectedValue?.ToString() ?? string.Empty;
            var config = DataContext as ProjectActiveConfiguration;
          
            e.CanExecute = !string.IsNullOrEmpty(current) && config != null && config.Manager != null &&
              !config.Manager.IsReadOnly;
        }


        /// <summary>
        ///     The execute handler for the delete configuration command.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        void Cmd_Delete_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // Gets the configuration
            var config = DataContext as ProjectActiveConfiguration;
            if (config == null)
            {
                return;
            }

            // Gets the configuration name
            string name = __comboConfigurations.SelectedValue?.ToString() ?? string.Empty;
            // This is checked again at execution time because the selection can change between the
            // CanExecute query and the execution.
            if (string.IsNullOrEmpty(name))
            {
                return;
            }

            // Confirm deletion
            if (MPMessageBox.Show(MPMessageBox.Outlook.Outlook1, sender, Localizable.StrDeleteConfiguration,
                                  string.Format(Localizable.StrAreYouSureYouWantToDeleteTheConfiguration_0_, name),
                                  TaskDialogButton.Cancel, TaskDialogResult.Ok) != TaskDialogResult.Ok)
            {
                return;
            }

            // Delete configuration
            try
            {
                // Deletion is by name through the manager, not through the active configuration
                // object.
                config.Manager.DeleteConfiguration(name);
            }
            catch (Exception exp)
            {
                MPErrorReport.ReportError(sender, SharedLibrary.Properties.Localizable.StrError, exp);
            }
        }


        /// <summary>
        ///     The can execute handler for the rename configuration command.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        void Cmd_Rename_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            string current = __comboConfigurations.SelectedValue?.ToString() ?? string.Empty;
            // Unlike add and delete, this check does not consult the manager or its read-only
            // state.
            e.CanExecute = !string.IsNullOrEmpty(current);
        }


        /// <summary>
        ///     The execute handler for the rename configuration command.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        void Cmd_Rename_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // Get configuration
            var config = DataContext as ProjectActiveConfiguration;
            if (config == null)
            {
                return;
            }

            // Get new name
            var newName = config.ConfigurationName;
            // The dialog starts with the current name. The callback rejects an empty name and any
            // name already in use, and that includes the unchanged current name, so confirming
            // without editing is refused.
            if (!RenameDlg.ShowRenameDlg(ref newName, sender as FrameworkElement, (s, n) =>
            {
                if (string.IsNullOrEmpty(n))
                {
                    s.ShowNameProblemTooltip(Localizable.StrNameCanNotBeEmpty_);
                    return false;
                }

                if (config.Manager.Configurations.FirstOrDefault(c => c.Name == n) != null)
                {
                    s.ShowNameProblemTooltip(Localizable.StrConfigurationWithThisNameAlreadyExists_);
                    return false;
                }

                return true;
            }, _mw, Localizable.StrRenameConfiguration))
            {
                return;
            }

            // Renames the configuration
            try
            {
                // A rename failure is reported below instead of leaving the dialog in an
                // inconsistent state.
                config.Rename(newName);
            }
            catch (Exception exp)
            {
                MPErrorReport.ReportError(sender, SharedLibrary.Properties.Localizable.StrError, exp);
            }
        }

        /// <summary>
        ///     The can execute handler for the edit programs command.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        void Cmd_EditPrograms_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Check if the event originated from a wpf content element and get its dataContext
            var source = sender as FrameworkContentElement;
            // The sender is the hyperlink, a content element rather than a FrameworkElement, so
            // its DataContext is the row's task configuration.
            var ti = source?.DataContext as TaskActiveConfiguration;

            // If the gui element obtains a task info object as data context and the task is not
            // active, we execute the command.
            e.CanExecute = ti != null && !ti.IsRunning;
        }


        /// <summary>
        ///     The execute handler for the edit programs command.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        void Cmd_EditPrograms_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // As the popup is not used modal we need to handle double clicks at the edit programs button
            if (_currentPopup != null)
            {
                // The popup is not modal, so a second click while it is open would otherwise
                // create another popup. Only one is allowed at a time, and the reference is
                // cleared in OnPopupClosed.
                return;
            }

            // Get the project specific configuration 
            var config = DataContext as ProjectActiveConfiguration;
            if (config == null)
            {
                return;
            }

            // Get the task configuration
            var ti = (sender as FrameworkContentElement)?.DataContext as TaskActiveConfiguration;
            if (ti == null)
            {
                return;
            }

            // Open popup
            var popup = new ProgramOrderPopup(ti)
            {
                Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom,
                PlacementTarget = __colPrograms.GetCellContent(ti)
            };

            // The reference and the Closed handler are set before opening, so a close raised
            // during opening still clears the reference.
            _currentPopup = popup;
            popup.Closed += OnPopupClosed;
            popup.IsOpen = true;
            // Locked is set after IsOpen becomes true.
            popup.Locked = true;
        }


        /// <summary>
        ///     The can execute handler for the increase cycle time button.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        void Increase_IntialValue_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var c = sender as TextBoxWithUpDown;
            var ti = c.DataContext as TaskActiveConfiguration;
            // Increasing is offered only for a task that is not free-running and whose text parses
            // as an integer below int.MaxValue - 1. This keeps the increment from reaching the
            // integer limit. A null task fails the IsFreeRun == false test.
            e.CanExecute = ti?.IsFreeRun == false && int.TryParse(c?.Text, out int i) && (i < int.MaxValue - 1);
        }


        /// <summary>
        ///     The execute handler for the increase cycle time button.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        void Increase_IntialValue_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Gets the task configuration and increment the timer
            var ti = (sender as TextBoxWithUpDown).DataContext as TaskActiveConfiguration;
            if (ti == null)
            {
                return;
            }

            // The value is changed on the model rather than in the text, so the binding refreshes
            // the box and the validator rechecks it.
            ti.CycleTiming += 1;
        }


        /// <summary>
        ///     The can execute handler for the decrease cycle time button.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        void Decrease_IntialValue_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Gets the task configuration and check whether the cycle time is greater then 1
            var c = sender as TextBoxWithUpDown;
            var ti = c.DataContext as TaskActiveConfiguration;

            // Text that does not parse, such as an empty box, disables decreasing.
            if (int.TryParse(c?.Text, out int i))
            {
                // Decreasing requires the current value to be greater than 1, so the button can
                // never take the value below 1, the smallest cycle time the validator accepts. For
                // example, 2 may decrease to 1, but 1 may not decrease.
                e.CanExecute = ti?.IsFreeRun == false && i > 1;
            }
            else
            {
                e.CanExecute = false;
            }
        }


        /// <summary>
        ///     The execute handler for the decrease cycle time button.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        void Decrease_IntialValue_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Gets the task configuration and decrement the timer
            var ti = (sender as TextBoxWithUpDown).DataContext as TaskActiveConfiguration;
            if (ti == null)
            {
                return;
            }

            // The CanExecute check above guarantees the value stays at 1 or more when this runs
            // through the command.
            ti.CycleTiming -= 1;
        }

        /// <summary>
        /// Handles the Executed event of the ClearIntialValue control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="ExecutedRoutedEventArgs"/> instance containing the event data.</param>
        void ClearIntialValue_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var ti = (sender as FrameworkElement).DataContext as TaskActiveConfiguration;

            if (ti != null)
            {
                // The Delete command resets the cycle time to 10 instead of clearing the box, so
                // the cell is never left empty.
                ti.CycleTiming = 10;
            }
        }
        /// <summary>
        /// when gotfocus is raised from Gui Stores the CycleTime value
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void TextBoxWithUpDown_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // e.Source is used instead of sender. Exceptions from a missing box or a cast are
                // swallowed so that a focus change never fails.
                var ti = (e.Source as TextBoxWithUpDown).DataContext as TaskActiveConfiguration;
                    if (ti == null || ti.IsFreeRun)
                        return;
                // The value is remembered when focus arrives, so LostFocus can tell whether it
                // changed while the box was focused. A single field is shared by all rows, because
                // only one box has focus at a time.
                oldValue = ti.CycleTiming;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// On losefocus from UI if Cycletime is changed updates the viewmodel 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void TextBoxWithUpDown_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                var ti = (e.Source as Jalvador.SharedLibrary.TextBoxWithUpDown).DataContext as TaskActiveConfiguration;
                if (ti == null || ti.IsFreeRun)
                    return;
                // The value is read back from the model, which the PropertyChanged binding has
                // already updated while typing.
                var newVal = ti.CycleTiming;
                if (oldValue != newVal)
                    ti.CycleTiming = newVal;

            }

            catch (Exception)
            {
            }
        }


        /// <summary>
        ///     Called when a popup is closed.
        /// </summary>
        /// <param name="sender">The popup.</param>
        /// <param name="e">Event arguments.</param>
        void OnPopupClosed(object sender, EventArgs e)
        {
            // Remove reference
            if (sender == _currentPopup)
            {
                // The reference is cleared only when the closing popup is the one currently
                // tracked, so the edit programs command can open a new popup.
                _currentPopup = null;
            }
        }


        /// <summary>
        ///     Called when the info button has been clicked.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        void OnInfoClicked(object sender, RoutedEventArgs e)
        {
            // Verify that we have a task info object
            var ti = (sender as FrameworkElement)?.DataContext as TaskActiveConfiguration;
            if (ti == null)
            {
                return;
            }

            // Verify that we actually have debug manager
            IECContainer container = ti.Task;
            // Details can be shown only when the task's container has a debug manager and the
            // controller is connected; otherwise the click does nothing.
            if (container?.DebugManager == null)
            {
                return;
            }

            // Verify that the controller is connected
            if (!container.DebugManager.IsConnected)
            {
                return;
            }

            // Create window and set property
            var info = new ExecutableInfo { DataContext = container.DebugManager };
            // The child dialog is shown only if the container has a main window.
            container.MainWindow?.ShowChildDialog(sender.GetTreeViewItemHeaderFromContextMenu(), info);
        }

        /// <summary>
        /// This handles both Checked and Unchecked, so the configuration is told about every
        /// auto-run change. It assumes the DataContext is always a ProjectActiveConfiguration.
        /// </summary>
        void CheckBox_Checked(object sender,RoutedEventArgs e)
        {
            (DataContext as Models.TaskManagement.ProjectActiveConfiguration).NotifyEnableTasksIsAutoRunChanged();
        }
        #endregion
    }
}
