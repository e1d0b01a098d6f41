using System;
using System.Collections;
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
            WithClient((controller, client) =>
            {
                string error;
                Assert.Equal(TECPErrorCode.NO_ERROR, client.VarSet("VR(10)", null, -1, 2.5, TECPClient.SyncMode.SYNC_TIMEOUT, 3000, out error));
                object value;
                Assert.Equal(TECPErrorCode.NO_ERROR, client.VarGet("VR(10)", null, -1, out value, TECPClient.SyncMode.SYNC_TIMEOUT, 3000, out error));
                Assert.Equal(2.5, Convert.ToDouble(value));
            });
        }

        // runs the test on a client connected to the HMI port of a controller stand-in on 127.0.0.1
        static void WithClient(Action<SimulatedController, TECPClient> test)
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
                    test(controller, client);
                }
                finally
                {
                    client.ShutDown();
                    client.Disconnect();
                }
            }
        }

        static void Execute(TECPClient client, string line)
        {
            object result = null;
            string error;
            Assert.Equal(TECPErrorCode.NO_ERROR, client.Execute(line, ref result, TECPClient.SyncMode.SYNC_TIMEOUT, 3000, out error));
        }

        [Fact]
        public void DeclaredProgramVariableHasInfo()
        {
            WithClient((controller, client) =>
            {
                Execute(client, "SELECT \"PANEL\"");
                Execute(client, "!PANEL,0i,DIM count AS INTEGER");
                object info;
                string error;
                Assert.Equal(TECPErrorCode.NO_ERROR, client.VarInfo("count", "PANEL", out info, TECPClient.SyncMode.SYNC_TIMEOUT, 3000, out error));

                // a variable the program does not declare is the controller's error
                Assert.Equal(TECPErrorCode.SERVER_ERROR, client.VarInfo("other", "PANEL", out info, TECPClient.SyncMode.SYNC_TIMEOUT, 3000, out error));
            });
        }

        [Fact]
        public void ProgramListShowsTheControllersPrograms()
        {
            WithClient((controller, client) =>
            {
                Execute(client, "SELECT \"MAIN\"");
                Execute(client, "!MAIN,0i,VR(1) = 2");
                string error;
                ArrayList programs = new ArrayList();
                Assert.Equal(TECPErrorCode.NO_ERROR, client.ListProgs(ref programs, TECPClient.SyncMode.SYNC_TIMEOUT, 3000, out error));
                TECPProgData main = (TECPProgData)programs[0];
                Assert.Equal("MAIN", main.m_Name);
            });
        }

        [Fact]
        public void ChannelIsWritten()
        {
            WithClient((controller, client) =>
            {
                string error;
                Assert.Equal(TECPErrorCode.NO_ERROR, client.WriteChannel(0, "KEY 13", TECPClient.SyncMode.SYNC_TIMEOUT, 3000, out error));
            });
        }
    }
}
