using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary
{
    // Takes strings of TRUE and FALSE and converter to bool, if cannot be done, just returns an undefined value
    // can be optionally *inverted ( so that TRUE becomes false, and vice versa)
    public class StringToBoolConverter : Singleton<StringToBoolConverter>, IValueConverter
    {
        public bool Invert { get; set; }

        /// <summary>
        /// Accepts only strings; any other type, including a boxed bool, gives UnsetValue.
        /// </summary>
        public static object Convert(object value, bool invert = false)
        {
            string s = value as string;
            if (s == null)
            {
                return DependencyProperty.UnsetValue;
            }
            else
            {
                var outcome = s.ToUpperInvariant();

                // Comparison is on the upper-cased text, so "true", "On" and "off" are accepted.
                if (outcome == "TRUE" || outcome == "1" || outcome == "ON") return (invert) ? BoxedBool.False : BoxedBool.True;
                if (outcome == "FALSE" || outcome == "0" || outcome == "OFF") return (invert) ? BoxedBool.True : BoxedBool.False;

                //If result is numeric, any non-zero value results in true; 0 results in false
                double d;
                // Parsing uses the current culture, so "0,0" may count as zero on some systems;
                // "2.5" gives true.
                if (double.TryParse(outcome, out d))
                {
                    // Any non-zero number is true before inversion, e.g. "-1" gives true, or false
                    // when inverted.
                    return (d != 0) ? (invert) ? BoxedBool.False : BoxedBool.True : (invert) ? BoxedBool.True : BoxedBool.False;
                }
                else
                {
                    return DependencyProperty.UnsetValue;
                }
            }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Convert(value, Invert);
        }
        
        /// <summary>
        /// Convert a boolean value to a string. True is mapped to "TRUE", and false to "FALSE".
        /// When <see cref="Invert"/> is set, the mapping is just reversed.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Non-bool values, including null, give UnsetValue rather than a string.
            if (value is bool)
            {
                if ((bool)value)
                    return (!Invert) ? "TRUE" : "FALSE";
                else
                    return (!Invert) ? "FALSE" : "TRUE";
            }
            else
                return DependencyProperty.UnsetValue;
        }

        public static readonly StringToBoolConverter Inverted = new StringToBoolConverter { Invert = true };
        
    }
}
