using System;
using System.Linq;
using System.Net;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect;
using Jalvador.SharedLibrary.XSD;
using MC400SimulatorLib;
using Xunit;

namespace MotionPerfect.Tests
{
    public class EthernetInterfaceTests
    {
        [Fact]
        public void TheInterfaceIsReadWholeAndReadsBackWhatItStores()
        {
            using (var standIn = new SimulatedController(IPAddress.Loopback, 0))
            {
                standIn.Start();
                ControllerConnection connection;
                var controller = ConnectedController.Create(standIn, out connection);
                try
                {
                    commsInterface_t ethernet = ShippedStaticData.Read(SimulatedController.DefaultProduct).Communications.BuiltInInterfaces
                        .Single(i => i.Type == commsLink_t.Ethernet);

                    var read = (ControllerCommsParameters_Ethernet)ControllerCommsParameters.FromStaticData(controller, ethernet);
                    // every function but the remote identity and the supported interfaces, which are never read
                    Assert.Equal(Enum.GetValues(typeof(ETHERNET.Function_t)).Length - 2, read.Values.Count);
                    Assert.Equal("127.0.0.1", read.Values[ETHERNET.Function_t.IPAddress].ToString());
                    Assert.Equal(standIn.CommandPort.ToString(), read.Values[ETHERNET.Function_t.DefaultPort].ToString());

                    read.Values[ETHERNET.Function_t.IPSubnetMask] = new ETHERNET.Value_t(255, 255, 240, 0);
                    read.StoreValues(new[] { ETHERNET.Function_t.IPSubnetMask, ETHERNET.Function_t.RESET });

                    var again = new ControllerCommsParameters_Ethernet(controller, ethernet);
                    Assert.Equal("255.255.240.0", again.Values[ETHERNET.Function_t.IPSubnetMask].ToString());
                }
                finally
                {
                    connection.Disconnect();
                }
            }
        }
    }
}
