using System;
using System.Collections.Generic;

using Jalvador.HMI.Support;

#if (!__BINBLOCK__)
namespace Jalvador.TECP {
    /// <summary>
    /// A pull tags registry makes sure all sources are covered by communicators.
    /// </summary>
    internal class PollRegistry {
        public EventHandler CancelWait;
        private GlobalPollRegistry m_globalRegistry;        

        public int m_PollPeriod;
        public ushort m_myID;

        private int m_ChangeID;
        private bool m_prmblk_AIN_AOUT_supported;
        private bool m_prmblk_DV_supported;

        /// <summary>
        /// A descriptive name that can be used in a log.
        /// </summary>
        public string SpyName { get; set; }

        public PollRegistry( GlobalPollRegistry globalPollRegistry, ushort id )
        {
            if ( globalPollRegistry == null )
                throw new ArgumentNullException( "globalPollRegistry" );
            m_globalRegistry = globalPollRegistry;
            m_myID = id;
            var gw_ver_m = SharedEnvironment.Instance.Dynamic.TECPClient.ServerVersionMinor;
            var gw_ver_M = SharedEnvironment.Instance.Dynamic.TECPClient.ServerVersionMajor;
            m_prmblk_DV_supported = 
                m_prmblk_AIN_AOUT_supported = gw_ver_M > 0 || gw_ver_m > 5; // V1.06 +
        }

        public IEnumerable<PollEntry> Entries
        {
            get
            {
                return m_globalRegistry.EnumByList( m_myID );                
            }
        }

        public int ChangeID
        {
            get
            {
                return m_ChangeID;
            }
        }

        public int SetChanged() { return ++m_ChangeID; }

        /// <summary>
        /// As changes go always one step up, this value is changed, when a changed value is detected.
        /// </summary>
        /// <returns></returns>
        public int GetDifferentChanged() { return m_ChangeID - 1; }

        #region Object binding

        /// <summary>
        /// Gets a reference to a VR.
        /// If such a VR doesn't exist, it can be created on demand.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="createIfMissing"></param>
        /// <returns></returns>
        public PollEntry GetOrCreateVRSource( int index, bool createIfMissing )
        {
            var res = m_globalRegistry.GetOrCreateVR( index, createIfMissing );
            if ( res != null && res.AddUsage(m_myID) )
                m_ChangeID++;
            return res;
        }

        /// <summary>
        /// Gets a reference to a TABLE.
        /// If such a TABLE doesn't exist, it can be created on demand.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="createIfMissing"></param>
        /// <returns></returns>
        public PollEntry GetOrCreateTableSource( int index, bool createIfMissing )
        {
            var res = m_globalRegistry.GetOrCreateTable( index, createIfMissing );
            if ( res != null && res.AddUsage( m_myID ) )
                m_ChangeID++;
            return res;
        }

        /// <summary>
        /// Gets a reference to an axis parameter.
        /// If such parameter doesn't exist, it can be created on demand.
        /// </summary>
        /// <param name="parameter"></param>
        /// <param name="axis"></param>
        /// <param name="createIfMissing"></param>
        /// <returns></returns>
        public PollEntry GetOrCreateAxisParameterSource(string parameter, int axis, bool createIfMissing )
        {
            var res = m_globalRegistry.GetOrCreateAxisParameter( axis, parameter, createIfMissing );
            if ( res != null && res.AddUsage( m_myID ) )
                m_ChangeID++;
            return res;
        }

        /// <summary>
        /// Gets a reference to a program variable.
        /// If such variable doesn't exist, it can be created on demand.
        /// </summary>
        /// <param name="program"></param>
        /// <param name="varName"></param>
        /// <param name="process"></param>
        /// <param name="createIfMissing"></param>
        /// <returns></returns>
        public PollEntry GetOrCreateProgVariableSource( string program, string varName, int process, bool createIfMissing )
        {
            var res = m_globalRegistry.GetOrCreateProgramVariable(
                program, 
                varName, 
                process, 
                createIfMissing 
            );
            if ( res != null && res.AddUsage( m_myID ) )
                m_ChangeID++;
            return res;
        }

        /// <summary>
        /// Gets a reference to a system variable.
        /// If such a variable doesn't exist, it can be created on demand.
        /// </summary>
        /// <param name="varName"></param>
        /// <param name="index"></param>
        /// <param name="createIfMissing"></param>
        /// <returns></returns>
        public PollEntry GetOrCreateSysVariableSource(string varName, int index, bool createIfMissing)
        {
            ThrowIfNotSupported(ParamBlockType.PB_SYS, varName );
            var res = m_globalRegistry.GetOrCreateSystem( varName, index, createIfMissing );
            if ( res != null && res.AddUsage( m_myID ) )
                m_ChangeID++;
            return res;
        }

        public PollEntry GetOrCreateSource(ParamBlockType type, string program, string variable, int index, bool createIfMissing)
        {

            switch (type)
            {
                case ParamBlockType.PB_AXIS:
                    return GetOrCreateAxisParameterSource(variable, index, createIfMissing);
                case ParamBlockType.PB_PROG:
                    return GetOrCreateProgVariableSource(program, variable, index, createIfMissing );
                case ParamBlockType.PB_SYS:
                    return GetOrCreateSysVariableSource( variable, index, createIfMissing );
                case ParamBlockType.PB_TABLE:
                    return GetOrCreateTableSource( index, createIfMissing );
                case ParamBlockType.PB_VR:
                    return GetOrCreateVRSource( index, createIfMissing );
            }
            throw new ArgumentException(string.Format("Unknown ParamBlockType type: {0}", type));
        }

        #endregion

        public string[] GetDescriptions()
        {
            int count = 0;
            foreach ( var entry in Entries )
            {
                count++;
            }
            var res = new string[count];
            int i = 0;
            foreach ( var entry in Entries )
            {
                if ( i >= res.Length )
                    break;
                res[i++] = entry.DescriptionString;
            }
            return res;
        }

        internal void Clear()
        {
        }

        internal void Append( IEnumerable<Pollable> objects )
        {
            if ( objects != null )
            {
                foreach ( var obj in objects )
                {
                    if ( obj.m_PollData != null )
                    {
                        if ( obj.m_PollData.AddUsage( m_myID ) )
                            m_ChangeID++;
                    }
                }
                if ( CancelWait != null )
                    CancelWait( this, EventArgs.Empty );
            }
        }

        private void ThrowIfNotSupported(ParamBlockType type, string name)
        {
            if ( type == ParamBlockType.PB_SYS )
            {
                if ( name.StartsWith( "AIN(" ) || name.StartsWith( "AOUT(" ) )
                {
                    if ( !m_prmblk_AIN_AOUT_supported )
                        throw new TGDNotSupportedException( "The controller firmware does not support AIN and AOUT in bindings" );
                }
                if ( name.StartsWith( "DV_" ) )
                {
                    if (!m_prmblk_DV_supported)
                        throw new TGDNotSupportedException("The controller firmware does not support DV_ in bindings");
                }
            }
        }

    }
}
#endif
