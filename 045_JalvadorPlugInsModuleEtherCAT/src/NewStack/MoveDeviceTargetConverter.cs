/*
 * WPF converter that lists where a topology-tree device may be moved. The list starts with a null
 * entry, followed by one (slave, port) tuple for each port on another slave whose physics matches
 * the device's port A. ConvertBack does nothing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using Jalvador.BaseLib;
using Jalvador.EtherCATLib.Models;
using Jalvador.EtherCATLib.Models.EniWrapper;

using Slave = Jalvador.EtherCATLib.Models.EniWrapper.Slave;

namespace Jalvador.PlugIns.ModuleEtherCAT.NewStack
{
    public class MoveDeviceTargetConverter : Singleton<MoveDeviceTargetConverter>, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var ret = new List<object>();
            // The leading null stands for the start of the network, as
            // MoveDeviceTargetNameConverter displays it.
            ret.Add(null);

            var device = (value as TopologyTreeViewModel.TreeNodeViewModel)?.Device;
            if(device != null)
            {
                foreach (var t in device.Master.Slaves)
                {
                    // Skips the device itself and the slave it currently follows.
                    if (t != device && device.PreviousDevice != t)
                    {
                        foreach (var p in t.Device.Ports.Ports)
                            if (p.Index != 0 && p.Physics == device.Device.Ports.A.Physics)
                                ret.Add(System.Tuple.Create(t, p));
                    }
                }
            }

            return ret;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
