/*
 * The Read Holding Registers function. The request PDU is code 0x03 followed by the start address
 * and the count as big-endian words. Decoding fills the caller's values array from the reply.
 */
using System;
using System.IO;
using Jalvador.ModbusLib.Properties;

namespace Jalvador.ModbusLib.Models.Core.Functions
{
    /// <summary>
    /// <para>"Read Holding Registers" function class.</para>
    /// </summary>
    class ReadHoldingRegisters : Function
    {
        public const byte READ_HOLDING_REGISTERS_CODE = 0x03;
        /// <summary>
        /// 131 is 0x83, the function code with its high bit set, which marks a Modbus exception
        /// reply.
        /// </summary>
        public const byte READ_HOLDING_REGISTER_ERROR = 131;

        ushort _startAddress;
        ushort _numRegisters;
        ushort[] _values;
        byte[] _buffer = new byte[2];

        public ReadHoldingRegisters(byte unit, ushort startAddress, ushort numRegisters, ushort[] values)
            : base(unit, READ_HOLDING_REGISTERS_CODE, READ_HOLDING_REGISTER_ERROR)
        {
            _startAddress = startAddress;
            _numRegisters = numRegisters;
            _values = values;
        }

        public override uint GetEncodedRequestLength(bool binary)
        {
            // PDU (1 + 2 + 2) = 5
            return 5;
        }

        public override void EncodeRequest(Stream stream, bool binary)
        {
            Encode(stream, _startAddress, _numRegisters);
        }

        public override void DecodeResponse(Stream stream, bool binary)
        {
            byte code = Encoder.ReadByte(stream);

            if (code == READ_HOLDING_REGISTER_ERROR)
            {
                // The device's exception byte is stored in ExceptionCode before the throw.
                this.ExceptionCode = Encoder.ReadByte(stream);
                throw new System.ApplicationException(string.Format(
                    Resources.StrDeviceOperationFailedWithErrorCode_0_
                    , this.ExceptionCode));
            }


            if (code != 0x03)
            {
                throw new ArgumentException("Invalid response function code.");
            }

            // The reply gives a byte count, and halving it gives registers: 4 bytes is 2
            // registers, and an odd count rounds down.
            ushort n = (ushort)(Encoder.ReadByte(stream) / 2);

            if (n != _numRegisters)
            {
                throw new InvalidOperationException("Invalid number of registers received.");
            }

            // values needs at least _numRegisters elements. It is filled from index 0 with
            // big-endian words, whatever the start address.
            for (ushort k = 0; k < n; k++)
            {
                ushort readValue = Encoder.ReadWord(stream, _buffer);
                _values[k] = readValue;
            }
        }

        private void Encode(Stream stream, ushort startAddress, ushort numRegisters)
        {
            Encoder.WriteByte(stream, 0x03);
            Encoder.WriteWord(stream, startAddress, _buffer);
            Encoder.WriteWord(stream, numRegisters, _buffer);
        }
    }
}
