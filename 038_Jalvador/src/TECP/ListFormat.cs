using System;

namespace Jalvador.TECP
{
    /// <summary>
    /// One layout of a list parameter: a record of items repeated between a minimum and a maximum
    /// number of times (-1: no maximum). m_ListItems holds the records one after the other.
    /// </summary>
    public class ListFormat
    {
        public string m_Name;
        public int m_MinRecords;
        public int m_MaxRecords;
        public int m_ItemsPerRecord;
        public DataItem[] m_ListItems;
        /// <summary>Items per record when sent as an array.</summary>
        public int m_ArrayDim1;
        /// <summary>Records when sent as an array.</summary>
        public int m_ArrayDim2;

        public ListFormat(string z_Name, int z_MinRecords, int z_MaxRecords, DataItem[] z_Record)
        {
            m_Name = z_Name;
            m_MinRecords = z_MinRecords;
            m_MaxRecords = z_MaxRecords;
            m_ItemsPerRecord = z_Record.Length;
            int records = z_MaxRecords > 0 ? z_MaxRecords : Constants.DEFAULT_LIST_RECORDS;
            m_ListItems = new DataItem[records * m_ItemsPerRecord];
            for (int r = 0; r < records; r++)
            {
                for (int i = 0; i < m_ItemsPerRecord; i++)
                {
                    m_ListItems[r * m_ItemsPerRecord + i] = r == 0 ? z_Record[i] : new DataItem(z_Record[i]);
                }
            }
            m_ArrayDim1 = m_ItemsPerRecord;
            m_ArrayDim2 = records;
        }

        public ListFormat(ListFormat z_Other)
        {
            m_Name = z_Other.m_Name;
            m_MinRecords = z_Other.m_MinRecords;
            m_MaxRecords = z_Other.m_MaxRecords;
            m_ItemsPerRecord = z_Other.m_ItemsPerRecord;
            m_ArrayDim1 = z_Other.m_ArrayDim1;
            m_ArrayDim2 = z_Other.m_ArrayDim2;
            m_ListItems = new DataItem[z_Other.m_ListItems.Length];
            for (int i = 0; i < m_ListItems.Length; i++)
            {
                m_ListItems[i] = new DataItem(z_Other.m_ListItems[i]);
            }
        }
    }
}
