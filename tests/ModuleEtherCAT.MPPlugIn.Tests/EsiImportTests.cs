using System;
using System.Linq;
using Jalvador.CommunicationsLibrary;
using Jalvador.EtherCATLib.EC_EXTEND;
using Jalvador.EtherCATLib.Models;
using Jalvador.PlugIns.ModuleEtherCAT;
using Xunit;

namespace ModuleEtherCAT.MPPlugIn.Tests
{
    /// <summary>
    /// The ESI import wizard's work without its pages: the device of an ESI file gives the EtherCAT profile written to
    /// an EC_EXTEND file and its CoE object dictionary; the EC_EXTEND content model edits such a file. (The file
    /// loaders read and write through ParameterRepository, whose WPF fields Mono cannot load.)
    /// </summary>
    public class EsiImportTests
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

        private static Device Import() => JalvadorEtherCATLib.Tests.EsiDevice.Read(Esi, new ObjectInfo[0], new ObjectInfo[0]);

        /// <summary>
        /// An EC_EXTEND file with one slave configuration and its PDOs, as the ESI import writes it.
        /// </summary>
        private const string EC_EXTEND =
@"<EtherCAT>
  <Version>1.0.0</Version>
  <Vendors><Vendor><Vid>0x00000ABC</Vid><Name>IO Maker</Name></Vendor></Vendors>
  <SlvCfgs>
    <SlvCfg>
      <Index>0</Index><SlaveType>UNKNOWN</SlaveType><Axes>0</Axes><Din>0</Din><Dout>0</Dout><Ain>0</Ain><Aout>0</Aout>
      <MbxRate>100</MbxRate><TxPdoIndex>TXPDO_PROFILE</TxPdoIndex><RxPdoIndex>RXPDO_PROFILE</RxPdoIndex>
    </SlvCfg>
  </SlvCfgs>
  <RxPdos><RxPdo><Index>0</Index><Name>RXPDO_PROFILE</Name><Entry><Name>NULL</Name><Length>0</Length><Flags>0</Flags></Entry></RxPdo></RxPdos>
  <TxPdos><TxPdo><Index>0</Index><Name>TXPDO_PROFILE</Name><Entry><Name>NULL</Name><Length>0</Length><Flags>0</Flags></Entry></TxPdo></TxPdos>
</EtherCAT>";

        [Fact]
        public void AnImportedDevicesProfileAndDictionaryAreMade()
        {
            Device device = Import();

            EtherCAT_t stored = EsiDeviceExport.GenerateProfile(device, null, 0);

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
            var model = new EC_EXTENDContentModel();
            model.LoadText(EC_EXTEND);
            EC_EXTENDContentModel.SlaveConfig config = model.Root.SlaveConfigs.Entries.Single();
            Assert.Equal("RXPDO_PROFILE", config.RxPdoConfig.Name.Value);
            config.Din.Value = "16";

            var reloaded = new EC_EXTENDContentModel();
            reloaded.LoadText(model.RawXML.ToString());
            Assert.Equal(16, reloaded.Root.SlaveConfigs.Entries.Single().Din.IntValue);
        }

        [Fact]
        public void AnEscEntryAddedToAnEscConfigGetsTheNextFreeIndex()
        {
            var model = new EC_EXTENDContentModel();
            model.LoadText("<EtherCAT><Version>1.0.0</Version><EscCfgs><EscCfg><Index>0</Index>" +
                           "<Sm><Index>0</Index><Startaddress>0x1000</Startaddress><Function>MBXOUT</Function></Sm>" +
                           "</EscCfg></EscCfgs></EtherCAT>");
            EC_EXTENDContentModel.EscConfig config = model.Root.EscConfigs.Entries.Single();

            EC_EXTENDContentModel.EscEntry added = config.AddNewEntry();

            Assert.Equal(1, added.Index.IntValue);
        }

        [Fact]
        public void UndoingAPdoEntryMoveGivesTheEntriesTheirFormerOrder()
        {
            var model = new EC_EXTENDContentModel();
            model.LoadText("<EtherCAT><Version>1.0.0</Version><RxPdos><RxPdo><Index>0</Index><Name>RXPDO_PROFILE</Name>" +
                           "<Entry><Name>A</Name><Length>1</Length><Flags>0</Flags></Entry>" +
                           "<Entry><Name>B</Name><Length>1</Length><Flags>0</Flags></Entry>" +
                           "<Entry><Name>C</Name><Length>1</Length><Flags>0</Flags></Entry>" +
                           "<Entry><Name>NULL</Name><Length>0</Length><Flags>0</Flags></Entry></RxPdo></RxPdos></EtherCAT>");
            EC_EXTENDContentModel.PdoConfig config = model.Root.RxPdoConfigs.Entries.Single();
            var entries = (System.Collections.ObjectModel.ObservableCollection<EC_EXTENDContentModel.PdoEntry>)config.Entries;

            // as a drop of A below C moves it, through DoDrop
            typeof(EC_EXTENDContentModel.PdoConfig).GetMethod("MovePdoEntry", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(config, new object[] { entries, 0, 2 });
            Assert.Equal(new[] { "B 0", "C 1", "A 2" }, entries.Take(3).Select(e => e.Name.Value + " " + e.Order));

            model.UndoStack.UndoLast();

            Assert.Equal(new[] { "A 0", "B 1", "C 2" }, entries.Take(3).Select(e => e.Name.Value + " " + e.Order));
        }
    }
}
