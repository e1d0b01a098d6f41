/*
 * Static helpers that build and split words and write Modbus values to streams, plus conversions
 * between .NET numbers and arrays of 16-bit registers. Words on a stream are big-endian, high byte
 * first. A value that spans several registers is laid out lowest word first. GetRegisterValues
 * splits a value with BitConverter and each ToXxx method rebuilds the same layout, so on a
 * little-endian platform the two are inverses.
 */
using System;
using System.IO;

namespace Jalvador.ModbusLib.Models.Core
{
    /// <summary>
    /// Byte stream serializer/deserailizer.
    /// </summary>
    public static class Encoder
    {
        public static ushort Word(byte highByte, byte lowByte)
        {
            // Example: Word(0x12, 0x34) is 0x1234.
            return (ushort)(((highByte << 8) & 0xFF00) | lowByte);
        }

        public static uint DWord(ushort highWord, ushort lowWord)
        {
            // Example: DWord(0x1234, 0x5678) is 0x12345678.
            return (uint)(((highWord << 16) & 0xFFFF0000) | lowWord);
        }

        public static ulong QWord(ushort firstHighWord, ushort firstLowWord, ushort secondHighWord, ushort secondLowWord)
        {
            uint dword0 = (uint)(((firstHighWord << 16) & 0xFFFF0000) | firstLowWord);
            uint dword1 = (uint)(((secondHighWord << 16) & 0xFFFF0000) | secondLowWord);

            // The first word pair becomes the upper 32 bits.
            return (ulong)((((ulong)dword0 << 32) & 0xFFFFFFFF00000000) | dword1);
        }

        public static byte LowByte(ushort value)
        {
            return (byte)(value & 0x00FF);
        }

        public static byte HighByte(ushort value)
        {
            return (byte)((value >> 8) & 0x00FF);
        }

        public static byte ReadByte(Stream stream)
        {
            // Stream.ReadByte returns -1 at end of stream, and the cast turns that into 0xFF in an
            // unchecked context.
            return (byte)stream.ReadByte();
        }

        public static void WriteByte(Stream stream, byte value)
        {
            stream.WriteByte(value);
        }

        /// <summary>
        /// Loops until 2 bytes arrive. Throws EndOfStreamException if the stream ends before
        /// that.
        /// </summary>
        public static ushort ReadWord(Stream stream, byte[] buffer)
        {
            int n = 0;

            while (n < 2)
            {
                int bytesRead = stream.Read(buffer, n, 2 - n);
                if (bytesRead == 0)
                    throw new EndOfStreamException();
                n += bytesRead;
            }

            // buffer must hold at least two bytes; the first byte received is the high byte.
            return Word(buffer[0], buffer[1]);
        }

        public static ushort HighWord(uint dword)
        {
            return (ushort)((dword >> 16) & 0xFFFF);
        }

        public static ushort LowWord(uint dword)
        {
            return (ushort)(dword & 0xFFFF);
        }

        public static void WriteWord(Stream stream, ushort value, byte[] buffer)
        {
            // The high byte goes first. buffer is scratch space of at least two bytes and is
            // overwritten.
            buffer[0] = HighByte(value);
            buffer[1] = LowByte(value);

            stream.Write(buffer, 0, 2);
        }

        /// <summary>
        /// The value goes into the low byte of the register, where ToUInt8 reads it. For
        /// example, 0x12 becomes 0x0012.
        /// </summary>
        public static ushort[] GetRegisterValues(byte value)
        {
            return new ushort[] { Word(0, BitConverter.GetBytes((short)value)[0]) };
        }

        public static ushort[] GetRegisterValues(sbyte value)
        {
            // Example: -1 becomes (short)-1, whose low byte is 0xFF, so the register is 0x00FF;
            // ToInt8 casts that back to -1.
            return new ushort[] { Word(0, BitConverter.GetBytes((short)value)[0]) };
        }

        public static ushort[] GetRegisterValues(short value)
        {
            byte[] bytes = BitConverter.GetBytes(value);

            return new ushort[] {
                Word(bytes[1], bytes[0])
            };
        }

