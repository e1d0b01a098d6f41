using System;
using System.Net;
using Jalvador.TECP;
using MC400SimulatorLib;
using Xunit;

namespace HMIClient.Tests
{
    /// <summary>
    /// The client's TECP link against the controller stand-in's HMI port on 127.0.0.1.
    /// </summary>
    public class ControllerHmiPortTests
    {
        sealed class Errors : ITECPErrorCallback
        {
            public void ErrorOccurred(TECPErrorCode z_Code, string z_ErrorStr) { }
            public void ExceptionOccurred(TECPErrorCode z_Code, Exception e) { }
        }

        [Fact]
        public void ValueWrittenWithVsReadsBack()
        {
            using (SimulatedController controller = new SimulatedController(IPAddress.Loopback, 0) { HmiPort = 0 })
            {
                controller.Start();
                TECPClient client = new TECPClient(new Errors(), "127.0.0.1", "127.0.0.1", controller.HmiPort, 8);
                string hmiName, error;
                int hmiSize, poll;
                Assert.Equal(TECPErrorCode.NO_ERROR, client.Connect(TECPClient.SyncMode.SYNC_TIMEOUT, 3000, out hmiName, out hmiSize, out poll, 0, out error));
                try
                {
                    Assert.Equal(TECPErrorCode.NO_ERROR, client.VarSet("VR(10)", null, -1, 2.5, TECPClient.SyncMode.SYNC_TIMEOUT, 3000, out error));
                    object value;
                    Assert.Equal(TECPErrorCode.NO_ERROR, client.VarGet("VR(10)", null, -1, out value, TECPClient.SyncMode.SYNC_TIMEOUT, 3000, out error));
                    Assert.Equal(2.5, Convert.ToDouble(value));
                }
                finally
                {
                    client.ShutDown();
                    client.Disconnect();
                }
            }
        }
    }
}
