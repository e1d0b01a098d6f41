using System;

namespace Jalvador.TECP
{
    /// <summary>
    /// One running process, as 'LR' lists it.
    /// </summary>
    public class TECPProcData
    {
        public int m_Process;
        public string m_ProgramName;
        public int m_State;

        public TECPProcData(int z_Process, string z_ProgramName, int z_State)
        {
            m_Process = z_Process;
            m_ProgramName = z_ProgramName;
            m_State = z_State;
        }
    }
}
