using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Jalvador.EtherCATLib.EC_EXTEND;
using ItemsChoiceType = Jalvador.EtherCATLib.EC_EXTEND.ItemsChoiceType;
using Jalvador.EtherCATLib.ESI;
using Jalvador.EtherCATLib.Models;
using Jalvador.EtherCATLib.Models.EniWrapper;
using Xunit;

namespace JalvadorEtherCATLib.Tests
{
    public class DeviceTests
    {
        private const string Esi =
@"<EtherCATInfo>
  <Vendor><Id>#x0000009A</Id><Name>Test Vendor</Name></Vendor>
  <Descriptions>
    <Groups><Group><Type>Drive</Type><Name>Drives</Name></Group></Groups>
    <Devices>
      <Device Physics=""YY"">
        <Type ProductCode=""#x00001234"" RevisionNo=""#x00000002"">TD1</Type>
        <Name>Test drive (1-axis)</Name>
        <GroupType>Drive</GroupType>
        <Fmmu>Outputs</Fmmu><Fmmu>Inputs</Fmmu><Fmmu>MBoxState</Fmmu>
        <Sm StartAddress=""#x1000"" ControlByte=""#x26"" DefaultSize=""128"">MBoxOut</Sm>
        <Sm StartAddress=""#x1080"" ControlByte=""#x22"" DefaultSize=""128"">MBoxIn</Sm>
        <Sm StartAddress=""#x1100"" ControlByte=""#x64"">Outputs</Sm>
        <Sm StartAddress=""#x1400"" ControlByte=""#x20"">Inputs</Sm>
        <RxPdo Sm=""2"" Mandatory=""true"">
          <Index>#x1600</Index><Name>Outputs</Name><Exclude>#x1601</Exclude>
          <Entry><Index>#x6040</Index><SubIndex>0</SubIndex><BitLen>16</BitLen><Name>Controlword</Name><DataType>UINT</DataType></Entry>
          <Entry><Index>#x607A</Index><SubIndex>0</SubIndex><BitLen>32</BitLen><Name>Target position</Name><DataType>DINT</DataType></Entry>
        </RxPdo>
        <RxPdo>
          <Index>#x1601</Index><Name>Velocity</Name><Exclude>#x1600</Exclude>
          <Entry><Index>#x60FF</Index><SubIndex>0</SubIndex><BitLen>32</BitLen><Name>Target velocity</Name><DataType>DINT</DataType></Entry>
        </RxPdo>
        <TxPdo Sm=""3"" Fixed=""true"">
          <Index>#x1A00</Index><Name>Inputs</Name>
          <Entry><Index>#x6041</Index><SubIndex>0</SubIndex><BitLen>16</BitLen><Name>Statusword</Name><DataType>UINT</DataType></Entry>
          <Entry><Index>#x6064</Index><SubIndex>0</SubIndex><BitLen>32</BitLen><Name>Position actual value</Name><DataType>DINT</DataType></Entry>
        </TxPdo>
        <Mailbox DataLinkLayer=""true"">
          <CoE SdoInfo=""true"">
            <InitCmd><Transition>PS</Transition><Index>#x6060</Index><SubIndex>0</SubIndex><Data>08</Data><Comment>mode</Comment></InitCmd>
          </CoE>
        </Mailbox>
      </Device>
    </Devices>
  </Descriptions>
</EtherCATInfo>";

        private static readonly ObjectInfo[] KnownRx =
        {
            new ObjectInfo("CTRL_WORD", "0x6040", "UINT", "16", null),
            new ObjectInfo("TARGET_POS", "0x607A", "DINT", "32", null),
        };

        private static readonly ObjectInfo[] KnownTx =
        {
            new ObjectInfo("STATUS_WORD", "0x6041", "UINT", "16", null),
            new ObjectInfo("ACTUAL_POS", "0x6064", "DINT", "32", null),
        };

        private static Device ReadDevice(string esi = Esi) => EsiDevice.Read(esi, KnownRx, KnownTx);

        [Fact]
        public void CloneNamesTheCopyWithTheSuffixOnlyWhenAsked()
        {
            Device device = ReadDevice();

            Assert.Equal("Test drive (1-axis)", device.Clone(includeProductNameSuffix: false).ProductName);
            Assert.Equal("Test drive (1-axis)" + Device.ProductNameSuffix, device.Clone(includeProductNameSuffix: true).ProductName);
        }

