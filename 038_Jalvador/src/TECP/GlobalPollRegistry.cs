using System;
using System.Text;
using System.Collections.Generic;

#if (!__BINBLOCK__)
namespace Jalvador.TECP {
    /// <summary>
    /// A pull tags registry makes sure all sources are covered by communicators.
    /// </summary>
    internal class GlobalPollRegistry {
        public delegate void ExecuteDelegate( IEnumerable<PollEntry> entries, string name, int id );

        List<PollEntry> m_VRBindings;
        List<PollEntry> m_TableBindings;
        List<List<PollEntry>> m_AxisBindings;
        List<PollEntry> m_SystemBindings;
        Dictionary<string, Dictionary<int, List<PollEntry>>> m_ProgVarBindings; // prog map: prog name -> process index -> list

        object m_VRBindingsLock = new object();
        object m_TableBindingsLock = new object();
        object m_AxisBindingsLock = new object();
        object m_SystemBindingsLock = new object();
        object m_ProgVarBindingsLock = new object();

        /// <summary>
        /// The currernt modification ID. When the value of this property changes, a communicator should reinit its poll bindings.
        /// </summary>
        public int ModificationID { get; private set; }

        /// <summary>
        /// Search a list by int keys.
        /// </summary>
        /// <param name="list"></param>
        /// <param name="index"></param>
        /// <param name="insertPos">A position in list where an item with the given key can be inserted while the list is still sorted.</param>
        /// <returns>Index of the item in the list or -1, if not found.</returns>
        public static int BinarySearchByIndex(List<PollEntry> list, int index, out int insertPos)
        {
            int first = 0;
            int last = list.Count - 1;
            int mid = 0;

            // Keep stepping until the value is found or the sublist size is just 1
            while (first < last)
            {
                mid = (first + last) / 2;
                int val = list[mid].m_Index1;
                if (val == index)
                {
                    insertPos = mid;
                    return mid;
                }
                if (val < index)
                {
                    // The value is bigger than the midpoint, so ignore the
                    // bottom half of the current sublist
                    first = mid + 1;
                }
                else
                {
                    // The value is smaller than the midpoint, so ignore the top half
                    // of the current sublist
                    last = mid - 1;
                }
            }
            if (first == last)
            {
                int val = list[first].m_Index1;
                if (val == index)
                {
                    insertPos = first;
                    return first;
                }
                insertPos = val < index ? first + 1 : first;
            }
            else
            {
                insertPos = mid;
            }
            return -1;
        }

        public static int BinarySearchByVarName(List<PollEntry> list, string name, out int insertPos)
        {
            int first = 0;
            int last = list.Count - 1;
            int mid = 0;

            // Keep stepping until the value is found or the sublist size is just 1
            while (first < last)
            {
                mid = (first + last) / 2;
                int r = String.Compare(list[mid].m_VarName, name, StringComparison.OrdinalIgnoreCase);
                if (r == 0)
                {
                    insertPos = mid;
                    return mid;
                }
                if (r < 0)
                {
                    // The value is bigger than the midpoint, so ignore the
                    // bottom half of the current sublist
                    first = mid + 1;
                }
                else
                {
                    // The value is smaller than the midpoint, so ignore the top half
                    // of the current sublist
                    last = mid - 1;
                }
            }
            if (first == last)
            {
                int r = String.Compare(list[first].m_VarName, name, StringComparison.OrdinalIgnoreCase);
                if (r == 0)
                {
                    insertPos = first;
                    return first;
                }
                insertPos = r < 0 ? first + 1 : first;
            }
            else
            {
                insertPos = mid;
            }
            return -1;
        }

        public static void SortByIndex(List<PollEntry> list)
        {
            list.Sort( ( PollEntry x, PollEntry y ) => ( x.m_Index1 == y.m_Index1 ? 0 : ( x.m_Index1 < y.m_Index1 ? -1 : 1 ) ) ); // sort by indexes
        }

        public static void SortByName(List<PollEntry> list)
        {
            list.Sort((PollEntry x, PollEntry y) => (String.Compare(x.m_VarName, y.m_VarName, StringComparison.OrdinalIgnoreCase))); // sort by real names
        }

