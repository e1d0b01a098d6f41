using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using Jalvador.CommunicationsLibrary;
using MC400SimulatorLib;
using Xunit;

namespace JalvadorCommunicationsLibrary.Tests
{
    /// <summary>
    /// 017 as a program uses it - a TCP port from its own factory, commands through CommandQueue and the
    /// command classes - against the controller stand-in on 127.0.0.1 and a free port.
    /// </summary>
    public partial class ControllerLinkTests : IDisposable
    {
        private readonly SimulatedController controller;
        private readonly CommunicationsPort port = new CommunicationsPort();
        private readonly string folder = Path.Combine(Path.GetTempPath(), "jcl-tests-" + Guid.NewGuid().ToString("N"));

        public ControllerLinkTests()
        {
            controller = new SimulatedController(IPAddress.Loopback, 0);
            controller.Start();
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            port.Close(CommunicationsCapability_t.all);
            controller.Dispose();
            Directory.Delete(folder, true);
        }

        private static ICommunicationsContext Context()
        {
            return new TimeoutCommunicationsContext(5000);
        }

        private CommandQueue Connect(int mpePort, CommunicationsPort to = null)
        {
            to = to ?? port;
            var context = Context();
            // 017 keeps port numbers in a short; ports above 32767 wrap and are read back unsigned
            Assert.True(to.CreateTCP("127.0.0.1", (short)mpePort, 0, 0, 2000, false, context), context.Error.ErrorString);
            Assert.True(to.Open(CommunicationsCapability_t.mpe, context), context.Error.ErrorString);
            return to.CommandQueue;
        }

        [Fact]
        public void ConnectsAndReadsTheControllerVersion()
        {
            controller.FirmwareVersion = "2.0345";
            var queue = Connect(controller.CommandPort);
            var context = Context();

            Assert.True(SystemVariable.ExecuteGet(queue, "VERSION", out string version, context), context.Error.ErrorString);
            Assert.Equal("2.0345", version);
        }

        [Fact]
        public void SetsAndReadsVrAndTableValues()
        {
            var queue = Connect(controller.CommandPort);
            var context = Context();

            Assert.True(VR.ExecuteSet(queue, 12, 3.25, context), context.Error.ErrorString);
            Assert.True(VR.ExecuteGet(queue, 12, out double vr, context), context.Error.ErrorString);
            Assert.Equal(3.25, vr);

            Assert.True(TABLE.ExecuteSet(queue, new TABLE.RangeSet_t(100, 1.5, -2, 7), context), context.Error.ErrorString);
            var values = new double?[3];
            Assert.True(TABLE.ExecuteGet(queue, new TABLE.RangeGet_t(100, 3), values, context), context.Error.ErrorString);
            Assert.Equal(new double?[] { 1.5, -2, 7 }, values);
        }

        [Fact]
        public void ReadsSixtyFourOutputsAsTheExactIntegerOfTheirBits()
        {
            var queue = Connect(controller.CommandPort);
            var context = Context();

            Assert.True(OP.Execute(queue, 5, true, context), context.Error.ErrorString);
            Assert.True(OP.Execute(queue, 60, true, context), context.Error.ErrorString);
            Assert.True(READ_OP.Execute(queue, 0, 63, out ulong bitmap, context), context.Error.ErrorString);
            Assert.Equal((1UL << 60) | (1UL << 5), bitmap);
        }

        [Fact]
        public void KeepsTheProjectNameAsItIsSetAndReadByTheProgram()
        {
            var queue = Connect(controller.CommandPort);
            var context = Context();
            var info = new SystemVariable.Info_t("PROJECT_NAME") { value = "\"Cell 4\"" };

            Assert.True(SystemVariable.ExecuteSet(queue, info, context), context.Error.ErrorString);
            var read = new SystemVariable.Info_t("PROJECT_NAME");
            Assert.True(SystemVariable.ExecuteGet(queue, read, null, context), context.Error.ErrorString);
            Assert.Equal("Cell 4", read.value);
        }

        [Fact]
        public void ReadsTheIpAddressAsTheEthernetInterfaceGivesIt()
        {
            var queue = Connect(controller.CommandPort);
            var context = Context();
            var info = new SystemVariable.Info_t("IP_ADDRESS");

            Assert.True(SystemVariable.ExecuteGet(queue, info, null, context), context.Error.ErrorString);
            Assert.True(ETHERNET.ExecuteGet(queue, -1, ETHERNET.Function_t.IPAddress, out _, out string address, context), context.Error.ErrorString);
            Assert.Equal("127.0.0.1", address);
            Assert.Equal(address, info.value);
        }

