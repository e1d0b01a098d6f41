namespace Pelrorix.Windows.Controls
{
	using System.Collections.ObjectModel;


	/// <summary>
	/// The options (command buttons) of a <see cref="TaskDialog"/>, in display order.
	/// </summary>
	public class TaskDialogOptionCollection : ObservableCollection<object>
	{
	}
}