        /// <summary>
        /// Gets a reference to an object in the registry.
        /// If a reference doesn't exist, it can be created on demand.        
        /// </summary>
        /// <param name="index"></param>
        /// <param name="pbt"></param>
        /// <param name="list"></param>
        /// <param name="listLock"></param>
        /// <param name="createIfMissing"></param>
        /// <param name="added"></param>
        /// <returns></returns>
        public static PollEntry GetOrCreateIndexedSource(int index, ParamBlockType pbt, ref List<PollEntry> list, object listLock, bool createIfMissing, out bool added)
        {
            lock (listLock)
            {
                if (list == null)
                {
                    if (createIfMissing)
                    {
                        list = new List<PollEntry>();
                    }
                    else
                    {
                        added = false;
                        return null;
                    }
                }
                int insertPos;
                int res = BinarySearchByIndex(list, index, out insertPos);
                if (res >= 0)
                {
                    added = false;
                    return list[res];
                }
                if (createIfMissing)
                {
                    var entry = new PollEntry(pbt, null, null, index);
                    list.Insert(insertPos, entry);
                    added = true;
                    return entry;
                }
            }
            added = false;
            return null;
        }

        /// <summary>
        /// Gets a reference to an object in the registry.
        /// If a reference doesn't exist, it can be created on demand.        
        /// </summary>
        /// <param name="name"></param>
        /// <param name="progName"></param>
        /// <param name="index"></param>
        /// <param name="pbt"></param>
        /// <param name="list"></param>
        /// <param name="listLock"></param>
        /// <param name="createIfMissing"></param>
        /// <param name="added"></param>
        /// <returns></returns>
        public static PollEntry GetOrCreateNamedSource(string name, string progName, int index, ParamBlockType pbt, ref List<PollEntry> list, object listLock, bool createIfMissing, out bool added)
        {
            lock (listLock)
            {
                if (list == null)
                {
                    if (createIfMissing)
                    {
                        list = new List<PollEntry>();
                    }
                    else
                    {
                        added = false;
                        return null;
                    }
                }
                int insertPos;
                int res = BinarySearchByVarName(list, name, out insertPos);
                if (res >= 0)
                {
                    added = false;
                    return list[res];
                }
                if (createIfMissing)
                {
                    var entry = new PollEntry(pbt, name, progName, index);
                    list.Insert(insertPos, entry);
                    added = true;
                    return entry;
                }
            }
            added = false;
            return null;
        }

        /// <summary>
        /// Gets a reference to a VR.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="createIfMissing"></param>
        /// <returns>Returns a reference to an entry or null, if it's missing and createIfMissing is false.</returns>
        public PollEntry GetOrCreateVR(int index, bool createIfMissing)
        {
            bool added;
            var res = GetOrCreateIndexedSource(
                index, 
                ParamBlockType.PB_VR, 
                ref m_VRBindings,
                m_VRBindingsLock, 
                createIfMissing,
                out added
            );
            if (added)
                ModificationID++;
            return res;
        }

        /// <summary>
        /// Gets a reference to a TABLE.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="createIfMissing"></param>
        /// <returns>Returns a reference to an entry or null, if it's missing and createIfMissing is false.</returns>
        public PollEntry GetOrCreateTable(int index, bool createIfMissing)
        {
            bool added;
            var res = GetOrCreateIndexedSource(index, 
                ParamBlockType.PB_TABLE, 
                ref m_TableBindings, 
                m_TableBindingsLock, 
                createIfMissing, out added
            );
            if (added)
                ModificationID++;
            return res;
        }

        /// <summary>
        /// Gets a reference to a system variable.
        /// </summary>
        /// <param name="varName"></param>
        /// <param name="index"></param>
        /// <param name="createIfMissing"></param>
        /// <returns>Returns a reference to an entry or null, if it's missing and createIfMissing is false.</returns>
        public PollEntry GetOrCreateSystem( string varName, int index, bool createIfMissing )
        {
            bool added;
            var res = GetOrCreateNamedSource(
                varName,
                null, // prog name
                index,
                ParamBlockType.PB_SYS,
               ref m_SystemBindings,
                m_SystemBindingsLock,
                createIfMissing,
                out added
            );
            if (added)
                ModificationID++;
            return res;
        }

