using System.Net;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect;
using MC400SimulatorLib;
using Xunit;

namespace MotionPerfect.Tests
{
    public class ConnectionTests
    {
        [Fact]
        public void EthernetSettingsConnectToTheController()
        {
            using (var controller = new SimulatedController(IPAddress.Loopback, 0))
            {
                controller.Start();
                // as a solution item keeps them: the settings' string form, read back
                ConnectionSettings settings = ConnectionSettings.CreateFromString(
                    ConnectionSettingsEthernet.CreateFromParams("127.0.0.1", controller.CommandPort.ToString(), "3240",
                        string.Empty, string.Empty, string.Empty, string.Empty).ToString());
                Assert.IsType<ConnectionSettingsEthernet>(settings);

                var connection = new Connection();
                connection.Connect(settings, new SimpleCommunicationsContext());
                try
                {
                    Assert.True(connection.IsConnected);
                    Assert.NotNull(connection.CommandQueue);
                }
                finally
                {
                    connection.Disconnect();
                }
                Assert.False(connection.IsConnected);
            }
        }
    }
}
