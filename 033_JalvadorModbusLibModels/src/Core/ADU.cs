namespace Jalvador.ModbusLib.Models.Core
{
    /// <summary>
    /// Application Data Unit abstract class.
    /// 
    /// This class is extended to support a specific application level transmission protocol.
    /// 
    /// It represents a Modbus frame that it always there regardless the underlying application layer protocol.
    /// It is composed by a PDU frame and an application dependent header/trailer.
    /// 
    /// </summary>
    public abstract class ADU : System.IDisposable
    {
        public PDU Pdu { get; set; }
        public ushort Length { get; set; }
        public byte[] Data { get; set; }

        public virtual void Dispose()
        {
            if (Pdu != null)
            {
                Pdu = null;
            }
            this.Data = null;
        }
    }
}