        /// <summary>
        /// Gets a reference to an axis parameter.
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="parameter"></param>
        /// <param name="createIfMissing"></param>
        /// <returns>Returns a reference to an entry or null, if it's missing and createIfMissing is false.</returns>
        public PollEntry GetOrCreateAxisParameter(int axis, string parameter, bool createIfMissing)
        {
            lock (m_AxisBindingsLock)
            {
            if (m_AxisBindings == null)
            {
                if (createIfMissing)
                {
                    m_AxisBindings = new List<List<PollEntry>>(8);
                }
                else
                {
                    return null;
                }
            }
            if (axis + 1 > m_AxisBindings.Count)
            {
                for (int i = axis + 1 - m_AxisBindings.Count; i > 0; i--)
                {
                    m_AxisBindings.Add(null);
                }
            }
            var list = m_AxisBindings[axis];
            if (list == null && !createIfMissing)
            {
                return null;
            }
            bool added;
            var res = GetOrCreateNamedSource(
                parameter,
                null, // prog name
                axis,
                ParamBlockType.PB_AXIS,
                ref list,
                m_AxisBindingsLock,
                createIfMissing,
                out added
            );
            if (added)
                ModificationID++;
            m_AxisBindings[axis] = list;
            return res;
            }
        }

        /// <summary>
        /// Gets a reference to an program variable.
        /// </summary>
        /// <param name="program"></param>
        /// <param name="variable"></param>
        /// <param name="process"></param>
        /// <param name="createIfMissing"></param>
        /// <returns>Returns a reference to an entry or null, if it's missing and createIfMissing is false.</returns>
        public PollEntry GetOrCreateProgramVariable(string program, string variable, int process, bool createIfMissing)
        {
            Dictionary<int, List<PollEntry>> progByProcess;
            lock (m_ProgVarBindingsLock)
            {
                progByProcess = null;
                if (m_ProgVarBindings == null)
                {
                    if (createIfMissing)
                    {
                        m_ProgVarBindings = new Dictionary<string, Dictionary<int, List<PollEntry>>>();
                    }
                    else
                    {
                        return null;
                    }
                }
                if (m_ProgVarBindings.ContainsKey(program))
                {
                    progByProcess = m_ProgVarBindings[program];
                }
                if (progByProcess == null)
                {
                    progByProcess = new Dictionary<int, List<PollEntry>>();
                    m_ProgVarBindings[program] = progByProcess;
                }
                List<PollEntry> procList;
                var existing = progByProcess.TryGetValue( process, out procList );
                if (procList == null && !createIfMissing)
                {
                    return null;
                }
                bool added;
                var res = GetOrCreateNamedSource(variable,
                    program,
                    process,
                    ParamBlockType.PB_PROG,
                    ref procList,
                    m_ProgVarBindingsLock, 
                    createIfMissing, out added
                );
                if ( !existing )
                    progByProcess[process] = procList;
                if ( added )
                    ModificationID++;
                return res;
            }
        }


        /// <summary>
        /// Gets a reference to a variable.
        /// If such a variable doesn't exist, it can be created on demand.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="program"></param>
        /// <param name="variable"></param>
        /// <param name="index"></param>
        /// <param name="createIfMissing"></param>
        /// <returns>Returns a reference to an entry or null, if it's missing and createIfMissing is false.</returns>        
        public PollEntry GetOrCreate(ParamBlockType type, string program, string variable, int index, bool createIfMissing)
        {

            switch ( type )
            {
                case ParamBlockType.PB_AXIS:
                    return GetOrCreateAxisParameter( index, variable, createIfMissing );
                case ParamBlockType.PB_PROG:
                    return GetOrCreateProgramVariable( program, variable, index /*prog index*/, createIfMissing );
                case ParamBlockType.PB_SYS:
                    return GetOrCreateSystem( variable, index, createIfMissing );
                case ParamBlockType.PB_TABLE:
                    return GetOrCreateTable( index, createIfMissing );
                case ParamBlockType.PB_VR:
                    return GetOrCreateVR( index, createIfMissing );
            }
            return null;
        }

