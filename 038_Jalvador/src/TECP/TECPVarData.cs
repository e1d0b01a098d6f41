using System;

namespace Jalvador.TECP
{
    /// <summary>
    /// One variable of a program, as 'LV' lists it: its name and data type.
    /// </summary>
    public class TECPVarData
    {
        public string m_Name;
        public int m_Type;

        public TECPVarData(string z_Name, int z_Type)
        {
            m_Name = z_Name;
            m_Type = z_Type;
        }
    }
}
