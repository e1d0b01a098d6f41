/*
 * Binds typed configuration parameter values to text. Convert shows either the parameter title or
 * its value, and ConvertBack parses the text through the subclass's ParseValue. Two subclasses
 * supply integer and IP address parsing.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Data;

namespace Jalvador.SharedLibrary
{
	public abstract class MCConfigParameterValueConverterBase<T> : DependencyObject, IValueConverter
	{
		public bool DisplayTitle { get; set; } // When true, display the parameter title rather then the parameter value

		protected abstract bool ParseValue(string text, out T value);

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			var mcParam = value as TypedMCConfigParameter<T>.ParameterValue;
			if (mcParam == null)
			{
				return Binding.DoNothing;
			}
			if (DisplayTitle)
			{
				return mcParam.Title;
			}
			// The not-set sentinel is shown as null, not as the text of its value.
			return mcParam == TypedMCConfigParameter<T>.NotSetValue
				? null
				: mcParam.Value.ToString();
		}

		public object ConvertBack(object value, Type targetType, object p, System.Globalization.CultureInfo culture)
		{
			T v;
			var text = value.ToString();
			// Blank text, or text equal to the sentinel's title in any case, maps back to
			// NotSetValue.
			if (String.IsNullOrWhiteSpace(text) || text.Equals(TypedMCConfigParameter<T>.NotSetValue.Title, StringComparison.CurrentCultureIgnoreCase))
			{
				return TypedMCConfigParameter<T>.NotSetValue;
			}
			// A failed parse returns DoNothing, so the source keeps its previous value.
			return ParseValue(text, out v) ? new TypedMCConfigParameter<T>.ParameterValue(v) : Binding.DoNothing;
		}
	}

	public class MCConfigParameterValueConverter_Integer : MCConfigParameterValueConverterBase<int>
	{
		#region Implementation Overrides

		protected override bool ParseValue(string text, out int value)
		{
			return int.TryParse(text, out value);
		}

		#endregion
	}

	public class MCConfigParameterValueConverter_IPAddress : MCConfigParameterValueConverterBase<IPAddress>
	{
		#region Implementation Overrides

		protected override bool ParseValue(string text, out IPAddress value)
		{
			return IPAddressValidationRule.TryParse(text, out value);
		}

		#endregion
	}
}
