/*
 * Loads and saves unified drive-parameter XML and answers version-support queries for modules. A
 * static constructor builds one XmlReaderSettings holding four embedded schemas. Every read reuses
 * those settings, so input is validated while it is deserialized. Writes are indented and go
 * through no schema settings. Support checks compare a module's version ranges with drive or
 * controller firmware, and the update types extend device data with a per-parameter action.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Xml;

namespace Jalvador.SharedLibrary.XSD
{
    public static class driveDataHelper
    {
        /// <summary>
        /// Shared reader settings, built once by the static constructor and reused by Read and
        /// ReadText, so every XML read through this class is checked against the same schema set.
        /// </summary>
        static XmlReaderSettings _xrs;

        static driveDataHelper()
        {
            _xrs = new XmlReaderSettings();
            ParameterRepository.PrepareXmlSettingsForSchemaValidation(_xrs, false);
            _xrs.DtdProcessing = DtdProcessing.Parse;
            // Schemas come from resources embedded in this assembly, and each stream is disposed
            // as soon as its schema has been added to the settings.
            using(Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("Jalvador.SharedLibrary.XMLData.RefSchemas.DiagramData.xsd"))
                ParameterRepository.AddSchemaToXmlSettings(_xrs, s);
            using(Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("Jalvador.SharedLibrary.XMLData.RefSchemas.Descriptions.xsd"))
                ParameterRepository.AddSchemaToXmlSettings(_xrs, s);
            using(Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("Jalvador.SharedLibrary.XMLData.DriveData.UnifiedDriveData.xsd"))
                ParameterRepository.AddSchemaToXmlSettings(_xrs, s);
            using(Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("Jalvador.SharedLibrary.XMLData.ControllerFirmware.controller_firmware.xsd"))
                ParameterRepository.AddSchemaToXmlSettings(_xrs, s);
        }

        public static void Read<T>(string fileName, out T driveData) where T : deviceData_t
        {
            ParameterRepository.DeserializeFromXMLFile<T>(fileName, _xrs, out driveData);
        }

        /// <summary>
        /// Parses XML held in memory with the same validating settings as Read, so a string and a
        /// file are validated alike.
        /// </summary>
        public static void ReadText<T>(string xmlText, out T driveData) where T : deviceData_t
        {
            ParameterRepository.DeserializeFromXMLReader<T>(XmlReader.Create(new StringReader(xmlText), _xrs), out driveData);
        }

        /// <summary>
        /// Output is indented but not validated, and XmlWriter.Create replaces any existing file at
        /// fileName.
        /// </summary>
        public static void Write<T>(string fileName, T driveData) where T : driveData_t
        {
            using(XmlWriter xw = XmlWriter.Create(fileName, new XmlWriterSettings { Indent = true }))
                ParameterRepository.SerializeToXMLWriter<T>(
                    xw,
                    driveData,
                    false);
        }

        /// <summary>
        /// A null module is unsupported, and a module with no Version array supports every
        /// firmware. Otherwise at least one range must hold, with Min inclusive and Max inclusive
        /// but checked only when MaxSpecified. Example: firmware 2.5 against Min 2.0, Max 3.0 gives
        /// true, while Min 3.0 alone gives false. An empty Version array gives false.
        /// </summary>
        public static bool IsModuleSupported(double driveFirmwareVersion, module_t module)
        {
            if(module == null)
                return false;

            if(module.Version == null)
                return true;

            return module.Version.Any(ver => driveFirmwareVersion >= (double)ver.Min && (!ver.MaxSpecified || driveFirmwareVersion <= (double)ver.Max));
        }

        /// <summary>
        /// Follows the same rules as IsModuleSupported, except that each ControllerVersion range is
        /// judged by FeaturesHelper.IsFeatureSupported against the controller's FirmwareVersion.
        /// </summary>
        public static bool IsModuleSupportedByController(IController controller, module_t module)
        {
            double controllerVersion = controller.FirmwareVersion;

            if(module == null)
                return false;

            if(module.ControllerVersion == null)
                return true;

            return module.ControllerVersion.Any(ver => FeaturesHelper.IsFeatureSupported(ver, controllerVersion));
        }

        /// <summary>
        /// Extension that returns the template value descriptor for the parameter's dataType. It
        /// returns null for a null parameter or for a type with no entry in the map. The returned
        /// object is a single static instance shared by every parameter, so changing it changes
        /// what all callers see.
        /// </summary>
        public static valueInfo_i GetDefaultValueInfo(this deviceParameter_t parameter)
        {
            if(parameter != null)
            {
                valueInfo_i valueInfo;

                if(parameter.TypeValueObjectMap.TryGetValue(parameter.dataType, out valueInfo))
                    return valueInfo;
            }

            return null;
        }
    }

    /// <summary>
    /// Root type for update files: the same device data plus a list of parameter updates, written
    /// as a wrapped array of parameterUpdate elements.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "belladex:driveparams:unified")]
    [System.Xml.Serialization.XmlRootAttribute("deviceDataUpdate", Namespace = "belladex:driveparams:unified", IsNullable = false)]
    public class deviceDataUpdate_t : deviceData_t
    {
        [System.Xml.Serialization.XmlArrayItemAttribute("parameterUpdate", IsNullable = false)]
        public deviceParameterUpdate_t[] parametersUpdate
        {
            get;
            set;
        }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "belladex:driveparams:unified")]
    public class deviceParameterUpdate_t : deviceParameter_t
    {
        /// <summary>
        /// A new update defaults to the UpdateDataBin action with no model.
        /// </summary>
        public deviceParameterUpdate_t()
        {
            action = actionList_t.UpdateDataBin;
            model = null;
        }

        /// <summary>
        /// MemberwiseClone gives a shallow copy, so objects and arrays such as Item, description
        /// and Dependencies stay shared with the original.
        /// </summary>
        public deviceParameterUpdate_t cloneUpdate()
        {
            var clone = (deviceParameterUpdate_t)this.MemberwiseClone();
            clone.action = action;
            clone.model = model;
            return clone;
        }

        public actionList_t action
        {
            get;
            set;
        }

        public string model
        {
            get;
            set;
        }
    }

}
