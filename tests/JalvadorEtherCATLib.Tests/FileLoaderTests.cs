using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Jalvador.EtherCATLib.EC_EXTEND;
using Jalvador.EtherCATLib.ENI;
using Jalvador.EtherCATLib.ESI;
using Jalvador.EtherCATLib.Models;
using ItemsChoiceType = Jalvador.EtherCATLib.EC_EXTEND.ItemsChoiceType;
using Xunit;

namespace JalvadorEtherCATLib.Tests
{
    public class FileLoaderTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "ecat_" + Guid.NewGuid().ToString("N"));

        public FileLoaderTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        // The loaders hand these types to ParameterRepository (029), whose WPF ResourceDictionary
        // field keeps it from loading under Mono; the same XmlSerializer calls are made here.
        private static T Read<T>(string path) where T : class
        {
            using (var reader = XmlReader.Create(path))
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
        }

        private static void Write<T>(T data, string path) where T : class
        {
            using (var writer = XmlWriter.Create(path, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true }))
                new XmlSerializer(typeof(T)).Serialize(writer, data);
        }

        [Fact]
        public void EsiFileIsRead()
        {
            string path = Path.Combine(_dir, "device.xml");
            File.WriteAllText(path,
@"<?xml version=""1.0""?>
<EtherCATInfo>
  <Vendor><Id>#x0000009A</Id><Name>Test Vendor</Name></Vendor>
  <Descriptions>
    <Groups><Group><Type>Drive</Type><Name>Drives</Name></Group></Groups>
    <Devices>
      <Device Physics=""YY"">
        <Type ProductCode=""#x00001234"" RevisionNo=""#x00000002"">TD1</Type>
        <Name>Test drive</Name>
        <GroupType>Drive</GroupType>
        <Sm MinSize=""34"" MaxSize=""128"" DefaultSize=""128"" StartAddress=""#x1000"" ControlByte=""#x26"">MBoxOut</Sm>
        <Sm StartAddress=""#x1100"" ControlByte=""#x64"">Inputs</Sm>
        <TxPdo Fixed=""1"" Sm=""1"">
          <Index>#x1a00</Index><Name>Status</Name>
          <Entry><Index>#x6041</Index><SubIndex>0</SubIndex><BitLen>16</BitLen><Name>Statusword</Name><DataType>UINT</DataType></Entry>
        </TxPdo>
        <Mailbox DataLinkLayer=""true"">
          <CoE SdoInfo=""true"">
            <InitCmd><Transition>PS</Transition><Transition>SO</Transition><Index>#x6060</Index><SubIndex>0</SubIndex><Data>08</Data><Comment>mode</Comment></InitCmd>
          </CoE>
        </Mailbox>
        <VendorSpecific>
          <ProfileDescriptions>
            <Profile ProfileNo=""5001"" Mode=""8""><Name LcId=""1033"">Position</Name><Name LcId=""1031"">Position DE</Name></Profile>
          </ProfileDescriptions>
        </VendorSpecific>
      </Device>
    </Devices>
  </Descriptions>
</EtherCATInfo>");

            EtherCATInfo info = Read<EtherCATInfo>(path);

            Assert.Equal("#x0000009A", info.Vendor.Id);
            Assert.Equal("Test Vendor", info.Vendor.Name[0].Value);
            Assert.Equal("Drive", info.Descriptions.Groups.Single().Type);
            EtherCATInfoDescriptionsDevice dev = info.Descriptions.Devices.Single();
            Assert.Equal("#x00001234", dev.Type.ProductCode);
            Assert.Equal("YY", dev.Physics);
            Assert.Equal(new[] { "MBoxOut", "Inputs" }, dev.Sm.Select(s => s.Value));
            Assert.Equal("#x1000", dev.Sm[0].StartAddress);
            Assert.Equal("#x6041", dev.TxPdo.Single().Entry.Single().Index.Value);
            Assert.Equal(1, dev.TxPdo[0].Sm);
            Assert.True(dev.Mailbox.DataLinkLayer);
            DeviceTypeMailboxCoEInitCmd cmd = dev.Mailbox.CoE.InitCmd.Single();
            Assert.Equal(new[] { DeviceTypeMailboxCoEInitCmdTransition.PS, DeviceTypeMailboxCoEInitCmdTransition.SO }, cmd.Transition);
            Assert.Equal(new byte[] { 0x08 }, cmd.Data.Value);

            // the device's own profile list, read from its vendor-specific part as EsiFile does
            JalvadorEtherCATProfileInfo profile = JalvadorEtherCATProfileInfo.DescriptionsFromXml(dev.VendorSpecific?.Any).Single();
            Assert.Equal(5001, profile.ProfileNo);
            Assert.Equal(8, profile.CtrlMode);
            Assert.Equal("Position DE", profile.DisplayNames[1031]);
        }

        [Fact]
        public void EniConfigIsSavedAndLoadedBack()
        {
            var eni = new EtherCATConfig
            {
                Config = new EtherCATConfigConfig
                {
                    Master = new EtherCATConfigConfigMaster
                    {
                        Info = new EtherCATConfigConfigMasterInfo { Name = "Master", Destination = new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF }, EtherType = new byte[] { 0xA4, 0x88 } }
                    },
                    Slave = new[]
                    {
                        new EtherCATConfigConfigSlave
                        {
                            Info = new EtherCATConfigConfigSlaveInfo { Name = "[SERVO]Drive", PhysAddr = 1001, VendorId = 0x9A, ProductCode = 0x1234 },
                            Mailbox = new EtherCATConfigConfigSlaveMailbox
                            {
                                Protocol = new[] { EtherCATConfigConfigSlaveMailboxProtocol.CoE },
                                CoE = new EtherCATConfigConfigSlaveMailboxCoE
                                {
                                    InitCmds = new[] { new EtherCATConfigConfigSlaveMailboxCoEInitCmd { Transition = new[] { TransitionType.PS }, Index = 0x6060, Ccs = 1, Data = new byte[] { 8 } } }
                                }
                            }
                        }
                    },
                    Cyclic = new[] { new EtherCATConfigConfigCyclic { CycleTime = 1000, CycleTimeSpecified = true } },
                    ProcessImage = new EtherCATConfigConfigProcessImage
                    {
                        Inputs = new EtherCATConfigConfigProcessImageInputs { ByteSize = 4, Variable = new[] { new VariableType { Name = "AXIS_0.Statusword", DataType = "UINT", BitSize = 16, BitOffs = 0 } } }
                    }
                }
            };

            string path = Path.Combine(_dir, "config.xml");
            Write(eni, path);
            EtherCATConfig back = Read<EtherCATConfig>(path);

            Assert.Equal("Master", back.Config.Master.Info.Name);
            Assert.Equal(new byte[] { 0xA4, 0x88 }, back.Config.Master.Info.EtherType);
            EtherCATConfigConfigSlave slave = back.Config.Slave.Single();
            Assert.Equal(1001, slave.Info.PhysAddr);
            Assert.Equal(0x1234, slave.Info.ProductCode);
            Assert.Equal(EtherCATConfigConfigSlaveMailboxProtocol.CoE, slave.Mailbox.Protocol.Single());
            Assert.Equal(0x6060, slave.Mailbox.CoE.InitCmds.Single().Index);
            Assert.Equal(TransitionType.PS, slave.Mailbox.CoE.InitCmds[0].Transition.Single());
            Assert.Equal(1000, back.Config.Cyclic.Single().CycleTime);
            Assert.Equal("AXIS_0.Statusword", back.Config.ProcessImage.Inputs.Variable.Single().Name);
        }

        [Fact]
        public void EcExtendFileRoundTrips()
        {
            var data = new EtherCAT_t
            {
                Version = "1.0.0",
                Vendors = new[] { new Vendor_t { Vid = "0x0000009A", Name = "Test Vendor" } },
                Profiles = new[] { new Profile_t { Index = "0", ProfileIndex = "0", Name = "TD1", Vid = "0x0000009A", Pid = "0x1234", Rev = "0", Atype = "POSITION", SlvCfgIndex = "0" } },
                SlvCfgs = new[]
                {
                    new SlvCfg_t
                    {
                        Items = new object[] { "0", "SERVO", 1, new CycData_t { Atype = "POSITION", CtrlMode = "CSP" } },
                        ItemsElementName = new[] { ItemsChoiceType.Index, ItemsChoiceType.SlaveType, ItemsChoiceType.Axes, ItemsChoiceType.CycData }
                    }
                },
                EscCfgs = new[] { new EscCfg_t { Index = "0", Sm = new[] { new Sm_t { Index = "2", Startaddress = "0x1100", Function = SmFunction_t.OUTPUTS } } } },
                RxPdos = new[] { new Pdo_t { Index = "0", IndexSpecified = true, Name = "RX", Entry = new[] { new PdoEntry_t { Name = "AXIS.ControlWord", Length = "2", LengthSpecified = true } } } }
            };
            string path = Path.Combine(_dir, "EC_EXTEND.xml");

            Write(data, path);
            EtherCAT_t back = Read<EtherCAT_t>(path);

            Assert.StartsWith("<EtherCAT ", File.ReadAllText(path));
            Assert.Equal("1.0.0", back.Version);
            Assert.Equal("Test Vendor", back.Vendors.Single().Name);
            Assert.Equal("POSITION", back.Profiles.Single().Atype);
            SlvCfg_t cfg = back.SlvCfgs.Single();
            Assert.Equal(new[] { ItemsChoiceType.Index, ItemsChoiceType.SlaveType, ItemsChoiceType.Axes, ItemsChoiceType.CycData }, cfg.ItemsElementName);
            Assert.Equal(1, cfg.Items[2]);
            Assert.Equal("CSP", ((CycData_t)cfg.Items[3]).CtrlMode);
            Assert.Equal(SmFunction_t.OUTPUTS, back.EscCfgs.Single().Sm.Single().Function);
            Assert.Equal("AXIS.ControlWord", back.RxPdos.Single().Entry.Single().Name);
        }
    }
}
