using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

namespace Jalvador.SharedLibrary.XSD
{
    [Serializable]
    [XmlType(Namespace = "belladex:global")]
    public class commentSection_t
    {
        [XmlElement("text")]
        public string text { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = "belladex:global")]
    [XmlRoot("global", Namespace = "belladex:global", IsNullable = false)]
    public class global_t
    {
        [XmlElement("types")]
        public types_t types { get; set; }

        [XmlElement("variables")]
        public variables_t variables { get; set; }

        [XmlElement("task_variables")]
        public task_variables_t[] task_variables { get; set; }

        public void StoreToXml(string file, XmlWriterSettings xmlWriteSettings)
        {
            // FileMode.Create makes a new file or truncates an existing one, so old content is
            // always replaced.
            using (FileStream fs = File.Open(file, FileMode.Create))
            {
                // The writer is disposed inside the stream's using block, so its buffered output
                // is flushed before the file is closed.
                using (XmlWriter xw = XmlWriter.Create(fs, xmlWriteSettings))
                {
                    ParameterRepository.SerializeToXMLWriter(xw, this, false);
                }
            }
        }
    }

    [Serializable]
    [XmlType(Namespace = "belladex:global")]
    public class types_t
    {
        /// <summary>
        /// For each entry in types, the itemsChoiceType_t at the same index tells the serializer
        /// which element name that entry maps to. Both arrays must stay the same length and in step
        /// when entries are added or removed.
        /// </summary>
        [XmlIgnore()]
        [System.Xml.Serialization.XmlElement("typesElementName")]
        public itemsChoiceType_t[] typesElementName;

        [XmlElement("type", typeof(type_t))]
        [XmlElement("comment", typeof(commentSection_t))]
        [XmlChoiceIdentifier("typesElementName")]
        public object[] types { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = "belladex:global")]
    public class variables_t
    {
        /// <summary>
        /// Parallel to variables: the entry at each index picks whether that object is written as a
        /// variable or a comment element.
        /// </summary>
        [XmlIgnore()]
        [System.Xml.Serialization.XmlElement("variablesElementName")]
        public itemsChoiceType_t[] variablesElementName;

        [XmlElement("variable", typeof(variable_t))]
        [XmlElement("comment", typeof(commentSection_t))]
        [XmlChoiceIdentifier("variablesElementName")]
        public object[] variables { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = "belladex:global")]
    public class task_variables_t
    {
        /// <summary>
        /// Parallel to task_variables, though only the variable element is offered as a choice
        /// there.
        /// </summary>
        [XmlIgnore()]
        [System.Xml.Serialization.XmlElement("taskVariablesElementName")]
        public itemsChoiceType_t[] taskVariablesElementName;

        [XmlElement("taskName")]
        public string taskName { get; set; }

        [XmlElement("variable", typeof(baseVariable_t))]
        [XmlChoiceIdentifier("taskVariablesElementName")]
        public object[] task_variables { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = "belladex:global")]
    public class type_t
    {
        /// <summary>
        /// The element name selects the subclass, for example a union element yields union_t.
        /// Definition is typed as the shared base, so callers must test the runtime type.
        /// </summary>
        [XmlElement("structure", typeof(structure_t))]
        [XmlElement("enumerated", typeof(enumerated_t))]
        [XmlElement("bitfield", typeof(bitField_t))]
        [XmlElement("union", typeof(union_t))]
        public baseType_t Definition { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = "belladex:global")]
    public class baseType_t
    {
        [XmlElement("name")]
        public string name { get; set; }

        [XmlElement("id")]
        public string id { get; set; }

        [XmlElement("comment")]
        public string comment { get; set; }
    }

    /// <summary>
    /// Shared by structure_t and union_t, whose members are written as a wrapped list of member
    /// elements.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = "belladex:global")]
    public class complexType_t : baseType_t
    {
        [XmlArrayItem("member")]
        public baseVariable_t[] members { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = "belladex:global")]
    public class structure_t : complexType_t
    {
    }

    [Serializable]
    [XmlType(Namespace = "belladex:global")]
    public class union_t : complexType_t
    {
    }

    [Serializable]
    [XmlType(Namespace = "belladex:global")]
    public class enumerated_t : baseType_t
    {
        [XmlArrayItem("value")]
        public enumValue_t[] values { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = "belladex:global")]
    public class baseMember_t
    {
        [XmlElement("name")]
        public string name { get; set; }

        [XmlElement("comment")]
        public string comment { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = "belladex:global")]
    public class enumValue_t : baseMember_t
    {
        [XmlElement("value")]
        public int value { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = "belladex:global")]
    public class bitField_t : baseType_t
    {
        [XmlElement("base")]
        public string @base { get; set; }

        [XmlArrayItem("bit")]
        public bit_t[] bits { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = "belladex:global")]
    public class bit_t : baseMember_t
    {
        [XmlElement("bit")]
        public int bit { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = "belladex:global")]
    public class baseVariable_t : baseMember_t
    {
        [XmlElement("type")]
        public string type { get; set; }

        [XmlElement("dimensions")]
        public string dimensions { get; set; }

        [XmlElement("initvalue")]
        public string initvalue { get; set; }

        [XmlElement("isreadonly")]
        public bool is_read_only { get; set; }

        [XmlElement("length")]
        public uint string_length { get; set; }

        [XmlElement("binding")]
        public string binding { get; set; }

        /// <summary>
        /// Serialized as its own element but stored as bit 0 of global_data_flags. If both retain
        /// and flags appear in the XML, whichever is read later decides bit 0.
        /// </summary>
        [XmlElement("retain")]
        public bool retain
        {
            get
            {
                return ((global_data_flags & 1u) != 0);
            }
            set
            {
                if (value)
                    global_data_flags |= 1u;
                else
                    global_data_flags &= ~1u;
            }
        }

        [XmlElement("flags")]
        public uint global_data_flags { get; set; }

        [XmlIgnore()]
        public apiaccess_t api_access
        {
            get
            {
                // Mask 6 selects bits 1 and 2, and shifting right by one yields 0 to 3. For
                // example, flags 5 gives 5 & 6 = 4, then 4 >> 1 = 2.
                uint mask = 6u;
                return (apiaccess_t)((global_data_flags & mask) >> 1);
            }
            set
            {
                uint mask = (uint)value;
                // Only values 0 to 3 fit the two bits; larger values throw before any flag is
                // touched.
                if (mask > 3)
                    throw new ArgumentOutOfRangeException("value", Properties.Localizable.StrEnumValueMustBeBetween0And3_);
                
                // The APIAccess bits are cleared first, so the OR below replaces the old level
                // instead of merging with it. For example, value 3 shifted left by one becomes 6
                // before masking.
                global_data_flags &= ~((uint)GlobalDataFlags.APIAccess); // zeroing relevant bits
                global_data_flags |= ((mask << 1) & (uint)GlobalDataFlags.APIAccess);

            }
        }

        [XmlIgnore()]
        public bool auto_genereted_binding
        {
            get
            {
                return ((global_data_flags & 8u) != 0);
            }
            set
            {
                if (value)
                    global_data_flags |= 8u;
                else
                    global_data_flags &= ~8u;
            }
        }
    }

    [Serializable]
    [XmlType(Namespace = "belladex:global")]
    public class variable_t : baseVariable_t
    {
        /// <summary>
        /// Offset and size exist only on variable_t; task variables are typed as baseVariable_t and
        /// so carry neither.
        /// </summary>
        [XmlElement("offset")]
        public int offset { get; set; }

        [XmlElement("size")]
        public int size { get; set; }
    }
}
