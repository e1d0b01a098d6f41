using System.Net;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect;
using MC400SimulatorLib;
using Xunit;

namespace MotionPerfect.Tests
{
    public class EthernetEndpointsTests
    {
        // InterfaceConfigurationDlg_EthernetEndpoints.TabData.Parameter: the endpoint parameter indices
        private const int DataLocation = 1, DataFormat = 2, OperationMode = 6;

        [Fact]
        public void AnEndpointsSettingsAreWrittenAndReadBack()
        {
            using (var controller = new SimulatedController(IPAddress.Loopback, 0))
            {
                controller.Start();
                var connection = new Connection();
                connection.Connect(ConnectionSettingsEthernet.CreateFromParams("127.0.0.1", controller.CommandPort.ToString(), "3240",
                    string.Empty, string.Empty, string.Empty, string.Empty), new SimpleCommunicationsContext());
                try
                {
                    var context = new SimpleCommunicationsContext();
                    int modbus = (int)ETHERNET.EndpointID_t.ModbusTCP, slot = -1;
                    // what the page writes for a Modbus TCP tab (TabData.WriteToController)
                    Assert.True(ETHERNET.ExecuteSetEndpointParameter(connection.CommandQueue, slot, modbus, DataLocation,
                        (int)HIOCFG_16BITDATAMAPPING_t.DATALOCATION_VR_ALIAS, context));
                    Assert.True(ETHERNET.ExecuteSetEndpointParameter(connection.CommandQueue, slot, modbus, DataFormat,
                        (int)HIOCFG_16BITDATAMAPPING_t.INTEGERFORMAT_32BITFLOATING, context));
                    Assert.True(ETHERNET.ExecuteSetEndpointParameter(connection.CommandQueue, slot, modbus, OperationMode,
                        (int)ModbusOperationMode_t.MODBUS_OPERATIONMODE_2_ADDRESSHALVING, context));

                    // and reads when the tab opens (TabData.ReadFromController)
                    int value;
                    Assert.True(ETHERNET.ExecuteGetEndpointParameter(connection.CommandQueue, slot, modbus, DataLocation, out value, context));
                    Assert.Equal(HIOCFG_16BITDATAMAPPING_t.DATALOCATION_VR_ALIAS, (HIOCFG_16BITDATAMAPPING_t)value);
                    Assert.True(ETHERNET.ExecuteGetEndpointParameter(connection.CommandQueue, slot, modbus, DataFormat, out value, context));
                    Assert.Equal(HIOCFG_16BITDATAMAPPING_t.INTEGERFORMAT_32BITFLOATING, (HIOCFG_16BITDATAMAPPING_t)value);
                    Assert.True(ETHERNET.ExecuteGetEndpointParameter(connection.CommandQueue, slot, modbus, OperationMode, out value, context));
                    Assert.Equal(ModbusOperationMode_t.MODBUS_OPERATIONMODE_2_ADDRESSHALVING, (ModbusOperationMode_t)value);
                    // each endpoint keeps its own
                    Assert.True(ETHERNET.ExecuteGetEndpointParameter(connection.CommandQueue, slot, (int)ETHERNET.EndpointID_t.EthernetIPInput,
                        DataLocation, out value, context));
                    Assert.Equal(HIOCFG_16BITDATAMAPPING_t.DATALOCATION_INPUT, (HIOCFG_16BITDATAMAPPING_t)value);
                }
                finally
                {
                    connection.Disconnect();
                }
            }
        }
    }
}
