namespace Jalvador.PlugIns.HMIDesigner.Modbus
{
    public class ModbusTcpServer : ModbusServer
    {
    }
}
