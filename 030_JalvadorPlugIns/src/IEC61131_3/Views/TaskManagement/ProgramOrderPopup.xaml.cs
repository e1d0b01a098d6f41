/*
 * Lets the user reorder and enable or disable a task's programs by editing a separate
 * ProgramExecutionOrder instead of the configuration itself. The constructor refreshes the
 * configuration's programs, loads them into this copy and binds the view to it. Drag/drop, the
 * move command and the toggle command all work on the copy. ApplyAndClose, also reached by
 * pressing Enter, loads the copy back into the configuration, applies it, logs any exception and
 * closes the popup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jalvador.PlugIns.IEC61131_3.Models.TaskManagement;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Views.TaskManagement
{
    /// <summary>
    ///     Interaction logic for ProgramOrderPopup.xaml
    /// </summary>
    public partial class ProgramOrderPopup : EditorPopup
    {
        #region Fields

        public static readonly RoutedCommand Cmd_Move = new RoutedCommand("Cmd_Move", typeof(ProgramOrderPopup));
        public static readonly RoutedCommand Cmd_Toggle = new RoutedUICommand(Localizable.StrToggleProgramIsEnabled, "Cmd_Toggle", typeof(ProgramOrderPopup));
        private TaskActiveConfiguration _data;
        private ProgramExecutionOrder _copy;
        private DragDropHelper _ddHelper;

        #endregion Fields

        public ProgramOrderPopup(TaskActiveConfiguration config)
        {
            _data = config;
            // The refresh runs before the copy is loaded, so the copy starts from the updated
            // program list.
            _data.UpdatePrograms();

            _copy = new ProgramExecutionOrder();
            _copy.LoadFrom(_data.Programs);

            _ddHelper = new DragDropHelper(this);

            // DataContext is assigned before InitializeComponent, so the XAML bindings see the
            // copy as soon as they are created.
            DataContext = _copy;
            InitializeComponent();
        }

        public override IInputElement FocusTarget
        {
            get { return null; }
        }

        protected override void OnEnterPressed(KeyEventArgs e)
        {
            e.Handled = true;
            this.ApplyAndClose();
        }

        public override void ApplyAndClose()
        {
            try
            {
                _data.Programs.LoadFrom(_copy);
                _data.ApplyPrograms();
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogMessageType.Error, ex.Message, ex, LogMessageSystemInfo.None);
            }
            finally
            {
                // This is in finally, so the popup closes even when loading or applying the
                // programs throws.
                ForceClose(false);
            }
        }

        #region Drag/Drop

        private void ListBoxItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _ddHelper.OnMouseDown(sender as FrameworkElement, e);
        }

        private void ListBoxItem_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            _ddHelper.OnMouseMove(sender as FrameworkElement, e);
        }

        private void ListBoxItem_Drop(object sender, DragEventArgs e)
        {
            ProgramInTask pDropped = e.Data.GetData(typeof(ProgramInTask)) as ProgramInTask;
            ProgramInTask pTarget = ((ListBoxItem)sender).DataContext as ProgramInTask;

            // Dropping one program entry onto another swaps their places in the copy's order.
            _copy.Swap(pDropped, pTarget);
        }

        #endregion Drag/Drop

        #region Move

        /// <summary>
        /// A null parameter means down, and a boxed bool is used directly. Any other value is
        /// parsed from its string, so "True" means up, while "down" fails to parse and falls back
        /// to down.
        /// </summary>
        private bool IsMoveUp(object parameter)
        {
            if (parameter == null)
                return false;

            if (parameter is bool?)
                return (parameter as bool?).GetValueOrDefault();

            String s = parameter.ToString();
            bool b = false;

            return Boolean.TryParse(s, out b) ? b : false;
        }

        private void Cmd_Move_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            bool up = IsMoveUp(e.Parameter);

            // With entries A, B and C, selecting A allows only a move down and selecting C allows
            // only a move up.
            e.CanExecute = (__list != null) &&
                (__list.SelectedItem != null) &&
                (up ? __list.SelectedItem != _copy.ProgramEntries.First() : __list.SelectedItem != _copy.ProgramEntries.Last());
        }

        private void Cmd_Move_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            bool up = IsMoveUp(e.Parameter);

            _copy.Move(__list.SelectedItem as ProgramInTask, up);
        }

        private void Cmd_Toggle_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (__list != null &&__list.SelectedItem != null);
        }

        private void Cmd_Toggle_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            ProgramInTask pTarget = __list.SelectedItem as ProgramInTask;
            // A selection that is not a ProgramInTask is ignored.
            if (pTarget != null)
                pTarget.IsEnabled = !pTarget.IsEnabled;
        }
        #endregion Move
    }
}
