/*
 * Multi-binding converter that formats a string value for a given Type through the current value
 * presenter of ConverterProvider. When the presenter declines, it falls back to the raw string.
 * ConvertBack turns edited text back through the same presenter.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
	public class ValueConverter : IMultiValueConverter
	{
		#region Methods

		object IMultiValueConverter.Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			// It expects values[0] to be the string and values[1] its Type; anything else gives
			// UnsetValue, so the binding falls back.
			if (values == null || values.Length < 2)
			{
				return DependencyProperty.UnsetValue;
			}

			if (!(values[0] is string value)
				|| !(values[1] is Type type))
			{
				return DependencyProperty.UnsetValue;
			}

			// The parameter is a tuple of the Type and true, and the UI culture is used instead of
			// the culture argument.
			object result = ((IValueConverter)ConverterProvider.CurrentValuePresenter).Convert(value
										   , typeof(string)
										   , Tuple.Create(type, true)
										   , Thread.CurrentThread.CurrentUICulture);
			// When the presenter cannot convert, the unformatted string is shown instead.
			if (result == DependencyProperty.UnsetValue)
			{
				return value;
			}

			return result;
		}

		/// <summary>
		/// A single-element array is always returned, whatever the number of target types. Blank
		/// input becomes an empty string. A missing provider or presenter leaves result null, so
		/// the text is passed back unchanged.
		/// </summary>
		object[] IMultiValueConverter.ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			string stringValue = value == null ? string.Empty : value.ToString();

			if (string.IsNullOrWhiteSpace(stringValue))
			{
				return new object[] { string.Empty };
			}

			object result = ((IValueConverter)ConverterProvider?.CurrentValuePresenter)?.ConvertBack(stringValue
												 , typeof(string)
												 , parameter
												 , Thread.CurrentThread.CurrentUICulture);
			
			if (result != null && result != DependencyProperty.UnsetValue)
			{
				return new object[] { result };
			}

			return new object[] { stringValue };		
		}

		#endregion

		#region Properties

		public IToolWithSelectablePresenter ConverterProvider { get; set; }

		#endregion
	}
}
