using Jalvador.RemoteDeviceLib.Models.ModbusRTU;
using Jalvador.RemoteDeviceLib.Models.ModbusTCP;
using Jalvador.RemoteDeviceLib.Models.OfflineFile;
using Jalvador.RemoteDeviceLib.Models.PCEcat;
using Jalvador.SharedLibrary;

namespace Jalvador.RemoteDeviceLib.ViewModels
{
    /// <summary>
    /// Creates the default configuration ViewModel for different plugins
    /// </summary>
    public class GatewayConfigurationFactory
    {
        /// <summary>
        /// Give it a gateway and it returns a default ViewModel for configuring the
        /// gateway.  Null if we don't have a ViewModel for the given gateway type.
        /// </summary>
        public static IGatewayConfiguration CreateConfiguration(IRemoteDeviceGateway gateway)
        {
            // The order of these type tests only matters if one gateway class derives from
            // another; the first match wins.
            if (gateway is PCEcatRemoteDeviceGateway)
            {
                return new PCEcatGatewayConfiguration();
            }
            if (gateway is OfflineFileRemoteDeviceGateway)
            {
                return new OfflineFileGatewayConfiguration();
            }
            if (gateway is ModbusTCPDeviceGateway)
            {
                // Only the Modbus models take the gateway, because they need it later to ask each
                // plugin factory whether it can serve it.
                return new ModbusTCPGatewayConfiguration(gateway);
            }
            if (gateway is ModbusRTUDeviceGateway)
            {
                return new ModbusRTUGatewayConfiguration(gateway);
            }
            return null;
        }
    }
}
