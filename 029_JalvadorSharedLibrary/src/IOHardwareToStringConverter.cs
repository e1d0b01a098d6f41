/*
 * One-way converter that turns a Bank from the I/O space into display text by calling
 * IOHwToString.ToString. Any other value gives UnsetValue.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Jalvador.BaseLib;
using static Jalvador.CommunicationsLibrary.IOSPACE;

namespace Jalvador.SharedLibrary
{
	public class IOHardwareToStringConverter : Singleton<IOHardwareToStringConverter>, IValueConverter
	{
		#region IValueConverter

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			var bank = value as Bank;
			return bank == null ? DependencyProperty.UnsetValue : IOHwToString.ToString( bank, true );
		}

		object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return Binding.DoNothing;
		}
		#endregion
	}
}
