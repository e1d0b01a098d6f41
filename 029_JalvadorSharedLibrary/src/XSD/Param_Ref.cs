/*
 * Describes a named, nestable tree of references to device parameters, read from XML that is
 * checked against an embedded schema. Each reference picks out a parameter by group, number and
 * index, and also carries order. Nodes hold references plus child nodes and expose themselves as
 * ICategory, so the tree can be walked by name and subcategory. AddNewEntry turns a set of
 * deviceParameter_t objects into a new top-level node at the end of the tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Jalvador.SharedLibrary.XSD
{
    [System.Serializable]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "belladex:deviceparams:tree")]
    public class deviceParamRef_t
    {
        /// <summary>
        /// The three explicit zeros equal the DefaultValue attributes, so XmlSerializer leaves
        /// group, order and index out when writing a freshly made reference.
        /// </summary>
        public deviceParamRef_t()
        {
            this.group = ((uint)(0));
            this.order = ((uint)(0));
            this.index = ((uint)(0));
        }

        [System.ComponentModel.DefaultValueAttribute(typeof(uint), "0")]
        public uint group { get; set; }

        [System.ComponentModel.DefaultValueAttribute(typeof(uint), "0")]
        public uint order { get; set; }

        /// <summary>
        /// number has no DefaultValue attribute, so XmlSerializer writes it even when it is 0.
        /// </summary>
        public uint number { get; set; }

        [System.ComponentModel.DefaultValueAttribute(typeof(uint), "0")]
        public uint index { get; set; }

        /// <summary>
        /// Hashes the same three fields that Equals compares. order is left out of both, so two
        /// references that differ only in order are equal and hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return group.GetHashCode() ^ number.GetHashCode() ^ index.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // The runtime types must match exactly, so an instance of a subclass never equals a
            // base instance, even when the fields agree.
            if ((obj == null) || !this.GetType().Equals(obj.GetType()))
            {
                return false;
            }
            else
            {
                deviceParamRef_t item = obj as deviceParamRef_t;
                return number == item.number && group == item.group && index == item.index;
            }
        }
    }

    [System.Serializable]
    [System.Xml.Serialization.XmlType(Namespace = "belladex:deviceparams:tree")]
    public class deviceParamTreeNode_t : ICategory
    {

        [System.Xml.Serialization.XmlArrayItem("param", IsNullable = false)]
        public deviceParamRef_t[] @params { get; set; }

        [System.Xml.Serialization.XmlArrayItem("entry", IsNullable = false)]
        public deviceParamTreeNode_t[] entries { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string name { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool isDefault { get; set; }

        string ICategory.Name => name;

        /// <summary>
        /// A leaf node whose entries is null reports null subcategories rather than an empty
        /// sequence.
        /// </summary>
        IEnumerable<ICategory> ICategory.SubCategories => entries;
    }

    [System.Serializable]
    [System.Xml.Serialization.XmlType(Namespace ="belladex:deviceparams:tree")]
    [System.Xml.Serialization.XmlRoot("deviceParamTree", Namespace = "belladex:deviceparams:tree", IsNullable = false)]
    public class deviceParamTree_t
    {
        [System.Xml.Serialization.XmlArrayItem("entry", IsNullable = false)]
        public deviceParamTreeNode_t[] entries { get; set; }

        /// <summary>
        /// ParameterRepository does the reading and the validation against the named embedded
        /// schema. The result comes back through the out parameter.
        /// </summary>
        public static void Read(string fileName, out deviceParamTree_t driveParamTree)
        {
            ParameterRepository.DeserializeFromXMLFile<deviceParamTree_t>(fileName, @"Jalvador.SharedLibrary.XMLData.RefSchemas.DeviceParamTree.xsd", out driveParamTree);
        }

        public void AddNewEntry(string entryName, IEnumerable<deviceParameter_t> driveParameters)
        {
            // The new node is marked default and has no child nodes. Each parameter adds one
            // reference, with its group, order, number and index copied over.
            deviceParamTreeNode_t paramSetItem = new deviceParamTreeNode_t
            {
                name = entryName,
                isDefault = true,
                entries = null,
                @params = (from dp in driveParameters
                           select new deviceParamRef_t
                           {
                               @group = dp.@group,
                               order = dp.order,
                               number = dp.number,
                               index = dp.index
                           }).ToArray()
            };

            // Appending grows the array by one. For example, three existing entries are copied
            // into a new array of four, and the new node goes at index 3. A null or empty array is
            // replaced by a one-element array.
            if (entries != null && entries.Length > 0)
            {
                deviceParamTreeNode_t[] aTemp = entries;
                int count = entries.Length;
                entries = new deviceParamTreeNode_t[count + 1];
                Array.Copy(aTemp, entries, count);
                entries[count] = paramSetItem;
            }
            else
            {
                entries = new deviceParamTreeNode_t[] { paramSetItem };
            }
        }
    }
}
