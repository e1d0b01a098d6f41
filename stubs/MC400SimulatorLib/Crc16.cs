// Stands in for the motion controller (a device): the CRC-16 (polynomial 0x8005, MSB first, augmented) and the
// 6-bit text encoding that the controller uses to check program transfers and to report program checksums.
using System;
using System.Text;

namespace MC400SimulatorLib
{
    internal sealed class Crc16
    {
        private static readonly ushort[] table = BuildTable(0x8005);
        private ushort crc;

        public static readonly Encoding Encoding = new UTF8Encoding(false);

        private static ushort[] BuildTable(ushort polynomial)
        {
            var t = new ushort[256];
            for (int i = 0; i < 256; i++)
            {
                ushort value = (ushort)(i << 8);
                for (int j = 0; j < 8; j++)
                    value = (ushort)((value << 1) ^ ((value & 0x8000) == 0 ? 0 : polynomial));
                t[i] = value;
            }
            return t;
        }

        public void Add(byte[] data, int offset, int count)
        {
            for (int i = 0; i < count; i++)
                crc = (ushort)(((crc << 8) | data[offset + i]) ^ table[(crc >> 8) & 0xFF]);
        }

        public void Add(byte[] data)
        {
            Add(data, 0, data.Length);
        }

        public void Add(string text)
        {
            Add(Encoding.GetBytes(text));
        }

        // The finished value: two zero bytes pushed through, the running value itself is kept.
        public ushort Value
        {
            get
            {
                ushort n = crc;
                n = (ushort)((n << 8) ^ table[(n >> 8) & 0xFF]);
                n = (ushort)((n << 8) ^ table[(n >> 8) & 0xFF]);
                return n;
            }
        }

        // Checksum of a stored text program: each line followed by the byte 0xAA.
        public static ushort OfLines(System.Collections.Generic.IList<string> lines)
        {
            if (lines.Count == 0)
                return 0;
            var c = new Crc16();
            foreach (var line in lines)
            {
                c.Add(line);
                c.Add(new byte[] { 0xAA });
            }
            return c.Value;
        }

        public static ushort OfBytes(byte[] data)
        {
            var c = new Crc16();
            c.Add(data);
            return c.Value;
        }

        // 6 bits per character from 0x20, least significant first; reversed for checksums.
        public static string Encode64(byte[] src, bool reverse)
        {
            var sb = new StringBuilder();
            int s = 0, accLength = 0, acc = 0;
            for (; s < src.Length || accLength > 0; accLength -= 6)
            {
                if (accLength < 6 && s < src.Length)
                {
                    acc |= src[s++] << accLength;
                    accLength += 8;
                }
                sb.Append((char)(0x20 + (acc & 0x3F)));
                acc >>= 6;
            }
            if (!reverse)
                return sb.ToString();
            var chars = sb.ToString().ToCharArray();
            Array.Reverse(chars);
            return new string(chars);
        }

        public static string EncodeChecksum(ushort value)
        {
            return Encode64(new[] { (byte)(value & 0xFF), (byte)(value >> 8) }, true);
        }

        // Undoes Encode64 (not reversed) for a block whose byte count is known.
        public static byte[] Decode64(string text, int offset, int byteCount)
        {
            var result = new byte[byteCount];
            int acc = 0, accLength = 0, index = offset;
            for (int i = 0; i < byteCount; i++)
            {
                while (accLength < 8 && index < text.Length)
                {
                    acc |= (text[index++] - 0x20) << accLength;
                    accLength += 6;
                }
                result[i] = (byte)(acc & 0xFF);
                acc >>= 8;
                accLength -= 8;
            }
            return result;
        }
    }
}
