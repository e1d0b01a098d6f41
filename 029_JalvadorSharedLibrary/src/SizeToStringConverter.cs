/*
 * Converts a System.Drawing.Size to text such as "640 x 480" and parses it back, optionally with
 * height first. Convert joins width and height with PreferredDelimiter, which defaults to " x ".
 * ConvertBack parses through TryParseSize, which accepts x, X, comma or hyphen between the numbers
 * and ignores PreferredDelimiter.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Size = System.Drawing.Size;

namespace Jalvador.SharedLibrary
{
    public class SizeToStringConverter : IValueConverter
    {
        public string PreferredDelimiter
        {
            get { return _preferredDelimiter; }
            set { _preferredDelimiter = value; }
        }

        public bool SwappedValues { get; set; }

        #region IValueConverter Members
        /// <summary>
        /// Converts Size to a suitable string display.
        /// </summary>
        /// <param name="value">Size instance.</param>
        /// <returns>Size as a string.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Size)
            {
                Size size = (Size)value;
                if (SwappedValues)
                {
                    return $"{size.Height}{_preferredDelimiter}{size.Width}";
                }
                else
                {
                    return $"{size.Width}{_preferredDelimiter}{size.Height}";
                }
            }

            return DependencyProperty.UnsetValue;
        }

        /// <summary>
        /// Because '-' is also a separator, a negative number such as "-5x3" gives three pieces and
        /// returns null. Spaces around the pieces are trimmed, so "640 x 480" parses to Size(640,
        /// 480), or to Size(480, 640) when swapped.
        /// </summary>
        private static Size? TryParseSize(string value, bool swapped)
        {
            string[] sizes = value.Split('x', ',', 'X', '-');
            if (sizes.Length != 2)
            {
                return null;
            }

            if (int.TryParse(sizes[0].Trim(), out int valueX) &&
                int.TryParse(sizes[1].Trim(), out int valueY))
            {
                return new Size?(swapped ? new Size(valueY, valueX) : new Size(valueX, valueY));
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Converts string to Size value.
        /// </summary>
        /// <param name="value">Strig representation of a size.</param>
        /// <returns>Size instance.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            if (value.GetType() == targetType)
            {
                return value;
            }

            if (!(value is string str))
            {
                return DependencyProperty.UnsetValue;
            }

            // A failed parse maps to UnsetValue. A success is returned as the nullable, which
            // boxes to a plain Size.
            Size? size = TryParseSize(str, SwappedValues);
            if (!size.HasValue)
            {
                return DependencyProperty.UnsetValue;
            }

            return size;
        }
        #endregion

        /// <summary>
        /// These are shared instances; changing their properties affects every binding that uses
        /// them.
        /// </summary>
        public static SizeToStringConverter Instance = new SizeToStringConverter();
        public static SizeToStringConverter InstanceSwapped = new SizeToStringConverter { SwappedValues = true };

        private string _preferredDelimiter = " x ";
    }
}
