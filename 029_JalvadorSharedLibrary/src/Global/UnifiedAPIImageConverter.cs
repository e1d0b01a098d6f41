/*
 * WPF value converter that turns an API access value into the matching binding-mode icon. It
 * returns null for none and for any value it does not recognise, and converts one way only.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary.Themes;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.SharedLibrary.Global
{
    public class UnifiedAPIImageConverter : Singleton<UnifiedAPIImageConverter>, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var enumValue = apiaccess_t.none;
            if (value != null)
            {
                // Parses the value's text, case-sensitively. On failure, TryParse sets the enum's
                // zero value, which is not necessarily none, and any value outside the listed
                // cases gives null.
                Enum.TryParse(value.ToString(), out enumValue);
            }

            switch (enumValue)
            {
                case apiaccess_t.none:
                    return null;
                case apiaccess_t.read_write:
                    return ImageHelper.LoadCurrentImageFromResources(IconSet.BindingModeReadWrite);
                case apiaccess_t.read:
                    return ImageHelper.LoadCurrentImageFromResources(IconSet.BindingModeReadOnly);
                case apiaccess_t.write:
                    return ImageHelper.LoadCurrentImageFromResources(IconSet.BindingModeWriteOnly);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Converting back is not supported and yields null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
