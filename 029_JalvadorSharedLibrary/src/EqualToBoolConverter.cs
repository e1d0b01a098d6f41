/*
 * Multi-value converter that returns boxed true when the first two bound values are equal by
 * object.Equals. Fewer than two values gives false, and values after the second are ignored.
 * ConvertBack is not supported.
 */
using System.Windows.Data;
using System.Windows;
using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary
{
	public class EqualToBoolConverter: Singleton<EqualToBoolConverter>, IMultiValueConverter
	{
		object IMultiValueConverter.Convert(object[] values, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (values == null || values.Length < 2)
			{
				return false;
			}

			return object.Equals(values[0], values[1]);
		}

		object[] IMultiValueConverter.ConvertBack(object value, System.Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			return null;
		}
	}
}
