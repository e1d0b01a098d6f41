using System.Collections.Generic;
using System.IO;
using System.Net;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect;
using MC400SimulatorLib;
using Xunit;

namespace MotionPerfect.Tests
{
    /// <summary>
    /// What Controller.Connect reads on the program's connection to the controller stand-in: the product (CONTROL,
    /// ReadControllerInfo), its static data, the token table, the I/O map (UpdateIOLines) and the module in every slot
    /// (DetectModules). The Controller and the readers of the static data and the token table's layout go through
    /// WPF types that Mono cannot load, so the test reads with the 017 commands they send.
    /// </summary>
    public class ControllerConnectTests
    {
        private static Connection ConnectTo(SimulatedController controller)
        {
            var connection = new Connection();
            connection.Connect(ConnectionSettingsEthernet.CreateFromParams("127.0.0.1", controller.CommandPort.ToString(), "3240",
                string.Empty, string.Empty, string.Empty, string.Empty), new SimpleCommunicationsContext());
            return connection;
        }

        // the model, as ReadControllerInfo takes it: the last three digits of CONTROL
        private static int ReadProductId(Connection connection, ICommunicationsContext context)
        {
            string control;
            Assert.True(SystemVariable.ExecuteGet(connection.CommandQueue, "CONTROL", out control, context), context.Error.ErrorString);
            return int.Parse(control.Trim()) % 1000;
        }

        [Fact]
        public void TheControllerIsTheProductTheShippedDataNames()
        {
            using (var controller = new SimulatedController(IPAddress.Loopback, 0))
            {
                controller.Start();
                var connection = ConnectTo(controller);
                try
                {
                    var context = new SimpleCommunicationsContext();
                    var staticData = ShippedStaticData.Read(ReadProductId(connection, context));
                    Assert.Equal("Simulated Controller", staticData.Name);

                    var tokens = new List<TOKENTABLE.TokenBase_t>();
                    Assert.True(TOKENTABLE.ExecuteGet(connection.CommandQueue, tokens, context));
                    Assert.True(string.IsNullOrEmpty(context.Error.ErrorString), context.Error.ErrorString);
                    Assert.Contains(tokens, t => t is TOKENTABLE.TokenSystemVariable_t && t._name == "CONTROL");

                    IOSPACE.IOSPACE_MAP digital, analogue;
                    Assert.True(IOSPACE.Execute(connection.CommandQueue, out digital, out analogue, context), context.Error.ErrorString);
                    Assert.NotEmpty(digital.Segments);

                    for (int slot = -staticData.CommsBus.InternalCommsSlots; slot < staticData.CommsBus.CommsSlots; slot++)
                    {
                        int module;
                        Assert.True(COMMSTYPE.Execute(connection.CommandQueue, slot, out module, context), context.Error.ErrorString);
                    }
                    Assert.True(connection.IsConnected);
                }
                finally
                {
                    connection.Disconnect();
                }
            }
        }

        [Fact]
        public void AControllerOfAnUnknownProductHasNoStaticData()
        {
            using (var controller = new SimulatedController(IPAddress.Loopback, 0) { Product = SimulatedController.DefaultProduct + 1 })
            {
                controller.Start();
                var connection = ConnectTo(controller);
                try
                {
                    int productId = ReadProductId(connection, new SimpleCommunicationsContext());
                    // what the connect turns into its "no data for controller" error
                    Assert.Throws<FileNotFoundException>(() => ShippedStaticData.Read(productId));
                }
                finally
                {
                    connection.Disconnect();
                }
            }
        }
    }
}
