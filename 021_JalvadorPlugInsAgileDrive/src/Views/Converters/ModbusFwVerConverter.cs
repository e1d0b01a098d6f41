using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Jalvador.BaseLib;

namespace Jalvador.PlugIns.AgileDrive.Views.Converters
{
    /// <summary>
    /// Shows the firmware version the DX5 gives over Modbus, one DWORD, as "major.minor": the high word is the major
    /// and the low word the minor version (this build's own reading of the DWORD), e.g. 0x00050003 gives "5.3".
    /// </summary>
    public class ModbusFwVerConverter : Singleton<ModbusFwVerConverter>, IMultiValueConverter
    {
        /// <summary>
        /// Only the first value is used; one that is missing or not a number gives an empty string.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            uint dword;
            if (!uint.TryParse(values?.FirstOrDefault()?.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out dword))
                return string.Empty;
            return string.Format(CultureInfo.InvariantCulture, "{0}.{1}", dword >> 16, dword & 0xFFFF);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) { throw new NotSupportedException(); }
    }
}
