using System;
using System.Linq;
using System.Xml.Serialization;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    /// <summary>
    /// A device's CoE object details and the user's categories of objects, as a CoE info file or
    /// the project keeps them (CoEInfo.xsd).
    /// </summary>
    [Serializable]
    [XmlType(Namespace = "belladex:device:ethercat:coe_info")]
    [XmlRoot("CoEInfo", Namespace = "belladex:device:ethercat:coe_info", IsNullable = false)]
    public class CoEInfo_t
    {
        [XmlArrayItem("ObjectInfo", IsNullable = false)]
        public ObjectInfo_t[] ObjectInfos { get; set; }

        [XmlArrayItem("Category", IsNullable = false)]
        public Category_t[] Categories { get; set; }
    }

    /// <summary>
    /// The address of one CoE object entry: its index and sub-index. Two addresses are equal when
    /// both numbers are, so an address can key a dictionary; its text is "$index:subindex" in hex.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = "belladex:device:ethercat:coe_info")]
    public class Object_t : IEquatable<Object_t>
    {
        public Object_t()
        {
        }

        public Object_t(uint index, uint subIndex)
        {
            Index = index;
            SubIndex = subIndex;
        }

        [XmlAttribute]
        public uint Index { get; set; }

        [XmlAttribute]
        public uint SubIndex { get; set; }

        public bool Equals(Object_t other)
        {
            return !ReferenceEquals(other, null) && Index == other.Index && SubIndex == other.SubIndex;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Object_t);
        }

        public override int GetHashCode()
        {
            return (int)((Index << 8) ^ SubIndex);
        }

        public static bool operator ==(Object_t left, Object_t right)
        {
            return ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);
        }

        public static bool operator !=(Object_t left, Object_t right)
        {
            return !(left == right);
        }

        public override string ToString()
        {
            return string.Format("${0:X4}:{1:X2}", Index, SubIndex);
        }
    }

    /// <summary>
    /// The details of one object entry: its CO data type and access bits (both as numbers) and
    /// its name.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = "belladex:device:ethercat:coe_info")]
    public class ObjectInfo_t : Object_t
    {
        [XmlAttribute]
        public int DataType { get; set; }

        [XmlAttribute]
        public int Access { get; set; }

        [XmlIgnore]
        public bool AccessSpecified { get; set; }

        [XmlAttribute]
        public string Name { get; set; }
    }

    /// <summary>
    /// A named list of object entries. ControlMode ties the category to the drive mode it is for
    /// (0 for none); IsSelected marks the category shown.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = "belladex:device:ethercat:coe_info")]
    public class Category_t
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public bool IsSelected { get; set; }

        [XmlAttribute]
        public int ControlMode { get; set; }

        [XmlArrayItem("Object", IsNullable = false)]
        public Object_t[] Objects { get; set; }

        public Category_t Clone()
        {
            return new Category_t()
            {
                Name = Name,
                IsSelected = IsSelected,
                ControlMode = ControlMode,
                Objects = Objects == null ? null : Objects.Select(o => new Object_t(o.Index, o.SubIndex)).ToArray()
            };
        }
    }
}
