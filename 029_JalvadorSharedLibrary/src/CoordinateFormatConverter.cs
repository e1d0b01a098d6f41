using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Data;

using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Converts a double value into a string format that the user has chosen to view the values
    /// </summary>
    public class CoordinateFormatConverter : IValueConverter
    {
        /// <summary>
        /// Composite format strings shared by every instance and rebuilt when the digit settings
        /// change.
        /// </summary>
        private static string _formatMillimeters;
        private static string _formatDegrees;
        private bool _isAngular;

        /// <summary>
        /// Format for linear coordinates
        /// </summary>
        public static readonly CoordinateFormatConverter ForMillimeters;
        /// <summary>
        /// Format for angular coordinates
        /// </summary>
        public static readonly CoordinateFormatConverter ForDegrees;

        /// <summary>
        /// The instances are created first, then the handler is hooked, then the formats are built,
        /// so no Convert runs with null formats once the type is initialised.
        /// </summary>
        static CoordinateFormatConverter()
        {
            ForMillimeters = new CoordinateFormatConverter(false);
            ForDegrees = new CoordinateFormatConverter(true);
            SharedLibSettings.Default.PropertyChanged += OnSettings_PropertyChanged;
            UpdateFormats();
        }

        private CoordinateFormatConverter(bool isAngular)
        {
            _isAngular = isAngular;
        }

        private static void OnSettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only the two digit-count settings affect the format strings. Other setting changes
            // are ignored.
            if (e.PropertyName == "NumDigitsMillimeters_d3" ||
                e.PropertyName == "NumDigitsDegrees_d2")
            {
                UpdateFormats();
            }
        }

        private static void UpdateFormats()
        {
            // Braces are doubled to escape them. For example, 3 digits gives "{0:F3}", so 1.23456
            // shows as "1.235".
            _formatMillimeters = string.Format("{{0:F{0}}}", SharedLibSettings.Default.NumDigitsMillimeters_d3);
            _formatDegrees = string.Format("{{0:F{0}}}", SharedLibSettings.Default.NumDigitsDegrees_d2);
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ConvertToString(value, _isAngular);
        }

        /// <summary>
        /// Converts a double value into a format with a number of internal digits
        /// </summary>
        /// <param name="value">the double value to format</param>
        /// <param name="isAngular">True if the value is an angular measurement, false if in essentially mm units.</param>
        public static object ConvertToString(object value, bool isAngular)
        {
            var format = isAngular
                ? _formatDegrees
                : _formatMillimeters;

            // Only float and double are formatted. Any other value, including null, is passed
            // through unchanged.
            if ((value is float) || (value is double))
            {
                return string.Format(format, value);
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Display only. The formatted text cannot be parsed back.
            throw new NotSupportedException();
        }
    }
}