        public static ushort[] GetRegisterValues(ushort value)
        {
            byte[] bytes = BitConverter.GetBytes(value);

            return new ushort[] {
                Word(bytes[1], bytes[0])
            };
        }

        public static ushort[] GetRegisterValues(int value)
        {
            byte[] bytes = BitConverter.GetBytes(value);

            // Example, on a little-endian platform: 0x12345678 gives { 0x5678, 0x1234 }.
            return new ushort[] {
                Word(bytes[1], bytes[0]),
                Word(bytes[3], bytes[2])
            };
        }

        public static ushort[] GetRegisterValues(uint value)
        {
            byte[] bytes = BitConverter.GetBytes(value);

            return new ushort[] {
                Word(bytes[1], bytes[0]),
                Word(bytes[3], bytes[2])
            };
        }

        public static ushort[] GetRegisterValues(long value)
        {
            byte[] bytes = BitConverter.GetBytes(value);

            // Example: 0x1122334455667788 gives { 0x7788, 0x5566, 0x3344, 0x1122 }.
            return new ushort[] {
                Word(bytes[1], bytes[0]),
                Word(bytes[3], bytes[2]),
                Word(bytes[5], bytes[4]),
                Word(bytes[7], bytes[6])
            };
        }

        public static ushort[] GetRegisterValues(ulong value)
        {
            byte[] bytes = BitConverter.GetBytes(value);

            return new ushort[] {
                Word(bytes[1], bytes[0]),
                Word(bytes[3], bytes[2]),
                Word(bytes[5], bytes[4]),
                Word(bytes[7], bytes[6])
            };
        }

        public static ushort[] GetRegisterValues(float value)
        {
            byte[] bytes = BitConverter.GetBytes(value);

            // Example: 1.0f has the bit pattern 0x3F800000 and gives { 0x0000, 0x3F80 }.
            return new ushort[] {
                Word(bytes[1], bytes[0]),
                Word(bytes[3], bytes[2])
            };
        }

        /// <summary>
        /// Reads the low byte, where GetRegisterValues(byte) places the value.
        /// </summary>
        public static byte ToUInt8(ushort[] registers, int offset)
        {
            return LowByte(registers[offset]);
        }

        public static sbyte ToInt8(ushort[] registers, int offset)
        {
            return (sbyte)LowByte(registers[offset]);
        }

        public static ushort ToUInt16(ushort[] registers, int offset)
        {
            return registers[offset];
        }

        public static short ToInt16(ushort[] registers, int offset)
        {
            // Reinterprets the bits, so 0xFFFF gives -1.
            return (short)registers[offset];
        }

        public static uint ToUInt32(ushort[] registers, int offset)
        {
            // Register offset+1 is the high word, matching GetRegisterValues(uint); offset+1 must
            // lie within the array.
            return Encoder.DWord(registers[offset + 1], registers[offset + 0]);
        }

        public static int ToInt32(ushort[] registers, int offset)
        {
            return (int)Encoder.DWord(registers[offset + 1], registers[offset + 0]);
        }

        public static ulong ToUInt64(ushort[] registers, int offset)
        {
            // The low 32 bits come from registers 0 and 1 and go into the low half of the result.
            // So ToUInt64 inverts GetRegisterValues(ulong).
            return Encoder.QWord(registers[offset + 3], registers[offset + 2], registers[offset + 1], registers[offset + 0]);
        }

        public static long ToInt64(ushort[] registers, int offset)
        {
            return (long)Encoder.QWord(registers[offset + 3], registers[offset + 2], registers[offset + 1], registers[offset + 0]);
        }

        public static float ToSingle(ushort[] registers, int offset)
        {
            // Rebuilds the 32-bit pattern and reinterprets it as a float, with no numeric
            // conversion.
            return BitConverter.ToSingle(BitConverter.GetBytes(DWord(registers[offset + 1], registers[offset + 0])), 0);
        }
    }
}
