/*
 * Reads and writes drive data update documents through ParameterRepository, validating input
 * against embedded schemas. It also answers whether a module's version ranges cover a given drive
 * or controller firmware version. A static constructor builds one shared XmlReaderSettings with
 * five embedded schemas. Read and ReadText both deserialize through those settings, while Write
 * uses fresh indented writer settings. The extension GetDefaultValueInfo looks up a parameter's
 * value info by its data type.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using Jalvador.SharedLibrary;

namespace Jalvador.SharedLibrary.XSD
{
    public static class driveDataUpdateHelper
    {
        // static reader settings for this namespace
        static XmlReaderSettings _xrs;
        /// <summary>
        /// Runs once before the class is first used, so every later Read and ReadText shares the
        /// schema set loaded here.
        /// </summary>
        static driveDataUpdateHelper()
        {
            _xrs = new XmlReaderSettings();
            ParameterRepository.PrepareXmlSettingsForSchemaValidation(_xrs, false);
            _xrs.DtdProcessing = DtdProcessing.Parse;
            // A null resolver means DTDs are parsed but no external entities or files are fetched
            // while reading.
            _xrs.XmlResolver = null;
            using (var xsds = Assembly.GetExecutingAssembly().GetManifestResourceStream("Jalvador.SharedLibrary.XMLData.RefSchemas.DiagramData.xsd")) // dependent
            {
                ParameterRepository.AddSchemaToXmlSettings(_xrs, xsds);
            }
            using (var xsds = Assembly.GetExecutingAssembly().GetManifestResourceStream("Jalvador.SharedLibrary.XMLData.RefSchemas.Descriptions.xsd")) // dependent
            {
                ParameterRepository.AddSchemaToXmlSettings(_xrs, xsds);
            }
            using (var xsds = Assembly.GetExecutingAssembly().GetManifestResourceStream("Jalvador.SharedLibrary.XMLData.DriveData.UnifiedDriveData.xsd")) // dependent
            {
                ParameterRepository.AddSchemaToXmlSettings(_xrs, xsds);
            }
            using (var xsds = Assembly.GetExecutingAssembly().GetManifestResourceStream("Jalvador.SharedLibrary.XMLData.ControllerFirmware.controller_firmware.xsd")) // dependent
            {
                ParameterRepository.AddSchemaToXmlSettings(_xrs, xsds);
            }
            using (var xsds = Assembly.GetExecutingAssembly().GetManifestResourceStream("Jalvador.SharedLibrary.XMLData.DriveData.UnifiedDriveDataUpdate.xsd")) // dependent
            {
                ParameterRepository.AddSchemaToXmlSettings(_xrs, xsds);
            }
        }

        public static void Read<T>(string fileName, out T driveData)
            where T : deviceDataUpdate_t
        {
            ParameterRepository.DeserializeFromXMLFile(fileName, _xrs, out driveData);
        }

        public static void ReadText<T>(string xmlText, out T driveData)
            where T : deviceDataUpdate_t
        {
            // The text is wrapped in a StringReader so in-memory XML passes through the same
            // validating settings as a file does.
            var sr = new StringReader(xmlText);
            ParameterRepository.DeserializeFromXMLReader(XmlReader.Create(sr, _xrs), out driveData);
        }

        public static void Write<T>(string fileName, T driveData)
            where T : deviceDataUpdate_t
        {
            // Writer settings are built on each call and only indentation is set, which affects
            // layout but not content.
            var _xws = new XmlWriterSettings();
            _xws.Indent = true;
            using (var xw = XmlWriter.Create(fileName, _xws))
            {
                ParameterRepository.SerializeToXMLWriter(xw, driveData, false);
            }
        }

        /// <summary>
        /// Check if module is supported
        /// </summary>
        /// <param name="driveFirmwareVersion">Firmware version (taken from drive)</param>
        /// <returns>true if module is supported</returns>
        public static bool IsModuleSupported(double driveFirmwareVersion, module_t module)
        {
            if (module == null)
            {
                return false;
            }

            //If it doesn't contain any versin info, it means it's supported
            if (module.Version == null)
            {
                return true;
            }

            // A module is supported when any range matches: firmware must be at least Min and,
            // only when MaxSpecified, at most Max. For example, ranges 1.0–2.0 and 3.0 with no max
            // accept 1.5 and 4.2 but reject 2.5. An empty Version array gives false, unlike a null
            // one.
            return module.Version.Any(ver => driveFirmwareVersion >= (double)ver.Min && (!ver.MaxSpecified || driveFirmwareVersion <= (double)ver.Max));
        }


        /// <summary>
        /// Check if the module is supported by controller firmware
        /// </summary>
        /// <param name="controller">Controller</param>
        /// <param name="module">module tag eg. SERIAL_1_INFO</param>
        /// <returns>true if module is supported</returns>
        public static bool IsModuleSupportedByController(IController controller, module_t module)
        {
            // The version is read before the module check, so controller must be non-null even
            // when module is null.
            double controllerVersion = controller.FirmwareVersion;

            if (module == null)
            {
                return false;
            }

            //If it doesn't contain any versin info, it means it's supported
            if (module.ControllerVersion == null)
            {
                return true;
            }

            // Each range is judged by FeaturesHelper.IsFeatureSupported against the controller
            // version; an empty ControllerVersion array gives false.
            return module.ControllerVersion.Any(ver => FeaturesHelper.IsFeatureSupported(ver, controllerVersion));
        }


        public static valueInfo_i GetDefaultValueInfo(this deviceParameterUpdate_t parameter)
        {
            valueInfo_i defaultValueInfo;
            // Returns null both for a null parameter and for a dataType that has no entry in
            // TypeValueObjectMap; TypeValueObjectMap itself must not be null.
            if (parameter != null && parameter.TypeValueObjectMap.TryGetValue(parameter.dataType, out defaultValueInfo))
            {
                return defaultValueInfo;
            }

            return null;
        }


    }
}
