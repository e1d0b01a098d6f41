// Stands in for LibUsbDotNet's LibUsbDotNet.Main types that 033 uses: endpoint ids, error codes, the device
// registry entry and the device list.
using System.Collections;
using System.Collections.Generic;

namespace LibUsbDotNet.Main
{
    public enum ReadEndpointID : byte
    {
        Ep01 = 0x81,
    }

    public enum WriteEndpointID : byte
    {
        Ep01 = 0x01,
    }

    public enum ErrorCode
    {
        None = 0,
        IoTimedOut = -2005,
        DeviceNotOpen = -2008,
    }

    /// <summary>
    /// One device known to the system: its vendor id, product id and device path.
    /// </summary>
    public class UsbRegistry
    {
        internal UsbRegistry(int vid, int pid, string devicePath)
        {
            Vid = vid;
            Pid = pid;
            DevicePath = devicePath;
        }

        public int Vid { get; private set; }
        public int Pid { get; private set; }
        public string DevicePath { get; private set; }
    }

    public class UsbRegDeviceList : IEnumerable<UsbRegistry>
    {
        private readonly List<UsbRegistry> _list;

        internal UsbRegDeviceList(List<UsbRegistry> list)
        {
            _list = list;
        }

        public IEnumerator<UsbRegistry> GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
