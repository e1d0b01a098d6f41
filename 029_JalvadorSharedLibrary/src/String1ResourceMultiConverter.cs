using System;
using System.Globalization;
using System.Resources;
using System.Windows.Data;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Takes a string and a <see cref="ResourceManager"/> and returns the string associated with the <see cref="ResourceManager"/>.
    /// </summary>
    /// <remarks>
    /// <para>For example, the default configuaration with <see cref="ResourceKeyFormat"/> = ;{0}" will
    /// return the string associated with the value "Key_123" if the first element is "Key_123"</para>
    /// <para>Can also be used to return a format string that can be used by the default <see cref="StringFormat"/>
    /// </para>
    /// </remarks>
    public class String1ResourceMultiConverter : IMultiValueConverter
    {
        /// <summary>
        /// <para>Default multivalue converter with a format of "{0}"</para>
        /// </summary>
        public static String1ResourceMultiConverter Instance = new String1ResourceMultiConverter();

        /// <summary>
        /// The string format, or prefix, for locating the region keys (eg "Error_{0}" or "Error_" )
        /// </summary>
        public string ResourceKeyFormat { get; set; } = "{0}";

        /// <summary>
        /// The parameter is a format applied to values[0] to build the key. For example,
        /// "Error_{0}" with 5 gives "Error_5".
        /// </summary>
        public object Convert(object[] values, System.Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter == null) {
                // Without a format string the configured ResourceKeyFormat is used.
                parameter = ResourceKeyFormat;
            }

            string key = string.Format(parameter.ToString(), values[0]);

            string result = null;
            // values[1] is the ResourceManager. When it is missing or of another type, null is
            // returned.
            var resources = values.Length > 1 ? values[1] as ResourceManager : null;
            if (resources != null)
            {
                // A missing key or a non-string resource also gives null.
                result = resources.GetObject(key) as string;
            }

            return result;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return new object[] { Binding.DoNothing };
        }
    }
}
