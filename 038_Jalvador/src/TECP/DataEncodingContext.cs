using System;

namespace Jalvador.TECP
{
    /// <summary>
    /// Where the encoder stands in one level of items: it sends m_DataItem[m_Count] up to
    /// m_UpperBounds, and a nested list or array pushes a new context.
    /// </summary>
    internal class DataEncodingContext
    {
        public DataItem[] m_DataItem;
        public int m_Count;
        public int m_UpperBounds;

        public DataEncodingContext(DataItem[] z_Items)
            : this(z_Items, z_Items.Length)
        {
        }

        public DataEncodingContext(DataItem[] z_Items, int z_UpperBounds)
        {
            if (z_UpperBounds < 0 || z_UpperBounds > z_Items.Length)
            {
                throw new ArgumentOutOfRangeException("z_UpperBounds", "More list items than the list holds");
            }
            m_DataItem = z_Items;
            m_Count = 0;
            m_UpperBounds = z_UpperBounds;
        }
    }
}
