using System.Collections.Generic;
using System.Linq;
using System.Net;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect;
using Jalvador.SharedLibrary;
using MC400SimulatorLib;
using Xunit;

namespace MotionPerfect.Tests
{
    /// <summary>
    /// What Controller.Connect reads from the controller stand-in: the product (CONTROL, as ReadControllerInfo reads it)
    /// and its shipped static data, the token table and the I/O map (UpdateIOLines). ReadControllerInfo itself and the
    /// token table's layout go through ParameterRepository, which Mono cannot load (see ConnectedController), so those
    /// are read with the 017 commands they send.
    /// </summary>
    public class ControllerConnectTests
    {
        // the model, as ReadControllerInfo takes it: the last three digits of CONTROL
        private static int ReadProductId(Controller controller, ICommunicationsContext context)
        {
            string control;
            Assert.True(SystemVariable.ExecuteGet(controller.CommandQueue, "CONTROL", out control, context), context.Error.ErrorString);
            return int.Parse(control.Trim()) % 1000;
        }

        [Fact]
        public void TheControllerIsTheProductTheShippedDataNames()
        {
            using (var standIn = new SimulatedController(IPAddress.Loopback, 0))
            {
                standIn.Start();
                ControllerConnection connection;
                var controller = ConnectedController.Create(standIn, out connection);
                try
                {
                    var context = new SimpleCommunicationsContext();
                    var staticData = ShippedStaticData.Read(ReadProductId(controller, context));
                    Assert.Equal("Simulated Controller", staticData.Name);
                    ConnectedController.SetStaticData(controller, staticData);

                    var tokens = new List<TOKENTABLE.TokenBase_t>();
                    Assert.True(TOKENTABLE.ExecuteGet(controller.CommandQueue, tokens, context));
                    Assert.True(string.IsNullOrEmpty(context.Error.ErrorString), context.Error.ErrorString);
                    Assert.Contains(tokens, t => t is TOKENTABLE.TokenSystemVariable_t && t._name == "CONTROL");

                    CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(oc => controller.UpdateIOLines(oc), new SimpleCommunicationsContext());
                    Assert.Equal(staticData.IO.Digital.TotalChannels, controller.DigitalIOLines.Count());

                    Assert.True(connection.IsConnected);
                }
                finally
                {
                    connection.Disconnect();
                }
            }
        }
    }
}
