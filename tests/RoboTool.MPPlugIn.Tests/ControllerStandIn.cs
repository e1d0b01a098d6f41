using System;
using System.Net;
using Jalvador.CommunicationsLibrary;
using MC400SimulatorLib;
using Xunit;

namespace RoboTool.MPPlugIn.Tests
{
    /// <summary>
    /// The controller stand-in on 127.0.0.1 and a free port, reached through a 017 port.
    /// </summary>
    public sealed class ControllerStandIn : IDisposable
    {
        public readonly SimulatedController Simulator = new SimulatedController(IPAddress.Loopback, 0);
        public readonly CommunicationsPort Port = new CommunicationsPort();

        public ControllerStandIn()
        {
            Simulator.Start();
            var context = Context();
            Assert.True(Port.CreateTCP("127.0.0.1", (short)Simulator.CommandPort, 0, 0, 2000, false, context), context.Error.ErrorString);
            Assert.True(Port.Open(CommunicationsCapability_t.mpe, context), context.Error.ErrorString);
        }

        public CommandQueue Queue => Port.CommandQueue;

        public static ICommunicationsContext Context()
        {
            return new TimeoutCommunicationsContext(5000);
        }

        public void Dispose()
        {
            Port.Close(CommunicationsCapability_t.all);
            Simulator.Dispose();
        }
    }
}
