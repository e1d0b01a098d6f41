/*
 * Immutable descriptions of dictionary objects: ObjectEntry holds a name, address, data type and
 * bit length as text, each set once in the constructor, and ObjectInfo adds an optional sequence
 * of sub-entries.
 */
using System;
using System.Collections.Generic;
using static Jalvador.CommunicationsLibrary.ETHERCAT.CoE;

namespace Jalvador.PlugIns.ModuleEtherCAT.ESI.Models
{
    public class ObjectEntry
    {
        public ObjectEntry(string name, string address, string dataType, string bitLength)
        {
            Name = name;
            Address = address;
            DataType = dataType;
            BitLen = bitLength;
        }
        
        public String Address { get; private set; }
        public String Name { get; private set; }
        public String DataType { get; private set; }
        public string BitLen { get; private set; }
    }

    public class ObjectInfo : ObjectEntry
    {
        /// <summary>
        /// Entries stays null with this constructor.
        /// </summary>
        public ObjectInfo(string name, string address, string dataType, string bitLength) : base(name, address, dataType, bitLength)
        { }

        public ObjectInfo(string name, string address, string dataType, string bitLength, IEnumerable<ObjectEntry> entries) : base(name, address, dataType, bitLength)
        {
            Entries = entries;
        }

        /// <summary>
        /// This is null when the object was built without entries, and the sequence is stored
        /// exactly as it was passed.
        /// </summary>
        public IEnumerable<ObjectEntry> Entries { get; private set; }
    }
}
