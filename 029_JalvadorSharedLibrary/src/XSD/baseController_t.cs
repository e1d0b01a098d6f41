/*
 * Describes a controller for XmlSerializer in the commonData namespace, with flags, identifiers
 * and nested configuration objects. Every member is paired with an XmlIgnore'd Specified property;
 * by XmlSerializer's convention a false flag leaves the member out when writing, and reading an
 * element sets its flag to true.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Jalvador.SharedLibrary.XSD {

    [Serializable]
    [XmlTypeAttribute(Namespace="belladex:controllers:commonData")]
    public class baseController_t {

        /// <summary>
        /// The constructor sets the booleans to the values named in their DefaultValue attributes,
        /// so an object created in code and one read from XML that omits those elements start out
        /// alike.
        /// </summary>
        public baseController_t() {
            this.HasFPGAVersion = false;
            this.HasRTC = false;
            this.IsMultiCore = false;
            // FPGAhasFlash is the one flag that defaults to true, matching its DefaultValue(true).
            this.FPGAhasFlash = true;
        }
        
        public string Name { get; set; }

        [XmlIgnore()]
        public bool NameSpecified { get; set; }

        public int ID { get; set; }

        [XmlIgnore()]
        public bool IDSpecified { get; set; }

        public int ProductNumber { get; set; }

        [XmlIgnore()]
        public bool ProductNumberSpecified { get; set; }

        /// <summary>
        /// DefaultValue lets XmlSerializer skip the element when the value equals the default, in
        /// addition to the Specified check.
        /// </summary>
        [DefaultValue(false)]
        public bool HasFPGAVersion { get; set; }

        [XmlIgnore()]
        public bool HasFPGAVersionSpecified { get; set; }

        [DefaultValue(false)]
        public bool SupportsFPGAProgramming { get; set; }

        [XmlIgnore()]
        public bool SupportsFPGAProgrammingSpecified { get; set; }

        [DefaultValue(true)]
        public bool FPGAhasFlash { get; set; }

        [XmlIgnore()]
        public bool FPGAhasFlashSpecified { get; set; }

        [DefaultValue(false)]
        public bool HasRTC { get; set; }

        [XmlIgnore()]
        public bool HasRTCSpecified { get; set; }

        /// <summary>
        /// Nested configuration objects start out null; an object's element is written only when
        /// its Specified flag is true.
        /// </summary>
        public fecInfo_t FEC { get; set; }

        [XmlIgnore()]
        public bool FECSpecified { get; set; }

        public axesConfig_t Axes { get; set; }

        [XmlIgnore()]
        public bool AxesSpecified { get; set; }

        public programsConfig_t Programs { get; set; }

        [XmlIgnore()]
        public bool ProgramsSpecified { get; set; }

        public commsbusConfig_t CommsBus { get; set; }

        [XmlIgnore()]
        public bool CommsBusSpecified { get; set; }

        public ioConfig_t IO { get; set; }

        [XmlIgnore()]
        public bool IOSpecified { get; set; }

        public memoryConfig_t Memory { get; set; }

        [XmlIgnore()]
        public bool MemorySpecified { get; set; }

        public softFeaturesConfig_t Features { get; set; }

        [XmlIgnore()]
        public bool FeaturesSpecified { get; set; }

        public systemSoftwareConfig_t SystemSoftware { get; set; }

        [XmlIgnore()]
        public bool SystemSoftwareSpecified { get; set; }

        public driveSupportConfig_t DriveSupport { get; set; }

        [XmlIgnore()]
        public bool DriveSupportSpecified { get; set; }

        public geometry_t Geometry { get; set; }

        [XmlIgnore()]
        public bool GeometrySpecified { get; set; }

        [DefaultValueAttribute(false)]
        public bool IsMultiCore { get; set; }

        [XmlIgnore()]
        public bool IsMultiCoreSpecified { get; set; }

        public robotConfig_t Robot { get; set; }

        [XmlIgnore()]
        public bool RobotSpecified { get; set; }
    }
}
