namespace Pelrorix.Windows.Controls
{
	using System.Windows;
	using System.Windows.Controls.Primitives;


	/// <summary>
	/// Represents a command button in which one instance is created for each command button contained in the
	/// <see cref="TaskDialogOptionCollection"/> of the current <see cref="TaskDialog"/>.
	/// </summary>
	public class TaskDialogCommandButton : ButtonBase
	{
		#region Public Static Fields

		/// <summary>
		/// Header is typed as object, so it can hold a string or any element; string headers are
		/// rendered by the header text template.
		/// </summary>
		public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register
		(
			nameof(Header),
			typeof(object),
			typeof(TaskDialogCommandButton),
			new FrameworkPropertyMetadata()
		);

		#endregion


		#region Static Constructor

		static TaskDialogCommandButton()
		{
			// Points the default style key at this type so WPF looks up the control template in
			// the theme dictionary instead of using the ButtonBase style.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(TaskDialogCommandButton), new FrameworkPropertyMetadata(typeof(TaskDialogCommandButton)));
		}

		#endregion


		#region Public Properties

		public object Header
		{
			get => GetValue(HeaderProperty);

			set => SetValue(HeaderProperty, value);
		}

		#endregion
	}
}
