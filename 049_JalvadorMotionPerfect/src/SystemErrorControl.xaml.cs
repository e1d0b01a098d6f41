/*
 * Shows the individual flags of a controller's system error. The SysError dependency property is
 * bound one way to the controller's SysVars.SystemError. Each change rebuilds the Errors
 * collection with one entry per set bit, lowest bit first. The control is its own DataContext,
 * which exposes Errors to its bindings.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using Jalvador.BaseLib;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
	/// <summary>
	/// User Control to show pop up message for System Error and 
	/// Auxiliary Device Connection Errors.
	/// </summary>
	internal partial class SystemErrorControl : UserControl
	{
		private SystemError SysError
		{
			get { return (SystemError)GetValue(SysErrorProperty); }
			set { SetValue(SysErrorProperty, value); }
		}

		public ObservableCollection<SystemErrorInfoProvider.Flag> Errors
		{
			get { return _errors; }
		}

		#region Private methods

		private static void SysErrorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			SystemErrorControl thisControl = (SystemErrorControl)d;
			thisControl._errors.Clear();

			uint mask = 0;
			uint remainder = (uint)e.NewValue;

			// Each pass widens mask by one low bit. Because lower bits are already cleared from
			// remainder, remainder & mask isolates the newest bit when it is set, and that bit is
			// added and then cleared. For example, 10 (binary 1010): mask 1 finds nothing, mask 3
			// adds flag 2, mask 7 finds nothing, mask 15 adds flag 8, then remainder is 0 and the
			// loop ends. A value of 0 adds nothing.
			while ((remainder & ~mask) != 0)
			{
				mask = (mask << 1) | 1;
				if ((remainder & mask) != 0)
				{
					thisControl._errors.Add(SystemErrorInfoProvider.Flag.Get(remainder & mask));
					remainder &= ~mask;
				}
			}
		}

		#endregion Private methods

		#region Construction

		/// <summary>
		/// Initializes a new instance of the <see cref="SystemErrorControl" /> class.
		/// </summary>
		/// <param name="c">The controller whose system error is shown.</param>
		public SystemErrorControl(IController c)
		{
			DataContext = this;

			// The initial value is set directly so Errors is filled before the binding below takes
			// over the property.
			SysError = c.SysVars.SystemError;

			this.InitializeComponent();

			this.SetBinding(SystemErrorControl.SysErrorProperty, new Binding("SysVars.SystemError")
			{
				Source = c,
				Mode = BindingMode.OneWay
			});
		}

		#endregion Construction

		#region Private members

		private ObservableCollection<SystemErrorInfoProvider.Flag> _errors = new ObservableCollection<SystemErrorInfoProvider.Flag>();

		#endregion Private members

		#region Public dependency properties

		/// <summary>
		/// System Error Property
		/// </summary>
		public static readonly DependencyProperty SysErrorProperty =
			DependencyProperty.Register("SysError",
			typeof(SystemError),
			typeof(SystemErrorControl),
			new PropertyMetadata(SystemError.None, new PropertyChangedCallback(SysErrorChanged)));

		#endregion //DependencyProperties
	}
}
