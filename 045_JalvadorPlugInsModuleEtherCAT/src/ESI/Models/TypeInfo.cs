/*
 * Holds an immutable description of a data type: its name, bit size, base type, object kind and
 * member entries, each given once to the constructor.
 */
using System;
using System.Collections.Generic;
using static Jalvador.CommunicationsLibrary.ETHERCAT.CoE;

namespace Jalvador.PlugIns.ModuleEtherCAT.ESI.Models
{
    public class TypeInfo
    {
        public TypeInfo(string name, string bitSize, string baseType, ObjType type, IEnumerable<ObjectEntry> items)
        {
            Name = name;
            // The bitSize argument is stored under the name BitLen.
            BitLen = bitSize;
            BaseType = baseType;
            Type = type;
            Entries = items;
        }

        public ObjType Type { get; private set; }
        public string Name { get; private set; }
        public string BaseType { get; private set; }
        public string BitLen { get; private set; }
        public IEnumerable<ObjectEntry> Entries { get; private set; }
    }
}
