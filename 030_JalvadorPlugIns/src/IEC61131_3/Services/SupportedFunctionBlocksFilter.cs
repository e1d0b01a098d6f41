/*
 * Loads an IEC configuration XML, validated against two schemas embedded as resources, and answers
 * whether a controller supports a named function or profile. A feature entry matches when all of
 * its hardware feature bits are present in the controller's mask and the firmware version falls
 * within one of its version ranges. The Supports methods use the loaded configuration and return
 * false while none has been loaded.
 */
using System;
using System.IO;
using System.Linq;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.PlugIns.IEC61131_3.Services
{
    public class SupportedFunctionBlocksFilter
    {
        iec61131Config_t _iecConfig;

        public void Load(string xmlFile)
        {
            try
            {
                // Any exception thrown while opening, reading or deserializing the file is logged,
                // and _iecConfig keeps its previous value.
                using (FileStream stream = new FileStream(xmlFile, FileMode.Open, FileAccess.Read))
                {
                    var settings = new System.Xml.XmlReaderSettings();
                    using (Stream schema = typeof(iec61131Config_t).Assembly.GetManifestResourceStream("Jalvador.SharedLibrary.XMLData.IEC.IEC61131.xsd"))
                    {
                        // The settings are prepared for validation before the first schema is
                        // added.
                        ParameterRepository.PrepareXmlSettingsForSchemaValidation(settings);
                        ParameterRepository.AddSchemaToXmlSettings(settings, schema);
                    }
                    using (Stream schema = typeof(versionRange_t).Assembly.GetManifestResourceStream("Jalvador.SharedLibrary.XMLData.ControllerFirmware.controller_firmware.xsd"))
                        ParameterRepository.AddSchemaToXmlSettings(settings, schema);

                    iec61131Config_t settingObject;

                    ParameterRepository.DeserializeFromXMLStream<iec61131Config_t>(stream, settings, out settingObject);
                    _iecConfig = settingObject;
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }
        }

        public bool IsIECFunctionSupported(string functionName, double version, UInt64 hwdef_features, iec61131Config_t iecConfig)
        {
            double matchingVersion = version;
            // Only the out value is used: the returned bool is ignored, and matchingVersion as
            // assigned by the helper is what the ranges are compared against.
            FeaturesHelper.IsTestFirmwareBuild(version, out matchingVersion);
            iec61131Feature_t f = iecConfig.Functions.Function.FirstOrDefault<iec61131Feature_t>(item => string.Equals(item.Name, functionName, StringComparison.OrdinalIgnoreCase));
            if (f == null)
                return false;
            // Every required bit must be set. A requirement of 0b0110 passes with a controller
            // mask of 0b1110 and fails with 0b0100, and an entry that requires 0 always passes
            // this step.
            if ((f.HWDEF_FEATURES & hwdef_features) != f.HWDEF_FEATURES)
                return false;
            decimal v = (decimal)matchingVersion;
            // A range matches when Min compares at or below the version and Max, if specified, at
            // or above it. An entry with no ranges is never supported.
            return f.Version.Any(ver => FeaturesHelper.CompareFirmwareVersions((double)ver.Min, (double)v) <= 0 && (!ver.MaxSpecified || FeaturesHelper.CompareFirmwareVersions((double)ver.Max, (double)v) >= 0));
        }

        public bool IsIECProfileSupported(string profileName, double version, UInt64 hwdef_features, iec61131Config_t iecConfig)
        {
            double matchingVersion = version;
            FeaturesHelper.IsTestFirmwareBuild(version, out matchingVersion);
            // Profiles follow the same rules as functions, except that the name match uses
            // culture-aware, case-insensitive string.Compare.
            iec61131Feature_t f = iecConfig.Profiles.Profile.FirstOrDefault<iec61131Feature_t>(item => string.Compare(item.Name, profileName, true) == 0);
            if (f == null)
                return false;
            if ((f.HWDEF_FEATURES & hwdef_features) != f.HWDEF_FEATURES)
                return false;
            decimal v = (decimal)matchingVersion;
            return f.Version.Any(ver => FeaturesHelper.CompareFirmwareVersions((double)ver.Min, (double)v) <= 0 && (!ver.MaxSpecified || FeaturesHelper.CompareFirmwareVersions((double)ver.Max, (double)v) >= 0));
        }

        public bool SupportsIECFunction(IController controller, string functionName)
        {
            // A null controller or a missing configuration gives false without any further checks.
            return _iecConfig != null && controller != null && IsIECFunctionSupported(functionName, controller.FirmwareVersion, controller.HWDEF_FEATURES, _iecConfig);
        }

        public bool SupportsIECProfile(IController controller, string profileName)
        {
            return _iecConfig != null && controller != null && IsIECProfileSupported(profileName, controller.FirmwareVersion, controller.HWDEF_FEATURES, _iecConfig);
        }

    }
}
