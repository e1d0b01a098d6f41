/*
 * Loads a vendor catalog once from VendorsAndProducts.xml and hands out axis, encoder and device
 * templates for a vendor and product. Entries with vendor ID 0 become the fallback, and all other
 * entries are stored by their ID. Each lookup tries the vendor's entry first and falls back to the
 * ID-0 entry when that gives nothing. If reading the file throws, the error is logged and the
 * catalog stays empty, so every lookup returns null. Image names resolve against a fixed EtherCAT
 * images folder unless they are rooted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    internal static class EtherCATDeviceCatalog
    {
        private static VendorInfo _defaultInfo;
        /// <summary>
        /// Vendor entries keyed by vendor ID; when the file repeats an ID, the later entry
        /// overwrites the earlier one.
        /// </summary>
        private static Dictionary<uint, VendorInfo> _vendors = new Dictionary<uint, VendorInfo>();

        public static string PathEtherCATXmlData;
        public static string PathEtherCATImages;

        static EtherCATDeviceCatalog()
        {
            // Both paths are set before the file is read, so they stay usable by other classes
            // even when reading fails.
            PathEtherCATXmlData = Path.Combine(ParameterRepository.FullXMLDataDriveDataFolder, "EtherCAT");
            PathEtherCATImages = Path.Combine(ParameterRepository.FullHardwareImagesFolder, "EtherCAT");

            try
            {
                VendorsAndProductsHelper.ReadFile(Path.Combine(PathEtherCATXmlData, @"VendorsAndProducts.xml"), out Vendors_t content);

                if (content.Vendors != null && content.Vendors.Length > 0)
                {
                    foreach (var vendorContent in content.Vendors)
                    {
                        uint vendorID = vendorContent.ID;

                        // ID 0 marks the fallback vendor; if several entries carry 0, the last one
                        // read wins.
                        if (vendorID == 0)
                        {
                            _defaultInfo = new VendorInfo(vendorContent);
                        }
                        else
                        {
                            _vendors[vendorID] = new VendorInfo(vendorContent);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
            }
        }

        /// <summary>
        /// Only the vendor and the Encoder flag decide the result; productID is not read. Example:
        /// vendor 5 is known but has no DefaultEncoder template, and options include Encoder, so
        /// the vendor step gives null and the fallback vendor's DefaultEncoder is returned.
        /// </summary>
        public static Template_t GetAxisInfo(uint? vendorID, uint? productID, TemplateOptions_e options)
        {
            Template_t templateInfo = null;

            if (vendorID != null && vendorID != 0 && _vendors.ContainsKey((uint)vendorID))
            {
                var vendor = _vendors[(uint)vendorID];

                if (vendor != null)
                {
                    templateInfo = options.HasFlag(TemplateOptions_e.Encoder) ? vendor.TemplateDefaultEncoder : vendor.TemplateDefaultAxis;
                }
            }

            if (templateInfo == null && _defaultInfo != null)
            {
                templateInfo = options.HasFlag(TemplateOptions_e.Encoder) ? _defaultInfo.TemplateDefaultEncoder : _defaultInfo.TemplateDefaultAxis;
            }

            return templateInfo;
        }

        public static Template_t GetDeviceInfo(uint? vendorID, uint? productID, TemplateOptions_e options)
        {
            Template_t templateInfo = null;

            if (vendorID != null && vendorID != 0 && _vendors.ContainsKey((uint)vendorID))
            {
                var vendor = _vendors[(uint)vendorID];

                if (vendor != null)
                {
                    // Gives null only when the vendor has no templates at all, because
                    // GetDeviceTemplate otherwise falls through to a default or the first
                    // template.
                    templateInfo = vendor.GetDeviceTemplate(productID, options);
                }
            }

            if (templateInfo == null && _defaultInfo != null)
            {
                // Passing 0 skips product matching, so the fallback vendor goes straight to its
                // default-template chain.
                templateInfo = _defaultInfo.GetDeviceTemplate(0, options);
            }

            return templateInfo;
        }

        /// <summary>
        /// Returns null for a null or empty path; a relative path is combined with the EtherCAT
        /// images folder before loading.
        /// </summary>
        public static ResourceKey FileResourceKey(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }

            return ParameterRepository.LoadImage(Path.IsPathRooted(path) ? path : Path.Combine(PathEtherCATImages, path));
        }

        internal class VendorInfo
        {
            private Template_t[] _templates;
            public Template_t TemplateDefaultDevice
            {
                get;
                private set;
            }
            public Template_t TemplateDefaultDrive
            {
                get;
                private set;
            }
            public Template_t TemplateDefaultAxis
            {
                get;
                private set;
            }
            public Template_t TemplateDefaultEncoder
            {
                get;
                private set;
            }

            /// <summary>
            /// A null vendor or an empty template list leaves all four defaults null, and
            /// GetDeviceTemplate then returns null.
            /// </summary>
            public VendorInfo(Vendor_t vendorInfo)
            {
                if (vendorInfo == null)
                {
                    return;
                }

                var templates = _templates = vendorInfo.Templates;

                if (templates == null || templates.Length == 0)
                {
                    return;
                }

                // Template IDs are compared case-insensitively, and the first template with a
                // matching ID wins.
                TemplateDefaultDevice = templates.FirstOrDefault(t => string.Equals(t.ID, "DefaultDevice", StringComparison.OrdinalIgnoreCase));
                TemplateDefaultDrive = templates.FirstOrDefault(t => string.Equals(t.ID, "DefaultDrive", StringComparison.OrdinalIgnoreCase));
                TemplateDefaultAxis = templates.FirstOrDefault(t => string.Equals(t.ID, "DefaultAxis", StringComparison.OrdinalIgnoreCase));
                TemplateDefaultEncoder = templates.FirstOrDefault(t => string.Equals(t.ID, "DefaultEncoder", StringComparison.OrdinalIgnoreCase));
            }

            public Template_t GetDeviceTemplate(uint? productID, TemplateOptions_e options)
            {
                Template_t templateInfo = null;

                if (productID != null && productID != 0 && _templates != null && _templates.Length > 0)
                {
                    uint pid = productID.Value;
                    // A template that matches the product and has exactly these options comes
                    // first; otherwise a product match with no options is used. A product match
                    // with different options is never chosen.
                    templateInfo = _templates.FirstOrDefault(t => t.MatchesProduct(pid) && t.OptionsSpecified && t.Options == options) ??
                                   _templates.FirstOrDefault(t => t.MatchesProduct(pid) && !t.OptionsSpecified);
                }

                // Fallback order: with the Drive flag it is DefaultDrive, then DefaultDevice;
                // without it the two swap. If both are missing, the first template in the file is
                // used.
                return templateInfo ??
                       (options.HasFlag(TemplateOptions_e.Drive) ? TemplateDefaultDrive ?? TemplateDefaultDevice : TemplateDefaultDevice ?? TemplateDefaultDrive) ??
                       (_templates != null && _templates.Length > 0 ? _templates[0] : null);
            }
        }
    }
}