        [Fact]
        public void PdoMappingFollowsTheDeviceDescription()
        {
            Device device = ReadDevice();

            Assert.Equal("0x0000009A", device.VendorID);
            Assert.Equal("TEST_DRIVE_1_AXIS", device.ProfileName);
            Assert.Equal("CoE", device.MboxProtocols);
            Assert.True(device.HasMailboxFmmu);
            Assert.Equal(new[] { "MBOXOUT", "MBOXIN", "OUTPUTS", "INPUTS" }, device.SyncManagers.Select(s => s.Function));

            // channels with a sync manager are assigned; the other one excludes the first
            PDOMapping[] rx = device.RxPDO.Channels.ToArray();
            Assert.Equal(new[] { "0x1600", "0x1601" }, rx.Select(c => c.Address));
            Assert.True(rx[0].IsUsed);
            Assert.False(rx[1].CanBeUsed);
            Assert.Equal(new[] { "CTRL_WORD", "TARGET_POS" }, device.RxPDO.ProcessData.Where(p => !p.IsLastNULL).Select(p => p.MapTo));
            Assert.Equal(48, device.RxPDO.BitLengthLocal);
            Assert.Equal(new[] { "STATUS_WORD", "ACTUAL_POS" }, device.TxPDO.ProcessData.Where(p => !p.IsLastNULL).Select(p => p.MapTo));

            // the imported command stays first; the variable channel's mapping and the
            // assignment follow as CoE start-up commands
            InitCmd_CoE[] cmds = device.InitCmds.OfType<InitCmd_CoE>().ToArray();
            Assert.Equal("0x6060", cmds[0].Index);
            Assert.Equal("0x08", cmds[0].Data);
            Assert.Equal(new[] { "0x00", "0x60400010", "0x607A0020", "0x02" }, cmds.Where(c => c.Index == "0x1600").Select(c => c.Data));
            Assert.Equal(new[] { "0x00", "0x1600", "0x01" }, cmds.Where(c => c.Index == "0x1C12").Select(c => c.Data));
        }
    
        [Fact]
        public void EntriesMapToControllerVariablesByAxis()
        {
            // a second axis repeats the profile objects 0x800 on; an object the controller does
            // not know gets a plain variable of its size
            Device device = ReadDevice(Esi.Replace("<Entry><Index>#x607A</Index><SubIndex>0</SubIndex><BitLen>32</BitLen>",
                "<Entry><Index>#x6840</Index><SubIndex>0</SubIndex><BitLen>16</BitLen><Name>Controlword 2</Name><DataType>UINT</DataType></Entry>" +
                "<Entry><Index>#x2000</Index><SubIndex>1</SubIndex><BitLen>64</BitLen>"));

            Pdo[] outputs = device.RxPDO.ProcessData.Where(p => !p.IsLastNULL).ToArray();

            Assert.Equal(new[] { "CTRL_WORD", "CTRL_WORD", "TARGET_VR_FLOAT64" }, outputs.Select(p => p.MapTo));
            Assert.Equal(new[] { "0", "1", "0" }, outputs.Select(p => p.AxisOffset));
            Assert.Equal(new[] { "0x6040:0", "0x6840:0", "0x2000:1" }, outputs.Select(p => p.Address));
            Assert.Contains("CTRL_WORD", ProcessVariableMappingFactory.ListTargets(ProcessVariableMappingFactory.Mask.Axis | ProcessVariableMappingFactory.Mask.Rx));
        }

