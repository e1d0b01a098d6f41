using System;
using System.Windows;

using Jalvador.SharedLibrary;
using Jalvador.Themes;

namespace Jalvador.MotionPerfect
{
	/// <summary>
	/// Interaction logic for DateTimeWindow.xaml
	/// </summary>
	public partial class DateTimeWindow : TWindow, IHelp
	{
		#region data

		/// <summary>
		/// The dialog has no code-behind limits on DateTimeSelected; MinDate and MaxDate are only
		/// stored here for binding.
		/// </summary>
		public static DependencyProperty DateTimeSelectedProperty = DependencyProperty.Register(nameof(DateTimeSelected), typeof(DateTime), typeof(DateTimeWindow));
		public static DependencyProperty MinDateProperty = DependencyProperty.Register(nameof(MinDate), typeof(DateTime), typeof(DateTimeWindow));
		public static DependencyProperty MaxDateProperty = DependencyProperty.Register(nameof(MaxDate), typeof(DateTime), typeof(DateTimeWindow));

		#endregion
		/// <summary>
		/// Implementing IHelp interface. Returns Help keyword of this window.
		/// </summary>
		public string HelpKeyword
		{
			get { return "MotionPerfect/Date_and_Time"; }
		}

		/// <summary>
		/// Date and time selected by user
		/// </summary>
		public DateTime DateTimeSelected
		{
			get { return (DateTime)GetValue(DateTimeSelectedProperty); }
			set
			{
				// Skips SetValue when the value is unchanged, so no change notification is raised
				// for an equal DateTime.
				if (DateTimeSelected != value)
				{
					SetValue(DateTimeSelectedProperty, value);
				}
			}
		}

		/// <summary>
		/// Minimum date allowed for display
		/// </summary>
		public DateTime MinDate
		{
			get { return (DateTime)GetValue(MinDateProperty); }
			set
			{
				if (MinDate != value)
				{
					SetValue(MinDateProperty, value);
				}
			}
		}

		/// <summary>
		/// Maximum date allowed for display
		/// </summary>
		public DateTime MaxDate
		{
			get { return (DateTime)GetValue(MaxDateProperty); }
			set
			{
				if (MaxDate != value)
				{
					SetValue(MaxDateProperty, value);
				}
			}
		}

		public DateTimeWindow()
		{
			InitializeComponent();
		}

		private void __buttonOK_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}

		private void __buttonCancel_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
			// Cancel closes the window explicitly as well as setting DialogResult, so the Escape
			// key reliably dismisses the dialog.
			Close(); // WPF bug workaround for Escape key
		}


	}
}
