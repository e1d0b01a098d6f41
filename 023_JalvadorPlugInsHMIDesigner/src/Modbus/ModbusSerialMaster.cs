namespace Jalvador.PlugIns.HMIDesigner.Modbus
{
    public class ModbusSerialMaster : ModbusClient
    {
    }
}
