using System;
using System.Linq;
using System.Xml.Serialization;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    /// <summary>
    /// The EtherCAT device catalogue (VendorsAndProducts.xml): the vendors and, per vendor, the
    /// templates that give a device, drive, axis or encoder its pictures, outline and default CoE
    /// object details.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = "belladex:device:ethercat:vendors_and_products")]
    [XmlRoot("Vendors", Namespace = "belladex:device:ethercat:vendors_and_products", IsNullable = false)]
    public class Vendors_t
    {
        [XmlElement("Vendor")]
        public Vendor_t[] Vendors { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = "belladex:device:ethercat:vendors_and_products")]
    public class Vendor_t
    {
        [XmlAttribute]
        public uint ID { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlElement("Template")]
        public Template_t[] Templates { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = "belladex:device:ethercat:vendors_and_products")]
    public class Template_t
    {
        /// <summary>
        /// "DefaultDevice", "DefaultDrive", "DefaultAxis" and "DefaultEncoder" name a vendor's
        /// default templates.
        /// </summary>
        [XmlAttribute]
        public string ID { get; set; }

        [XmlAttribute]
        public TemplateOptions_e Options { get; set; }

        [XmlIgnore]
        public bool OptionsSpecified { get; set; }

        [XmlAttribute]
        public string SmallImagePath { get; set; }

        [XmlAttribute]
        public string BigImagePath { get; set; }

        /// <summary>
        /// The default CoE object details of the device, relative to the EtherCAT XML data folder.
        /// </summary>
        [XmlAttribute]
        public string CoEInfoPath { get; set; }

        public geometry_t Geometry { get; set; }

        /// <summary>
        /// The products the template is for; none makes it a template no product matches.
        /// </summary>
        [XmlElement("ProductID")]
        public uint[] ProductIDs { get; set; }

        public bool MatchesProduct(uint productID)
        {
            return ProductIDs != null && ProductIDs.Contains(productID);
        }
    }
}
