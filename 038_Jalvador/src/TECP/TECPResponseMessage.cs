using System;
using System.Text;

namespace Jalvador.TECP
{
    /// <summary>
    /// A message read from the wire: the header's message id, two command letters, version and
    /// item count, then each item as a format code and its value.
    /// </summary>
    public class TECPResponseMessage
    {
        static readonly DateTime s_StartDate = new DateTime(1970, 1, 1);

        public int m_length;
        public int m_msgID;
        public string m_cmd;
        public byte m_version;
        public int m_numArgs;
        public TECPResponseData[] m_data = new TECPResponseData[0];

        /// <summary>
        /// Reads a 12-byte header and the payload that followed it.
        /// </summary>
        public void setFields(byte[] z_Header, byte[] z_Data)
        {
            TECPStream hdr = new TECPStream(z_Header, Constants.HEADER_SIZE);
            m_length = hdr.DecodeInt32();
            m_msgID = hdr.DecodeInt32();
            m_cmd = hdr.DecodeChar2();
            m_version = hdr.DecodeByte();
            m_numArgs = hdr.DecodeByte();

            int payload = m_length - 8;
            if (payload < 0 || payload > Constants.MAX_PAYLOAD || payload > z_Data.Length)
            {
                throw new InvalidOperationException("Packet length out of range");
            }
            TECPStream data = new TECPStream(z_Data, payload);
            m_data = new TECPResponseData[m_numArgs];
            for (int i = 0; i < m_numArgs; i++)
            {
                m_data[i] = DecodeItem(data);
            }
        }

        private static TECPResponseData DecodeItem(TECPStream z_Stream)
        {
            DataFormat format = (DataFormat)z_Stream.DecodeByte();
            switch (format)
            {
                case DataFormat.DF_INT32:
                    return new TECPResponseData(format, z_Stream.DecodeInt32());
                case DataFormat.DF_NUMBER:
                    return new TECPResponseData(format, z_Stream.DecodeNumber());
                case DataFormat.DF_STRLEN:
                    return new TECPResponseData(format, z_Stream.DecodeStrLen());
                case DataFormat.DF_WSTRLEN:
                    return new TECPResponseData(format, z_Stream.DecodeWStrLen());
                case DataFormat.DF_TRIOSTRING:
                    return new TECPResponseData(format, z_Stream.DecodeJalvadorString());
                case DataFormat.DF_RAW:
                    return new TECPResponseData(format, z_Stream.DecodeRaw());
                case DataFormat.DF_BOOL:
                    return new TECPResponseData(format, z_Stream.DecodeByte() != 0);
                case DataFormat.DF_TIME:
                    return new TECPResponseData(format, s_StartDate.AddSeconds(z_Stream.DecodeTime()));
                case DataFormat.DF_RANGE:
                    {
                        int from = z_Stream.DecodeInt32();
                        int to = z_Stream.DecodeInt32();
                        return new TECPResponseData(format, string.Format("{0}..{1}", from, to));
                    }
                case DataFormat.DF_LIST:
                    {
                        int count = z_Stream.DecodeInt32();
                        if (count < 0 || count > Constants.MAX_PAYLOAD)
                        {
                            throw new InvalidOperationException("List length out of range");
                        }
                        TECPResponseData item = new TECPResponseData(format, count);
                        item.m_ListItems = new TECPResponseData[1][];
                        item.m_ListItems[0] = new TECPResponseData[count];
                        for (int i = 0; i < count; i++)
                        {
                            item.m_ListItems[0][i] = DecodeItem(z_Stream);
                        }
                        return item;
                    }
                case DataFormat.DF_ARRAY:
                    {
                        int rows = z_Stream.DecodeInt32();
                        int columns = z_Stream.DecodeInt32();
                        if (rows < 0 || columns < 0 || (long)rows * columns > Constants.MAX_PAYLOAD)
                        {
                            throw new InvalidOperationException("Array size out of range");
                        }
                        TECPResponseData item = new TECPResponseData(format, string.Format("{0},{1}", rows, columns));
                        item.m_ListItems = new TECPResponseData[rows][];
                        for (int r = 0; r < rows; r++)
                        {
                            item.m_ListItems[r] = new TECPResponseData[columns];
                            for (int c = 0; c < columns; c++)
                            {
                                item.m_ListItems[r][c] = DecodeItem(z_Stream);
                            }
                        }
                        return item;
                    }
                default:
                    throw new InvalidOperationException(string.Format("Unknown data format {0}", (int)format));
            }
        }

        public void printData()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("Message {0} '{1}' ({2} items)", m_msgID, m_cmd, m_numArgs);
            foreach (TECPResponseData item in m_data)
            {
                if (item != null)
                {
                    sb.Append(' ').Append(item);
                }
            }
            Jalvador.HMI.Support.TelteRix.WriteLine(sb.ToString());
        }
    }
}
