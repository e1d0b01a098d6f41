using System.Windows;
using System.Windows.Controls;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
	/// <summary>
	/// The output tool: shows the main window's output log (messages logged while the program runs).
	/// </summary>
	public partial class OutputWindow : UserControl, IToolControl, IHelp
	{
		/// <summary>
		/// Docked at the bottom of the main window by default.
		/// </summary>
		private static ToolPositionSettings _defaultPosition = new ToolPositionSettings(DockHint.Bottom);

		public static OutputToolFactory Factory { get; } = new OutputToolFactory(_defaultPosition);

		private MyTool _tool;

		public OutputWindow()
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
			get { return __log.Content as IInputElement; }
		}

		#endregion

		#region IHelp

		public string HelpKeyword
		{
			get { return @"MotionPerfect"; }
		}

		#endregion

		private class MyTool : Tool<OutputWindow>
		{
			public MyTool(OutputWindow control)
				: base(control, OutputWindow.Factory)
			{
				Title = LocalResources.StringTable.mhOutputWindow;
			}

			/// <summary>
			/// The log lives in the main window and is shown here while the tool is awake.
			/// </summary>
			protected override void OnWakeUp()
			{
				base.OnWakeUp();
				_control.__log.Content = (MainWindow as MotionPerfect.MainWindow)?.OutputLog;
			}

			protected override void OnHibernate()
			{
				_control.__log.Content = null;
				base.OnHibernate();
			}
		}

		public class OutputToolFactory : ToolFactory<OutputWindow>
		{
			public OutputToolFactory(ToolPositionSettings defaultPosition)
				: base(defaultPosition)
			{
			}
		}
	}
}