        [Fact]
        public void RunsACommandLineAndReadsItsOutput()
        {
            var queue = Connect(controller.CommandPort);
            var context = Context();
            var command = new CommandData("VR(1)=4:PRINT VR(1)*2+1[1]");

            Assert.True(queue.Execute(Channel_t.channel0, ref command, context), context.Error.ErrorString);
            Assert.Equal("9.0\r\n", command.data);
        }

        // in channel mode the controller doubles a literal ESC, and a terminal reads one back
        [Fact]
        public void ReadsALiteralEscapeOnAChannelInChannelMode()
        {
            Connect(controller.CommandPort);
            var context = Context();
            Assert.True(port.SetChannelMode(ChannelMode_t.on, false, false, context), context.Error.ErrorString);
            Assert.True(port.Write(Channel_t.channel0, "PRINT \"A\u001BB\"\r", context), context.Error.ErrorString);

            string text = "";
            for (var deadline = DateTime.UtcNow.AddSeconds(5); !text.Contains("B\r\n") && DateTime.UtcNow < deadline; )
            {
                Assert.True(port.Read(Channel_t.channel0, out string part, context), context.Error.ErrorString);
                text += part;
            }
            Assert.Contains("\r\nA\u001BB\r\n", text);
        }

        // a line of blanks in the HMI client data is skipped like any line that does not parse
        [Fact]
        public void SkipsABlankHmiClientDataLine()
        {
            Assert.Null(HMI_SERVER.HmiClientData.FromString(" \t"));
        }

        // the controller's variable listing names each type, scalar or array, as the variable is declared
        [Fact]
        public void ReadsTargetsAndTargetArraysOfAVariableListingAsDeclared()
        {
            MethodInfo parse = typeof(EDPROG).GetMethod("ParseProgramVariables_U", BindingFlags.NonPublic | BindingFlags.Static);
            var listing = "P:DIM:TARGET:0():\r\nQ:DIM:TARGETARRAY:1(4):\r\nJ:DIM:TARGETJ:0():\r\nK:DIM:TARGETJARRAY:1(4):";
            var variables = (IEnumerable<EDPROG.VariableEntry>)parse.Invoke(null, new object[] { listing, null });

            Assert.Equal(new[] { LOOKUP.SymbolType_t.TARGET, LOOKUP.SymbolType_t.TARGET_ARRAY, LOOKUP.SymbolType_t.TARGETJ, LOOKUP.SymbolType_t.TARGETJ_ARRAY },
                variables.Select(v => v.extended_type).ToArray());
        }

        [Fact]
        public void DownloadsListsUploadsAndComparesAProgram()
        {
            var queue = Connect(controller.CommandPort);
            var context = Context();
            string source = Path.Combine(folder, "DEMO.BAS");
            File.WriteAllText(source, "' demo\r\nVR(1)=VR(1)+1\r\nPRINT \"done\"\r\n");
            var download = new ProgramProtocol.ProgramEntry(source, "DEMO", ProgramType_t.basic);

            Assert.True(port.ProgramFromPcToController(new[] { download }, PROJECT_ENCRYPTION.KeyType_t.NoKey, null, true,
                ProgramProtocol.ProgramTransferType_t.fast, context), context.Error.ErrorString);

            context = Context();
            Assert.True(DIR.Execute(queue, DIR.Extended, out string dir, context), context.Error.ErrorString);
            Assert.Contains("\r\nDEMO,", dir);

            string copy = Path.Combine(folder, "COPY.BAS");
            var upload = new ProgramProtocol.ProgramEntry(copy, "DEMO", ProgramType_t.basic);
            context = Context();
            Assert.True(port.ProgramFromControllerToPc(new[] { upload }, ProgramProtocol.ProgramTransferType_t.slowEdProg1, context), context.Error.ErrorString);
            Assert.Equal(File.ReadAllText(source), File.ReadAllText(copy));

            context = Context();
            Assert.True(port.ProgramComparePcAndController(new[] { upload }, ProgramProtocol.ProgramTransferType_t.fast, context), context.Error.ErrorString);
            Assert.True(upload.success);
        }

        // a variable whose name leaves no room beside the command's start goes in a command of its own
        [Fact]
        public void PutsAProgramVariableWithALongNameIntoAParameterBlock()
        {
            var queue = Connect(controller.CommandPort);
            string variable = "POSITION_OF_THE_SECOND_CONVEYOR_BELT_AT_THE_LAST_LABEL_SCAN";
            string source = Path.Combine(folder, "LOCALS.BAS");
            File.WriteAllText(source, "DIM " + variable + " AS FLOAT\r\n");
            var context = Context();
            Assert.True(port.ProgramFromPcToController(new[] { new ProgramProtocol.ProgramEntry(source, "LOCALS", ProgramType_t.basic) },
                PROJECT_ENCRYPTION.KeyType_t.NoKey, null, true, ProgramProtocol.ProgramTransferType_t.fast, context), context.Error.ErrorString);

            context = Context();
            Assert.True(PRMBLK.ExecuteSetItems(queue, 0, new PRMBLK.ItemsList_t("LOCALS", 0, variable), false, context), context.Error.ErrorString);
            Assert.True(PRMBLK.ExecuteGetItemsList(queue, 0, out PRMBLK.ItemsList_t items, context), context.Error.ErrorString);
            Assert.Equal(new[] { variable }, items.names);
        }

