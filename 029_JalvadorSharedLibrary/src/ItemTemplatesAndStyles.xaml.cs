/*
 * Code-behind for a resource dictionary of item templates and styles. It keeps one instance per
 * thread and swallows mouse clicks routed to VoidMouseEvent. It also filters project items into
 * ungrouped, robotic-group and other-group views and defines the routed commands for tree items
 * with their shortcut keys.
 */
namespace Jalvador.SharedLibrary
{
	using System.Windows;
	using System.Windows.Input;

	public partial class ItemTemplatesAndStyles : ResourceDictionary
	{
		/// <summary>
		/// ThreadStatic gives each thread its own cached instance, so reading Instance on another
		/// thread creates a separate dictionary.
		/// </summary>
		[System.ThreadStatic]
		private static ItemTemplatesAndStyles s_instance;

		public ItemTemplatesAndStyles()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Marking the event handled stops it from routing further.
		/// </summary>
		public void VoidMouseEvent(object sender, MouseButtonEventArgs args) => args.Handled = true;

		/// <summary>
		/// Accepts only project items outside any group.
		/// </summary>
		private void ItemsNoGroup_Filter(object sender, System.Windows.Data.FilterEventArgs e)
		{
			var item = e.Item as IProjectItem;
			e.Accepted = (item != null) && (item.Group == null);
		}

		/// <summary>
		/// Compares the group's Id string with the fixed id; items without a group are rejected.
		/// </summary>
		private void ItemsRobotGroup_Filter(object sender, System.Windows.Data.FilterEventArgs e)
		{
			var item = e.Item as IProjectItem;
			e.Accepted = (item != null) && (item.Group != null) && (item.Group.Id == "5888AAC2-AA0A-4259-B826-0E99306F148C"); // RoboticPrograms
		}

		/// <summary>
		/// Accepts grouped items whose group has any other Id. Together with the two filters above,
		/// each project item passes exactly one of the three.
		/// </summary>
		private void ItemsNonRobotGroup_Filter(object sender, System.Windows.Data.FilterEventArgs e)
		{
			var item = e.Item as IProjectItem;
			e.Accepted = (item != null) && (item.Group != null) && (item.Group.Id != "5888AAC2-AA0A-4259-B826-0E99306F148C"); // RoboticPrograms
		}

		/// <summary>
		/// Created on first access on each thread and cached for that thread.
		/// </summary>
		public static ItemTemplatesAndStyles Instance
		{
			get
			{
				if (s_instance == null)
				{
					s_instance = new ItemTemplatesAndStyles();
				}

				return s_instance;
			}
		}

		/// <summary>
		/// Owner type is Commands; Shift+Pause triggers it.
		/// </summary>
		public static System.Windows.Input.RoutedUICommand Cmd_TreeItemStep = new System.Windows.Input.RoutedUICommand(
			Properties.Localizable.CmdStep, "Cmd_TreeItemStep", typeof(Commands),
			new InputGestureCollection() {
				new KeyGesture(Key.Pause, ModifierKeys.Shift)
			}
		);

		/// <summary>
		/// F5 runs while Shift+F5 (Cmd_TreeItemStop) stops, so the modifier alone tells them apart.
		/// </summary>
		public static System.Windows.Input.RoutedUICommand Cmd_TreeItemRun = new System.Windows.Input.RoutedUICommand(
			Properties.Localizable.CmdRun, "Cmd_TreeItemRun", typeof(Commands),
			new InputGestureCollection() {
				new KeyGesture(Key.F5)
			}
		);

		/// <summary>
		/// Has no input gesture.
		/// </summary>
		public static System.Windows.Input.RoutedUICommand Cmd_TreeItemRunOnProcess = new System.Windows.Input.RoutedUICommand(
			Properties.Localizable.CmdRunOnProcess, "Cmd_TreeItemRunOnProcess", typeof(Commands));

		public static System.Windows.Input.RoutedUICommand Cmd_TreeItemStop = new System.Windows.Input.RoutedUICommand(
			Properties.Localizable.CmdStop, "Cmd_TreeItemStop", typeof(Commands),
			new InputGestureCollection() {
				new KeyGesture(Key.F5, ModifierKeys.Shift)
			}
		);

		public static System.Windows.Input.RoutedUICommand Cmd_TreeItemCompile = new System.Windows.Input.RoutedUICommand(
			Properties.Localizable.CmdCompile, "Cmd_TreeItemCompile", typeof(Commands));
	}
}
