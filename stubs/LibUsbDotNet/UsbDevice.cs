// Stands in for LibUsbDotNet's UsbDevice, IUsbDevice, UsbEndpointReader and UsbEndpointWriter: a "whole" WinUSB
// device with one bulk endpoint pair (Ep01). The devices are those plugged in by UsbDevice.Plug; each one hands
// the bytes written so far to its answer callback, which returns the reply bytes once a request is complete.
using System;
using System.Collections.Generic;
using System.Threading;
using LibUsbDotNet.Main;

namespace LibUsbDotNet
{
    public interface IUsbDevice
    {
        bool SetConfiguration(byte config);
        bool ClaimInterface(int interfaceID);
        UsbEndpointReader OpenEndpointReader(ReadEndpointID readEndpointID);
        UsbEndpointWriter OpenEndpointWriter(WriteEndpointID writeEndpointID);
        bool Close();
    }

    public abstract class UsbDevice
    {
        private static readonly List<PluggedDevice> _plugged = new List<PluggedDevice>();

        /// <summary>
        /// The WinUSB devices present now.
        /// </summary>
        public static UsbRegDeviceList AllWinUsbDevices
        {
            get
            {
                lock (_plugged)
                    return new UsbRegDeviceList(_plugged.ConvertAll(d => d.Registry));
            }
        }

        /// <summary>
        /// Opens the first present device that the predicate accepts, or returns null.
        /// </summary>
        public static UsbDevice OpenUsbDevice(Predicate<UsbRegistry> deviceRegistryPredicate)
        {
            lock (_plugged)
                foreach (PluggedDevice device in _plugged)
                    if (deviceRegistryPredicate(device.Registry))
                        return new WinUsbDevice(device);
            return null;
        }

        /// <summary>
        /// Plugs in a device (this host has none). answer gets every byte written to Ep01 since the last
        /// answer and returns the bytes the device then sends on Ep01, or null while the request is incomplete.
        /// Disposing the result unplugs it.
        /// </summary>
        public static IDisposable Plug(int vid, int pid, string devicePath, Func<byte[], byte[]> answer)
        {
            PluggedDevice device = new PluggedDevice(new UsbRegistry(vid, pid, devicePath), answer);
            lock (_plugged)
                _plugged.Add(device);
            return device;
        }

        public abstract bool IsOpen { get; }
        public abstract UsbEndpointReader OpenEndpointReader(ReadEndpointID readEndpointID);
        public abstract UsbEndpointWriter OpenEndpointWriter(WriteEndpointID writeEndpointID);
        public abstract bool Close();

        internal class PluggedDevice : IDisposable
        {
            private readonly Func<byte[], byte[]> _answer;
            private readonly List<byte> _received = new List<byte>();
            private readonly Queue<byte> _toSend = new Queue<byte>();

            public PluggedDevice(UsbRegistry registry, Func<byte[], byte[]> answer)
            {
                Registry = registry;
                _answer = answer;
            }

            public UsbRegistry Registry { get; private set; }

            public void Dispose()
            {
                lock (_plugged)
                    _plugged.Remove(this);
            }

            public void Receive(byte[] buffer, int offset, int count)
            {
                lock (_toSend)
                {
                    for (int i = 0; i < count; i++)
                        _received.Add(buffer[offset + i]);
                    byte[] reply = _answer(_received.ToArray());
                    if (reply != null)
                    {
                        _received.Clear();
                        foreach (byte b in reply)
                            _toSend.Enqueue(b);
                        Monitor.PulseAll(_toSend);
                    }
                }
            }

            public int Send(byte[] buffer, int offset, int count, int timeout)
            {
                lock (_toSend)
                {
                    DateTime end = DateTime.UtcNow.AddMilliseconds(timeout);
                    while (_toSend.Count == 0)
                    {
                        TimeSpan left = end - DateTime.UtcNow;
                        if (left <= TimeSpan.Zero || !Monitor.Wait(_toSend, left))
                            if (_toSend.Count == 0) return -1;
                    }
                    int n = 0;
                    while (n < count && _toSend.Count > 0)
                        buffer[offset + n++] = _toSend.Dequeue();
                    return n;
                }
            }
        }

        private class WinUsbDevice : UsbDevice, IUsbDevice
        {
            private PluggedDevice _device;

            public WinUsbDevice(PluggedDevice device)
            {
                _device = device;
            }

            public override bool IsOpen { get { return _device != null; } }

            public bool SetConfiguration(byte config)
            {
                return IsOpen && config == 1;
            }

            public bool ClaimInterface(int interfaceID)
            {
                return IsOpen && interfaceID == 0;
            }

            public override UsbEndpointReader OpenEndpointReader(ReadEndpointID readEndpointID)
            {
                return new UsbEndpointReader(this);
            }

            public override UsbEndpointWriter OpenEndpointWriter(WriteEndpointID writeEndpointID)
            {
                return new UsbEndpointWriter(this);
            }

            public override bool Close()
            {
                _device = null;
                return true;
            }

            internal PluggedDevice Device { get { return _device; } }
        }

        internal static PluggedDevice DeviceOf(UsbDevice device)
        {
            WinUsbDevice winUsb = device as WinUsbDevice;
            return winUsb == null ? null : winUsb.Device;
        }
    }

    public class UsbEndpointReader
    {
        private readonly UsbDevice _owner;

        internal UsbEndpointReader(UsbDevice owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// Reads what the device sends, up to count bytes, waiting at most timeout milliseconds.
        /// </summary>
        public ErrorCode Read(byte[] buffer, int offset, int count, int timeout, out int transferLength)
        {
            transferLength = 0;
            UsbDevice.PluggedDevice device = UsbDevice.DeviceOf(_owner);
            if (device == null) return ErrorCode.DeviceNotOpen;
            int n = device.Send(buffer, offset, count, timeout);
            if (n < 0) return ErrorCode.IoTimedOut;
            transferLength = n;
            return ErrorCode.None;
        }
    }

    public class UsbEndpointWriter
    {
        private readonly UsbDevice _owner;

        internal UsbEndpointWriter(UsbDevice owner)
        {
            _owner = owner;
        }

        public ErrorCode Write(byte[] buffer, int offset, int count, int timeout, out int transferLength)
        {
            transferLength = 0;
            UsbDevice.PluggedDevice device = UsbDevice.DeviceOf(_owner);
            if (device == null) return ErrorCode.DeviceNotOpen;
            device.Receive(buffer, offset, count);
            transferLength = count;
            return ErrorCode.None;
        }
    }
}
