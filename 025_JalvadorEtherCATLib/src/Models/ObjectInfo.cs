/*
 * Plain immutable holders for object dictionary data. ObjectEntry stores one object's address,
 * name, data type, bit length and access modes. ObjectInfo adds a list of sub-entries for
 * composite objects. TypeInfo describes a data type with its base type, bit size and member
 * entries. All values are kept as given strings, and only the access modes are typed.
 */
using System.Collections.Generic;
using static Jalvador.CommunicationsLibrary.ETHERCAT.CoE;


namespace Jalvador.EtherCATLib.Models
{
    public class ObjectEntry
    {
        public string Address { get; private set; }

        public string Name { get; private set; }

        public string DataType { get; private set; }

        public TypeInfo TypeInfo { get; private set; }

        public string BitLen { get; private set; }

        public ObjectAccessMode Access { get; private set; }

        public ObjectAccessMode PdoAccess { get; private set; }

        public ObjectEntry(string name, string address, string dataType, string bitLength, ObjectAccessMode access, ObjectAccessMode pdoAccess, TypeInfo typeInfo)
        {
            Name = name;
            Address = address;
            DataType = dataType;
            BitLen = bitLength;
            Access = access;
            PdoAccess = pdoAccess;
            TypeInfo = typeInfo;
        }
    }

    public class ObjectInfo : ObjectEntry
    {
        /// <summary>
        /// Both access modes are set to All, and no entries are given, so Entries stays null.
        /// </summary>
        public ObjectInfo(string name, string address, string dataType, string bitLength, TypeInfo typeInfo) :
            base(name, address, dataType, bitLength, ObjectAccessMode.All, ObjectAccessMode.All, typeInfo)
        { }

        /// <summary>
        /// Access, PDO access and type info are optional and default to All, All and null.
        /// </summary>
        public ObjectInfo(string name, string address, string dataType, string bitLength, IEnumerable<ObjectEntry> entries, ObjectAccessMode access = ObjectAccessMode.All, ObjectAccessMode pdoAccess = ObjectAccessMode.All, TypeInfo typeInfo = null) :
            base(name, address, dataType, bitLength, access, pdoAccess, typeInfo)
        {
            Entries = entries;
        }

        public IEnumerable<ObjectEntry> Entries { get; private set; }
    }

    /// <summary>
    /// Data type description. Its Entries list the members of composite types and may be null when
    /// none are given.
    /// </summary>
    public class TypeInfo
    {
        public ObjType Type { get; private set; }

        public string Name { get; private set; }

        public string BaseType { get; private set; }

        public string BitLen { get; private set; }

        public IEnumerable<ObjectEntry> Entries { get; private set; }

        public TypeInfo(string name, string bitSize, string baseType, ObjType type, IEnumerable<ObjectEntry> items)
        {
            Name = name;
            BitLen = bitSize;
            BaseType = baseType;
            Type = type;
            Entries = items;
        }
    }
}
