/*
 * Shows a task's programs in execution order and lets the user move them up or down or toggle
 * whether each runs in the cycle. The constructor loads program ids from DBSrv, resolves them
 * through the task, and keeps only plain programs in an observable collection bound to the list.
 * Every change runs through an UndoManager as an action object that edits the model and then
 * mirrors the change in the collection. All commands require both the capability check and the
 * task's IsEditable.
 */
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.PlugIns.IEC61131_3.NativeAPI;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.PlugIns.IEC61131_3.Services;
using Jalvador.SharedLibrary;
using static Jalvador.SharedLibrary.Known;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
	public partial class ManageExecutionOrder : IHelp
	{
		public string HelpKeyword
		{
			get
			{
				return "IEC/" + IECHelpKeyword.GeneralIECTopic;
			}
		}

		/// <summary>
		/// The order here follows the task's execution order and is kept in step by
		/// EditAction_Move; the list binds to it through Programs.
		/// </summary>
		private ObservableCollection<IECObjectPOU> _programs = new ObservableCollection<IECObjectPOU>();
		private ContainerTask _task;
		private UndoManager<ManageExecutionOrder> _undoManager;

		public static readonly RoutedCommand Cmd_Move = new RoutedCommand("Cmd_Move", typeof(ManageExecutionOrder));
		public static readonly RoutedCommand Cmd_Toggle = new RoutedUICommand(Localizable.StrToggleProgramIsEnabled, "Cmd_Toggle", typeof(ManageExecutionOrder));

		public ManageExecutionOrder(ContainerTask task)
		{
			IsEditEnabled = ServiceManager.GetService<TaskDescriptor>().IsCapabilityEnabled(ProjectItemTypeCapabilities.EditExecutionOrder);
			_undoManager = new UndoManager<ManageExecutionOrder>(this);
			_task = task;
			// The count is read first to size the id array that GetPrograms fills.
			uint nbProgram = DBSrv.GetNbProgram(task.DbClient, task.ProjectID, 7u);
			if (nbProgram > 0)
			{
				uint[] programNames = new uint[nbProgram];
				DBSrv.GetPrograms(task.DbClient, task.ProjectID, 7u, programNames);
				for (int i = 0; i < programNames.Length; i++)
				{
					IECObjectPOU program = task.FindProgram(programNames[i]);
					// Ids the task cannot resolve, sub-programs, UDFBs and actions are left out,
					// so only top-level programs can be reordered.
					if (program != null && !program.IsSubProgram && !program.IsUDFB && !program.IsAction)
						_programs.Add(program);
				}
			}
			Title = String.Format(Localizable.TitleManageExecutionOrder, task.DisplayName);
			InitializeComponent();
			DataContext = this; // A very strange thing but I support it since it is easier in the xaml..
			InitializeComponent();
			__programs.ItemsSource = Programs;
		}

		public IEnumerable<IECObjectPOU> Programs
		{
			get
			{
				return _programs;
			}
		}

		public bool IsEditEnabled
		{
			get;
		}

		/// <summary>
		/// IsEditable is checked again when the command runs; when it is false no action reaches
		/// the undo manager, so there is nothing to undo.
		/// </summary>
		private void MoveProgram(IECObjectPOU program, bool up)
		{
			if (_task.IsEditable)
				_undoManager.ExecuteAction(new EditAction_Move(program, up));
		}

		private void ToggleProgramIsEnabled(IECObjectPOU program)
		{
			if (_task.IsEditable)
				_undoManager.ExecuteAction(new EditAction_Toggle(program));
		}

		/// <summary>
		/// The parameter may arrive as a bool or as text; "True" or "true" from XAML means up, and
		/// null or any unparsable value means down.
		/// </summary>
		private bool IsMoveUp(object parameter)
		{
			if (parameter == null)
				return false;
			if (parameter is bool)
				return (bool)parameter;
			string paramStr = parameter.ToString();
			bool result = false;
			if (bool.TryParse(paramStr, out result))
				return result;
			return false;
		}

		/// <summary>
		/// Moves are blocked at the ends: the first program cannot move up and the last cannot move
		/// down.
		/// </summary>
		private void Cmd_Move_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			bool up = IsMoveUp(e.Parameter);
			e.CanExecute = IsEditEnabled && _task.IsEditable
				&& __programs.SelectedItem != null
				&& (up ? __programs.SelectedItem != (object)Programs.First()
				: __programs.SelectedItem != (object)Programs.Last());
		}

		private void Cmd_Move_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			bool up = IsMoveUp(e.Parameter);
			MoveProgram(__programs.SelectedItem as IECObjectPOU, up);
		}

		private void Cmd_Toggle_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = IsEditEnabled && _task.IsEditable
				&& __programs.SelectedItem != null;
		}

		private void Cmd_Toggle_Execute(object sender, ExecutedRoutedEventArgs e)
		{
#pragma warning disable IDE0019 // Use pattern matching
			IECObjectPOU program = __programs.SelectedItem as IECObjectPOU;
#pragma warning restore IDE0019 // Use pattern matching
			ToggleProgramIsEnabled(program);
		}

		private void Cmd_Undo_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = IsEditEnabled && _task.IsEditable
				&& _undoManager.CanUndo;
		}

		private void Cmd_Undo_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			_undoManager.ExecuteUndo();
		}

		private void Cmd_Redo_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = IsEditEnabled && _task.IsEditable
				&& _undoManager.CanRedo;
		}

		private void Cmd_Redo_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			_undoManager.ExecuteRedo();
		}

		private class EditAction_Move : IUndoableAction<ManageExecutionOrder>
		{
			private IECObjectPOU _program;
			private bool _up;

			public EditAction_Move(IECObjectPOU program, bool up)
			{
				_program = program;
				_up = up;
			}
			/// <summary>
			/// The collection changes only when the model move succeeds, so the list never shows an
			/// order the model refused; moving up from index 3 puts the entry at index 2.
			/// </summary>
			public bool Do(ManageExecutionOrder context)
			{
				using (DisableOnlineChange doc = new DisableOnlineChange(_program.Container))
				{
					if (_program.Move(_up))
					{
						int i = context._programs.IndexOf(_program);
						int j = _up ? i - 1 : i + 1;
						context._programs.Move(i, j);
						return true;
					}
					return false;
				}
			}

			/// <summary>
			/// Moves the model the opposite way and shifts the entry back, so undoing an up move
			/// from index 2 returns the entry to index 3.
			/// </summary>
			public bool Undo(ManageExecutionOrder context)
			{
				using (DisableOnlineChange doc = new DisableOnlineChange(_program.Container))
				{
					if (_program.Move(!_up))
					{
						int i = context._programs.IndexOf(_program);
						int j = _up ? i + 1 : i - 1;
						context._programs.Move(i, j);
						return true;
					}
					return false;
				}
			}
		}

		private class EditAction_Toggle : IUndoableAction<ManageExecutionOrder>
		{
			private IECObjectPOU _program;

			public EditAction_Toggle(IECObjectPOU program)
			{
				_program = program;
			}
			public bool Do(ManageExecutionOrder context)
			{
				_program.IsEnabledInCycle = !_program.IsEnabledInCycle;
				return true;
			}

			/// <summary>
			/// Flipping the flag a second time restores it, so undo reuses Do.
			/// </summary>
			public bool Undo(ManageExecutionOrder context)
			{
				return Do(context);
			}
		}
	}
}
