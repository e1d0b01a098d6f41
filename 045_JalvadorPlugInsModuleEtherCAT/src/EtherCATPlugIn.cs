/*
 * Defines the EtherCAT plug-in singleton and its info class. The singleton supplies the theme and
 * UI factories to the base class. On initialization it registers the module descriptor, subscribes
 * to controller and settings events, and publishes the known extension PDOs and objects to the
 * EtherCAT slave information registry. On connection changes it updates static capability flags
 * and saves, loads or resets the cached EtherCAT static data. Disposal detaches the same handlers
 * and removes the descriptor. The info class hands out the singleton through a factory delegate,
 * together with the plug-in's resources and settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using Jalvador.PlugIns.ModuleEtherCAT.DeviceDialog;
using Jalvador.PlugIns.ModuleEtherCAT.ESI.Views;
using EC_EXTENDContentModel = Jalvador.PlugIns.ModuleEtherCAT.EC_EXTENDContentModel;
using Jalvador.PlugIns.ModuleEtherCAT.NewStack;
using Jalvador.PlugIns.ModuleEtherCAT.Themes;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.TOKENTABLE;
using EtherCATLib = Jalvador.EtherCATLib;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    internal class EtherCATPlugIn : PlugInBase
    {
        /// <summary>
        /// Module ID that EtherCATModuleDescriptor compares against controller modules.
        /// </summary>
        public const int ID = 42;

        private static EtherCATPlugIn _instance = new EtherCATPlugIn();

        public static EtherCATPlugIn Instance { get { return _instance; } }
        /// <summary>
        /// Capability flags set from the controller's token table and feature list each time the
        /// connection rises to Online; they are not cleared when it drops.
        /// </summary>
        public static bool IsSupported { get; private set; }
        public static bool IsUsingNewFormat { get; private set; }
        public static bool HasAxisOffset { get; private set; }
        public static bool HasAsyncMessages { get; private set; }

        private EtherCATModuleDescriptor _descriptor = new EtherCATModuleDescriptor();

        private EtherCATPlugIn()
            : base(new ResourceDictionary[] {
                Theme.Instance,
            },
            new IFactoryBase[] {
                EtherCATDeviceControl.Factory,
                MCConfigEditorPage_EtherCAT.Factory,
                EtherCATDisplayVendorAndProductInfoControl.Factory,
                EtherCATDisplayProfileInfoControl.Factory,
                EtherCATDiagnosticInfoWizard.Factory,
                EC_EXTENDItemFactory.Instance,
                ENIItemFactory.Instance,
                OfflineESIFunctionalities.Instance,
            })
        {
        }

        /// <summary>
        /// Registers the module descriptor, hooks controller and settings events, and then converts
        /// the known extension PDOs and objects into EtherCATLib models for SetKnownObjects.
        /// </summary>
        protected override void OnInitialize()
        {
            base.OnInitialize();

            ModuleDescriptorRegistry.Add(_descriptor);
            
            IController c = MPSingletons.Controller;
            if ( c != null)
            {
                // Each handler is detached before it is attached, so repeated initialization
                // leaves only one subscription per event.
                c.ConnectionStateChanged -= OnControllerConnectionStateChanged;
                c.ConnectionStateChanged += OnControllerConnectionStateChanged;

                c.StaticCacheCleared -= OnStaticCacheCleared;
                c.StaticCacheCleared += OnStaticCacheCleared;
            }

            SharedLib_SettingsProxy.SharedLibSettingsInstance.PropertyChanged -= Settings_PropertyChanged;
            SharedLib_SettingsProxy.SharedLibSettingsInstance.PropertyChanged += Settings_PropertyChanged;


            // Every Rx PDO becomes a mapping template named after the PDO, with one Pdo per entry
            // that reuses the entry's index, name and flags; the flag after the entries is true
            // for these.
            List<EtherCATLib.Models.PDOMappingTemplate> realPDOs = EC_EXTENDContentModel.KnownPDOs
                .Where(pdo => pdo.IsRxPDO)
                .Select((pdo) => {
                    return new EtherCATLib.Models.PDOMappingTemplate(
                        string.Empty,
                        pdo.Name,
                        false,
                        false,
                        pdo.Entries.Select((entry) => {
                            // Entry lengths are multiplied by 8 and passed as text, so a length of
                            // 2 becomes "16".
                            return new EtherCATLib.Models.Pdo(entry.Index, string.Empty, (entry.Length * 8).ToString(), string.Empty, entry.Name, entry.Name, string.Empty, entry.Flags, false, null);
                        }),
                        true,
                        null,
                        -1,
                        null,
                        false);
                })
                .ToList();

            // Same conversion for the non-Rx PDOs, differing only in the flag after the entries,
            // which is false here.
            List<EtherCATLib.Models.PDOMappingTemplate> virtualPDOs = EC_EXTENDContentModel.KnownPDOs
                .Where(pdo => !pdo.IsRxPDO)
                .Select((pdo) => {
                    return new EtherCATLib.Models.PDOMappingTemplate(
                        string.Empty,
                        pdo.Name,
                        false,
                        false,
                        pdo.Entries.Select((entry) => {
                            return new EtherCATLib.Models.Pdo(entry.Index, string.Empty, (entry.Length * 8).ToString(), string.Empty, entry.Name, entry.Name, string.Empty, entry.Flags, false, null);
                        }),
                        false,
                        null,
                        -1,
                        null,
                        false);
                })
                .ToList();

            // Known Rx PDO objects are registered with Write in both access-mode arguments, and
            // the Tx objects below with Read; lengths are converted the same way as the entries
            // above.
            List<EtherCATLib.Models.ObjectInfo> realObjects = EC_EXTENDContentModel.KnownRxPdoObjects
                .Select((pdo) => {
                    return new EtherCATLib.Models.ObjectInfo(pdo.Name, pdo.Index, string.Empty, (pdo.Length * 8).ToString(), null, EtherCATLib.Models.ObjectAccessMode.Write, EtherCATLib.Models.ObjectAccessMode.Write, null);
                })
                .ToList();

            List<EtherCATLib.Models.ObjectInfo> virtualObjects = EC_EXTENDContentModel.KnownTxPdoObjects
                .Select((pdo) => {
                    return new EtherCATLib.Models.ObjectInfo(pdo.Name, pdo.Index, string.Empty, (pdo.Length * 8).ToString(), null, EtherCATLib.Models.ObjectAccessMode.Read, EtherCATLib.Models.ObjectAccessMode.Read, null);
                })
                .ToList();

            EtherCATLib.EtherCATSlaveInformationRegistry.SetKnownObjects(realObjects, virtualObjects, realPDOs, virtualPDOs);
        }

        /// <summary>
        /// Undoes OnInitialize: detaches the settings and controller handlers and removes the
        /// descriptor before the base class disposes.
        /// </summary>
        protected override void OnDispose()
        {
            SharedLib_SettingsProxy.Default.PropertyChanged -= Settings_PropertyChanged;

            IController c = MPSingletons.Controller;
            if(c != null)
            {
                c.ConnectionStateChanged -= OnControllerConnectionStateChanged;
                c.StaticCacheCleared -= OnStaticCacheCleared;
            }

            ModuleDescriptorRegistry.Remove(_descriptor);

            base.OnDispose();
        }

        /// <summary>
        /// Only crossings of the Online threshold matter. Going below Online saves, then resets,
        /// the static data. Rising to Online refreshes the capability flags before loading cached
        /// data. Changes that stay on one side of Online do nothing.
        /// </summary>
        private void OnControllerConnectionStateChanged(object sender, ConnectionStateChangeArgs e)
        {
            IController c = MPSingletons.Controller;

            if (e.NewState < ConnectionState.Online && e.OldState >= ConnectionState.Online)
            {
                EtherCATStaticData.SaveCachedData();
                EtherCATStaticData.Reset();
            }
            else if (e.NewState >= ConnectionState.Online && e.OldState < ConnectionState.Online)
            {
                IsSupported = c.TokenTable.HasToken<TokenNormal_t>("ETHERCAT");
                IsUsingNewFormat = c.SupportsFeature("ETHERCAT_New_Format");
                HasAxisOffset = c.SupportsFeature("ETHERCAT_Has_AxisOffset");
                HasAsyncMessages = c.SupportsFeature("ETHERCAT_Async_Messages");

                EtherCATStaticData.LoadCachedData();
            }
        }

        /// <summary>
        /// A cleared controller cache also discards this plug-in's static data.
        /// </summary>
        private void OnStaticCacheCleared(object sender, EventArgs e)
        {
            EtherCATStaticData.Reset();
        }

        /// <summary>
        /// Turning the CacheStaticControllerData setting off resets the static data. Turning it on
        /// does nothing here.
        /// </summary>
        private void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CacheStaticControllerData" && !SharedLib_SettingsProxy.Default.CacheStaticControllerData)
            {
                EtherCATStaticData.Reset();
            }
        }
    }


    /// <summary>
    /// Describes the plug-in to the host: localized name and description keys, a delegate that
    /// returns the singleton, the default settings, and the settings page type.
    /// </summary>
    class EtherCATPlugInInfo : PlugInInfoBase
    {
        public EtherCATPlugInInfo ()
            : base (
            Properties.Localizable.ResourceManager,
            "PlugInFriendlyName",
            "PlugInDescription",
            () => EtherCATPlugIn.Instance,
            Properties.Settings.Default,
            typeof(EtherCATPageSettings))
        {
        }

        public override IEnumerable<Block> Acknowledgements
        {
            get { return null; }
        }
    }
}
