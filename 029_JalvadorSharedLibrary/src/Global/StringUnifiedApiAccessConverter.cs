/*
 * One-way WPF value converter that turns an API access value into a localized label for display.
 * It is a Singleton, so bindings can share one instance.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary.Properties;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.SharedLibrary.Global
{
    public class StringUnifiedApiAccessConverter : Singleton<StringUnifiedApiAccessConverter>, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Starting at none means a null value shows the none label.
            apiaccess_t type = apiaccess_t.none;
            if (value != null)
                Enum.TryParse(value.ToString(), out type);

            switch (type)
            {
                case apiaccess_t.none: return Localizable.StrNone;
                case apiaccess_t.read_write: return Localizable.StrReadAndWrite;
                case apiaccess_t.write: return Localizable.StrWriteOnly;
                case apiaccess_t.read: return Localizable.StrReadOnly;
                // Any value outside the four handled cases shows as an empty string.
                default: return string.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converting a label back is not supported, so this always returns null.
            return null;
        }
    }
}
