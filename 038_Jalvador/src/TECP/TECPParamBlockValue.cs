using System;

namespace Jalvador.TECP
{
    /// <summary>
    /// One entry of a parameter block read back from the controller: the item's index in the
    /// block and its value.
    /// </summary>
    public class TECPParamBlockValue
    {
        public int m_Idx;
        public TECPResponseData m_Data;

        public TECPParamBlockValue(int z_Idx, TECPResponseData z_Data)
        {
            m_Idx = z_Idx;
            m_Data = z_Data;
        }
    }
}
