using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Jalvador.PlugIns.JalraZo.Views
{
    /// <summary>
    /// Takes the coupler's major and minor firmware bytes as a value list and shows them as
    /// "major.minor", for bindings and for direct calls alike.
    /// </summary>
    [ValueConversion(
                        // ReSharper disable once AssignNullToNotNullAttribute
                                sourceType: typeof(IEnumerable<object>),
                                        targetType: typeof(string))]
    public class JalvadorMSECFirmwareVersionConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var major = (((IEnumerable<object>)values).FirstOrDefault() as byte?);
            var minor = ((IEnumerable<object>)values).Skip(1).FirstOrDefault() as byte?;

            // Anything but a byte in either slot, including a missing second value, shows the
            // not-available text rather than a partial version.
            if (!major.HasValue || !minor.HasValue)
                return SharedLibrary.Properties.Localizable.StrNA;
            // For example, bytes 2 and 7 give "2.7".
            return string.Format("{0}.{1}", major, minor);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) { throw new NotSupportedException(); }
    }
}
