using System;
using System.Globalization;
using System.Windows.Data;
using Jalvador.BaseLib;

namespace Jalvador.PlugIns.AgileDrive.Views.Converters
{
    /// <summary>
    /// Shows the power supply's firmware version parameter, one 16-bit word, as "major.minor": the high byte is the
    /// major and the low byte the minor version (this build's own reading of the word), e.g. 0x0203 gives "2.3".
    /// </summary>
    public class PSUFirmwareVersionConverter : Singleton<PSUFirmwareVersionConverter>, IValueConverter
    {
        /// <summary>
        /// A value that is missing or not a number is shown as it is.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            uint word;
            if (!uint.TryParse(value?.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out word))
                return value;
            return string.Format(CultureInfo.InvariantCulture, "{0}.{1}", (word >> 8) & 0xFF, word & 0xFF);
        }

        /// <summary>
        /// Display-only: nothing is written back to the source.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) { return Binding.DoNothing; }
    }
}
