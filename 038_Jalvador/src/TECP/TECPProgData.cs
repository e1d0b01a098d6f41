using System;

namespace Jalvador.TECP
{
    /// <summary>
    /// One program of the controller's directory, as 'LP' lists it.
    /// </summary>
    public class TECPProgData
    {
        public string m_Name;
        public TECPClient.ProgramType m_Type;
        public int m_SourceSize;
        public int m_CodeSize;
        public bool m_Compiled;
        public bool m_Running;

        public TECPProgData(string z_Name, TECPClient.ProgramType z_Type, int z_SourceSize, int z_CodeSize, bool z_Compiled, bool z_Running)
        {
            m_Name = z_Name;
            m_Type = z_Type;
            m_SourceSize = z_SourceSize;
            m_CodeSize = z_CodeSize;
            m_Compiled = z_Compiled;
            m_Running = z_Running;
        }
    }
}
