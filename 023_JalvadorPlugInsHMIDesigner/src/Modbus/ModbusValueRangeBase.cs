namespace Jalvador.PlugIns.HMIDesigner.Modbus
{
    /// <summary>
    /// Data model base of ModbusValueBinding and ModbusPeriodicAction: a run of values of one type
    /// in one register table, and where they go.
    /// </summary>
    public abstract class ModbusValueRangeBase
    {
        public bool Skip { get; set; }

        public string Description { get; set; }

        public ModbusRegisterType RegisterType { get; set; }

        public ModbusValueType ValueType { get; set; }

        public ushort RegisterStartIndex { get; set; }

        public int StartIndex { get; set; }

        public int Count { get; set; }
    }
}
