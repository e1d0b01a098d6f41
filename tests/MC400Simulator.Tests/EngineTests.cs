using System;
using System.Net.Sockets;
using System.Threading;
using Jalvador.CommunicationsLibrary;
using SimulatorForm;
using Xunit;

namespace MC400Simulator.Tests
{
    // Main is the simulator's window: this runs under xvfb-run.
    public class EngineTests
    {
        private static bool Listening(int port)
        {
            try
            {
                using (TcpClient client = new TcpClient())
                {
                    client.Connect("127.0.0.1", port);
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        private static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; (i < 100) && !condition(); i++)
            {
                Thread.Sleep(100);
            }
            return condition();
        }

        [Fact]
        public void StartServesTheControllerTo017AndStopEndsIt()
        {
            int mpe = TestPorts.Free();
            Main main = new Main();
            try
            {
                Assert.True(main.load_parameters(TestPorts.Arguments(mpe, "/hmi_port=0")));
                main.startToolStripMenuItem_Click(null, EventArgs.Empty);
                Assert.True(WaitFor(() => Listening(mpe)));

                CommunicationsPort port = new CommunicationsPort();
                ICommunicationsContext context = new TimeoutCommunicationsContext(5000);
                // 017 keeps port numbers in a short and reads them back unsigned
                Assert.True(port.CreateTCP("127.0.0.1", (short)mpe, 0, 0, 2000, false, context), context.Error.ErrorString);
                Assert.True(port.Open(CommunicationsCapability_t.mpe, context), context.Error.ErrorString);
                Assert.True(VR.ExecuteSet(port.CommandQueue, 7, 2.5, context), context.Error.ErrorString);
                Assert.True(VR.ExecuteGet(port.CommandQueue, 7, out double value, context), context.Error.ErrorString);
                Assert.Equal(2.5, value);
                port.Close(CommunicationsCapability_t.all);

                main.stopToolStripMenuItem_Click(null, EventArgs.Empty);
                Assert.False(Listening(mpe));
            }
            finally
            {
                main.Dispose();
            }
        }
    }
}
