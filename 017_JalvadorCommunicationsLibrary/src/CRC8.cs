/*
 * Computes an 8-bit CRC most significant bit first: the register starts at 0xFF, each byte is
 * XORed into it and then shifted out bit by bit against the polynomial (default 0x07), with no
 * final XOR.
 */
using System.Security.Cryptography;

namespace Jalvador.CommunicationsLibrary
{
    public class CRC8
    {
        public const byte DefaultPolynomial = 0x07;

        public static byte CalcCRC(byte[] data, byte polynomial = 0x07)
        {
            return CalcCRC(data, 0, data.Length, polynomial);
        }

        public static byte CalcCRC(byte[] data, int offset, int count, byte polynomial = 0x07)
        {
            byte crc = 0xFF;
            int end = offset + count;

            for (int i = offset; i < end; i++)
            {
                crc ^= data[i];
                for (int j = 0; j < 8; j++)
                {
                    if ((crc & 0x80) != 0)
                    {
                        // When the top bit is set, the shift drops it and the polynomial is XORed
                        // in.
                        crc = (byte)(((crc << 1) ^ polynomial) & 0xFF);
                    }
                    else
                    {
                        crc <<= 1;
                    }
                }
            }
            return crc;
        }
    }
}
