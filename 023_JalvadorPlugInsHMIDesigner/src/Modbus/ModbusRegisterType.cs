/*
 * The four Modbus register tables, plus Invalid, which is the enum's zero default.
 */
namespace Jalvador.PlugIns.HMIDesigner.Modbus
{
    public enum ModbusRegisterType
    {
        Invalid,
        DiscreteInputs,
        Coils,
        InputRegisters,
        HoldingRegisters
    }
}
