/*
 * The Write Single Register function. The request encodes code 0x06, the address and the value.
 * The device must echo both back, and any mismatch throws.
 */
using System;
using System.IO;
using Jalvador.ModbusLib.Properties;

namespace Jalvador.ModbusLib.Models.Core.Functions
{
    class WriteSingleRegister : Function
    {
        public const byte WRITE_SINGLE_REGISTER_CODE = 0x06;
        /// <summary>
        /// 134 is 0x86, the function code with its high bit set, used for the exception reply.
        /// </summary>
        public const byte WRITE_SINGLE_REGISTER_ERROR = 134;

        ushort _startAddress;
        ushort _value;
        byte[] _buffer = new byte[2];

        public WriteSingleRegister(byte unit, ushort startAddress, ushort value)
            : base(unit, WRITE_SINGLE_REGISTER_CODE, WRITE_SINGLE_REGISTER_ERROR)
        {
            _startAddress = startAddress;
            _value = value;
        }

        public override void EncodeRequest(Stream stream, bool binary)
        {
            Encode(stream, _startAddress, _value);
        }

        public override uint GetEncodedRequestLength(bool binary)
        {
            // Code 1 + address 2 + value 2.
            return 5;
        }

        public override void DecodeResponse(Stream stream, bool binary)
        {
            byte code = Encoder.ReadByte(stream);

            if (code == WRITE_SINGLE_REGISTER_ERROR)
            {
                // The device's exception byte is kept in ExceptionCode before throwing.
                this.ExceptionCode = Encoder.ReadByte(stream);
                throw new System.ApplicationException(string.Format(
                    Resources.StrDeviceOperationFailedWithErrorCode_0_
                    , this.ExceptionCode));
            }


            if (code != 0x06)
            {
                throw new ArgumentException("Invalid function code received.");
            }

            ushort startAddress = Encoder.ReadWord(stream, _buffer);

            if (startAddress != _startAddress)
            {
                throw new ArgumentException("Invalid start address received.");
            }

            // An echoed value that differs from the one sent is treated as a rejection.
            if (_value != Encoder.ReadWord(stream, _buffer))
            {
                throw new ArgumentException("Value refused.");
            }
        }

        private void Encode(Stream stream, ushort startAddress, ushort value)
        {
            Encoder.WriteByte(stream, 0x06);
            Encoder.WriteWord(stream, startAddress, _buffer);
            Encoder.WriteWord(stream, value, _buffer);
        }
    }
}