        /// <summary>
        /// Enums items with matching users.
        /// </summary>
        public IEnumerable<PollEntry> EnumByList( ushort listID )
        {
            var anyID = listID == 0;
            lock ( m_VRBindingsLock )
            {
                if ( m_VRBindings != null )
                {
                    foreach ( var entry in m_VRBindings )
                    {
                        if ( anyID || entry.IsUsedBy( listID ) )
                        {
                            yield return entry;
                        }
                    }
                }
            }
            lock ( m_TableBindingsLock )
            {
                if ( m_TableBindings != null )
                {
                    foreach ( var entry in m_TableBindings )
                    {
                        if ( anyID || entry.IsUsedBy( listID ) )
                        {
                            yield return entry;
                        }
                    }
                }
            }
            lock ( m_AxisBindingsLock )
            {
                if ( m_AxisBindings != null )
                {
                    for ( int i = 0; i < m_AxisBindings.Count; i++ )
                    {
                        if ( m_AxisBindings[i] != null )
                        {
                            foreach ( var entry in m_AxisBindings[i] )
                            {
                                if ( anyID || entry.IsUsedBy( listID ) )
                                {
                                    yield return entry;
                                }
                            }
                        }
                    }
                }
            }
            lock ( m_SystemBindingsLock )
            {
                if ( m_SystemBindings != null )
                {
                    foreach ( var entry in m_SystemBindings )
                    {
                        if ( anyID || entry.IsUsedBy( listID ) )
                        {
                            yield return entry;
                        }
                    }
                }
            }
            lock ( m_ProgVarBindingsLock )
            {
                if ( m_ProgVarBindings != null )
                {
                    foreach ( var prog in m_ProgVarBindings )
                    {
                        var pl = prog.Value;
                        foreach ( var proc in pl )
                        {
                            var procl = proc.Value;
                            if ( procl != null )
                            {
                                foreach ( var entry in procl )
                                {
                                    if ( anyID || entry.IsUsedBy( listID ) )
                                    {
                                        yield return entry;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes all references to objects.
        /// </summary>
        public void Clear()
        {
            lock ( m_VRBindingsLock )
            {
                if ( m_VRBindings != null )
                {
                    m_VRBindings.Clear();
                    m_VRBindings = null;
                }
            }
            lock ( m_TableBindingsLock )
            {
                if ( m_TableBindings != null )
                {
                    m_TableBindings.Clear();
                    m_TableBindings = null;
                }
            }
            lock ( m_AxisBindingsLock )
            {
                if ( m_AxisBindings != null )
                {
                    m_AxisBindings.Clear();
                    m_AxisBindings = null;
                }
            }
            lock ( m_SystemBindingsLock )
            {
                if ( m_SystemBindings != null )
                {
                    m_SystemBindings.Clear();
                    m_SystemBindings = null;
                }
            }
            lock ( m_ProgVarBindingsLock )
            {
                if ( m_ProgVarBindings != null )
                {
                    m_ProgVarBindings.Clear();
                    m_ProgVarBindings = null;
                }
            }

            ModificationID = -1;

        }

        /// <summary>
        /// Dump all registered items and their values.
        /// </summary>
        /// <returns>Dump text</returns>
        public string Dump()
        {
            StringBuilder text = new StringBuilder( 1024 );
            lock ( m_VRBindingsLock )
            {
                if ( m_VRBindings != null )
                {
                    if ( text.Length > 0 )
                        text.AppendLine();
                    text.AppendLine( "*** VR ***" );
                    foreach ( var entry in m_VRBindings )
                    {
                        text.AppendFormat( "VR[ {0} ] = {1}", entry.m_Index1, entry.GetValue() == null ? "<no value>" : entry.GetValue() );
                        text.AppendLine();
                    }
                }
            }
            lock ( m_TableBindingsLock )
            {
                if ( m_TableBindings != null )
                {
                    if ( text.Length > 0 )
                        text.AppendLine();
                    text.AppendLine( "*** TABLE ***" );
                    foreach ( var entry in m_TableBindings )
                    {
                        text.AppendFormat( "TABLE[ {0} ] = {1}", entry.m_Index1, entry.GetValue() == null ? "<no value>" : entry.GetValue() );
                        text.AppendLine();
                    }
                }
            }
            lock ( m_AxisBindingsLock )
            {
                if ( m_AxisBindings != null )
                {
                    if ( text.Length > 0 )
                        text.AppendLine();
                    text.AppendLine( "*** AXIS parameters ***" );
                    for ( int i = 0; i < m_AxisBindings.Count; i++ )
                    {
                        if ( m_AxisBindings[i] != null )
                        {
                            foreach ( var entry in m_AxisBindings[i] )
                            {
                                text.AppendFormat( "AXIS({0}) {1} = {2} ", i, entry.m_VarName, entry.GetValue() == null ? "<no value>" : entry.GetValue() );
                                text.AppendLine();
                            }
                        }
                    }
                }
            }
            lock ( m_SystemBindingsLock )
            {
                if ( m_SystemBindings != null )
                {
                    if ( text.Length > 0 )
                        text.AppendLine();
                    text.AppendLine( "*** System ***" );
                    foreach ( var entry in m_SystemBindings )
                    {
                        text.AppendFormat( "{0} = {1}", entry.m_VarName, entry.GetValue() == null ? "<no value>" : entry.GetValue() );
                        text.AppendLine();
                    }
                }
            }
            lock ( m_ProgVarBindingsLock )
            {
                if ( m_ProgVarBindings != null )
                {
                    if ( text.Length > 0 )
                        text.AppendLine();
                    text.AppendLine( "*** Program variables ***" );
                    foreach ( var prog in m_ProgVarBindings )
                    {
                        foreach ( var proc in prog.Value )
                        {
                            foreach ( var entry in proc.Value )
                            {
                                text.AppendFormat( "{0}({1}) {2} = {3}", prog.Key, proc.Key, entry.m_VarName, entry.GetValue() == null ? "<no value>" : entry.GetValue() );
                                text.AppendLine();
                            }
                        }
                    }
                }
            }
            return text.ToString();
        }

        internal List<PollEntry> GetAllItems()
        {
            lock ( m_VRBindingsLock )
            lock ( m_TableBindingsLock )
            lock ( m_AxisBindingsLock )
            lock ( m_SystemBindingsLock )
            lock ( m_ProgVarBindingsLock )
            {
            int capacity = 0;
            if ( m_VRBindings != null )
                capacity += m_VRBindings.Count;
            if ( m_TableBindings != null )
                capacity += m_TableBindings.Count;
            if ( m_AxisBindings != null )
            {
                foreach ( var entry in m_AxisBindings )
                {
                    if ( entry != null )
                        capacity += entry.Count;
                }
            }
            if ( m_SystemBindings != null )
                capacity += m_SystemBindings.Count;
            if ( m_ProgVarBindings != null )
            {
                foreach ( var prog in m_ProgVarBindings.Values )
                {
                    foreach ( var list in prog.Values )
                    {
                        capacity += list.Count;
                    }
                }
            }
            var all = new List<PollEntry>( capacity );
            if ( m_VRBindings != null )
                all.AddRange( m_VRBindings );
            if ( m_TableBindings != null )
                all.AddRange( m_TableBindings );
            if ( m_AxisBindings != null )
            {
                foreach (var item in m_AxisBindings)
                {
                    if ( item != null )
                    {
                        all.AddRange( item );
                    }
                }
            }
            if ( m_SystemBindings != null )
                all.AddRange( m_SystemBindings );
            if (m_ProgVarBindings != null)
            {
                foreach ( var item in m_ProgVarBindings.Values )
                {
                    foreach (var item2 in item.Values)
                    {
                        all.AddRange( item2 );
                    }
                }
            }
            return all;
            }
        }

    }
}
#endif
