/*
 * Data link for Modbus over TCP. Open records the host, creates the TCP client and sets up read
 * and write timing trackers named after the host.
 */
using System;
using Jalvador.BaseLib;
using Jalvador.ModbusLib.Models.Client;
using Jalvador.ModbusLib.Models.Interfaces;
using Jalvador.RemoteDeviceLib.Models.Modbus;
using Jalvador.RemoteDeviceLib.Properties;
using Jalvador.SharedLibrary;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.RemoteDeviceLib.Models.ModbusTCP
{
    internal class ModbusTCPGatewayDataLink : ModbusGatewayDataLink
    {
        private String _ipAddress = String.Empty;

        public override String ConnectionInfo
        {
            // Empty until Open has run.
            get { return _ipAddress; }
        }

        public void Open(String ipAddress,
                         Int32 port,
                         Byte unit,
                         Boolean multiThreadedRequest,
                         Capabilities capabilities,
                         ICommunicationsContext context)
        {
            _ipAddress = ipAddress;
            _client = ModbusClient.CreateModbusTcpClient(ipAddress, port, unit, multiThreadedRequest, capabilities, context);
            _readTracker = new PerformanceTrackerWithHistory(string.Format(Localizable.StrDevice_0_ReadOperationsMs, _ipAddress));
            _writeTracker = new PerformanceTrackerWithHistory(string.Format(Localizable.StrDevice_0_WriteOperationsMs, _ipAddress));
        }

        public ModbusTCPGatewayDataLink(UInt32 address, ModbusDeviceGateway gateway)
            : base(address, gateway)
        {
        }
    }
}
