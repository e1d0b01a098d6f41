/*
 * A one-way WPF converter that yields true only when the bound value is a GridView or derives from
 * one, and false for anything else, null included.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;

namespace Jalvador.Themes
{
    public class GridViewToBoolConverter : IValueConverter
    {
        public static readonly GridViewToBoolConverter Instance = new GridViewToBoolConverter();
        /// <summary>
        /// The booleans are boxed once, so each conversion returns the same boxed objects instead
        /// of allocating new ones.
        /// </summary>
        static object _true = true;
        static object _false = false;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (!(value is GridView))
                return _false;
            return _true;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
