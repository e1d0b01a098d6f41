using System;
using System.IO;
using System.Text;

namespace Jalvador.TECP
{
    /// <summary>
    /// A growable byte buffer that writes and reads the TECP wire encodings, all little-endian:
    /// DF_INT32 4 bytes, DF_NUMBER an 8-byte double, DF_STRLEN an int32 length then the bytes,
    /// DF_WSTRLEN an int32 character count then UTF-16 characters, DF_TRIOSTRING the bytes then
    /// a zero byte, DF_RAW an int32 length then the bytes, DF_BOOL one byte, DF_TIME an int64 of
    /// seconds since 1970, and a command id as two ASCII letters.
    /// </summary>
    public class TECPStream
    {
        public byte[] m_Buffer;
        public int m_Index;
        /// <summary>
        /// Kept for callers that ask for none; TCP already checks the bytes, so nothing is added.
        /// </summary>
        public bool m_Checksum;

        static readonly Encoding s_Ascii = Encoding.GetEncoding(28591);

        public TECPStream(int z_Size)
            : this(z_Size, true)
        {
        }

        public TECPStream(int z_Size, bool z_Checksum)
        {
            m_Buffer = new byte[Math.Max(z_Size, 1)];
            m_Index = 0;
            m_Checksum = z_Checksum;
        }

        /// <summary>
        /// Reads back bytes that were received.
        /// </summary>
        public TECPStream(byte[] z_Data, int z_Length)
        {
            m_Buffer = new byte[Math.Max(z_Length, 1)];
            Array.Copy(z_Data, 0, m_Buffer, 0, z_Length);
            m_Length = z_Length;
            m_Index = 0;
        }

        private int m_Length = -1;

        /// <summary>
        /// Number of bytes available to read: the received length, or what has been written.
        /// </summary>
        public int Length
        {
            get { return m_Length >= 0 ? m_Length : m_Index; }
        }

        public bool EndOfData
        {
            get { return m_Index >= Length; }
        }

        private void Ensure(int z_Count)
        {
            if (m_Index + z_Count > m_Buffer.Length)
            {
                byte[] bigger = new byte[Math.Max(m_Buffer.Length * 2, m_Index + z_Count)];
                Array.Copy(m_Buffer, bigger, m_Index);
                m_Buffer = bigger;
            }
        }

        private void Need(int z_Count)
        {
            if (m_Index + z_Count > Length)
            {
                throw new EndOfStreamException("TECP data ends inside an item");
            }
        }

        #region Encoding

        public void EncodeByte(byte z_Value)
        {
            Ensure(1);
            m_Buffer[m_Index++] = z_Value;
        }

        public void EncodeInt32(int z_Value)
        {
            Ensure(4);
            m_Buffer[m_Index++] = (byte)z_Value;
            m_Buffer[m_Index++] = (byte)(z_Value >> 8);
            m_Buffer[m_Index++] = (byte)(z_Value >> 16);
            m_Buffer[m_Index++] = (byte)(z_Value >> 24);
        }

        public void EncodeTime(Int64 z_Seconds)
        {
            EncodeInt32((int)(z_Seconds & 0xFFFFFFFF));
            EncodeInt32((int)(z_Seconds >> 32));
        }

        public void EncodeNumber(double z_Value)
        {
            byte[] bytes = BitConverter.GetBytes(z_Value);
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }
            EncodeBytes(bytes, 0, bytes.Length);
        }

        public void EncodeChar2(string z_Id)
        {
            if (z_Id == null || z_Id.Length != 2)
            {
                throw new ArgumentException("A command id is two letters", "z_Id");
            }
            EncodeByte((byte)z_Id[0]);
            EncodeByte((byte)z_Id[1]);
        }

        public void EncodeStrLen(string z_Value)
        {
            byte[] bytes = s_Ascii.GetBytes(z_Value ?? string.Empty);
            EncodeInt32(bytes.Length);
            EncodeBytes(bytes, 0, bytes.Length);
        }

