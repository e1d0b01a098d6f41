/*
 * Binds per-controller module lists from XML and looks up one module by controller ID and module
 * ID, with caching. The static constructor prepares validating reader settings once. On the first
 * request for a controller, GetModuleByType loads ControllerData\Modules\Modules_{cid}.xml under
 * the XML data folder and keeps the result in a dictionary shared by all callers; it then searches
 * that list for the module ID. A failed load or a missing module falls back to one shared
 * placeholder module whose ID is -1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace Jalvador.SharedLibrary.XSD
{
    [System.Serializable]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "belladex:controllers:moduleData")]
    [System.Xml.Serialization.XmlRootAttribute("Modules", Namespace = "belladex:controllers:moduleData", IsNullable = false)]
    public class Modules_t
    {
        [System.Xml.Serialization.XmlElementAttribute("Module")]
        public Modules_t.Module_t[] Module { get; set; }

        [System.Serializable]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "belladex:controllers:moduleData")]
        public class Module_t
        {
            /// <summary>
            /// SLM_ASICs and ControlsDrives start at the values named in their DefaultValue
            /// attributes, so if left unchanged they are not written when serialized.
            /// </summary>
            public Module_t()
            {
                this.SLM_ASICs = 0;
                this.ControlsDrives = false;
            }

            public int ID { get; set; }

            /// <summary>
            /// Each ...Specified flag follows the XmlSerializer pattern. It is set true when the
            /// matching element was read, and while it is false the matching value is neither
            /// written nor meaningful.
            /// </summary>
            [System.Xml.Serialization.XmlIgnoreAttribute()]
            public bool IDSpecified { get; set; }

            public int ProductNumber { get; set; }

            [System.Xml.Serialization.XmlIgnoreAttribute()]
            public bool ProductNumberSpecified { get; set; }

            public string Description { get; set; }

            [System.Xml.Serialization.XmlIgnoreAttribute()]
            public bool DescriptionSpecified { get; set; }

            public string ShortDescription { get; set; }

            [System.Xml.Serialization.XmlIgnoreAttribute()]
            public bool ShortDescriptionSpecified { get; set; }

            [System.Xml.Serialization.XmlElementAttribute("AnalogueInputs")]
            public Modules_t.Module_t.AnalogueInputs_t[] AnalogueInputs { get; set; }

            [System.Xml.Serialization.XmlIgnoreAttribute()]
            public bool AnalogueInputsSpecified { get; set; }

            public geometry_t Geometry { get; set; }

            [System.Xml.Serialization.XmlIgnoreAttribute()]
            public bool GeometrySpecified { get; set; }

            /// <summary>
            /// Serialized as a wrapper element that holds one ID element per axis type.
            /// </summary>
            [System.Xml.Serialization.XmlArrayItemAttribute("ID", IsNullable = false)]
            public int[] AxisTypes { get; set; }

            [System.Xml.Serialization.XmlIgnoreAttribute()]
            public bool AxisTypesSpecified { get; set; }

            [System.ComponentModel.DefaultValueAttribute(0)]
            public int SLM_ASICs { get; set; }

            [System.Xml.Serialization.XmlIgnoreAttribute()]
            public bool SLM_ASICsSpecified { get; set; }

            [System.ComponentModel.DefaultValueAttribute(false)]
            public bool ControlsDrives { get; set; }

            [System.Xml.Serialization.XmlIgnoreAttribute()]
            public bool ControlsDrivesSpecified { get; set; }

            [System.Serializable]
            [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "belladex:controllers:moduleData")]
            public class AnalogueInputs_t
            {
                public int Count { get; set; }

                [System.Xml.Serialization.XmlIgnoreAttribute()]
                public bool CountSpecified { get; set; }

                public analogueInput_t Type { get; set; }

                [System.Xml.Serialization.XmlIgnoreAttribute()]
                public bool TypeSpecified { get; set; }

                public analogueInputGroup_t Group { get; set; }

                [System.Xml.Serialization.XmlIgnoreAttribute()]
                public bool GroupSpecified { get; set; }
            }
        }
    }

    public static class moduleDataHelper
    {
        static XmlReaderSettings _xrs = null;
        /// <summary>
        /// One instance serves every failed lookup, so a caller that changes it changes what later
        /// callers receive.
        /// </summary>
        static Modules_t.Module_t _unknownModule = null;

        /// <summary>
        /// Keyed by controller ID. A null value records a controller whose file could not be
        /// loaded, so that load is not tried again.
        /// </summary>
        static Dictionary<int, Modules_t> _dictModules = null;

        static moduleDataHelper()
        {
            _xrs = new XmlReaderSettings();
            // ID -1 with the texts Unknown and ? lets callers show something for any module they
            // cannot resolve.
            _unknownModule = new Modules_t.Module_t() { ID = -1, Description = "Unknown", ShortDescription = "?" };
            _dictModules = new Dictionary<int, Modules_t>();

            ParameterRepository.PrepareXmlSettingsForSchemaValidation(_xrs, false);
            _xrs.DtdProcessing = System.Xml.DtdProcessing.Parse;
            System.Reflection.Assembly execAssembly = typeof(controllerStaticData_t).Assembly;
            using (var strSchemaRS = execAssembly.GetManifestResourceStream("Jalvador.SharedLibrary.XMLData.RefSchemas.DiagramData.xsd"))
            {
                ParameterRepository.AddSchemaToXmlSettings(_xrs, strSchemaRS);
            }
            using (var strSchemaRS = execAssembly.GetManifestResourceStream("Jalvador.SharedLibrary.XMLData.ControllerData.Common.ControllerDefsCommon.xsd"))
            {
                ParameterRepository.AddSchemaToXmlSettings(_xrs, strSchemaRS);
            }
            using (var strSchemaRS = execAssembly.GetManifestResourceStream("Jalvador.SharedLibrary.XMLData.ControllerData.Modules.ModuleData.xsd"))
            {
                ParameterRepository.AddSchemaToXmlSettings(_xrs, strSchemaRS);
            }
        }

        /// <summary>
        /// Returns the live cache itself, so entries that callers add or remove affect later
        /// lookups.
        /// </summary>
        public static Dictionary<int, Modules_t> DictModules => _dictModules;

        public static Modules_t.Module_t GetModuleByType(int cid, int mid)
        {
            Modules_t modulesCollection;

            // A cache hit skips file access entirely, including when the cached value is null.
            if (_dictModules.ContainsKey(cid))
            {
                modulesCollection = _dictModules[cid];
            }
            else
            {
                try
                {
                    // For example, cid 7 reads Modules_7.xml in ControllerData\Modules below
                    // FullXMLDataFolder. Any exception from the read is swallowed and cached as
                    // null.
                    ParameterRepository.DeserializeFromXMLFile<Modules_t>(Path.Combine(ParameterRepository.FullXMLDataFolder, $"ControllerData\\Modules\\Modules_{cid}.xml"), _xrs, out modulesCollection);
                }
                catch (Exception)
                {
                    modulesCollection = null;
                }
                _dictModules[cid] = modulesCollection;
            }

            // A null collection and a null Module array both lead to the placeholder. If IDs
            // repeat, the first module whose ID equals mid wins.
            Modules_t.Module_t[] modulesArray = modulesCollection == null ? null : modulesCollection.Module;
            Modules_t.Module_t module = modulesArray == null ? null : modulesArray.FirstOrDefault(m => m.ID == mid);

            if (module == null)
                module = _unknownModule;

            return module;
        }
    }
}
