/*
 * One-way display converter: a null or empty value shows the localized "none" text, and anything
 * else shows its ToString form. ConvertBack returns Binding.DoNothing, so the binding source is
 * never written from the view.
 */
using Jalvador.BaseLib;
using System;
using System.Globalization;
using System.Windows.Data;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
	public class StringInitialValueConverter : Singleton<StringInitialValueConverter>, IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{

			var stringValue = value != null ? value.ToString() : string.Empty;

			if (string.IsNullOrEmpty(stringValue))
			{
				return Localizable.StrNone;
			}

			return stringValue.ToString();
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return Binding.DoNothing;
		}
    }
}
