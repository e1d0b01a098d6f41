using System;
using System.IO;
using System.Net;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Jalvador.CommunicationsLibrary;
using Jalvador.DrivesLib.Models.EtherCAT;
using Jalvador.SharedLibrary;
using MC400SimulatorLib;
using Xunit;

namespace ElbeNor.Tests
{
    /// <summary>
    /// An EtherCAT drive's firmware image sent over FoE through the controller (what DriveControl_EtherCAT does for
    /// the firmware upgrade), against the controller stand-in on 127.0.0.1 and a free port with a drive at slot 0,
    /// address 1001.
    /// </summary>
    public class FirmwareTransferTests : IDisposable
    {
        /// <summary>
        /// The program's Controller carries WPF types, which Mono cannot load; this IController moves temporary files
        /// as the Controller does (a temporary program on the memory card, removed with FILE "DEL").
        /// </summary>
        private class ControllerOverPort : RealProxy
        {
            private readonly CommunicationsPort _port;

            public ControllerOverPort(CommunicationsPort port) : base(typeof(IController))
            {
                _port = port;
            }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                var context = new TimeoutCommunicationsContext(5000);
                object result = null;
                switch (call.MethodName)
                {
                    case "get_CommandQueue":
                        result = _port.CommandQueue;
                        break;
                    case "BeginTransfer":
                        break;
                    case "TransferTmpFileToController":
                        var entry = new ProgramProtocol.ProgramEntry((string)call.Args[0], (string)call.Args[1], ProgramType_t.tempFile, (ProgramStorage_t)call.Args[2]);
                        if (!_port.ProgramFromPcToController(new[] { entry }, PROJECT_ENCRYPTION.KeyType_t.NoKey, null, false, ProgramProtocol.ProgramTransferType_t.fast, context))
                            throw new ApplicationException(context.Error.ErrorString);
                        break;
                    case "RemoveTmpFile":
                        if (!FILE.ExecuteDEL(_port.CommandQueue, (string)call.Args[0], context))
                            throw new ApplicationException(context.Error.ErrorString);
                        break;
                    default:
                        throw new NotSupportedException(call.MethodName);
                }
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }

        private readonly SimulatedController simulated = new SimulatedController(IPAddress.Loopback, 0);
        private readonly CommunicationsPort port = new CommunicationsPort();
        private readonly string image = Path.Combine(Path.GetTempPath(), "elbenor-fw-" + Guid.NewGuid().ToString("N") + ".bin");
        private readonly IController controller;

        public FirmwareTransferTests()
        {
            simulated.Start();
            simulated.PlugEtherCATSlave(0, 1001);
            var context = new TimeoutCommunicationsContext(5000);
            Assert.True(port.CreateTCP("127.0.0.1", (short)simulated.CommandPort, 0, 0, 2000, false, context), context.Error.ErrorString);
            Assert.True(port.Open(CommunicationsCapability_t.mpe, context), context.Error.ErrorString);
            controller = (IController)new ControllerOverPort(port).GetTransparentProxy();
            File.WriteAllText(image, "drive firmware 3.1\r\n");
        }

        public void Dispose()
        {
            port.Close(CommunicationsCapability_t.all);
            simulated.Dispose();
            File.Delete(image);
        }

        private string Run(string commandLine)
        {
            var command = new CommandData(commandLine);
            var context = new TimeoutCommunicationsContext(5000);
            Assert.True(port.CommandQueue.Execute(Channel_t.channel0, ref command, context), context.Error.ErrorString);
            return command.data;
        }

        [Fact]
        public void SendFile_PutsTheImageIntoTheDrivesMailbox()
        {
            FileAccess_EtherCAT.SendFile(controller, 0, 1001, image, "app.bin", "1234", new TimeoutCommunicationsContext(5000));

            // the drive gives it back under its name and password; the controller's temporary copy is gone
            var context = new TimeoutCommunicationsContext(5000);
            Assert.True(ETHERCAT.ExecuteLowLevel(port.CommandQueue, context, true, ETHERCAT.Functions.EC_FOE_RECV_FILE, 0, 1001, "\"BACK\"", "\"app.bin\"", "1234"), context.Error.ErrorString);
            Assert.Equal("drive firmware 3.1\r\n", Run("FILE \"TYPE\" \"BACK\""));
            Assert.DoesNotContain(".", Run("FILE \"DIR\"").Replace("BACK", ""));
        }

        [Fact]
        public void SendFile_ToADriveNotOnTheBus_ReportsTheController()
        {
            Assert.Throws<ApplicationException>(() =>
                FileAccess_EtherCAT.SendFile(controller, 0, 1002, image, "app.bin", "1234", new TimeoutCommunicationsContext(5000)));
        }
    }
}
