/*
 * Turns a bound alarm value into a formatted alarm number. A formatter passed as the binding
 * parameter can reformat the raw text first, and a missing, non-integer or zero value shows as
 * "-".
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Jalvador.DrivesLib.Models;

namespace Jalvador.DrivesLib.Views.Converters
{
	public class AlarmShortNameConverter : IValueConverter
	{
		private readonly AlarmResources _resources;

		public AlarmShortNameConverter(AlarmResources resources)
		{
			_resources = resources;
		}

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null)
				return "-";

			var parser = parameter as IParameterValueFormatter;
			var str = parser == null ? value.ToString() : parser.ParseValue(value.ToString());

			var i = 0;
			// Zero means no alarm, so both "0" and text such as "12.5" give "-".
			if (!int.TryParse(str, out i) || i == 0)
				return "-";

			return _resources.GetFormatedAlarmNumber(i);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return Binding.DoNothing;
		}
	}
}
