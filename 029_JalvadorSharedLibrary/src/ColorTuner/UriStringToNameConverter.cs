using System;
using System.Globalization;
using System.IO;
using System.Windows.Data;

namespace Jalvador.SharedLibrary.ColorTuner
{
	class UriStringToNameConverter : IValueConverter
	{
		public static UriStringToNameConverter Instance = new UriStringToNameConverter();

		/// <summary>
		/// Strings are reduced to their last path segment, for example "/a/b/Theme.xaml" becomes
		/// "Theme.xaml". Other objects use ToString.
		/// </summary>
		public static string GetFileName(object value)
		{
			string s = value as string;
			if (s != null)
			{
				return Path.GetFileName(s);
			}
			else if (value == null)
				return null;
			return value.ToString();
		}

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return GetFileName(value);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return Binding.DoNothing;
		}
	}
}
