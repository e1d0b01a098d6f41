using System;
using System.Net;
using Jalvador.CommunicationsLibrary;
using MC400SimulatorLib;
using Xunit;

namespace ElbeNor.Tests
{
    /// <summary>
    /// The commands the external PJog of an EtherCAT axis (ControllerPJogTestMove_EtherCAT) has the controller run,
    /// against the controller stand-in on 127.0.0.1 and a free port. (The mover itself reaches its axis through
    /// IIntelligentAxis, whose WPF members do not load under Mono.)
    /// </summary>
    public class ExternalTestMoveTests : IDisposable
    {
        private const int Axis = 3;
        private readonly SimulatedController controller = new SimulatedController(IPAddress.Loopback, 0);
        private readonly CommunicationsPort port = new CommunicationsPort();
        private readonly CommandQueue queue;

        public ExternalTestMoveTests()
        {
            controller.Start();
            var context = Context();
            Assert.True(port.CreateTCP("127.0.0.1", (short)controller.CommandPort, 0, 0, 2000, false, context), context.Error.ErrorString);
            Assert.True(port.Open(CommunicationsCapability_t.mpe, context), context.Error.ErrorString);
            queue = port.CommandQueue;
        }

        public void Dispose()
        {
            port.Close(CommunicationsCapability_t.all);
            controller.Dispose();
        }

        private static ICommunicationsContext Context() => new TimeoutCommunicationsContext(5000);

        private string Get(string name, int axis = Axis)
        {
            var context = Context();
            Assert.True(AxisManipulate.ExecuteGet(queue, name, axis, out string value, context), context.Error.ErrorString);
            return value.Trim();
        }

        [Fact]
        public void TestMove_RunsOnTheAxisUntilStopped_AndAMoveUntilHalted()
        {
            // what the PJog sends for 2 revolutions each way at 60 rpm, 10000 counts per revolution
            var context = Context();
            Assert.True(MOVETEST.ExecuteStart(queue, Axis, 20000, 100, 10000, 10, -20000, 100, 10000, 10, context), context.Error.ErrorString);
            Assert.Equal("50", Get("MTYPE"));
            Assert.Equal("0", Get("MTYPE", 0));

            context = Context();
            Assert.True(MOVETEST.ExecuteStop(queue, Axis, context), context.Error.ErrorString);
            Assert.Equal("0", Get("MTYPE"));

            // without the test move the PJog steps with MOVE and ends it with HALT
            context = Context();
            Assert.True(MOVE.Execute(queue, Axis, 20000.5, context), context.Error.ErrorString);
            Assert.Equal("1", Get("MTYPE"));
            Assert.Equal("20000.5000", Get("DPOS"));
            context = Context();
            Assert.True(HALT.Execute(queue, context), context.Error.ErrorString);
            Assert.Equal("0", Get("MTYPE"));
        }
    }
}
