using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Jalvador.EtherCATLib.ESI;
using Jalvador.EtherCATLib.Models;

namespace JalvadorEtherCATLib.Tests
{
    /// <summary>
    /// The device of an ESI text as the repository's EsiFile makes it, less the group and product images: EsiFile reads
    /// through ParameterRepository, whose WPF fields Mono cannot load. Written once, here, and linked into the tests
    /// of the parts that take an imported device (039's PDO mapping groups, 045's ESI import).
    /// </summary>
    internal static class EsiDevice
    {
        public static Device Read(string esi, ObjectInfo[] knownRx, ObjectInfo[] knownTx)
        {
            EtherCATInfo info;
            using (var reader = new StringReader(esi))
                info = (EtherCATInfo)new XmlSerializer(typeof(EtherCATInfo)).Deserialize(reader);
            EtherCATInfoDescriptionsDevice dev = info.Descriptions.Devices.Single();

            var txPDO = Device.ImportTxPDO(dev, knownRx, knownTx);
            var rxPDO = Device.ImportRxPDO(dev, knownRx, knownTx);
            var modules = new List<ModuleType>(info.Descriptions.Modules ?? new EtherCATInfoDescriptionsModule[0]);
            var dictionaries = Device.LoadObjectDictionary(dev, "device.xml", new Dictionary<string, IEnumerable<ObjectInfo>>(), rxPDO, txPDO);
            var own = dictionaries[string.Empty];

            return new Device(null, "device.xml",
                Device.EsiHexToEcHex(info.Vendor.Id, true), Device.EsiHexToEcHex(dev.Type.ProductCode, true), Device.EsiHexToEcHex(dev.Type.RevisionNo, true),
                Device.SelectTranslatedName(info.Vendor.Name), null, Device.SelectTranslatedName(dev.Name), dev.Physics, null,
                Device.ImportSyncManagers(dev), Device.ImportFMMUs(dev), Device.ImportMboxProtocols(dev), dev.Mailbox?.DataLinkLayer ?? true,
                Device.SupportsCoEInfo(dev), txPDO, rxPDO, null, null, Device.ImportSlots(dev, modules, knownRx, knownTx), dictionaries,
                Device.ImportInitCmds(dev), Device.ImportDcMode(dev), false, Device.GetSlotPdoIncrement(dev.Slots), Device.GetSlotPdoIndexIncrement(dev.Slots),
                Device.ProfileNumber(dev.Profile?.FirstOrDefault()), knownRx, knownTx,
                Device.CopyModuleDictionaries(new Dictionary<string, IReadOnlyList<ObjectEntry>>(), Device.FilterDictionary(own, true)),
                Device.CopyModuleDictionaries(new Dictionary<string, IReadOnlyList<ObjectEntry>>(), Device.FilterDictionary(own)),
                Device.LoadEtherCATProfileInfo(dev.VendorSpecific?.Any), Device.ImportDCSettings(dev));
        }
    }
}
