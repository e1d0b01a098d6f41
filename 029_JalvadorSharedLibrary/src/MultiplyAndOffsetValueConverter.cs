/*
 * Binding converter that returns value × parameter × Multiplier + Offset on the way to the target
 * and the inverse on the way back. Unusable input gives DependencyProperty.UnsetValue.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Jalvador.SharedLibrary {
	public class MultiplyAndOffsetValueConverter : IValueConverter {
		/// <summary>
		/// Shared converter for percentages, so 0.25 converts to 25.
		/// </summary>
		public static MultiplyAndOffsetValueConverter ToPercent = new MultiplyAndOffsetValueConverter() {Multiplier = 100, Offset = 0};

		public double Multiplier { get; set; }
		public double Offset { get; set; }

		public MultiplyAndOffsetValueConverter() {
			Multiplier = 1;
			Offset = 0;
		}


		/// <summary>
		/// A null value gives UnsetValue.
		/// </summary>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
			// A null parameter leaves the factor at 1.
			double valueNum, parameterNum = 1;
			if (value != null && value.GetType().IsPrimitive) {
				valueNum = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
			} else if (value is string) {
				// Strings are parsed with the invariant culture, so a decimal point is always ".".
				if (!double.TryParse(value as string, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out valueNum)) {
					return DependencyProperty.UnsetValue;
				}
			} else {
				return DependencyProperty.UnsetValue;
			}

			if(parameter != null) {
				if (parameter.GetType().IsPrimitive) {
					parameterNum = System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture);
				} else if(parameter is string) {
					if (!double.TryParse(parameter as string, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out parameterNum)) {
						return DependencyProperty.UnsetValue;
					}
				} else {
					return DependencyProperty.UnsetValue;
				}
			}
			// For example, value 3, parameter "2", Multiplier 100 and Offset 5 give 605.
			return (valueNum * parameterNum * Multiplier) + Offset;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
			double valueNum, parameterNum = 1;
			if (value.GetType().IsPrimitive) {
				valueNum = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
			} else if (value is string) {
				if (!double.TryParse(value as string, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out valueNum)) {
					return DependencyProperty.UnsetValue;
				}
			} else {
				return DependencyProperty.UnsetValue;
			}

			if (parameter != null) {
				if (parameter.GetType().IsPrimitive) {
					parameterNum = System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture);
				} else if (parameter is string) {
					if (!double.TryParse(parameter as string, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out parameterNum)) {
						return DependencyProperty.UnsetValue;
					}
				} else {
					return DependencyProperty.UnsetValue;
				}
			}

			// This reverses Convert: (605 - 5) / (2 × 100) gives 3. A zero parameter or Multiplier
			// yields Infinity or NaN rather than an exception.
			return ((valueNum - Offset ) / (parameterNum * Multiplier));
		}
	}
}
