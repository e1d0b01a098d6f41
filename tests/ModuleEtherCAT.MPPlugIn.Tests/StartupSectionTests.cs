using System;
using System.Linq;
using System.Net;
using Jalvador.CommunicationsLibrary;
using Jalvador.PlugIns.ModuleEtherCAT;
using MC400SimulatorLib;
using Xunit;

namespace ModuleEtherCAT.MPPlugIn.Tests
{
    /// <summary>
    /// The EtherCAT section the STARTUP program editor writes: its lines, run by the controller stand-in on
    /// 127.0.0.1 and a free port, set the slaves' CoE objects; read back, they give the editor its entries again.
    /// </summary>
    public class StartupSectionTests : IDisposable
    {
        private readonly SimulatedController simulated = new SimulatedController(IPAddress.Loopback, 0);
        private readonly CommunicationsPort port = new CommunicationsPort();

        public StartupSectionTests()
        {
            simulated.Start();
            simulated.PlugEtherCATSlave(0, 1001);
            var context = new TimeoutCommunicationsContext(5000);
            Assert.True(port.CreateTCP("127.0.0.1", (short)simulated.CommandPort, 0, 0, 2000, false, context), context.Error.ErrorString);
            Assert.True(port.Open(CommunicationsCapability_t.mpe, context), context.Error.ErrorString);
        }

        public void Dispose()
        {
            port.Close(CommunicationsCapability_t.all);
            simulated.Dispose();
        }

        [Fact]
        public void TheGeneratedSectionWritesTheSlavesCoEObjects()
        {
            var modeOfOperation = new EtherCATStartupSection.Entry(0, 1001) { Index = 0x6060, SubIndex = 0, DataType = CO.DataType.INTEGER8, Value = "8" };
            var deviceName = new EtherCATStartupSection.Entry(0, 1001) { Index = 0x1008, SubIndex = 0, DataType = CO.DataType.VISIBLE_STRING, Value = "axis \"A\"" };

            string[] lines = EtherCATStartupSection.Generate(new[] { modeOfOperation, deviceName });

            Assert.Equal("ETHERCAT($40,0,1001,$6060,0,2,8)", lines[1]);
            Assert.Equal("ETHERCAT($40,0,1001,$1008,0,9,\"axis A\")", lines[2]);
            // the section as the STARTUP program runs it, line by line (its comment aside)
            foreach (string line in lines.Where(l => !l.StartsWith("'")))
            {
                var command = new CommandData(line);
                var context = new TimeoutCommunicationsContext(5000);
                Assert.True(port.CommandQueue.Execute(Channel_t.channel0, ref command, context), context.Error.ErrorString);
            }
            var read = new TimeoutCommunicationsContext(5000);
            Assert.True(CO.ExecuteCANOpenRead(port.CommandQueue, 0, 1001, 0x6060, 0, CO.DataType.INTEGER8, out object mode, read), read.Error.ErrorString);
            Assert.Equal((sbyte)8, mode);

            var parsed = EtherCATStartupSection.Parse(lines);
            Assert.Equal(new uint[] { 0x6060, 0x1008 }, parsed.Select(e => e.Index));
            Assert.Equal(new[] { "8", "axis A" }, parsed.Select(e => e.Value));
            Assert.True(parsed.All(e => e.IsOfDevice(0, 1001)));
        }

        [Fact]
        public void NoEntriesMeanNoSectionAndForeignLinesAreSkipped()
        {
            Assert.Empty(EtherCATStartupSection.Generate(Enumerable.Empty<EtherCATStartupSection.Entry>()));
            Assert.Empty(EtherCATStartupSection.Parse(new[] { "' comment", "ETHERCAT($75,0,1001,-1)", "VR(10)=ETHERCAT($41,0,1,$6060,0,2)" }));
        }
    }
}
