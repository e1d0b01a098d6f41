using System;

namespace Jalvador.TECP
{
    /// <summary>
    /// One file of a directory listing, as 'FL'/'FM' list it.
    /// </summary>
    public class TECPFileData
    {
        public string m_Name;
        public int m_Size;
        public int m_Attributes;
        public int m_Date;
        public int m_Time;

        public TECPFileData(string z_Name, int z_Size, int z_Attributes, int z_Date, int z_Time)
        {
            m_Name = z_Name;
            m_Size = z_Size;
            m_Attributes = z_Attributes;
            m_Date = z_Date;
            m_Time = z_Time;
        }
    }
}
