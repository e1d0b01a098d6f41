using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
	/// <summary>
	/// The go-to-line tool: takes a line number and moves the caret of the program editor it was
	/// opened for to that line.
	/// </summary>
	public partial class GoToLineWindow : UserControl, IToolControl, IHelp
	{
		private static ToolPositionSettings _defaultPosition = new ToolPositionSettings(SizeToContent.WidthAndHeight);

		public static GoToLineToolFactory Factory { get; } = new GoToLineToolFactory(_defaultPosition);

		private MyTool _tool;
		private IDocumentContainer _activeEditor;

		public GoToLineWindow()
		{
			_tool = new MyTool(this);
			InitializeComponent();
		}

		#region IToolControl

		public ITool Tool
		{
			get { return _tool; }
		}

		public IInputElement DefaultFocusedElement
		{
			get { return __lineNumber; }
		}

		#endregion

		#region IHelp

		public string HelpKeyword
		{
			get { return @"MotionPerfect"; }
		}

		#endregion

		/// <summary>
		/// The document the line number applies to.
		/// </summary>
		public void SetActiveEditor(IDocumentContainer document)
		{
			_activeEditor = document;
		}

		/// <summary>
		/// Puts the keyboard focus into the line number box, with its text selected.
		/// </summary>
		public void FocusToEditor()
		{
			__lineNumber.Focus();
			__lineNumber.SelectAll();
		}

		/// <summary>
		/// Line numbers are typed from 1; the editor counts them from 0.
		/// </summary>
		private void GoToLine()
		{
			int line;
			var editor = _activeEditor?.Content as ProgramEditorControl;
			if (editor == null || !int.TryParse(__lineNumber.Text.Trim(), out line) || line < 1)
				return;
			_activeEditor.Activate();
			editor.GotoLine(line - 1, true);
		}

		private void OnGo_Click(object sender, RoutedEventArgs e)
		{
			GoToLine();
		}

		private void OnLineNumber_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Enter)
			{
				GoToLine();
				e.Handled = true;
			}
		}

		private class MyTool : Tool<GoToLineWindow>
		{
			public MyTool(GoToLineWindow control)
				: base(control, GoToLineWindow.Factory)
			{
				Title = Jalvador.SharedLibrary.Properties.Localizable.CmdGotoLineLabel;
			}
		}

		public class GoToLineToolFactory : ToolFactory<GoToLineWindow>
		{
			public GoToLineToolFactory(ToolPositionSettings defaultPosition)
				: base(defaultPosition)
			{
			}
		}
	}
}
