using System;
using System.Windows;
using System.Windows.Data;
using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Converts a string into one specific value if searched for a part of that string this value is found, if it doesn't exist, convert to the other value
    /// </summary>
    public class StringSearchConverter : IValueConverter
    {
        /// <summary>
        /// If the key was found this is the output value
        /// </summary>
        public object MapFoundTo { get; set; } = BoxedBool.True;
        /// <summary>
        /// If the key doesn't exist this is the output value
        /// </summary>
        public object MapNotFoundTo { get; set; } = BoxedBool.False;
        /// <summary>
        /// Ignores case if true
        /// </summary>
        public bool IgnoreCase { get; set; } = true;

        #region Converters

        /// <summary>
        /// <see cref="StringSearchConverter"/> that generates <see cref="BoxedBool.True"/> if the key is found
        /// </summary>
        public static StringSearchConverter ToTrue = new StringSearchConverter();
        /// <summary>
        /// <see cref="StringSearchConverter"/> that generates <see cref="BoxedBool.False"/> if the key is found
        /// </summary>
        public static StringSearchConverter ToFalse = new StringSearchConverter { MapFoundTo = BoxedBool.False, MapNotFoundTo = BoxedBool.True };

        /// <inheritdoc/>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A missing value or a missing key maps to the not-found value.
            if ((parameter == null) || (value == null))
            {
                return MapNotFoundTo;
            }

            // Values that are not strings are searched through their ToString text.
            string str = value.ToString();
            string strParam = parameter.ToString();

            // The ordinal search ignores the culture argument. With IgnoreCase, "Axis12" contains
            // "axis". An empty key always counts as found.
            return str.IndexOf(strParam, IgnoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal) >= 0 ? MapFoundTo : MapNotFoundTo;
        }

        /// <inheritdoc/>
        /// <remarks>Is not supported and will return <see cref="Binding.DoNothing"/>.</remarks>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The source value is left unchanged.
            return Binding.DoNothing;
        }

        #endregion
    }
}
