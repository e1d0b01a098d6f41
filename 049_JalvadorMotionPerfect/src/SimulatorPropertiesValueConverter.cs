/*
 * Binding converter that shows the localized "not set" text in place of a null or empty string. On
 * the way back it turns that text, null or empty into an empty string, and passes other strings
 * through unchanged.
 */
using System;
using System.Windows.Data;
using Jalvador.BaseLib;
using Jalvador.MotionPerfect.LocalResources;

namespace Jalvador.MotionPerfect
{
    public class SimulatorPropertiesValueConverter : Singleton<SimulatorPropertiesValueConverter>, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A non-string value becomes null here and is displayed as "not set".
            string val = value as string;
            if (string.IsNullOrEmpty(val))
                return StringTable.StrNotSet;

            return val;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string val = value as string;
            if (string.IsNullOrEmpty(val))
                return string.Empty;

            // Plain string.Compare is case- and culture-sensitive, so only an exact match of the
            // "not set" text maps back to empty.
            if (string.Compare(val, StringTable.StrNotSet) == 0)
                return string.Empty;

            return val;
        }
    }
}
