using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Jalvador.MotionPerfect;
using Jalvador.MotionPerfect.Simulator;
using SimulatorForm;
using Xunit;

namespace MotionPerfect.Tests
{
    public class SimulatorTests
    {
        [Fact]
        public void SimulatorSettingsAreReadFromItsPipe()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            // the simulator's own /key=value switches and pipe server, in this process
            string folder = Path.Combine(Path.GetTempPath(), "MotionPerfect.Tests." + port);
            var simulator = new communications_parameters();
            Assert.True(simulator.load(new[] { "/hostname=127.0.0.1", "/mpe_port=" + port, "/remote_port=0",
                "/text_file_loader_port=0", "/flash_file=" + Path.Combine(folder, "simulator.flash"),
                "/sdcard_directory=" + Path.Combine(folder, "SDCARD") }));
            Assert.True(simulator.run_pipe_server());
            try
            {
                using (var proxy = new SimulatorProxy(Process.GetCurrentProcess(), false))
                {
                    ConnectionSettingsSimulator settings = ConnectionSettingsSimulator.CreateFromSimulator(proxy, false, false);
                    Assert.Equal("127.0.0.1", settings.IP);
                    Assert.Equal(port, settings.Port);
                }
            }
            finally
            {
                simulator.stop();
            }
        }
    }
}
