/*
 * Binds a module description in the unified drive-parameter namespace. It covers identity
 * attributes, nested child modules, the allowed and default control modes, PDO mapping addresses
 * and size limits, and the firmware and controller version ranges the module applies to.
 */
using System;
using System.Xml.Serialization;

namespace Jalvador.SharedLibrary.XSD
{
    [System.Serializable]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "belladex:driveparams:unified")]
    [System.Xml.Serialization.XmlRootAttribute("module", Namespace = "belladex:driveparams:unified", IsNullable = false)]
    public class module_t
    {
        /// <summary>
        /// Constructor values are what a module keeps when the XML leaves an element out. The
        /// DefaultValue attributes below only decide which values the serializer skips when
        /// writing, and several of them differ from these. For example, maxRxPdoObjects starts at 5
        /// but has a DefaultValue of -1, and defaultControlMode starts as POSITION but has a
        /// DefaultValue of null.
        /// </summary>
        public module_t()
        {
            this.isMandatory = true;
            this.defaultIsUsed = true;
            this.defaultControlMode = "POSITION";
            // A new module lists the three modes POSITION, SPEED and TORQUE, with POSITION as the
            // default mode.
            this.controlModeValues = new string[] {
                        "POSITION",
                        "SPEED",
                        "TORQUE"};
            this.rxPdoMapping = "0x1600";
            this.txPdoMapping = "0x1A00";
            this.maxRxPdoObjects = 5;
            this.maxTxPdoLength = 20;
            this.maxRxPdoLength = -1;
            this.maxTxPdoObjects = -1;
            this.autoDetectPdo = true;
            this.ModuleType = moduleType_t.Generic;
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(((string)(null)))]
        public string id { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(((string)(null)))]
        public string displayName { get; set; }

        /// <summary>
        /// Child modules appear as repeated Module elements directly inside this one, with no
        /// wrapper element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Module")]
        public module_t[] modules { get; set; }

        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool isVirtual { get; set; }

        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool isMandatory { get; set; }

        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool defaultIsUsed { get; set; }

        [System.ComponentModel.DefaultValueAttribute(((string)(null)))]
        public string defaultControlMode { get; set; }

        /// <summary>
        /// A wrapped list of controlMode items. IsNullable lets a null entry be written as an
        /// element marked nil.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItemAttribute("controlMode", IsNullable = true)]
        public string[] controlModeValues { get; set; }

        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool autoDetectPdo { get; set; }

        [System.ComponentModel.DefaultValueAttribute(((string)(null)))]
        public string rxPdoMapping { get; set; }

        [System.ComponentModel.DefaultValueAttribute(((string)(null)))]
        public string txPdoMapping { get; set; }

        [System.ComponentModel.DefaultValueAttribute(-1)]
        public int maxRxPdoObjects { get; set; }

        [System.ComponentModel.DefaultValueAttribute(-1)]
        public int maxRxPdoLength { get; set; }

        [System.ComponentModel.DefaultValueAttribute(-1)]
        public int maxTxPdoObjects { get; set; }

        [System.ComponentModel.DefaultValueAttribute(-1)]
        public int maxTxPdoLength { get; set; }

        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool absoluteAddressing { get; set; }

        /// <summary>
        /// Version and ControllerVersion are repeated elements of versionRange_t. Each one is a
        /// Min/Max range with optional product IDs.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Version")]
        public versionRange_t[] Version { get; set; }


        [System.Xml.Serialization.XmlElementAttribute("ControllerVersion")]
        public versionRange_t[] ControllerVersion { get; set; }

        /// <summary>
        /// Written as an attribute, and omitted when it is Generic.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(moduleType_t.Generic)]
        public moduleType_t ModuleType { get; set; }
    }
}
