using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;

namespace Jalvador.PlugIns.IECProjectProvider.Windows
{
    /// <summary>
    /// Implementation of the IValueConverter to use the watch mode value with <see cref="System.Windows.Visibility"/>
    /// </summary>
    public class ModeIDToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// ID to convert the visibility for 
        /// </summary>
        public uint ID { get; set; }

        /// <summary>
        /// IValueConverter.Convert implementation
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A boxed uint unboxes to a value; any other type, including int or null, yields no
            // value and the element stays collapsed.
            uint? id = value as uint?;
            if (!id.HasValue)
            {
                return Visibility.Collapsed;
            }
            else if (id == ID)
            {
                // Only an exact match with ID shows the element, so each converter instance
                // reveals content for one mode.
                return Visibility.Visible;
            }
            return Visibility.Collapsed;
        }

        /// <summary>
        /// IValueConverter.ConvertBack implementation
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only: the visibility never writes a mode back to the source.
            return Binding.DoNothing;
        }
    }
}
