using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Jalvador.PlugIns.ModuleEtherCAT.ESI.Views
{
    /// <summary>
    /// Whether a device's comma separated mailbox protocols ("CoE,FoE") hold the protocol given as
    /// the converter parameter, compared without case: the slave configuration page's check boxes
    /// read it one way and write back through their Checked/Unchecked handler.
    /// </summary>
    public sealed class MboxProtocolCheckedConverter : IValueConverter
    {
        public static readonly MboxProtocolCheckedConverter Instance = new MboxProtocolCheckedConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var protocols = value as string;
            var token = parameter as string;
            if (string.IsNullOrEmpty(protocols) || string.IsNullOrEmpty(token))
                return false;
            return protocols.Split(EC_EXTENDContentModel.CommaSplitter, StringSplitOptions.RemoveEmptyEntries)
                .Any(p => string.Equals(p.Trim(), token, StringComparison.OrdinalIgnoreCase));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
