/*
 * Shows a SharpDX Vector3 as text and parses text back into one. Each component gets its own
 * prefix and an optional number format, and components are separated by PreferredDelimiter, a
 * comma by default. Text read back must hold exactly three numbers.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Jalvador.BaseLib;

using SharpDX;

namespace Jalvador.PlugIns.Visualization3D
{
	public class Vector3ToStringConverter : Singleton<Vector3ToStringConverter>, IValueConverter
	{
		public string PreferredDelimiter { get { return _preferredDelimiter; } set { _preferredDelimiter = value; } }

		public string Prefix1 { get; set; } = string.Empty;
		public string Prefix2 { get; set; } = string.Empty;
		public string Prefix3 { get; set; } = string.Empty;

		public string NumberFormat { get; set; } = string.Empty;

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value is Vector3)
			{
				var val = (Vector3)value;
				// Placeholders 4, 5 and 6 are the prefixes, 1, 2 and 3 the components, and 0 the
				// delimiter. So (1.5, 2, 3) gives "1.5,2,3" with default settings and
				// "X=1.5,Y=2,Z=3" with the prefixes "X=", "Y=" and "Z=".
				return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{4}{1}{0}{5}{2}{0}{6}{3}",
					_preferredDelimiter,
					this.FormatNumber(val.X),
					this.FormatNumber(val.Y),
					this.FormatNumber(val.Z),
					this.Prefix1, this.Prefix2, this.Prefix3);
			}
			return DependencyProperty.UnsetValue;
		}

		private object FormatNumber(float number)
		{
			if (!string.IsNullOrEmpty(this.NumberFormat))
			{
				// Formatting uses the invariant culture, so the decimal mark never clashes with
				// the delimiter.
				return number.ToString(this.NumberFormat, System.Globalization.CultureInfo.InvariantCulture);
			}
			// Without a format the raw float is returned, and string.Format then renders it with
			// the invariant culture.
			return number;
		}

		Vector3? TryParsePoint(string value)
		{
			// Commas and spaces always separate parts, in addition to the preferred delimiter.
			// Empty pieces are dropped, so "1, 2, 3" and "1 2 3" both yield three parts.
			string[] split = value.Split(new string[] { ",", " ", this.PreferredDelimiter }, StringSplitOptions.RemoveEmptyEntries);
			if (split.Length != 3)
				return null;

			float x;
			float y, z;

			// Parsing uses the invariant culture, so the decimal mark is always a point.
			if (float.TryParse(split[0].Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out x) &&
				float.TryParse(split[1].Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out y) &&
					float.TryParse(split[2].Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out z))
				return new Vector3(x, y, z);

			return null;
		}

		private string _preferredDelimiter = ",";

		/// <summary>Converts a target value to source.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Null passes through and a value already of the target type is returned as it is. A
			// value that is not a string, or text that does not parse, gives UnsetValue, so the
			// binding keeps its source.
			if (value == null)
				return null;

			if (value.GetType() == targetType)
				return value;

			if (!(value is string))
				return DependencyProperty.UnsetValue;

			Vector3? vector = this.TryParsePoint((string)value);
			if (!vector.HasValue)
			{
				return DependencyProperty.UnsetValue;
			}

			// Boxing the filled nullable gives a plain boxed Vector3.
			return vector;
		}
	}
}
