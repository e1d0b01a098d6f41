/*
 * The Write Multiple Registers function. The request encodes code 0x10, the start address, the
 * count, a byte count and the register values. The reply must echo the same start address and
 * count, or decoding throws.
 */
using System;
using System.IO;
using Jalvador.ModbusLib.Properties;

namespace Jalvador.ModbusLib.Models.Core.Functions
{
    class WriteMultipleRegisters : Function
    {
        public const byte WRITE_MULTIPLE_REGISTERS_CODE = 0x10;
        /// <summary>
        /// 144 is 0x90, the function code with its high bit set, used for the exception reply.
        /// </summary>
        public const byte WRITE_MULTIPLE_REGISTER_ERROR = 144;

        ushort _startAddress;
        ushort _numRegisters;
        ushort[] _values;
        byte[] _buffer = new byte[2];

        public WriteMultipleRegisters(byte unit, ushort startAddress, ushort numRegisters, ushort[] values)
            : base(unit, WRITE_MULTIPLE_REGISTERS_CODE, WRITE_MULTIPLE_REGISTER_ERROR)
        {
            _startAddress = startAddress;
            _numRegisters = numRegisters;
            _values = values;
        }

        public override void EncodeRequest(Stream stream, bool binary)
        {
            Encode(stream, _startAddress, _numRegisters, _values);
        }

        public override uint GetEncodedRequestLength(bool binary)
        {
            // Code 1 + address 2 + count 2 + byte count 1 + two bytes per register; for example, 3
            // registers gives 12.
            return (ushort)(6 + (2 * _numRegisters));
        }

        public override void DecodeResponse(Stream stream, bool binary)
        {
            byte code = Encoder.ReadByte(stream);

            if (code == WRITE_MULTIPLE_REGISTER_ERROR)
            {
                // The device's exception byte is kept in ExceptionCode before throwing.
                this.ExceptionCode = Encoder.ReadByte(stream);
                throw new System.ApplicationException(string.Format(
                    Resources.StrDeviceOperationFailedWithErrorCode_0_
                    , this.ExceptionCode));
            }


            if (code != 0x10)
            {
                throw new ArgumentException("Invalid response function code.");
            }

            // The reply carries no values, only the echoed address and count, each compared with
            // what was sent.
            ushort startAddress = Encoder.ReadWord(stream, _buffer);

            if (startAddress != _startAddress)
            {
                throw new ArgumentException("Invalid start address received.");
            }

            ushort readNumRegisters = Encoder.ReadWord(stream, _buffer);

            if (readNumRegisters != _numRegisters)
            {
                throw new ArgumentException("Invalid number of registers received.");
            }
        }

        private void Encode(Stream stream, ushort startAddress, ushort numRegisters, ushort[] values)
        {
            Encoder.WriteByte(stream, 0x10);
            Encoder.WriteWord(stream, startAddress, _buffer);
            Encoder.WriteWord(stream, numRegisters, _buffer);
            // The byte count is cast to one byte, so past 127 registers it wraps: 200 registers
            // gives 400, which is sent as 144.
            Encoder.WriteByte(stream, (byte)(2 * numRegisters));

            // values needs at least numRegisters elements, and each one is written big-endian.
            for (ushort n = 0; n < numRegisters; n++)
            {
                Encoder.WriteWord(stream, values[n], _buffer);
            }
        }
    }
}
