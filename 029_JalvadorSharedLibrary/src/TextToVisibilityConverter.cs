using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Takes text as input and and maps it to a visibility:
    ///     null -> MapsNullTo (i.e. Collapsed be default)
    ///     Empty string "" -> MapsEmptyTo (i.e. Hidden by default)
    ///     anyting else, e.g. non-empty -> MapsNormalTo (i.e. Visible by default)
    /// </summary>
    public class TextToVisibilityConverter
        : IValueConverter
    {
        /// <summary>
        /// Defaults distinguish null (no space taken) from empty (space kept but invisible).
        /// </summary>
        public TextToVisibilityConverter()
        {
            MapsNullTo = Visibility.Collapsed;
            MapsEmptyTo = Visibility.Hidden;
            MapsNormalTo = Visibility.Visible;
        }

        public Visibility MapsNullTo { get; set; }
        public Visibility MapsEmptyTo { get; set; }
        public Visibility MapsNormalTo { get; set; }

        // null -> MapsNullTo
        // "" -> MapsEmptyTo
        // anything else -> MapsNormalTo
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Non-string values, such as numbers, are treated like null and get MapsNullTo.
            var s = value as string;
            if (s == null)
                return MapsNullTo;
            else
                if (s == "")
                    return MapsEmptyTo;
                else
                    return MapsNormalTo;
        }

        #region unnecessary backward conversion
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Visibility cannot be mapped back to text.
            return Binding.DoNothing;
        }

        #endregion
    }
}
