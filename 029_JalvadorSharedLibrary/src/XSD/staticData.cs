/*
 * Answers whether a controller firmware version supports a named feature. A static constructor
 * loads the feature list once from an embedded XML resource, validated against its embedded
 * schema, and indexes it by name. Each version range has a min, an optional max and optional
 * product IDs. Comparisons go through CompareFirmwareVersions, which maps test builds (99 and
 * above) back to conventional numbers and ranks a test build above an equal conventional one.
 * Product lookups reduce the ID modulo 1000, and 0 means any product.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace Jalvador.SharedLibrary.XSD
{
    [System.Serializable]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace="belladex:firmware:features")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="belladex:firmware:features", IsNullable=false)]
    public class Features {
        
        /// <summary>
        /// Each Feature element directly under the root becomes one entry, with no wrapper element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Feature")]
        public feature_t[] Feature {
            get;
            set;
        }
    }
    
    [System.Serializable]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="belladex:firmware:features")]
    public class feature_t {
        
        public string Description {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Version")]
        public versionRange_t[] Version {
            get;
            set;
        }
        
        /// <summary>
        /// Serialized as an attribute of XML type Name. It is also the dictionary key, so names
        /// must be unique.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="Name")]
        public string Name {
            get;
            set;
        }
    }
    
    [System.Serializable]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="belladex:firmware:features")]
    public class versionRange_t {
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Min {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Max {
            get;
            set;
        }
        
        /// <summary>
        /// Max counts only when MaxSpecified is true. XmlSerializer sets the flag when the Max
        /// attribute is present and writes Max only when the flag is set.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MaxSpecified {
            get;
            set;
        }
        
        /// <summary>
        /// Text form of ProductIds for the XML attribute. The setter splits on commas and drops
        /// items that do not parse, so "1,x,3" gives [1, 3], and the getter joins that back as
        /// "1,3". Null or empty text gives null ProductIds, which writes no attribute.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ProductId {
            get
            {
                if (ProductIds != null)
                    return string.Join(",", ProductIds.Select(pid => pid.ToString()));
                return null;
            }
            set
            {
                int pid = 0;
                ProductIds = string.IsNullOrEmpty(value) ? null : (from spid in value.Split(',') where int.TryParse(spid, out pid) select pid).ToArray();
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int[] ProductIds { get; set; }
    }

    public static class FeaturesHelper
    {
        static Dictionary<string, feature_t> _features = null;
        /// <summary>
        /// Firmware numbers at or above 99.0 count as test builds, and subtracting 97.0 gives their
        /// conventional number.
        /// </summary>
        const double TEST_FIRMWARE_BUILD_MIN_VERSION = 99.0;
        const double CONVENTIONAL_BUILD_VERSION_CORRECTION = 97.0;
        /// <summary>
        /// Digits kept after the decimal point when converting: 10 for general comparisons, and 4
        /// for the dev-version re-check in CompareFirmwareVersions.
        /// </summary>
        public const int NUM_FRACTIONAL_DIGITS = 10;
        public const int NUM_FRACTIONAL_DIGITS_DEV_VERSION = 4;

        static FeaturesHelper()
        {
            System.Reflection.Assembly execAssembly = typeof(FeaturesHelper).Assembly;
            using (var controllerFirmware = execAssembly.GetManifestResourceStream("Jalvador.SharedLibrary.XMLData.ControllerFirmware.controller_firmware.xml"))
            {
                XmlReaderSettings xrs = new XmlReaderSettings();
                Features modules;
                using (var strSchemaIS = execAssembly.GetManifestResourceStream("Jalvador.SharedLibrary.XMLData.ControllerFirmware.controller_firmware.xsd"))
                {
                    ParameterRepository.PrepareXmlSettingsForSchemaValidation(xrs, false);
                    ParameterRepository.AddSchemaToXmlSettings(xrs, strSchemaIS);
                }
                ParameterRepository.DeserializeFromXMLStream<Features>(controllerFirmware, xrs, out modules);
                _features = new Dictionary<string, feature_t>();
                // Dictionary.Add throws on a repeated feature name. An exception here surfaces as
                // a TypeInitializationException on first use of FeaturesHelper.
                foreach (var f in modules.Feature)
                {
                    _features.Add(f.Name, f);
                }
            }
        }

        /// <summary>
        /// Returns null if the feature is not found
        /// </summary>
        /// <param name="featureName"></param>
        /// <returns></returns>
        public static feature_t GetFeatureByName(string featureName)
        {
            feature_t result;
            // Uses the default case-sensitive string comparison. A null name throws
            // ArgumentNullException rather than returning null.
            return _features.TryGetValue(featureName, out result) ? result : null;
        }

        public static bool IsTestFirmwareBuild(double version, out double conventionalVersion)
        {
            return IsTestFirmwareBuild(version, NUM_FRACTIONAL_DIGITS, out conventionalVersion);
        }

        public static bool IsTestFirmwareBuild(double version, int numFractionalDigits, out double conventionalVersion)
        {
            // Example: 99.25 is a test build. 99.25 - 97 gives 2.25, which is scaled by 10^10,
            // rounded to a whole number and scaled back, so conventionalVersion is 2.25 with the
            // rounding noise from the subtraction removed. Versions below 99 pass through
            // unchanged.
            double dblFactor = Math.Pow(10, numFractionalDigits);
            if (version >= TEST_FIRMWARE_BUILD_MIN_VERSION)
            {
                    conventionalVersion = version - CONVENTIONAL_BUILD_VERSION_CORRECTION;
                    conventionalVersion = conventionalVersion * dblFactor;
                    conventionalVersion = (ulong)Math.Round(conventionalVersion);
                    conventionalVersion = conventionalVersion / dblFactor;
                return true;
            }
            conventionalVersion = version;
            return false;
        }

        public static int CompareFirmwareVersions(double versionA, double versionB)
        {
            // Both arguments are overwritten with their conventional forms before any comparison.
            bool isTestFirmware = IsTestFirmwareBuild(versionA, NUM_FRACTIONAL_DIGITS, out versionA);
            bool isTestFirmwareCheck = IsTestFirmwareBuild(versionB, NUM_FRACTIONAL_DIGITS, out versionB);

            if (isTestFirmware == isTestFirmwareCheck)
            {
                // Simple case
                return versionA.CompareTo(versionB);
            }
            else
            {
                double ver;
                // Mixed case: the test build's conventional number is turned back into its test
                // form and converted again with 4 digits. A tie goes to the test build, so 0 is
                // never returned here. Example: A = 99.5 and B = 2.5 give ver 2.5, which is >=
                // 2.5, so the result is 1.
                if(isTestFirmware)
                {
                   ver = versionA;
                    IsTestFirmwareBuild(versionA + CONVENTIONAL_BUILD_VERSION_CORRECTION, FeaturesHelper.NUM_FRACTIONAL_DIGITS_DEV_VERSION, out ver);
                    return (ver >= versionB) ? 1 : -1;
                }
                else
                {
                    // Mirrors the branch above with the signs swapped, so a test build B that ties
                    // A gives -1.
                    ver = versionB;
                    IsTestFirmwareBuild(versionB + CONVENTIONAL_BUILD_VERSION_CORRECTION, FeaturesHelper.NUM_FRACTIONAL_DIGITS_DEV_VERSION, out ver);
                    return (ver >= versionA) ? -1 : 1;
                }
            }

        }

        /// <summary>
        /// Case where feature is not supported or unknown 
        /// </summary>
        /// <param name="featureName"></param>
        /// <param name="version"></param>
        /// <param name="productId"></param>
        /// <returns>
        /// Returns false if feature is not supported
        /// </returns>
        public static bool IsFeatureSupported(string featureName, double version, int productId)
        {
            feature_t feature = GetFeatureByName(featureName);
            if (feature == null)
                return false;
            // Product IDs are compared modulo 1000, so 2105 checks against 105. A reduced ID of 0
            // accepts any range, as does a range with no product IDs. One range that matches both
            // version and product is enough.
            int pid = productId % 1000;
            return feature.Version.Any(ver => IsFeatureSupported(ver, version) &&
                (pid == 0 || ver.ProductIds == null || ver.ProductIds.Length == 0 || ver.ProductIds.Contains(pid)));
        }

        /// <summary>
        /// Checks a version against the min version of a range and, if specified, its max version
        /// </summary>
        /// <param name="supportedVersion"></param>
        /// <param name="versionToCheck"></param>
        public static bool IsFeatureSupported(versionRange_t supportedVersion, double versionToCheck)
        {
            // Both bounds are inclusive. CompareFirmwareVersions(Min, v) <= 0 means v is at or
            // above Min, and when Max is present, v must also be at or below it.
            return (CompareFirmwareVersions((double)supportedVersion.Min, versionToCheck) <= 0) &&
                (!supportedVersion.MaxSpecified || CompareFirmwareVersions((double)supportedVersion.Max, versionToCheck) >= 0);
        }

        /// <summary>
        /// Returns the version ranges available for a specific features
        /// </summary>
        /// <param name="featureName"></param>
        /// <param name="productId">0 (the default): the ranges of every product</param>
        /// <returns></returns>
        public static versionRange_t[] GetFeatureVersionRanges(string featureName, int productId = 0)
        {
            feature_t feature = GetFeatureByName(featureName);
            int pid = productId % 1000;
            if (feature != null)
            {
                // A pid of 0 returns the feature's own array, not a copy. Otherwise the result is
                // a new array of the ranges that list no products or include pid.
                return pid == 0 ? feature.Version :
                    feature.Version.Where(ver => ver.ProductIds == null || ver.ProductIds.Length == 0 || ver.ProductIds.Contains(pid)).ToArray();
            }
            return null;
        }

        /// <summary>
        /// Returns -1 if feature is unknown or not supported
        /// </summary>
        /// <param name="featureName"></param>
        /// <returns></returns>
        public static decimal GetFeatureMinVersion(string featureName)
        {
            feature_t feature = GetFeatureByName(featureName);
            if (feature != null)
            {
                // -1 marks that nothing has been chosen yet, so the first range's Min is always
                // taken and later ranges replace it only when they compare lower. For example,
                // ranges with Min 2.0 and 1.5 give 1.5. An empty range list returns -1.
                decimal minVer = -1.0M;
                foreach (var versionRange in feature.Version)
                {
                    if (minVer == -1.0M || FeaturesHelper.CompareFirmwareVersions((double)minVer, (double)versionRange.Min) > 0)
                    {
                        minVer = versionRange.Min;
                    }
                }
                return minVer;
            }
            return -1.0M;
        }

        /// <summary>
        /// Returns -1 if feature is unknown or not supported, and a large value (>= Int.MaxValue) if there is no max version for this feature
        /// </summary>
        /// <param name="featureName"></param>
        /// <returns></returns>
        public static decimal GetFeatureMaxVersion(string featureName)
        {
            feature_t feature = GetFeatureByName(featureName);
            if (feature != null)
            {
                decimal maxVer = -1.0M;
                foreach (var versionRange in feature.Version)
                {
                    // Any open-ended range ends the search at once and returns int.MaxValue,
                    // whatever the other ranges hold.
                    if(!versionRange.MaxSpecified)
                    {
                        return new decimal(int.MaxValue);
                    }
                    // Starting from -1, the first Max always wins the comparison. For example,
                    // bounded ranges with Max 3.0 and 4.0 give 4.0.
                    if (FeaturesHelper.CompareFirmwareVersions((double)maxVer, (double)versionRange.Max) < 0)
                    {
                        maxVer = versionRange.Max;
                    }
                }
                return maxVer;
            }
            return -1.0M;
        }
    }
}
