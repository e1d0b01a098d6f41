using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Jalvador.CommunicationsLibrary;
using Jalvador.EtherCATLib;
using Jalvador.EtherCATLib.EC_EXTEND;
using Jalvador.EtherCATLib.ESI;
using Jalvador.EtherCATLib.Models;
using Jalvador.PlugIns.ModuleEtherCAT;
using Xunit;

namespace ModuleEtherCAT.MPPlugIn.Tests
{
    /// <summary>
    /// The ESI import wizard's work without its pages: the device of an ESI file gives the EtherCAT profile written to
    /// an EC_EXTEND file and its CoE object dictionary; the EC_EXTEND content model edits the file.
    /// </summary>
    public class EsiImportTests : IDisposable
    {
        private const string Esi =
@"<EtherCATInfo>
  <Vendor><Id>#x00000ABC</Id><Name>IO Maker</Name></Vendor>
  <Descriptions>
    <Groups><Group><Type>DIO</Type><Name>Digital I/O</Name></Group></Groups>
    <Devices>
      <Device Physics=""YY"">
        <Type ProductCode=""#x00000810"" RevisionNo=""#x00000003"">DIO88</Type>
        <Name>Digital IO 8-8</Name>
        <GroupType>DIO</GroupType>
        <Fmmu>Outputs</Fmmu><Fmmu>Inputs</Fmmu>
        <Sm StartAddress=""#x0F00"" ControlByte=""#x44"">Outputs</Sm>
        <Sm StartAddress=""#x1000"" ControlByte=""#x20"">Inputs</Sm>
        <RxPdo Sm=""0"" Fixed=""true"">
          <Index>#x1600</Index><Name>Out</Name>
          <Entry><Index>#x7000</Index><SubIndex>1</SubIndex><BitLen>8</BitLen><Name>Outputs 1-8</Name><DataType>USINT</DataType></Entry>
        </RxPdo>
        <TxPdo Sm=""1"" Fixed=""true"">
          <Index>#x1A00</Index><Name>In</Name>
          <Entry><Index>#x6000</Index><SubIndex>1</SubIndex><BitLen>8</BitLen><Name>Inputs 1-8</Name><DataType>USINT</DataType></Entry>
        </TxPdo>
      </Device>
    </Devices>
  </Descriptions>
</EtherCATInfo>";

        private static readonly string repositories = Path.Combine(Path.GetTempPath(), "esi-repositories-" + Guid.NewGuid().ToString("N"));
        private readonly string folder = Path.Combine(Path.GetTempPath(), "esi-tests-" + Guid.NewGuid().ToString("N"));

        public EsiImportTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// The device of the ESI file as the repository's EsiFile makes it, less the group and product images (WPF,
        /// which Mono cannot load).
        /// </summary>
        private Device Import()
        {
            string file = Path.Combine(folder, "IOMaker.xml");
            File.WriteAllText(file, Esi);
            // EsiFileLoader reads through ParameterRepository (WPF): the serializer it uses, directly
            EtherCATInfo info;
            using (var reader = File.OpenText(file))
                info = (EtherCATInfo)new XmlSerializer(typeof(EtherCATInfo)).Deserialize(reader);
            EtherCATInfoDescriptionsDevice dev = info.Descriptions.Devices.Single();
            var known = new ObjectInfo[0];
            var tx = Device.ImportTxPDO(dev, known, known);
            var rx = Device.ImportRxPDO(dev, known, known);
            var dictionaries = Device.LoadObjectDictionary(dev, file, new Dictionary<string, IEnumerable<ObjectInfo>>(), rx, tx);
            var none = new Dictionary<string, IReadOnlyList<ObjectEntry>>();
            return new Device(null, Path.GetFileName(file), Device.EsiHexToEcHex(info.Vendor.Id, true), Device.EsiHexToEcHex(dev.Type.ProductCode, true),
                Device.EsiHexToEcHex(dev.Type.RevisionNo, true), Device.SelectTranslatedName(info.Vendor.Name), null, Device.SelectTranslatedName(dev.Name),
                dev.Physics, null, Device.ImportSyncManagers(dev), Device.ImportFMMUs(dev), Device.ImportMboxProtocols(dev), true, Device.SupportsCoEInfo(dev),
                tx, rx, null, null, Device.ImportSlots(dev, new List<ModuleType>(), known, known), dictionaries, Device.ImportInitCmds(dev),
                Device.ImportDcMode(dev), false, 0, 0, null, known, known, none, none, null, Device.ImportDCSettings(dev));
        }

        // EC_EXTENDFileLoader writes and reads through ParameterRepository (WPF): the serializer it uses, directly
        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(EtherCAT_t));

        private static void Save(EtherCAT_t data, string path)
        {
            using (var writer = XmlWriter.Create(path, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true }))
                serializer.Serialize(writer, data, new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty }));
        }

        private static EtherCAT_t Load(string path)
        {
            using (var reader = File.OpenText(path))
                return (EtherCAT_t)serializer.Deserialize(reader);
        }

        [Fact]
        public void AnImportedDevicesProfileAndDictionaryAreMade()
        {
            Device device = Import();

            string target = Path.Combine(folder, "EC_EXTEND.txt");
            Save(EsiDeviceExport.GenerateProfile(device, null, 0), target);

            EtherCAT_t stored = Load(target);
            Profile_t profile = stored.Profiles.Single();
            Assert.Equal(new[] { "0x00000ABC", "0x00000810", "DIGITAL_IO_8_8" }, new[] { profile.Vid, profile.Pid, profile.Name });
            Assert.Equal("IO Maker", stored.Vendors.Single().Name);

            CoEInfo_t dictionary = EsiDeviceExport.CreateDictionary(device);
            Assert.Equal(new[] { "$6000:01", "$7000:01" }, dictionary.ObjectInfos.Select(o => new Object_t(o.Index, o.SubIndex).ToString()));
            Assert.Equal((int)CO.DataType.UNSIGNED8, dictionary.ObjectInfos[0].DataType);
            Assert.Equal(dictionary.ObjectInfos.Length, dictionary.Categories.Single().Objects.Length);
        }

        [Fact]
        public void AnEC_EXTENDSlaveConfigurationEditedInTheContentModelIsReadBack()
        {
            // the profile list left out: a profile's vendor is looked up through the plug-in (WPF)
            EtherCAT_t generated = EsiDeviceExport.GenerateProfile(Import(), null, 0);
            generated.Profiles = null;
            string target = Path.Combine(folder, "EC_EXTEND.txt");
            Save(generated, target);

            var model = new EC_EXTENDContentModel();
            model.LoadText(File.ReadAllText(target));
            EC_EXTENDContentModel.SlaveConfig config = model.Root.SlaveConfigs.Entries.Single();
            Assert.Equal(generated.RxPdos.Single().Name, config.RxPdoConfig.Name.Value);
            config.Din.Value = "16";
            File.WriteAllText(target, model.RawXML.ToString());

            SlvCfg_t stored = Load(target).SlvCfgs.Single();
            Assert.Equal("16", Convert.ToString(stored.Items[Array.IndexOf(stored.ItemsElementName, Jalvador.EtherCATLib.EC_EXTEND.ItemsChoiceType.Din)], System.Globalization.CultureInfo.InvariantCulture));
            var reloaded = new EC_EXTENDContentModel();
            reloaded.LoadText(File.ReadAllText(target));
            Assert.Equal(16, reloaded.Root.SlaveConfigs.Entries.Single().Din.IntValue);
        }
    }
}
