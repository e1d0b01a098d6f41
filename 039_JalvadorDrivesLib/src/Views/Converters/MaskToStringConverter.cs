/*
 * Maps a bound numeric value to text by testing it against the integer keys of MaskToStringMap,
 * after the optional inversion, masking and shifting set through its properties. The Check flags
 * choose between exact-match, all-bits-set and any-bit-set tests. CheckMultipleValues joins every
 * matching text with newlines instead of returning the first match. The consumer fills the map and
 * flags before conversion.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Windows.Data;
using Jalvador.DrivesLib.Models;

namespace Jalvador.DrivesLib.Views.Converters
{
	public class MaskToStringConverter : IValueConverter
	{
		public MaskToStringConverter()
		{
			MaskToStringMap = new Dictionary<int, string>();
			MainMask = 0;
			MainShift = 0;
			MainValueInvertMask = 0;
			CheckExactValue = false;
			CheckMultipleValues = false;
			CheckAnyValue = false;
		}

		public Dictionary<int, string> MaskToStringMap { get; private set; }
		public int MainMask { get; set; }
		public int MainShift { get; set; }
		public int MainValueInvertMask { get; set; }
		public bool CheckExactValue { get; set; }
		public bool CheckMultipleValues { get; set; }
		public bool CheckAnyValue { get; set; }

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null)
				return string.Empty;

			var parser = parameter as IParameterValueFormatter;
			var v = parser == null ? value.ToString() : parser.ParseValue(value.ToString());

			double d = 0;
			if (!double.TryParse(v, out d))
				return string.Empty;

			// The cast truncates toward zero, so "12.7" becomes 12.
			var val = (int) d;
			var valMask = val;
			if (MainValueInvertMask != 0)
				valMask ^= MainValueInvertMask;
			if (MainMask != 0)
				valMask = MainMask & val;
			var valShifted = valMask;
			// A positive MainShift shifts right and a negative one shifts left; e.g. MainMask 12
			// with MainShift 2 turns input 13 into 12 and then 3.
			if (MainShift != 0 && valShifted != 0)
			{
				if (MainShift > 0)
					valShifted = valShifted >> MainShift;
				else
					valShifted = valShifted << -MainShift;
			}

			StringBuilder sb = null;
			if (CheckMultipleValues)
				sb = new StringBuilder();

			var firstText = true;

			foreach (var kvp in MaskToStringMap.Keys)
			{
				// With neither exact nor any-bit checking, key 0 matches only a zero value and
				// other keys need all their bits present, so value 3 matches keys 1, 2 and 3.
				if (!((CheckExactValue && valShifted == kvp) ||
				      (!CheckExactValue && ((kvp != 0 && (valShifted & kvp) == kvp) || (kvp == 0 && valShifted == 0))) ||
				      (!CheckExactValue && CheckAnyValue && kvp != 0 && (valShifted & kvp) != 0)))
					continue;

				if (CheckMultipleValues)
				{
					if (!firstText)
						sb.Append(Environment.NewLine);
					firstText = false;
					sb.Append(MaskToStringMap[kvp]);
					continue;
				}

				return MaskToStringMap[kvp];
			}

			return sb == null ? string.Empty : sb.ToString();
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return Binding.DoNothing;
		}
	}
}
