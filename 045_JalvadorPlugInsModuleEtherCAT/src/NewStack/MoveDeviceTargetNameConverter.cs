/*
 * Converter that turns MoveDeviceTargetConverter entries into labels. A null or non-tuple value
 * becomes the start-of-network text. A (slave, port) tuple is formatted from the port name, the
 * slave's physical address and the slave's name.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Jalvador.BaseLib;
using Jalvador.EtherCATLib.Models;
using Jalvador.EtherCATLib.Models.EniWrapper;
using Jalvador.PlugIns.ModuleEtherCAT.Properties;

using Slave = Jalvador.EtherCATLib.Models.EniWrapper.Slave;

namespace Jalvador.PlugIns.ModuleEtherCAT.NewStack
{
    public class MoveDeviceTargetNameConverter : Singleton<MoveDeviceTargetNameConverter>, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var target = value as System.Tuple<Slave, DevicePort>;
            if (target == null)
                return Localizable.StrStartOfNetwork;

            // Argument order for the format: port name is {0}, slave address is {1}, slave name is
            // {2}.
            return string.Format(Localizable.Str_0_Of_1_2_, target.Item2.DisplayName, target.Item1.PhysAddr, target.Item1.DisplayName);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
