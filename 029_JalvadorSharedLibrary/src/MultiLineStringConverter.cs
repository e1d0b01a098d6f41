using System;
using System.Windows;
using System.Windows.Data;

using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Converter that takes a single text value (e.g. output from a file) and if the text has
    /// multiple lines on the display then one property can be set independent from another 
    /// property if the text is only a single line
    /// </summary>
    public class MultiLineStringConverter : Singleton<MultiLineStringConverter>, IValueConverter
    {
        /// <summary>
        /// Either character on its own marks a line break, so "\r\n", "\n" and a lone "\r" all
        /// count.
        /// </summary>
        private static readonly char[] cr_nl = new char[]{'\r', '\n'};

        public static readonly MultiLineStringConverter MultiLineToTrue = new MultiLineStringConverter()
        {
            MapMutliLineTo = BoxedBool.True,
            MapSingleLineTo = BoxedBool.False,
        };
        public static readonly MultiLineStringConverter MultiLineToVisibleCollapsed = new MultiLineStringConverter()
        {
            MapMutliLineTo = Visibility.Visible,
            MapSingleLineTo = Visibility.Collapsed,
        };
        public static readonly MultiLineStringConverter MultiLineToVisibleHidden = new MultiLineStringConverter()
        {
            MapMutliLineTo = Visibility.Visible,
            MapSingleLineTo = Visibility.Hidden,
        };

        /// <summary>
        /// Value to set if the text being evaluated only has one line
        /// </summary>
        public object MapSingleLineTo { get; set; }
        /// <summary>
        /// Value to set if the text being evaluated has more than one line
        /// </summary>
        public object MapMutliLineTo { get; set; }

        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Non-string input, including null, leaves the target unset.
            String str = value as String;
            if (str == null)
            {
                return DependencyProperty.UnsetValue;
            }
            // A single trailing newline is enough to treat the text as multi-line.
            if (str.IndexOfAny(cr_nl) < 0)
            {
                return MapSingleLineTo;
            }
            else
            {
                return MapMutliLineTo;
            }
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
