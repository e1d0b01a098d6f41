namespace Jalvador.PlugIns.HMIDesigner.Modbus
{
    public class ModbusSerialSlave : ModbusServer
    {
    }
}
