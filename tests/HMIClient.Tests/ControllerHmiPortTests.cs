using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using Jalvador.CommunicationsLibrary;
using Jalvador.TECP;
using MC400SimulatorLib;
using Xunit;
using Command = Jalvador.TECP.Command;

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

        // the panel's answer to its asynchronous request: the event's bit and its text
        sealed class Events : TECPClient.ITECPResponseCallback
        {
            public readonly ManualResetEvent Received = new ManualResetEvent(false);
            public int Bit;
            public string Text;

            public void SuccessCallback(TECPClient owner, TECPResponseMessage z_mesg, Command z_command, TECPTransmitMessage z_trans)
            {
                Bit = (int)z_mesg.m_data[0].m_Value;
                Text = (string)z_mesg.m_data[1].m_Value;
                Received.Set();
            }

            public void ErrorCallback(TECPClient owner, TECPResponseMessage z_mesg, Command z_command, TECPTransmitMessage z_trans, TECPErrorCode z_err) { }
        }

        // A panel as 023's HMI designer sees and drives it through 017's HMI_SERVER on the command line: listed among
        // the connected panels, and sent the page to show.
        [Fact]
        public void AConnectedPanelIsListedAndShowsThePageItIsSent()
        {
            WithClient((controller, panel) =>
            {
                Events events = new Events();
                panel.setARCallBack(events);
                CommunicationsPort port = new CommunicationsPort();
                try
                {
                    ICommunicationsContext context = new TimeoutCommunicationsContext(5000);
                    Assert.True(port.CreateTCP("127.0.0.1", (short)controller.CommandPort, 0, 0, 2000, false, context), context.Error.ErrorString);
                    Assert.True(port.Open(CommunicationsCapability_t.mpe, context), context.Error.ErrorString);

                    List<HMI_SERVER.HmiClientData> panels;
                    Assert.True(HMI_SERVER.ExecuteGetHmiClientData(port.CommandQueue, out panels, context), context.Error.ErrorString);
                    Assert.Equal(IPAddress.Loopback, Assert.Single(panels).address);

                    Assert.Equal(TECPErrorCode.NO_ERROR, panel.AsyncRequest(-1, TECPClient.SyncMode.ASYNC, 0, out string error));
                    Assert.True(HMI_SERVER.ExecuteActivatePageOnDevice(port.CommandQueue, "ALARMS", IPAddress.Loopback, context), context.Error.ErrorString);
                    Assert.True(events.Received.WaitOne(3000));
                    Assert.Equal(32, events.Bit);
                    Assert.Equal("ALARMS", events.Text.Split(';')[5]);
                }
                finally
                {
                    port.Close(CommunicationsCapability_t.all);
                }
            });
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