        [Fact]
        public void SlotModulesAddTheirPdosAtTheSlotsOffset()
        {
            Device device = ReadDevice(Esi
                .Replace("<Mailbox ", @"<Slots><Slot MinInstances=""2"" MaxInstances=""2"" SlotPdoIncrement=""1"" SlotIndexIncrement=""#x10""><Name>IO</Name><ModuleIdent Default=""1"">#x00000101</ModuleIdent></Slot></Slots><Mailbox ")
                .Replace("</Devices>", @"</Devices><Modules><Module><Type ModuleIdent=""#x00000101"">IN8</Type><Name>8 inputs</Name>
                    <TxPdo Sm=""3""><Index>#x1A10</Index><Name>In</Name><Entry><Index>#x6000</Index><SubIndex>1</SubIndex><BitLen>8</BitLen><Name>Inputs</Name><DataType>USINT</DataType></Entry></TxPdo></Module></Modules>"));

            Assert.True(device.IsModular);
            Assert.Equal(new[] { "0x1A00", "0x1A10", "0x1A11" }, device.TxPDO.Channels.Select(c => c.AddressEffective));
            Assert.Equal(new[] { "0x6041:0", "0x6064:0", "0x6000:1", "0x6010:1" }, device.TxPDO.ProcessData.Where(p => !p.IsLastNULL).Select(p => p.AddressEffective));
            Assert.Equal(new[] { "0x00", "0x00000101", "0x00000101", "0x02" }, device.InitCmds.OfType<InitCmd_CoE>().Where(c => c.Index == "0xF030").Select(c => c.Data));

            // a slot taken out takes its module's PDO with it
            device.Slots.RemoveAt(1);

            Assert.Equal(new[] { "0x1A00", "0x1A10" }, device.TxPDO.Channels.Select(c => c.AddressEffective));
            Assert.Equal("0x01", device.InitCmds.OfType<InitCmd_CoE>().Last(c => c.Index == "0xF030").Data);
        }

        [Fact]
        public void ACopyKeepsTheFixedChannelInUse()
        {
            Device copy = ReadDevice().Clone(copyProcessData: true, copySlots: false);

            Assert.True(copy.TxPDO.Channels.Single().IsUsed);
        }

        [Fact]
        public void AnEntryTakesTheEffectiveIndexItIsGiven()
        {
            Pdo entry = ReadDevice().RxPDO.Channels.First().Entries.First();

            entry.IndexEffective = "0x6041";

            Assert.Equal("0x6041", entry.Index);
        }

        [Fact]
        public void ProfileGeneratorWritesTheDeviceAndKeepsNamesUnique()
        {
            Device device = ReadDevice().WithServo();
            var generator = (ProfileGenerator)ProfileGenerator.GetProfileGenerator(device);
            generator.PreferredProfileIndex = 0;
            // a position drive runs in cyclic synchronous position mode
            generator.ProcessDeviceChange(device, new System.ComponentModel.PropertyChangedEventArgs(nameof(Device.AType)));

            EtherCAT_t data = generator.Generate(device);

            Profile_t profile = data.Profiles.Single();
            Assert.Equal(new[] { "0", "0", "TEST_DRIVE_1_AXIS", "0x0000009A", "0x00001234", "0", "POSITION", "0" },
                new[] { profile.Index, profile.ProfileIndex, profile.Name, profile.Vid, profile.Pid, profile.Rev, profile.Atype, profile.SlvCfgIndex });
            Assert.Equal("Test Vendor", data.Vendors.Single().Name);
            Assert.Equal(new[] { "CTRL_WORD", "TARGET_POS", "NULL" }, data.RxPdos.Single().Entry.Select(e => e.Name));
            Assert.Equal(new[] { "2", "4", "0" }, data.RxPdos.Single().Entry.Select(e => e.Length));
            Assert.Equal(new[] { "MBoxOut", "MBoxIn", "OUTPUTS", "INPUTS" }, data.EscCfgs.Single().Sm.Select(s => s.Function.ToString()));
            Assert.Equal("SDO_TEST_DRIVE_1_AXIS", data.SdoInitCmds.Single().Name);
            Assert.Equal("0x6060", data.SdoInitCmds.Single().Entry[0].Index);
            SlvCfg_t cfg = data.SlvCfgs.Single();
            Assert.Equal("SERVO", cfg.Items[System.Array.IndexOf(cfg.ItemsElementName, ItemsChoiceType.SlaveType)]);
            Assert.Equal("CSP", ((CycData_t)cfg.Items[System.Array.IndexOf(cfg.ItemsElementName, ItemsChoiceType.CycData)]).CtrlMode);
            Assert.Equal("RXPDO_PROFILE", cfg.Items[System.Array.IndexOf(cfg.ItemsElementName, ItemsChoiceType.RxPdoIndex)]);

            // the same device again: next profile index, renamed lists, one vendor
            generator.Generate(ReadDevice().WithServo(), null, data);

            Assert.Equal(new[] { "0", "1" }, data.Profiles.Select(p => p.ProfileIndex));
            Assert.Equal(new[] { "RXPDO_PROFILE", "RXPDO_PROFILE_1" }, data.RxPdos.Select(p => p.Name));
            Assert.Equal(new[] { "SDO_TEST_DRIVE_1_AXIS", "SDO_TEST_DRIVE_1_AXIS_1" }, data.SdoInitCmds.Select(p => p.Name));
            Assert.Single(data.Vendors);
        }
    }

    internal static class DeviceTestExtensions
    {
        public static Device WithServo(this Device device)
        {
            device.SlaveType = "SERVO";
            device.AType = "POSITION";
            device.AxesCount = "1";
            return device;
        }
    }
}
