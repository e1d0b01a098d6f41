namespace Pelrorix.Windows.Controls
{
	using System.Windows.Input;


	/// <summary>
	/// Defines a range of commands used within the <see cref="TaskDialog"/>.
	/// </summary>
	/// <remarks>These commands should be used by controls that implement <see cref="ICommandSource"/>.</remarks>
	public class TaskDialogCommands
	{
		/// <summary>
		/// Each command is created once per process and shared by every dialog, so bindings compare
		/// against the same instance.
		/// </summary>
		private static readonly RoutedUICommand Button1Command = new RoutedUICommand("Button1", "Button1Command", typeof(TaskDialogCommands));

		private static readonly RoutedUICommand Button2Command = new RoutedUICommand("Button2", "Button2Command", typeof(TaskDialogCommands));

		private static readonly RoutedUICommand Button3Command = new RoutedUICommand("Button3", "Button3Command", typeof(TaskDialogCommands));

		private static readonly RoutedUICommand OKCommand = new RoutedUICommand("OK", "OKCommand", typeof(TaskDialogCommands));


		/// <summary>
		/// A button bound to this command stands for the first custom button and maps to
		/// TaskDialogResult.Button1.
		/// </summary>
		public static RoutedUICommand Button1 => Button1Command;

		public static RoutedUICommand Button2 => Button2Command;

		public static RoutedUICommand Button3 => Button3Command;

		/// <summary>
		/// A button of the dialog's content bound to this command closes it with TaskDialogResult.OK,
		/// where the dialog's own button row has no OK (the IEC spy-list preview's).
		/// </summary>
		public static RoutedUICommand OK => OKCommand;
	}
}
