/*
 * Converts a System.Drawing.Point to text for WPF bindings and parses it back, optionally in
 * Y-then-X order. Convert joins the coordinates with PreferredDelimiter. ConvertBack goes through
 * TryParsePoint, which always splits on comma or space and ignores PreferredDelimiter. With the
 * default "," delimiter the round trip holds. A delimiter made of other characters produces text
 * that ConvertBack cannot parse.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Point = System.Drawing.Point;

namespace Jalvador.SharedLibrary
{
    public class PointToStringConverter : IValueConverter
    {
        public string PreferredDelimiter
        {
            get { return _preferredDelimiter; }
            set { _preferredDelimiter = value; }
        }

        public bool SwappedValues { get; set; }

        #region IValueConverter Members
        /// <summary>
        /// Converts point to a suitable string display.
        /// </summary>
        /// <param name="value">Point instance.</param>
        /// <returns>Point as a string.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything other than a Point gives UnsetValue, so the binding falls back to its
            // FallbackValue.
            if (value is Point)
            {
                Point point = (Point)value;
                if (SwappedValues)
                {
                    return $"{point.Y}{_preferredDelimiter}{point.X}";
                }
                else
                {
                    return $"{point.X}{_preferredDelimiter}{point.Y}";
                }
            }

            return DependencyProperty.UnsetValue;
        }

        /// <summary>
        /// Needs exactly two pieces that parse as int; on failure, result is Point.Empty. Text such
        /// as "3, 4" splits into "3", "" and "4" and fails. With swapped true, "4,3" yields
        /// Point(3, 4).
        /// </summary>
        public static bool TryParsePoint(string value, out Point result, bool swapped)
        {
            string[] coords = value.Split(s_CoordSeparator);
            if (coords.Length != 2)
            {
                result = Point.Empty;
                return false;
            }

            if (int.TryParse(coords[0].Trim(), out int valueX) &&
                int.TryParse(coords[1].Trim(), out int valueY))
            {
                result = swapped ? new Point(valueY, valueX) : new Point(valueX, valueY);
                return true;
            }
            else
            {
                result = Point.Empty;
                return false;
            }
        }

        private static char[] s_CoordSeparator = new char[] { ',', ' ' };

        /// <summary>
        /// Converts string to point value.
        /// </summary>
        /// <param name="value">Strig representation of a point.</param>
        /// <returns>Point instance.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            // A value that already has the target type, such as a Point, passes through unchanged.
            if (value.GetType() == targetType)
            {
                return value;
            }

            if (!(value is string str))
            {
                return DependencyProperty.UnsetValue;
            }

            if (TryParsePoint(str, out Point point, SwappedValues))
            {
                return point;
            }

            return DependencyProperty.UnsetValue;
        }
        #endregion

        /// <summary>
        /// These are shared instances; changing their properties affects every binding that uses
        /// them.
        /// </summary>
        public static PointToStringConverter Instance = new PointToStringConverter();
        public static PointToStringConverter InstanceSwapped = new PointToStringConverter { SwappedValues = true };

        private string _preferredDelimiter = ",";
    }
}
