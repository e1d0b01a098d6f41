/*
 * Multi-value converter that subtracts every later double from the first and clamps the result at
 * zero. Any value that is not a double, including UnsetValue, gives UnsetValue.
 */
using System.Windows.Data;
using System.Windows;
using System.Linq;
using System;
using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary
{
	public class FillTheGapConverter : Singleton<FillTheGapConverter>, IMultiValueConverter
	{
		object IMultiValueConverter.Convert(object[] values, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if( values == null || values.Length < 2 || values.Any( o => !(o is double)))
			{
				return DependencyProperty.UnsetValue;
			}
			var result = (double)values[0];
			for(var i = 1; i < values.Length; i++ )
			{
				result -= (double)values[i];
			}
			// For example, [100, 30, 20] gives 50, and [10, 30] gives -20, which is clamped to 0.
			return Math.Max( result, 0 );
		}

		object[] IMultiValueConverter.ConvertBack(object value, System.Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			return null;
		}
	}
}
