/*
 * One-way converter that remembers the largest double it has been given and returns that instead
 * of the current value. Inputs below StartValue are raised to it, and inputs at or above MaxGrow
 * are ignored. Because the maximum is kept per instance, each instance tracks one growing quantity
 * until Reset.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Jalvador.SharedLibrary
{
	public class GrowOnlyConverter : IValueConverter
	{
		#region Instance Members

		/// <summary>
		/// This holds the largest accepted value so far. It changes only in Convert and Reset.
		/// </summary>
		private double _value;

		#endregion

		#region Constructors

		public GrowOnlyConverter()
		{
			MaxGrow = Double.PositiveInfinity;
			_value = StartValue = 0;
		}

		#endregion

		#region Public Properties

		public double MaxGrow { get; set; }
		public double StartValue { get; set; }

		#endregion

		#region Public Instance Methods

		public void Reset()
		{
			_value = StartValue;
		}

		#endregion

		#region Interface Implementations

		#region IValueConverter Members

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (!(value is double))
			{
				return DependencyProperty.UnsetValue;
			}

			var newValue = (double) value;

			if (newValue < StartValue)
			{
				newValue = StartValue;
			}
			// Set only if it grows
			if (newValue > _value && newValue < MaxGrow)
			{
				// With StartValue 0, inputs 50, 30 and 80 return 50, 50 and 80.
				_value = newValue;
			}

			return _value;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return Binding.DoNothing;
		}

		#endregion

		#endregion
	}
}
