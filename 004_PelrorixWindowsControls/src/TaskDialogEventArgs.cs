namespace Pelrorix.Windows.Controls
{
	using System;


	/// <summary>
	/// Represents the method that will handle events that expose a <see cref="TaskDialogWindow"/> property.
	/// </summary>
	/// <param name="sender">An object pointing to the event source.</param>
	/// <param name="e">An object that contains relevant event data.</param>
	public delegate void TaskDialogEventHandler(object sender, TaskDialogEventArgs e);


	/// <summary>
	/// Represents the event arguments that expose a <see cref="TaskDialogWindow"/> property.
	/// </summary>
	public class TaskDialogEventArgs : EventArgs
	{
		#region Public Properties

		/// <summary>
		/// Set only inside this assembly, so handlers read the dialog window but cannot swap it.
		/// </summary>
		public TaskDialogWindow Window { get; internal set; }

		#endregion
	}
}
