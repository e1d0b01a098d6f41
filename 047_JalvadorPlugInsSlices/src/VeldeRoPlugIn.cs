/*
 * Groups the supported drive records by vendor ID and then product ID, and builds one
 * intelligent-device extension descriptor for each vendor/product pair. Each descriptor is
 * installed into the application and remembered, so OnDispose can uninstall the same objects
 * before it disposes the ESI repository. The product ID decides the descriptor type, and the drive
 * loader is shared with every descriptor.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;


using Jalvador.BaseLib;
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Views;
using Jalvador.EtherCATLib;
using Jalvador.PlugIns.Slices.Models.EtherCAT;
using Jalvador.SharedLibrary;
using static Jalvador.SharedLibrary.Commands;
using Jalvador.SharedLibrary.Themes;
using Jalvador.SharedLibrary.XSD;



using System.IO;

namespace Jalvador.PlugIns.Slices {
    /// <summary>
    /// Plug-in metadata; the factory lambda hands out the single shared VeldeRoPlugIn instance
    /// rather than creating a new one per call.
    /// </summary>
    public class VeldeRoPlugInInfo : PlugInInfoBase {
        public override IEnumerable<System.Windows.Documents.Block> Acknowledgements => null;

        public VeldeRoPlugInInfo() : base(Properties.Localizable.ResourceManager, "PlugInFriendlyName", "PlugInDescription", () => Jalvador.BaseLib.Singleton<VeldeRoPlugIn>.Instance) {
        }
    }

    public class VeldeRoPlugIn : PlugInBase {
        /// <summary>
        /// Holds every descriptor installed by OnInitialize, so OnDispose uninstalls exactly those
        /// objects.
        /// </summary>
        private List<IIntelligentDeviceExtensionDescriptor> _registeredDescriptors = new List<IIntelligentDeviceExtensionDescriptor>();

        /// <summary>
        /// Loads drive data from DriveData\Slices under the XML data folder. Its SupportedDrives
        /// feed OnInitialize, and the loader is handed to every descriptor.
        /// </summary>
        private DriveLoader _driveLoader = new DriveLoader(Path.Combine(ParameterRepository.FullXMLDataFolder, @"DriveData\Slices"));
        /// <summary>
        /// Created with the plug-in and disposed in OnDispose.
        /// </summary>
        private EtherCATSlaveInformationRepository _esiFileRepository = new EtherCATSlaveInformationRepository(Path.Combine(ParameterRepository.FullXMLDataFolder, @"DriveData\Slices\ESI"), true);

        protected override void OnInitialize() {
            base.OnInitialize();

            // Maps vendorID to productID to the drive records for that pair. For example, records
            // (vendor 1, product 367), (1, 367) and (1, 500) give m[1][367] with two entries and
            // m[1][500] with one, so two descriptors are built.
            Dictionary<uint, Dictionary<uint, List<driveData_t>>> m = new Dictionary<uint, Dictionary<uint, List<driveData_t>>>();
            foreach (driveData_t d in _driveLoader.SupportedDrives) {
                // Inner dictionaries and lists are created the first time a key is seen. A list
                // therefore exists only once a record has been added, so First() below never meets
                // an empty list.
                if (!m.ContainsKey(d.vendorID)) {
                    m[d.vendorID] = new Dictionary<uint, List<driveData_t>>();
                }
                if (!m[d.vendorID].ContainsKey(d.productID)) {
                    m[d.vendorID][d.productID] = new List<driveData_t>();
                }
                m[d.vendorID][d.productID].Add(d);
            }

            foreach (uint vendorId in m.Keys) {
                foreach (uint productId in m[vendorId].Keys) {
                    IIntelligentDeviceExtensionDescriptor descriptor = null;
                    // 367 and 368 get the thermocouple and RTD descriptors, which receive no
                    // product ID. 378 and 379 share the analogue IO descriptor, which does receive
                    // it. Any other product falls back to the generic descriptor.
                    if (productId == 367) {
                        descriptor = new Models.EtherCAT.JalvadorThermocoupleExtension_EtherCATDescriptor(m[vendorId][productId], vendorId, m[vendorId][productId].First().Name, _driveLoader);
                    } else  if (productId == 368) {
                        descriptor = new Models.EtherCAT.JalvadorRTDExtension_EtherCATDescriptor(m[vendorId][productId], vendorId, m[vendorId][productId].First().Name, _driveLoader);
                    } else if (productId == 378 || productId == 379) {
                        descriptor = new Models.EtherCAT.JalvadorAnalogueIOExtension_EtherCATDescriptor(m[vendorId][productId], vendorId, productId, m[vendorId][productId].First().Name, _driveLoader);
                    } else {
                        descriptor = new Models.EtherCAT.VeldeRoExtension_EtherCATDescriptor(m[vendorId][productId], vendorId, productId, m[vendorId][productId].First().Name, _driveLoader);
                    }
                    // The descriptor is passed as both arguments under the "App.IntelligentDevice"
                    // key. OnDispose uninstalls with that same key.
                    MPSingletons.App.InstallComponent("App.IntelligentDevice", descriptor, descriptor);
                    _registeredDescriptors.Add(descriptor);
                }
            }


        }

        /// <summary>
        /// Uninstalls descriptors in registration order. Nulling the repository after disposal
        /// makes a repeated call skip it, and base cleanup runs last.
        /// </summary>
        protected override void OnDispose() {
            foreach (IIntelligentDeviceExtensionDescriptor desc in _registeredDescriptors) {
                MPSingletons.App.UninstallComponent("App.IntelligentDevice", desc);
            }

            if (_esiFileRepository != null) {
                _esiFileRepository.Dispose();
                _esiFileRepository = null;
            }

            base.OnDispose();
        }

        public VeldeRoPlugIn() : base(new ResourceDictionary[] { Themes.Theme.Instance }) {
        }
    }
}
