using System;

namespace Jalvador.TECP
{
    /// <summary>
    /// One item of a received message. m_Value holds an int, double, string, bool, byte[] or
    /// DateTime as the format says; a list holds its count there and its items in m_ListItems[0],
    /// an array holds "rows,columns" there and its rows in m_ListItems.
    /// </summary>
    public class TECPResponseData
    {
        public DataFormat m_DataFormat;
        public object m_Value;
        public TECPResponseData[][] m_ListItems;

        public TECPResponseData(DataFormat z_Format, object z_Value)
        {
            m_DataFormat = z_Format;
            m_Value = z_Value;
        }

        public override string ToString()
        {
            return string.Format("{0}={1}", m_DataFormat, m_Value);
        }
    }
}