        public void EncodeWStrLen(string z_Value)
        {
            string value = z_Value ?? string.Empty;
            byte[] bytes = Encoding.Unicode.GetBytes(value);
            EncodeInt32(value.Length);
            EncodeBytes(bytes, 0, bytes.Length);
        }

        public void EncodeJalvadorString(string z_Value)
        {
            byte[] bytes = s_Ascii.GetBytes(z_Value ?? string.Empty);
            EncodeBytes(bytes, 0, bytes.Length);
            EncodeByte(0);
        }

        public void EncodeRaw(byte[] z_Data, int z_Offset, int z_Count)
        {
            EncodeInt32(z_Count);
            EncodeBytes(z_Data, z_Offset, z_Count);
        }

        /// <summary>
        /// Writes the next block of the file; true when the block reaches the end of the file.
        /// A missing stream writes an empty block and counts as the end.
        /// </summary>
        public bool EncodeRaw(Stream z_Source)
        {
            byte[] block = new byte[Constants.RAW_BLOCK_SIZE];
            int count = 0;
            if (z_Source != null)
            {
                int n;
                while (count < block.Length && (n = z_Source.Read(block, count, block.Length - count)) > 0)
                {
                    count += n;
                }
            }
            EncodeRaw(block, 0, count);
            return (z_Source == null) || (z_Source.Position >= z_Source.Length);
        }

        private void EncodeBytes(byte[] z_Data, int z_Offset, int z_Count)
        {
            Ensure(z_Count);
            Array.Copy(z_Data, z_Offset, m_Buffer, m_Index, z_Count);
            m_Index += z_Count;
        }

        #endregion

        #region Decoding

        public byte DecodeByte()
        {
            Need(1);
            return m_Buffer[m_Index++];
        }

        public int DecodeInt32()
        {
            Need(4);
            int value = m_Buffer[m_Index] | (m_Buffer[m_Index + 1] << 8) | (m_Buffer[m_Index + 2] << 16) | (m_Buffer[m_Index + 3] << 24);
            m_Index += 4;
            return value;
        }

        public Int64 DecodeTime()
        {
            uint low = (uint)DecodeInt32();
            int high = DecodeInt32();
            return ((Int64)high << 32) | low;
        }

        public double DecodeNumber()
        {
            Need(8);
            byte[] bytes = new byte[8];
            Array.Copy(m_Buffer, m_Index, bytes, 0, 8);
            m_Index += 8;
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }
            return BitConverter.ToDouble(bytes, 0);
        }

        public string DecodeChar2()
        {
            Need(2);
            string id = new string(new char[] { (char)m_Buffer[m_Index], (char)m_Buffer[m_Index + 1] });
            m_Index += 2;
            return id;
        }

        public string DecodeStrLen()
        {
            int len = DecodeInt32();
            if (len < 0)
            {
                throw new InvalidDataException("Negative string length");
            }
            Need(len);
            string value = s_Ascii.GetString(m_Buffer, m_Index, len);
            m_Index += len;
            return value;
        }

        public string DecodeWStrLen()
        {
            int len = DecodeInt32();
            if (len < 0)
            {
                throw new InvalidDataException("Negative string length");
            }
            Need(len * 2);
            string value = Encoding.Unicode.GetString(m_Buffer, m_Index, len * 2);
            m_Index += len * 2;
            return value;
        }

        public string DecodeJalvadorString()
        {
            int end = m_Index;
            while (end < Length && m_Buffer[end] != 0)
            {
                end++;
            }
            if (end >= Length)
            {
                throw new EndOfStreamException("String is not terminated");
            }
            string value = s_Ascii.GetString(m_Buffer, m_Index, end - m_Index);
            m_Index = end + 1;
            return value;
        }

        public byte[] DecodeRaw()
        {
            int len = DecodeInt32();
            if (len < 0)
            {
                throw new InvalidDataException("Negative block length");
            }
            Need(len);
            byte[] value = new byte[len];
            Array.Copy(m_Buffer, m_Index, value, 0, len);
            m_Index += len;
            return value;
        }

        #endregion
    }
}
