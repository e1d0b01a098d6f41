/*
 * A one-way converter that returns one of two configured objects depending on whether the bound
 * value is null, with static presets for Visibility and boxed booleans. ConvertBack returns
 * Binding.DoNothing, so the source is never written.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary
{
    // Maps nulls to NullValue, and anything non-null to NonNullValue
    // (or to the value itself when NonNullTransparent is set)
    public class NullConverter : IValueConverter
    {
        public object NullValue { get; set; }
        public object NonNullValue { get; set; }
        /// <summary>
        /// When true, a non-null value is returned unchanged and NonNullValue is ignored.
        /// </summary>
        public bool NonNullTransparent { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return NullValue;
            else
                if (NonNullTransparent)
                    return value;
                else
                    return NonNullValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }

        // Useful shared instances

        public static NullConverter NullToCollapsed = new NullConverter { NonNullValue = Visibility.Visible, NullValue = Visibility.Collapsed };
        public static NullConverter NullToHidden = new NullConverter { NonNullValue = Visibility.Visible, NullValue = Visibility.Hidden };
        public static NullConverter NonNullToHidden = new NullConverter { NonNullValue = Visibility.Hidden, NullValue = Visibility.Visible };
        public static NullConverter NullToVisible = new NullConverter { NonNullValue = Visibility.Collapsed, NullValue = Visibility.Visible };
        /// <summary>
        /// These presets are shared instances with public setters, so changing a property on one
        /// affects every binding that uses it.
        /// </summary>
        public static NullConverter NullToTrue = new NullConverter { NonNullValue = BoxedBool.False, NullValue = BoxedBool.True };
        public static NullConverter NullToFalse = new NullConverter { NonNullValue = BoxedBool.True, NullValue = BoxedBool.False };
    }
}
