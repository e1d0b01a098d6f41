using System;

#if ( !__BINBLOCK__ )
namespace Jalvador.TECP {
    /// <summary>
    /// Pull entry data.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{m_VarName}, {m_Index1}")]
    internal class PollEntry : IDisposable {
        public const int MaxUsers = 128;

        public ushort m_prmblkBuildID;
        ulong m_usage0;
        ulong m_usage1;

        public ParamBlockType m_Type;
        public string m_VarName;
        public string m_ProgName;
        public int m_Index1;
        volatile object m_Data;
        volatile int m_DataSessionID;

        /// <summary>
        /// Initializes a new entry.
        /// </summary>
        /// <param name="z_Type"></param>
        /// <param name="z_VarName"></param>
        /// <param name="z_ProgName"></param>
        /// <param name="z_Index1"></param>
        public PollEntry(ParamBlockType z_Type, string z_VarName, string z_ProgName, int z_Index1)
        {
            m_Type = z_Type;
            m_VarName = z_VarName;
            m_ProgName = z_ProgName;
            m_Index1 = z_Index1;
            m_prmblkBuildID = 0;
        }

        /// <summary>
        /// Sets a new value.
        /// </summary>
        /// <param name="data"></param>
        /// <returns>Returns a new session ID.</returns>
        internal int SetValue( object data )
        {
            m_Data = data;
            return ++m_DataSessionID; // session ID must be greater than zero
        }

        /// <summary>
        /// Gets the current value.
        /// </summary>
        /// <returns></returns>
        public object GetValue()
        {
            return m_Data;
        }

        /// <summary>
        /// Compares the current value to the given value.
        /// </summary>
        /// <param name="value"></param>
        public bool CompareValue(object value)
        {
            return Object.Equals(value, m_Data);
        }

        /// <summary>
        /// Returns a description of the object.
        /// </summary>
        public string DescriptionString
        {
            get
            {
                return string.Format(string.Format("PollEntry(m_Type:{0}, m_VarName:{1}, m_ProgName:{2}, m_Index1:{3}, ) = '{4}', session:{5}", m_Type, m_VarName, m_ProgName, m_Index1, m_Data, m_DataSessionID));
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            m_Data = null;
        }

        #endregion

        /// <summary>
        /// Session ID. This value MUST NOT be zero.
        /// </summary>
        public int SessionID
        {
            get
            {
                return m_DataSessionID;
            }
        }

        /// <summary>
        /// Set from GetOrCreateSource.
        /// </summary>
        /// <param name="id"></param>
        public bool AddUsage(ushort id)
        {
            ulong newUsage;
            if ( id < 65 )
            {
                newUsage = 1UL << ( id - 1 );
                if ( ( newUsage & m_usage0 ) != 0 )
                    return false;
                m_usage0 |= newUsage;
                return true;
            }
            else
            {
                // 65-128
                newUsage = 1UL << ( id - 65 );
                if ( ( newUsage & m_usage1 ) != 0 )
                    return false;
                m_usage1 |= newUsage;
                return true;
            }
        }

        public bool IsUsedBy( ushort id )
        {
            ulong usageBit;
            if ( id < 65 )
            {
                usageBit = 1UL << ( id - 1 );
                return ( usageBit & m_usage0 ) != 0;
            }
            else
            {
                usageBit = 1UL << ( id - 65 );
                return ( usageBit & m_usage1 ) != 0;
            }
        }

        /// <summary>
        /// Used internally by the prm blk simulator.
        /// </summary>
        /// <param name="bank"></param>
        /// <returns></returns>
        public ulong UsageMask(uint bank)
        {
            return bank == 0 ? m_usage0 : m_usage1;
        }

    }

}
#endif
