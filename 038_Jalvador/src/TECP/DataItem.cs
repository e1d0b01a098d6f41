using System;

namespace Jalvador.TECP
{
    /// <summary>
    /// One parameter of a command: either a value with the formats it may be sent in, or a list
    /// whose records follow one of several layouts (ListFormat).
    /// </summary>
    public class DataItem
    {
        public string m_Name;
        public DataFormat[] m_DataFormatOptions;
        public ListFormat[] m_ListFormatOptions;
        public int m_SelectedListFormatIdx;

        private DataFormat m_SelectedDataFormat;
        private string m_Value;

        public DataItem(string z_Name, DataFormat[] z_DataFormatOptions)
        {
            m_Name = z_Name;
            m_DataFormatOptions = z_DataFormatOptions ?? new DataFormat[0];
            m_SelectedDataFormat = m_DataFormatOptions.Length > 0 ? m_DataFormatOptions[0] : DataFormat.DF_UNDEFINED;
        }

        public DataItem(string z_Name, ListFormat[] z_ListFormatOptions)
        {
            m_Name = z_Name;
            m_DataFormatOptions = new DataFormat[] { DataFormat.DF_LIST };
            m_ListFormatOptions = z_ListFormatOptions;
            m_SelectedDataFormat = DataFormat.DF_LIST;
        }

        /// <summary>
        /// A deep copy, so that filling in a command never changes the template it came from.
        /// </summary>
        public DataItem(DataItem z_Other)
        {
            m_Name = z_Other.m_Name;
            m_DataFormatOptions = z_Other.m_DataFormatOptions;
            m_SelectedDataFormat = z_Other.m_SelectedDataFormat;
            m_SelectedListFormatIdx = z_Other.m_SelectedListFormatIdx;
            m_Value = z_Other.m_Value;
            if (z_Other.m_ListFormatOptions != null)
            {
                m_ListFormatOptions = new ListFormat[z_Other.m_ListFormatOptions.Length];
                for (int i = 0; i < m_ListFormatOptions.Length; i++)
                {
                    m_ListFormatOptions[i] = new ListFormat(z_Other.m_ListFormatOptions[i]);
                }
            }
        }

        /// <summary>
        /// The format the item is sent in. Only one of the item's own formats is taken; any other
        /// leaves the selection as it was.
        /// </summary>
        public DataFormat SelectedDataFormat
        {
            get { return m_SelectedDataFormat; }
            set
            {
                if (Array.IndexOf(m_DataFormatOptions, value) >= 0)
                {
                    m_SelectedDataFormat = value;
                }
            }
        }

        /// <summary>
        /// The value as text. A list whose count was never set counts one record of its selected
        /// layout.
        /// </summary>
        public string Value
        {
            get
            {
                if (m_Value == null && m_ListFormatOptions != null)
                {
                    return SelectedListItems.m_ItemsPerRecord.ToString();
                }
                return m_Value;
            }
            set { m_Value = value; }
        }

        public ListFormat SelectedListItems
        {
            get { return m_ListFormatOptions[m_SelectedListFormatIdx]; }
        }
    }
}
