/*
 * Converts a FindReplaceWindow.MainMode into a bool that is true when its name equals the binding
 * parameter, ignoring case; converting back does nothing.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Jalvador.MotionPerfect.Editor
{
	public class FindReplaceModeMatch : IValueConverter
	{
		#region IValueConverter Members
		object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Any other value returns UnsetValue rather than false, so the binding uses its
			// fallback instead.
			if (value is FindReplaceWindow.MainMode)
				return string.Compare(value.ToString(), parameter.ToString(), true) == 0;

			return DependencyProperty.UnsetValue;
		}

		object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return Binding.DoNothing;
		}
		#endregion
	}
}
