/*
 * Builds the set of devices described by one EtherCAT ESI file. The constructor loads the file and
 * gathers module types, both its own and those from referenced files. It then loads the module
 * object dictionaries once and registers device groups in the list the caller passes in. Last, it
 * turns each device description into a Device that is given this instance, that groups list and
 * the shared dictionaries. If a device fails, only that device is skipped. If no device at all is
 * created, an ApplicationException is thrown, and Dispose releases every created device.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Media;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.ETHERCAT.CoE;
using Jalvador.EtherCATLib.ESI;
using Jalvador.EtherCATLib.Interfaces;
using Jalvador.SharedLibrary;
using static Jalvador.SharedLibrary.Properties.Localizable;

namespace Jalvador.EtherCATLib.Models
{
    /// <summary>
    /// Owns the Device objects built from a single ESI file and exposes them read-only through
    /// Devices.
    /// </summary>
    public class EsiFile : IEtherCATSlaveInformation, IDisposable
    {
        private readonly List<Device> _devices = new List<Device>();

        public IEnumerable<Device> Devices => _devices;

        public bool IsReadOnly { get; }

        public string FileName { get; }

        /// <summary>
        /// Adds groups for this vendor to the caller's groups list, so the same list can be reused
        /// across files. The known PDO objects and templates are handed unchanged to every Device.
        /// Throws ApplicationException when no device could be built.
        /// </summary>
        public EsiFile(string path, bool isReadOnly, IEnumerable<ObjectInfo> knownRxPdoObjects, IEnumerable<ObjectInfo> knownTxPdoObjects, IEnumerable<PDOMappingTemplate> knownRxPDO, IEnumerable<PDOMappingTemplate> knownTxPDO, IList<Group> groups)
        {
            IsReadOnly = isReadOnly;
            FileName = Path.GetFileName(path);
            // Tracks whether an error message has already been appended, so messages are joined
            // with CRLF and no separator comes first.
            bool firstImportIteration = true;
            StringBuilder importError = new StringBuilder();

            EtherCATInfo esiFile = EsiFileLoader.Load(path);

            List<ModuleType> modules = new List<ModuleType>();
            if (esiFile.Descriptions != null && esiFile.Descriptions.Modules != null)
            {
                modules.AddRange(esiFile.Descriptions.Modules);
            }

            // Each referenced file is resolved relative to the ESI file's own directory. A null or
            // empty result from the loader adds no modules.
            if (esiFile.InfoReference != null)
            {
                string esiFileLocation = Path.GetDirectoryName(path);
                foreach (string str in esiFile.InfoReference)
                {
                    ModuleType[] externalModules = EsiFileLoader.LoadExternalModules(Path.Combine(esiFileLocation, str));
                    if (externalModules != null && externalModules.Any())
                    {
                        modules.AddRange(externalModules);
                    }
                }
            }

            if (esiFile.Descriptions != null && esiFile.Descriptions.Devices != null)
            {
                // Module dictionaries are loaded only when the file describes devices, and all
                // devices share them. FilterDictionary without the flag gives the slot view and
                // with true gives the box view.
                Dictionary<string, IEnumerable<ObjectInfo>> moduleDictionaries = CancelableOperation.ExecuteWithResultInThread((SimpleCommunicationsContext oc) => Device.LoadModuleDictionaries(path, Device.SelectTranslatedName(esiFile.Vendor.Name), modules, oc), new SimpleCommunicationsContext(), 500);
                Dictionary<string, IReadOnlyList<ObjectEntry>> dictionarySlots = Device.FilterDictionary(moduleDictionaries);
                Dictionary<string, IReadOnlyList<ObjectEntry>> dictionaryBoxes = Device.FilterDictionary(moduleDictionaries, true);

                // The numeric vendor ID is used for matching groups, while the Device below
                // receives the hex-string form of the same ID.
                uint vendorId = Device.ParseHexDecValue(esiFile.Vendor.Id);

                foreach (EtherCATInfoDescriptionsGroup group in esiFile.Descriptions.Groups)
                {
                    string displayName = Device.SelectTranslatedName(group.Name);
                    if (string.IsNullOrEmpty(displayName))
                    {
                        displayName = StrGeneral;
                    }

                    // A group is identified by vendor ID plus its type compared
                    // case-insensitively. A group already in the list, whether from this file or
                    // an earlier one, is kept and not added again.
                    if (groups.FirstOrDefault(g => g.VendorID == vendorId && g.Id.Equals(group.Type, StringComparison.OrdinalIgnoreCase)) != null)
                    {
                        continue;
                    }

                    ImageSource groupImage = null;

                    // An image that fails to load is only logged, and the group is still created
                    // with the fallback icon below.
                    try
                    {
                        if (group.ItemElementName == ItemChoiceType1.ImageData16x14)
                        {
                            groupImage = Device.LoadImageData16x14(group.Item as byte[]);
                        }
                        else if (group.ItemElementName == ItemChoiceType1.ImageFile16x14)
                        {
                            groupImage = Device.LoadImageFile16x14(group.Item.ToString(), path);
                        }
                    }
                    catch (Exception ex)
                    {
                        // ignore ...
                        Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                    }

                    if (groupImage == null)
                    {
                        groupImage = ImageHelper.LoadCurrentImageFromResources(Jalvador.SharedLibrary.Themes.IconSet.ServoDrive_16);
                    }

                    // Groups must be registered before the device loop, which looks up each
                    // device's group in this same list. With no match, the device's group is null.
                    Group newGroup = new Group(vendorId, displayName, group.Type, groupImage);
                    groups.Add(newGroup);
                }
                foreach (EtherCATInfoDescriptionsDevice dev in esiFile.Descriptions.Devices)
                {
                    try
                    {
                        // Each device is built inside its own try block. An exception from any
                        // import step drops only that device and records its message.
                        IEnumerable<PDOMappingTemplate> txPDO = Device.ImportTxPDO(dev, knownRxPdoObjects, knownTxPdoObjects);
                        IEnumerable<PDOMappingTemplate> rxPDO = Device.ImportRxPDO(dev, knownRxPdoObjects, knownTxPdoObjects);

                        Dictionary<string, IEnumerable<ObjectInfo>> objectDictionaries = Device.LoadObjectDictionary(dev, path, moduleDictionaries, rxPDO, txPDO);
                        // Objects that LoadObjectDictionary returns under the empty key are this
                        // device's module-level objects. When they exist, they are filtered and
                        // merged into copies of the file-wide slot and box maps. This device then
                        // gets its own maps, and the shared ones stay unchanged for the other
                        // devices.
                        IEnumerable<ObjectInfo> moduleDictionary = objectDictionaries.ContainsKey(string.Empty) ? objectDictionaries[string.Empty] : null;
                        Dictionary<string, IReadOnlyList<ObjectEntry>> localDictionarySlots = dictionarySlots;
                        Dictionary<string, IReadOnlyList<ObjectEntry>> localDictionaryBoxes = dictionaryBoxes;
                        if (moduleDictionary != null)
                        {
                            IReadOnlyList<ObjectEntry> objectInfoListSlots = Device.FilterDictionary(moduleDictionary);
                            IReadOnlyList<ObjectEntry> objectInfoListBoxes = Device.FilterDictionary(moduleDictionary, true);
                            localDictionarySlots = Device.CopyModuleDictionaries(dictionarySlots, objectInfoListSlots);
                            localDictionaryBoxes = Device.CopyModuleDictionaries(dictionaryBoxes, objectInfoListBoxes);
                        }

                        // Defaults apply where the description leaves things out. With no Mailbox
                        // element, or no DataLinkLayer value, the device is treated as
                        // data-link-layer. UseLrdLwr counts only when it is specified, otherwise
                        // false. Only the first Profile entry is used for the profile number.
                        Device eSIDevice = new Device(
                            esiFile: this,
                            fileName: Path.GetFileName(path),
                            vendorId: Device.EsiHexToEcHex(esiFile.Vendor.Id, true),
                            productCode: Device.EsiHexToEcHex(dev.Type.ProductCode, true),
                            revisionNo: Device.EsiHexToEcHex(dev.Type.RevisionNo, true),
                            vendorName: Device.SelectTranslatedName(esiFile.Vendor.Name),
                            group: groups.FirstOrDefault(g => g.VendorID == vendorId && g.Id.Equals(dev.GroupType, StringComparison.OrdinalIgnoreCase)),
                            name: Device.SelectTranslatedName(dev.Name),
                            physics: dev.Physics,
                            productImage: Device.ImportImage(esiFile, dev.GroupType, path),
                            syncManagers: Device.ImportSyncManagers(dev),
                            FMMUs: Device.ImportFMMUs(dev),
                            mboxProtocols: Device.ImportMboxProtocols(dev),
                            isDataLinkLayer: dev.Mailbox?.DataLinkLayer ?? true,
                            supportsCoEInfo: Device.SupportsCoEInfo(dev),
                            txPDO: txPDO,
                            rxPDO: rxPDO,
                            knownTxPDO: knownTxPDO,
                            knownRxPDO: knownRxPDO,
                            slots: Device.ImportSlots(dev, modules, knownRxPdoObjects, knownTxPdoObjects),
                            objectDictionary: objectDictionaries,
                            initializationCommands: Device.ImportInitCmds(dev),
                            dcMode: Device.ImportDcMode(dev),
                            useLRD_LWR: dev.Type.UseLrdLwrSpecified ? dev.Type.UseLrdLwr : false,
                            slotPdoEntryOffset: Device.GetSlotPdoIncrement(dev.Slots),
                            slotPdoEntryIndexOffset: Device.GetSlotPdoIndexIncrement(dev.Slots),
                            deviceProfileNo: Device.ProfileNumber(dev.Profile?.FirstOrDefault()),
                            knownRxPdoObjects: knownRxPdoObjects,
                            knownTxPdoObjects: knownTxPdoObjects,
                            dictionaryBoxes: localDictionaryBoxes,
                            dictionarySlots: localDictionarySlots,
                            etherCATProfiles: Device.LoadEtherCATProfileInfo(dev.VendorSpecific?.Any),
                            dcSettings: Device.ImportDCSettings(dev));

                        _devices.Add(eSIDevice);
                    }
                    catch (Exception e)
                    {
                        if (!firstImportIteration)
                        {
                            importError.Append("\r\n");
                        }
                        else
                        {
                            firstImportIteration = false;
                        }

                        importError.Append(e.Message);
                    }
                }
            }

            // Per-device errors are reported only here, when every device failed. If at least one
            // device was imported, the collected messages are discarded.
            if (!_devices.Any())
            {
                throw new ApplicationException(string.Format(Jalvador.EtherCATLib.Properties.Localizable.StrNoDevicesImported_r_n_0_, importError.ToString()));
            }
        }

        public void Dispose()
        {
            // Disposes each device and then empties the list, so a second call finds nothing to
            // dispose.
            _devices.ForEach(item => item.Dispose());
            _devices.Clear();
        }
    }
}
