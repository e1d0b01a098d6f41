using System;
using System.IO;
using System.Net;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Jalvador.CommunicationsLibrary;
using Jalvador.PlugIns.ModuleEtherCAT.FoE;
using Jalvador.SharedLibrary;
using MC400SimulatorLib;
using Xunit;

namespace ModuleEtherCAT.MPPlugIn.Tests
{
    /// <summary>
    /// File access over EtherCAT: a file on the controller's memory card goes to a slave's mailbox and comes back,
    /// against the controller stand-in on 127.0.0.1 and a free port.
    /// </summary>
    public class FoETransferTests : IDisposable
    {
        /// <summary>
        /// The program's Controller carries WPF types, which Mono cannot load; this IController gives the
        /// command queue of a port connected as the Controller connects it.
        /// </summary>
        private class ControllerOverPort : RealProxy
        {
            private readonly CommandQueue _queue;

            public ControllerOverPort(CommandQueue queue) : base(typeof(IController))
            {
                _queue = queue;
            }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                if (call.MethodName != "get_CommandQueue")
                    throw new NotSupportedException(call.MethodName);
                return new ReturnMessage(_queue, null, 0, call.LogicalCallContext, call);
            }
        }

        private readonly SimulatedController simulated = new SimulatedController(IPAddress.Loopback, 0);
        private readonly CommunicationsPort port = new CommunicationsPort();
        private readonly string folder = Path.Combine(Path.GetTempPath(), "foe-tests-" + Guid.NewGuid().ToString("N"));
        private readonly IController controller;

        public FoETransferTests()
        {
            simulated.Start();
            simulated.PlugEtherCATSlave(0, 1001);
            Directory.CreateDirectory(folder);
            var context = new TimeoutCommunicationsContext(5000);
            Assert.True(port.CreateTCP("127.0.0.1", (short)simulated.CommandPort, 0, 0, 2000, false, context), context.Error.ErrorString);
            Assert.True(port.Open(CommunicationsCapability_t.mpe, context), context.Error.ErrorString);
            controller = (IController)new ControllerOverPort(port.CommandQueue).GetTransparentProxy();

            // the file the FoE send reads, on the memory card as the Controller puts its temporary files
            string source = Path.Combine(folder, "FIRMWARE.TXT");
            File.WriteAllText(source, "firmware image 1.2\r\n");
            Assert.True(port.ProgramFromPcToController(new[] { new ProgramProtocol.ProgramEntry(source, "FOE_OUT", ProgramType_t.tempFile, ProgramStorage_t.PS_DISK) },
                PROJECT_ENCRYPTION.KeyType_t.NoKey, null, false, ProgramProtocol.ProgramTransferType_t.fast, context), context.Error.ErrorString);
        }

        public void Dispose()
        {
            port.Close(CommunicationsCapability_t.all);
            simulated.Dispose();
            Directory.Delete(folder, true);
        }

        private string TypeOf(string controllerFile)
        {
            var command = new CommandData("FILE \"TYPE\" \"" + controllerFile + "\"");
            var context = new TimeoutCommunicationsContext(5000);
            Assert.True(port.CommandQueue.Execute(Channel_t.channel0, ref command, context), context.Error.ErrorString);
            return command.data;
        }

        [Fact]
        public void SendsAControllerFileToASlaveAndFetchesItBack()
        {
            FoEService.SendToSlave(controller, 0, 1001, "FOE_OUT", "firmware.bin", "1234", "Drive", new TimeoutCommunicationsContext(5000));
            FoEService.FetchFromSlave(controller, 0, 1001, "FOE_IN", "firmware.bin", "1234", new TimeoutCommunicationsContext(5000));

            Assert.Equal("firmware image 1.2\r\n", TypeOf("FOE_IN"));
        }

        [Fact]
        public void AFailedTransferReportsTheControllersFoEError()
        {
            FoEService.SendToSlave(controller, 0, 1001, "FOE_OUT", "firmware.bin", "1234", "Drive", new TimeoutCommunicationsContext(5000));

            var wrongPassword = Assert.Throws<ApplicationException>(() =>
                FoEService.FetchFromSlave(controller, 0, 1001, "FOE_IN", "firmware.bin", "0", new TimeoutCommunicationsContext(5000)));
            Assert.Contains("password", wrongPassword.Message);
            var missing = Assert.Throws<ApplicationException>(() =>
                FoEService.SendToSlave(controller, 0, 1001, "NO_SUCH_FILE", "other.bin", "0", "Drive", new TimeoutCommunicationsContext(5000)));
            Assert.Contains("NO_SUCH_FILE", missing.Message);
        }
    }
}
