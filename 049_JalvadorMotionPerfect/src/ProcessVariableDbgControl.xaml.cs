/*
 * Dockable tool panel that watches one MinoLin process variable. The constructor builds MyTool and
 * an empty view model and binds the control to it. Start queues a subscription on the async helper
 * and enables periodic updates, and while they are enabled each AsyncUpdate queues a runtime-value
 * refresh. Stop disables the updates and unsubscribes. Hibernation and wake-up both leave updates
 * disabled, so Start is needed again afterwards.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.LOOKUP;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Functionalities;
using Jalvador.SharedLibrary.TextEditing;

namespace Jalvador.MotionPerfect
{
	/// <summary>
	/// Interaction logic for ProcessVariableDbgControl.xaml
	/// </summary>
	public partial class ProcessVariableDbgControl : UserControl, IToolControl, IHelp
	{
		#region Properties
		/// <summary>
		/// Gets the tool's factory
		/// </summary>
		public static IToolFactory Factory => _factory;
		/// <summary>
		/// Gets the HTML help keyword id that will be used to identify the help topic related to this command
		/// </summary>
		public string HelpKeyword => "MotionPerfect";
		static ToolPositionSettings _defaultPosition = new ToolPositionSettings(false, DockHint.Left, SizeToContent.Manual);
		/// <summary>
		/// One factory is shared by every instance, with the tool docked left and sized manually by
		/// default.
		/// </summary>
		static ToolFactory _factory = new ToolFactory<ProcessVariableDbgControl>(_defaultPosition, KnownFunctionalities.None);
		#endregion

		#region Construction
		public ProcessVariableDbgControl()
		{
			// The tool and DataContext are set before InitializeComponent, so bindings created
			// from the markup see the view model from the start.
			_tool = new MyTool(this, _factory);
			_tool.ViewModel = new MinoLinProcessVariable(_tool.Controller, null, string.Empty, string.Empty, string.Empty, -1, (SymbolType_t)(-1), false, null);
			this.DataContext = _tool.ViewModel;
			InitializeComponent();
		}

		/// <summary>
		/// Gets the tool represented by this control
		/// </summary>
		public ITool Tool => _tool;

		/// <summary>
		/// Gets the element that will receive the focus when the tool is created
		/// </summary>
		public IInputElement DefaultFocusedElement => null;
		#endregion
		#region Public methods

		#endregion

		#region Private methods
		private void Button_Click(object sender, RoutedEventArgs e)
		{
			_tool.Start();

		}

		private void Button_Click_1(object sender, RoutedEventArgs e)
		{
			_tool.Stop();
		}
		#endregion

		private MyTool _tool = null;
		#region MyTool

		class MyTool : ToolWithPeriodicUpdate<ProcessVariableDbgControl>
		{
			public MinoLinProcessVariable ViewModel { get; set; }

			public MyTool(ProcessVariableDbgControl control, ToolFactory factory)
			 : base(control, factory)
			{
				Title = LocalResources.StringTable.TitleProcessVariableDbgControl;
			}

			protected override void FromXML(XElement xeToolContent, bool userSettings)
			{
				base.FromXML(xeToolContent, userSettings);

			}

			protected override bool ToXml(XElement xeContent, bool userSettings)
			{
				bool rval = base.ToXml(xeContent, userSettings);
				return rval;
			}

			protected override void OnHibernate()
			{
				IsPeriodicUpdateEnabled = false;
				base.OnHibernate();
			}

			protected override void OnWakeUp()
			{
				base.OnWakeUp();
				// Updates stay off after wake-up even if they were running before hibernation.
				IsPeriodicUpdateEnabled = false;
			}
			public void Start()
			{
				// The subscription runs later on the async helper, and only when the view model
				// has data, while periodic updates are enabled at once.
				AsyncHelper.AddAction((oc) =>
				{
					if (ViewModel != null && ViewModel.HasData)
						ViewModel.Subscribe(oc);

				});
				IsPeriodicUpdateEnabled = true;
			}

			public void Stop()
			{
				// Updates are disabled first, so AsyncUpdate queues no further refreshes before
				// the view model unsubscribes.
				IsPeriodicUpdateEnabled = false;

				ViewModel.Unsubscribe();
			}

			public override void AsyncUpdate(bool fullUpdate)
			{
				if (IsPeriodicUpdateEnabled)
				{
					// Each cycle queues one refresh; the null-conditional skips it when no view
					// model is set.
					AsyncHelper.AddAction((oc) =>
					{
						ViewModel?.UpdateRuntimeValue(oc, true, null);
					});
				}
			}
		}
		#endregion
	}
}
