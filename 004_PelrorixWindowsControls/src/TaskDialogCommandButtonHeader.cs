namespace Pelrorix.Windows.Controls
{
	using System.Windows;
	using System.Windows.Controls;


	/// <summary>
	/// The face of a <see cref="TaskDialogCommandButton"/>: an icon beside a title line and a
	/// line of details.
	/// </summary>
	public class TaskDialogCommandButtonHeader : Control
	{
		#region Public Static Fields

		public static readonly DependencyProperty TitleProperty = DependencyProperty.Register
		(
			nameof(Title),
			typeof(object),
			typeof(TaskDialogCommandButtonHeader),
			new FrameworkPropertyMetadata()
		);

		public static readonly DependencyProperty DetailsProperty = DependencyProperty.Register
		(
			nameof(Details),
			typeof(object),
			typeof(TaskDialogCommandButtonHeader),
			new FrameworkPropertyMetadata()
		);

		public static readonly DependencyProperty IconProperty = DependencyProperty.Register
		(
			nameof(Icon),
			typeof(object),
			typeof(TaskDialogCommandButtonHeader),
			new FrameworkPropertyMetadata()
		);

		#endregion


		#region Static Constructor

		static TaskDialogCommandButtonHeader()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(TaskDialogCommandButtonHeader), new FrameworkPropertyMetadata(typeof(TaskDialogCommandButtonHeader)));
		}

		#endregion


		#region Public Properties

		public object Title
		{
			get => GetValue(TitleProperty);

			set => SetValue(TitleProperty, value);
		}

		public object Details
		{
			get => GetValue(DetailsProperty);

			set => SetValue(DetailsProperty, value);
		}

		public object Icon
		{
			get => GetValue(IconProperty);

			set => SetValue(IconProperty, value);
		}

		#endregion
	}
}
