using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Jalvador.DrivesLib.Models.EtherCAT;
using Jalvador.EtherCATLib.ESI;
using Jalvador.EtherCATLib.Models;
using Xunit;

namespace ElbeNor.Tests
{
    public class PdoMappingGroupTests
    {
        // One axis whose Rx PDO is either the position (0x1600) or the velocity (0x1601) mapping object.
        private const string Esi =
@"<EtherCATInfo>
  <Vendor><Id>#x0000009A</Id><Name>Test Vendor</Name></Vendor>
  <Descriptions>
    <Groups><Group><Type>Drive</Type><Name>Drives</Name></Group></Groups>
    <Devices>
      <Device Physics=""YY"">
        <Type ProductCode=""#x00001234"" RevisionNo=""#x00000002"">TD1</Type>
        <Name>Test drive</Name>
        <GroupType>Drive</GroupType>
        <Sm StartAddress=""#x1100"" ControlByte=""#x64"">Outputs</Sm>
        <Sm StartAddress=""#x1400"" ControlByte=""#x20"">Inputs</Sm>
        <RxPdo Sm=""0"">
          <Index>#x1600</Index><Name>Position</Name><Exclude>#x1601</Exclude>
          <Entry><Index>#x6040</Index><SubIndex>0</SubIndex><BitLen>16</BitLen><Name>Controlword</Name><DataType>UINT</DataType></Entry>
          <Entry><Index>#x607A</Index><SubIndex>0</SubIndex><BitLen>32</BitLen><Name>Target position</Name><DataType>DINT</DataType></Entry>
        </RxPdo>
        <RxPdo>
          <Index>#x1601</Index><Name>Velocity</Name><Exclude>#x1600</Exclude>
          <Entry><Index>#x60FF</Index><SubIndex>0</SubIndex><BitLen>32</BitLen><Name>Target velocity</Name><DataType>DINT</DataType></Entry>
        </RxPdo>
        <TxPdo Sm=""1"" Fixed=""true"">
          <Index>#x1A00</Index><Name>Inputs</Name>
          <Entry><Index>#x6041</Index><SubIndex>0</SubIndex><BitLen>16</BitLen><Name>Statusword</Name><DataType>UINT</DataType></Entry>
        </TxPdo>
        <Mailbox DataLinkLayer=""true""><CoE SdoInfo=""true"" /></Mailbox>
      </Device>
    </Devices>
  </Descriptions>
</EtherCATInfo>";

        private static readonly ObjectInfo[] KnownRx = { new ObjectInfo("CTRL_WORD", "0x6040", "UINT", "16", null) };
        private static readonly ObjectInfo[] KnownTx = { new ObjectInfo("STATUS_WORD", "0x6041", "UINT", "16", null) };

        private static Device ReadDevice() => JalvadorEtherCATLib.Tests.EsiDevice.Read(Esi, KnownRx, KnownTx);

        private static DeviceModuleConfig_EtherCAT ModuleConfig(Device device, int maxRxObjects = -1) =>
            new DeviceModuleConfig_EtherCAT("Axis", false, true, "SPEED", new[] { "POSITION", "SPEED" }, null, null, device,
                "0x1600", "0x1A00", 0, 0, 0, 0, maxRxObjects, -1, -1, -1);

        [Fact]
        public void Generate_UsesTheActiveGroupsMappingObjectInsteadOfTheModulesOwn()
        {
            Device device = ReadDevice();
            var generator = new DeviceProfileGenerator_EtherCAT(null, null, "SERVO", true, true);

            generator.Apply(device, new[] { ModuleConfig(device) }, new PdoMappingGroup("Velocity", "CSV", "0x1601", null), 100, 200);

            PDOMapping[] rx = device.RxPDO.Channels.ToArray();
            Assert.False(rx[0].IsUsed);
            Assert.True(rx[1].IsUsed);
            Assert.True(device.TxPDO.Channels.Single().IsUsed);
            Assert.Equal("SPEED", device.AType);
            Assert.Equal("CSV", device.ControlMode);
            Assert.Equal("100", device.VRInAddress);

            // a group that names no mapping object leaves the module its own
            generator.Apply(device, new[] { ModuleConfig(device) }, new PdoMappingGroup("Default", "Default", null, null), 100, 200);
            Assert.True(rx[0].IsUsed);
            Assert.False(rx[1].IsUsed);
        }

        [Fact]
        public void Validate_HoldsTheModuleToItsControlModesAndPdoLimits()
        {
            Device device = ReadDevice();
            string message;

            Assert.True(ModuleConfig(device).Validate(out message));

            var tooMany = ModuleConfig(device, maxRxObjects: 1);
            Assert.False(tooMany.Validate(out message));
            tooMany.IsUsed = false;
            Assert.True(tooMany.Validate(out message));

            var badMode = ModuleConfig(device);
            badMode.ControlMode = "TORQUE";
            Assert.False(badMode.Validate(out message));
        }
    }
}
