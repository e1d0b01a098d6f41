/*
 * Data link for USB-attached Modbus devices. Open picks an ASCII or RTU client for the given IDs,
 * path and unit, and sets up read and write timing trackers labelled with the device path.
 * ConnectionInfo shows the vendor and product IDs.
 */
using System;
using Jalvador.DrivesLib.Models;
using Jalvador.ModbusLib.Models.Client;
using Jalvador.ModbusLib.Models.Interfaces;
using Jalvador.RemoteDeviceLib.Models.Modbus;
using Jalvador.RemoteDeviceLib.Properties;
using Jalvador.SharedLibrary;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.RemoteDeviceLib.Models.ModbusRTU
{
    internal class ModbusRTUGatewayDataLink : ModbusGatewayDataLink
    {
        private Int32 _vendorID;
        private Int32 _productID;
        private String _devicePath;

        public override String ConnectionInfo
        {
            get { return String.Format("{0}, {1}", _vendorID, _productID); }
        }

        public void Open(Int32 vendorID,
                         Int32 productID,
                         String devicePath,
                         Byte unit,
                         Boolean ascii,
                         Capabilities capabilities,
                         ICommunicationsContext context)
        {
            _vendorID = vendorID;
            _productID = productID;
            _devicePath = devicePath;

            // The gateway passes ascii as true unless its configuration asks for RTU.
            if (ascii)
            {
                _client = ModbusClient.CreateModbusAsciiOverUsbClient(vendorID, productID, devicePath, unit, capabilities, context);
            }
            else
            {
                _client = ModbusClient.CreateModbusRtuOverUsbClient(vendorID, productID, devicePath, unit, capabilities, context);
            }

            _readTracker = new PerformanceTrackerWithHistory(string.Format(Localizable.StrDevice_0_ReadOperationsMs, _devicePath));
            _writeTracker = new PerformanceTrackerWithHistory(string.Format(Localizable.StrDevice_0_WriteOperationsMs, _devicePath));
        }

        public ModbusRTUGatewayDataLink(uint address, ModbusDeviceGateway gateway)
            : base(address, gateway)
        {
        }

        protected override Boolean UseMultiWriteForAddress(UInt32 address)
        {
            // We need to use multi-write registers to write the: Units, Din2CounterFunction.
            //  Reference ModbusScope.xml.
            return base.UseMultiWriteForAddress(address) && address >= 83 && address <= 156;
        }
    }
}
