/*
 * Turns a resource dictionary or any other IUriContext into a display label for bindings. It gives
 * "[uri] " plus the absolute base URI when one is set, otherwise "[src] " plus the dictionary's
 * Source, or "n.a." for other contexts. Values that are not a URI context give null, and
 * converting back yields DependencyProperty.UnsetValue.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Jalvador.SharedLibrary.ColorTuner
{
	class ResourceDictionaryUriConverter : IValueConverter
	{
		public static ResourceDictionaryUriConverter Instance = new ResourceDictionaryUriConverter();

		public static string GetValue(object target)
		{
			System.Windows.Markup.IUriContext uriContext = target as System.Windows.Markup.IUriContext;
			if (uriContext != null)
			{
				if (uriContext.BaseUri == null)
				{
					ResourceDictionary rd = uriContext as ResourceDictionary;
					if (rd != null)
						return "[src] " + rd.Source?.ToString();
					return "n.a.";
				}
				return "[uri] " + uriContext.BaseUri.AbsoluteUri;
			}
			return null;
		}

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return GetValue(value);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return DependencyProperty.UnsetValue;
		}
	}
}
