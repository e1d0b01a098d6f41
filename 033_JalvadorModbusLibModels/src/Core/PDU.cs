namespace Jalvador.ModbusLib.Models.Core {

    /// <summary>
    /// <para>Protocol Data Unit.</para>
    /// 
    /// <para>It is the actual message sent by a device.</para>
    /// 
    /// <para>The only part that is common to all flavours of Modbus.</para>
    /// 
    /// <para>It is composed by</para>
    /// <para>- Function code (one byte)</para>
    /// <para>- Payload (variable length)</para>
    /// </summary>
    public class PDU 
    {
        public byte FunctionCode { get; set; }
    }
}
