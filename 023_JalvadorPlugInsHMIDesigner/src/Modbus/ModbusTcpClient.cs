namespace Jalvador.PlugIns.HMIDesigner.Modbus
{
    public class ModbusTcpClient : ModbusClient
    {
    }
}
