/*
 * Binding converter that maps a null or empty value to MapNullOrEmptyTo and any other value to its
 * opposite. Conversion back leaves the source untouched.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary {
	public class NullOrEmptyStringToBoolConverter : Singleton<NullOrEmptyStringToBoolConverter>, IValueConverter {

		public bool MapNullOrEmptyTo { get; set; }

		public NullOrEmptyStringToBoolConverter() {
			MapNullOrEmptyTo = true;
		}

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
			if (value == null) {
				return BoxedBool.Box(MapNullOrEmptyTo);
			} else if(string.IsNullOrEmpty(value.ToString())) {
				return BoxedBool.Box(MapNullOrEmptyTo);
			}
			return BoxedBool.Box(!MapNullOrEmptyTo);
		}

		object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
			// Binding.DoNothing tells WPF not to write anything back to the source.
			return Binding.DoNothing;
		}
	}
}
