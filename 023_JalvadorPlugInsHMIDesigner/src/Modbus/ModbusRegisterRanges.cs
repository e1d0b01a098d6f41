namespace Jalvador.PlugIns.HMIDesigner.Modbus
{
    /// <summary>
    /// Start and count of each register table a Modbus server allocates.
    /// </summary>
    public class ModbusRegisterRanges
    {
        public ushort StartDiscrInputs { get; set; }
        public ushort CountDiscrInputs { get; set; }
        public ushort StartCoils { get; set; }
        public ushort CountCoils { get; set; }
        public ushort StartInputRegs { get; set; }
        public ushort CountInputRegs { get; set; }
        public ushort StartHoldRegs { get; set; }
        public ushort CountHoldRegs { get; set; }
    }
}
