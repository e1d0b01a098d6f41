/*
 * Holds the four Modbus TCP MBAP header fields, whose encoded size is MBAP_LENGTH_BYTES; Dispose
 * does nothing.
 */
using System;

namespace Jalvador.ModbusLib.Models.TCP
{
    class MBAP
        : IDisposable
    {
        public const UInt16 MBAP_LENGTH_BYTES = 7;

        public UInt16 TransactionId { get; set; }
        public UInt16 ProtocolId { get; set; }
        public UInt16 FollowingBytesLength { get; set; }
        public Byte UnitId { get; set; }
        public MBAP()
        { }

	    public void Dispose()
        { }
    }
}
