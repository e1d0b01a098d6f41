/*
 * Converts colours between System.Drawing.Color and WPF's System.Windows.Media.Color for data
 * binding by copying the alpha, red, green and blue channels. A value that already has the result
 * type is returned unchanged. Null or any other type gives DependencyProperty.UnsetValue, so the
 * binding uses its fallback instead.
 */
using System.Windows.Controls;
using System.Windows.Data;
using System;
using System.Windows;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace Jalvador.SharedLibrary
{
    public class DrawingToWPFColorConverter : IValueConverter
    {
        /// <summary>
        /// One instance, built by the static field initializer, can serve every binding because the
        /// converter keeps no state.
        /// </summary>
        public static DrawingToWPFColorConverter Instance { get { return _instance; } }

        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is System.Windows.Media.Color)
                return value;

            if ((value == null) || !(value is System.Drawing.Color))
                return DependencyProperty.UnsetValue;

            System.Drawing.Color t = (System.Drawing.Color)value; 
            return System.Windows.Media.Color.FromArgb(t.A, t.R, t.G, t.B);
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is System.Drawing.Color)
                return value;

            if ((value == null) || !(value is System.Windows.Media.Color))
                return DependencyProperty.UnsetValue;

            System.Windows.Media.Color color = (System.Windows.Media.Color)value;
            return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        private static DrawingToWPFColorConverter _instance = new DrawingToWPFColorConverter();
    }
}
