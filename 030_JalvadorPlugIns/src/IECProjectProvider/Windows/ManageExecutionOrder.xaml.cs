/*
 * Shows a window that lists the programs of an IEC task and lets the user change their execution
 * order and whether each runs in the cycle, with undo and redo. The constructor loads program ids
 * from the database, keeps top-level programs only, and binds the list to the window. Move and
 * Toggle commands pass the selected program to an undoable action run by the undo manager; each
 * action changes the program model and, for moves, mirrors the change in the observable list so
 * the view follows. Every command is enabled only while the task is editable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jalvador.PlugIns.IECProjectProvider.IEC61331;
using Jalvador.PlugIns.IECProjectProvider.Internal;
using Jalvador.PlugIns.IECProjectProvider.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IECProjectProvider.Windows
{
    /// <summary>
    /// Interaction logic for ManageExecutionOrder.xaml
    /// </summary>
    public partial class ManageExecutionOrder : Window
    {
        #region Commands

        /// <summary>
        /// The direction of a move comes from the command parameter, read by IsMoveUp; Toggle is a
        /// UI command carrying localized text.
        /// </summary>
        public static readonly RoutedCommand Cmd_Move = new RoutedCommand("Cmd_Move", typeof(ManageExecutionOrder));
        public static readonly RoutedCommand Cmd_Toggle = new RoutedUICommand(Localizable.StrToggleProgramIsEnabled, "Cmd_Toggle", typeof(ManageExecutionOrder));

        #endregion

        IECTask _task;
        /// <summary>
        /// Runs Move and Toggle actions with this window as their context, which gives them access
        /// to the program list.
        /// </summary>
        UndoManager<ManageExecutionOrder> _undoManager;

        /// <summary>
        /// Kept in execution order by the move actions; as an observable collection it lets the
        /// bound list redraw after each Move.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<ProjectItemProgram> _programs = new System.Collections.ObjectModel.ObservableCollection<ProjectItemProgram>();

        public ManageExecutionOrder(IECTask task)
        {
            _undoManager = new UndoManager<ManageExecutionOrder>(this);
            _task = task;

            // fill programs collection
            uint nbPrograms = DBSrv.GetNbProgram(task.DbClient, task.ProjectID, (uint)IecObjectType.IEC_IOT_PROGRAM);
            // The id array is sized from the count, so the ids query is made only when there is at
            // least one program.
            if (nbPrograms > 0)
            {
                uint[] pIDs = new uint[nbPrograms];
                DBSrv.GetPrograms(task.DbClient, task.ProjectID, (uint)IecObjectType.IEC_IOT_PROGRAM, pIDs);
                foreach (uint id in pIDs)
                {
                    var program = task.FindProgram(id);
                    // Sub programs and UDFBs are left out, so only top-level programs appear in
                    // the order; ids FindProgram cannot resolve are skipped.
                    if (program != null && program.IsSubProgram == false && program.IsUDFB == false)
                        this._programs.Add(program);
                }
            }
            Title = string.Format(Properties.Localizable.TitleManageExecutionOrder, task.DisplayName);
            InitializeComponent();
            // The window is its own data context, so XAML bindings see Programs and the commands.
            DataContext = this;

            InitializeComponent();
            __programs.ItemsSource = Programs;
        }

        public IEnumerable<ProjectItemProgram> Programs
        {
            get { return this._programs; }
        }

        #region Action implementations

        private void MoveProgram(ProjectItemProgram program, bool up)
        {
            if (_task.IsEditable)
                this._undoManager.ExecuteAction(new EditAction_Move(program, up));
        }

        private void ToggleProgramIsEnabled(ProjectItemProgram program)
        {
            if (_task.IsEditable)
                this._undoManager.ExecuteAction(new EditAction_Toggle(program));
        }

        #endregion

        #region Command Implementations

        /// <summary>
        /// A boxed bool is used as is; any other non-null parameter counts as up only if its text
        /// parses as a bool, such as "True" from XAML; null and unparsable values mean down.
        /// </summary>
        private bool IsMoveUp(object parameter)
        {
            if (parameter != null)
            {
                if (parameter is Nullable<bool>)
                {
                    Nullable<bool> @nullable = (parameter as bool?);
                    return (@nullable.GetValueOrDefault() & @nullable.HasValue);
                }
                if (bool.TryParse(parameter.ToString(), out bool result))
                {
                    return result;
                }
            }
            return false;
        }

        private void Cmd_Move_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            bool up = IsMoveUp(e.Parameter);
            // The first program cannot move up and the last cannot move down, which keeps the
            // index plus or minus one in EditAction_Move inside the list.
            e.CanExecute = (_task.IsEditable ) && (this.__programs.SelectedItem != null) && (up ? (this.__programs.SelectedItem != this.Programs.First()) : (this.__programs.SelectedItem != this.Programs.Last()));
        }

        private void Cmd_Move_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            bool up = IsMoveUp(e.Parameter);
            MoveProgram(this.__programs.SelectedItem as ProjectItemProgram, up);
        }

        private void Cmd_Toggle_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (_task.IsEditable) && (this.__programs.SelectedItem != null);
        }

        private void Cmd_Toggle_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            ToggleProgramIsEnabled(this.__programs.SelectedItem as ProjectItemProgram);
        }

        /// <summary>
        /// Called when the user issues the Undo command.
        /// </summary>
        private void Cmd_Undo_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Undo and redo are disabled while the task is not editable, like the edit commands.
            e.CanExecute = (_task.IsEditable) && (this._undoManager.CanUndo);
        }

        /// <summary>
        /// Called when the user issues the Undo command.
        /// </summary>
        private void Cmd_Undo_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            this._undoManager.ExecuteUndo();
        }

        /// <summary>
        /// Called when the user issues a Redo command.
        /// </summary>
        private void Cmd_Redo_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (_task.IsEditable) && (this._undoManager.CanRedo);
        }

        /// <summary>
        /// Called when the user issues a Redo command.
        /// </summary>
        private void Cmd_Redo_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            this._undoManager.ExecuteRedo();
        }

        #endregion

        #region Undo/Redo Action Definitions

        // Models the move action.
        private class EditAction_Move : IUndoableAction<ManageExecutionOrder>
        {
            /// <summary>
            /// The program stays referenced by the action, so Undo finds it in the list wherever it
            /// sits by then.
            /// </summary>
            private ProjectItemProgram _program;
            private bool _up;

            public EditAction_Move(ProjectItemProgram program, bool up)
            {
                this._program = program;
                this._up = up;
            }

            #region IUndoableAction<ManageExecutionOrder> Members

            public bool Do(ManageExecutionOrder context)
            {
                // The list is changed only after the program model reports that it moved, so list
                // order and model order stay alike.
                if (this._program.Move(this._up) == true)
                {
                    int index = context._programs.IndexOf(this._program);
                    // Moving up from index 2 puts the program at 1; moving down puts it at 3.
                    int newIndex = this._up ? index - 1 : index + 1;
                    context._programs.Move(index, newIndex);
                    return true;
                }
                return false;
            }

            public bool Undo(ManageExecutionOrder context)
            {
                // Undo moves the model the other way and shifts the list back, e.g. an up move
                // from 2 to 1 is undone from 1 to 2.
                if (this._program.Move(!this._up) == true)
                {
                    int index = context._programs.IndexOf(this._program);
                    int newIndex = this._up ? index + 1 : index - 1;
                    context._programs.Move(index, newIndex);
                    return true;
                }
                return false;
            }

            #endregion
        }

        // Models the toggle action.
        private class EditAction_Toggle : IUndoableAction<ManageExecutionOrder>
        {
            private ProjectItemProgram _program;

            public EditAction_Toggle(ProjectItemProgram program)
            {
                this._program = program;
            }

            public bool Do(ManageExecutionOrder context)
            {
                this._program.IsEnabledInCycle = ! this._program.IsEnabledInCycle;
                return true;
            }

            public bool Undo(ManageExecutionOrder context)
            {
                // Flipping the flag is its own inverse, so Undo runs the same toggle again.
                return this.Do(context);

            }
        }

        #endregion
    }
}
