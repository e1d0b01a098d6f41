using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Jalvador.PlugIns.JalraZo.Views
{
    /// <summary>
    /// Takes the coupler's major firmware version and the entry whose low byte is the minor one
    /// as a value list, as the descriptor reads them, and shows them as "major.minor", for
    /// bindings and for direct calls alike.
    /// </summary>
    [ValueConversion(
                        // ReSharper disable once AssignNullToNotNullAttribute
                                sourceType: typeof(IEnumerable<object>),
                                        targetType: typeof(string))]
    public class JalvadorMSECFirmwareVersionConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var major = (((IEnumerable<object>)values).FirstOrDefault() as uint?);
            var minor = ((IEnumerable<object>)values).Skip(1).FirstOrDefault() as ushort?;

            // Anything but a uint then a ushort, including a missing second value, shows the
            // not-available text rather than a partial version.
            if (!major.HasValue || !minor.HasValue)
                return SharedLibrary.Properties.Localizable.StrNA;
            // For example, 2 and 0x0307 give "2.7"; the high byte of the second is the FPGA version.
            return string.Format("{0}.{1}", major, minor & 0xFF);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) { throw new NotSupportedException(); }
    }
}
