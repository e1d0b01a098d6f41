/*
 * Converts values to and from strings for WPF bindings, using the invariant or the current culture
 * according to the FloatsInNeutralLocale setting. Parsing tries the preferred culture first and
 * then the other one. Failures come back as null, which bindings see as UnsetValue. Static helpers
 * apply the same rules outside bindings.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary
{
	public class ValueToInvariantStringConverter : Singleton<ValueToInvariantStringConverter>, IValueConverter
	{
		/// <summary>
		/// Null maps to UnsetValue. Otherwise the converter is chosen by the value's runtime type,
		/// and the culture argument from the binding is ignored in favour of the current or
		/// invariant culture.
		/// </summary>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (null == value)
				return DependencyProperty.UnsetValue;

			TypeConverter tc = TypeDescriptor.GetConverter(value);

			if (!SharedLibSettings.Default.FloatsInNeutralLocale)
				return tc.ConvertToString(value);
			else
				return tc.ConvertToInvariantString(value);
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			string sValue = value as string;

			// A null, empty or non-string value is not parsed and leaves the target unset.
			if (string.IsNullOrEmpty(sValue))
				return DependencyProperty.UnsetValue;

			// The converter is chosen by the binding's target type rather than by the string.
			return FromString(TypeDescriptor.GetConverter(targetType), sValue) ?? DependencyProperty.UnsetValue;
		}

		private static object FromLocalizedString(TypeConverter tc, string sValue)
		{
			try
			{
				return tc.ConvertFromString(sValue);
			}
			catch (Exception)
			{
				return null;
			}
		}

		private static object FromInvariantString(TypeConverter tc, string sValue)
		{
			try
			{
				return tc.ConvertFromInvariantString(sValue);
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Returns null when both attempts throw, for example "abc" for a double. A converter that
		/// itself returns null is indistinguishable from failure.
		/// </summary>
		public static object FromString(TypeConverter tc, string sValue)
		{
			object v;
			if (!SharedLibSettings.Default.FloatsInNeutralLocale)
			{
				v = FromLocalizedString(tc, sValue);
				if (v == null)
					return FromInvariantString(tc, sValue);
			}
			else
			{
				v = FromInvariantString(tc, sValue) ?? FromLocalizedString(tc, sValue);
			}
			return v;
		}

		/// <summary>
		/// Try-style wrapper: returns false with default(T) when parsing yields null, and otherwise
		/// returns true with the result cast to T.
		/// </summary>
		public static bool ConvertFromString<T>(string sValue, out T value)
		{
			object v = FromString(TypeDescriptor.GetConverter(typeof(T)), sValue);

			if (null == v)
			{
				value = default(T);
				return false;
			}
			else
			{
				value = (T)v;
				return true;
			}
		}

		public static string ConvertToString<T>(T value)
		{
			TypeConverter tc = TypeDescriptor.GetConverter(typeof(T));

			if (!SharedLibSettings.Default.FloatsInNeutralLocale)
				return tc.ConvertToString(value);
			else
				return tc.ConvertToInvariantString(value);
		}
	}
}
