using System;
using System.IO;
using System.Linq;
using System.Net;
using Jalvador.CommunicationsLibrary;
using Jalvador.PlugIns.BinaryFileSupport.Views.BinaryItemEditor;
using MC400SimulatorLib;
using Xunit;

namespace BinaryFileSupport.MPPlugIn.Tests
{
    /// <summary>
    /// A binary item's file goes to the controller as its descriptor's program type (binary) and comes
    /// back byte for byte, as the binary editor shows it; against the controller stand-in on 127.0.0.1
    /// and a free port. (The item and descriptor carry WPF types, which Mono cannot load.)
    /// </summary>
    public class BinaryItemTransferTests : IDisposable
    {
        private readonly SimulatedController controller = new SimulatedController(IPAddress.Loopback, 0);
        private readonly CommunicationsPort port = new CommunicationsPort();
        private readonly string folder = Path.Combine(Path.GetTempPath(), "bin-tests-" + Guid.NewGuid().ToString("N"));

        public BinaryItemTransferTests()
        {
            controller.Start();
            Directory.CreateDirectory(folder);
            var context = new TimeoutCommunicationsContext(5000);
            Assert.True(port.CreateTCP("127.0.0.1", (short)controller.CommandPort, 0, 0, 2000, false, context), context.Error.ErrorString);
            Assert.True(port.Open(CommunicationsCapability_t.mpe, context), context.Error.ErrorString);
            // the program's connection works in channel mode, where blocks come on channel -1
            Assert.True(port.SetChannelMode(ChannelMode_t.on, false, false, context), context.Error.ErrorString);
        }

        public void Dispose()
        {
            port.Close(CommunicationsCapability_t.all);
            controller.Dispose();
            Directory.Delete(folder, true);
        }

        [Fact]
        public void BinaryFileIsSentToTheControllerAndReadBackUnchanged()
        {
            // every byte value, and a length that is no multiple of the 150-byte transfer blocks
            byte[] data = Enumerable.Range(0, 700).Select(i => (byte)(i * 7)).ToArray();
            string source = Path.Combine(folder, "DATA.BIN");
            File.WriteAllBytes(source, data);

            var context = new TimeoutCommunicationsContext(5000);
            Assert.True(port.ProgramFromPcToController(new[] { new ProgramProtocol.ProgramEntry(source, "DATA", ProgramType_t.binary) },
                PROJECT_ENCRYPTION.KeyType_t.NoKey, null, false, ProgramProtocol.ProgramTransferType_t.fast, context), context.Error.ErrorString);

            string copy = Path.Combine(folder, "COPY.BIN");
            context = new TimeoutCommunicationsContext(5000);
            Assert.True(port.ProgramFromControllerToPc(new[] { new ProgramProtocol.ProgramEntry(copy, "DATA", ProgramType_t.binary) },
                ProgramProtocol.ProgramTransferType_t.fast, context), context.Error.ErrorString);

            Assert.Equal(data, File.ReadAllBytes(copy));
            var lines = HexDump.Lines(File.ReadAllBytes(copy)).ToList();
            Assert.Equal(44, lines.Count);
            Assert.Equal("00000000  00 07 0E 15 1C 23 2A 31 38 3F 46 4D 54 5B 62 69  .....#*18?FMT[bi", lines[0]);
            Assert.StartsWith("000002B0  ", lines[43]);
        }
    }
}