        [Fact]
        public void SendsABinaryProgramAndReadsItBackUnchanged()
        {
            Connect(controller.CommandPort);
            var context = Context();
            // the program's connection works in channel mode, where blocks come on channel -1
            Assert.True(port.SetChannelMode(ChannelMode_t.on, false, false, context), context.Error.ErrorString);
            // every byte value, and a length that is no multiple of the 150-byte transfer blocks
            byte[] data = new byte[700];
            for (int i = 0; i < data.Length; i++)
                data[i] = (byte)(i * 7);
            string source = Path.Combine(folder, "DATA.BIN");
            File.WriteAllBytes(source, data);

            context = Context();
            Assert.True(port.ProgramFromPcToController(new[] { new ProgramProtocol.ProgramEntry(source, "DATA", ProgramType_t.binary) },
                PROJECT_ENCRYPTION.KeyType_t.NoKey, null, false, ProgramProtocol.ProgramTransferType_t.fast, context), context.Error.ErrorString);

            string copy = Path.Combine(folder, "COPY.BIN");
            context = Context();
            Assert.True(port.ProgramFromControllerToPc(new[] { new ProgramProtocol.ProgramEntry(copy, "DATA", ProgramType_t.binary) },
                ProgramProtocol.ProgramTransferType_t.fast, context), context.Error.ErrorString);
            Assert.Equal(data, File.ReadAllBytes(copy));
        }

        [Fact]
        public void ReadsATextStreamThroughTheTextFileLoader()
        {
            // the text-file loader port is the one 017 always dials
            var tflController = new SimulatedController(IPAddress.Loopback, 0) { TextFileLoaderPort = JalvadorData_t.TcpTFLPort };
            tflController.Start();
            try
            {
                Connect(tflController.CommandPort);
                string source = Path.Combine(folder, "LOG.TXT");
                File.WriteAllText(source, "line 1\r\nline 2\r\n");
                var context = Context();
                Assert.True(port.ProgramFromPcToController(new[] { new ProgramProtocol.ProgramEntry(source, "LOG", ProgramType_t.textFile) },
                    PROJECT_ENCRYPTION.KeyType_t.NoKey, null, false, ProgramProtocol.ProgramTransferType_t.fast, context), context.Error.ErrorString);

                var received = new MemoryStream();
                var done = new ManualResetEvent(false);
                context = Context();
                Assert.True(port.TextFileLoader(received, TextFileLoaderProtocol.transfer_mc_area.tm_mc_area_din, "LOG",
                    TextFileLoaderProtocol.transfer_protocol.tm_protocol_remcom, false, 0, false, true, 5,
                    TextFileLoaderProtocol.transfer_direction.tm_direction_controller_to_pc, true, context, done), context.Error.ErrorString);
                Assert.True(done.WaitOne(5000));
                Assert.Equal("", context.Error.ErrorString);
                Assert.Equal("line 1\r\nline 2\r\n", CommunicationsPort.GetEncoding().GetString(received.ToArray()));
            }
            finally
            {
                port.Close(CommunicationsCapability_t.all);
                tflController.Dispose();
            }
        }

        [Fact]
        public void ReportsTheErrorOfACommandTheControllerRejects()
        {
            var queue = Connect(controller.CommandPort);
            var context = Context();

            Assert.False(SystemVariable.ExecuteSet(queue, "VERSION", "3", context));
            Assert.Equal((int)CommonErrorCodes.ValueIsReadOnly, context.Error.ErrorNumber);
        }

        // the controller closing the connection is a failed read, not an endless read of nothing
        [Fact]
        public void FailsToReadOnceTheControllerClosesTheConnection()
        {
            ConnectInChannelMode();
            controller.Stop();
            var context = Context();

            bool read = true;
            for (var deadline = DateTime.UtcNow.AddSeconds(3); read && DateTime.UtcNow < deadline; )
                read = port.Read(Channel_t.channel0, out string _, context);
            Assert.False(read);
        }

        [Fact]
        public void FailsToConnectToAClosedPort()
        {
            int closedPort = controller.CommandPort;
            controller.Stop();
            var context = Context();

            Assert.True(port.CreateTCP("127.0.0.1", (short)closedPort, 0, 0, 1000, false, context));
            Assert.False(port.Open(CommunicationsCapability_t.mpe, context));
            Assert.NotEqual("", context.Error.ErrorString);
        }
    }
}
