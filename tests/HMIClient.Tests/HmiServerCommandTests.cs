using System;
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
    /// A panel on the controller stand-in's HMI port as 023's HMI designer sees and drives it through 017's HMI_SERVER
    /// on the command line: listed among the connected panels, and sent the page to show.
    /// </summary>
    public class HmiServerCommandTests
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

        [Fact]
        public void AConnectedPanelIsListedAndShowsThePageItIsSent()
        {
            using (SimulatedController controller = new SimulatedController(IPAddress.Loopback, 0) { HmiPort = 0 })
            {
                controller.Start();
                TECPClient panel = new TECPClient(new Errors(), "127.0.0.1", "127.0.0.1", controller.HmiPort, 8);
                Events events = new Events();
                panel.setARCallBack(events);
                CommunicationsPort port = new CommunicationsPort();
                string hmiName, error;
                int hmiSize, poll;
                Assert.Equal(TECPErrorCode.NO_ERROR, panel.Connect(TECPClient.SyncMode.SYNC_TIMEOUT, 3000, out hmiName, out hmiSize, out poll, 0, out error));
                try
                {
                    ICommunicationsContext context = new TimeoutCommunicationsContext(5000);
                    Assert.True(port.CreateTCP("127.0.0.1", (short)controller.CommandPort, 0, 0, 2000, false, context), context.Error.ErrorString);
                    Assert.True(port.Open(CommunicationsCapability_t.mpe, context), context.Error.ErrorString);

                    List<HMI_SERVER.HmiClientData> panels;
                    Assert.True(HMI_SERVER.ExecuteGetHmiClientData(port.CommandQueue, out panels, context), context.Error.ErrorString);
                    Assert.Equal(IPAddress.Loopback, Assert.Single(panels).address);

                    Assert.Equal(TECPErrorCode.NO_ERROR, panel.AsyncRequest(-1, TECPClient.SyncMode.ASYNC, 0, out error));
                    Assert.True(HMI_SERVER.ExecuteActivatePageOnDevice(port.CommandQueue, "ALARMS", IPAddress.Loopback, context), context.Error.ErrorString);
                    Assert.True(events.Received.WaitOne(3000));
                    Assert.Equal(32, events.Bit);
                    Assert.Equal("ALARMS", events.Text.Split(';')[5]);
                }
                finally
                {
                    port.Close(CommunicationsCapability_t.all);
                    panel.ShutDown();
                    panel.Disconnect();
                }
            }
        }
    }
}
