using System;

namespace Jalvador.TECP
{
    /// <summary>
    /// A TECP command: its two-letter id, version and the layout of its parameters. The client
    /// keeps one template per command and sends copies of it.
    /// </summary>
    public class Command
    {
        public string m_Description;
        public string m_CmdId;
        public byte m_Version;
        public int m_NumDataItems;
        public DataItem[] m_DataItem;

        public Command(string z_Description, string z_CmdId, int z_NumDataItems, DataFormat[] z_Formats, string[] z_Names)
        {
            m_Description = z_Description;
            m_CmdId = z_CmdId;
            m_NumDataItems = z_NumDataItems;
            m_DataItem = new DataItem[z_Formats.Length];
            for (int i = 0; i < z_Formats.Length; i++)
            {
                m_DataItem[i] = new DataItem(i < z_Names.Length ? z_Names[i] : null, new DataFormat[] { z_Formats[i] });
            }
        }

        public Command(string z_Description, string z_CmdId, int z_NumDataItems, DataItem[] z_Items, string[] z_Names)
        {
            m_Description = z_Description;
            m_CmdId = z_CmdId;
            m_NumDataItems = z_NumDataItems;
            m_DataItem = new DataItem[z_Items.Length];
            for (int i = 0; i < z_Items.Length; i++)
            {
                m_DataItem[i] = new DataItem(z_Items[i]);
                if (i < z_Names.Length && z_Names[i] != null)
                {
                    m_DataItem[i].m_Name = z_Names[i];
                }
            }
        }

        public Command(Command z_Template)
        {
            m_Description = z_Template.m_Description;
            m_CmdId = z_Template.m_CmdId;
            m_Version = z_Template.m_Version;
            m_NumDataItems = z_Template.m_NumDataItems;
            m_DataItem = new DataItem[z_Template.m_DataItem.Length];
            for (int i = 0; i < m_DataItem.Length; i++)
            {
                m_DataItem[i] = new DataItem(z_Template.m_DataItem[i]);
            }
        }
    }
}
