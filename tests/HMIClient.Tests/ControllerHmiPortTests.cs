using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Text;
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
        public void ProgramVariablesReadInTheirDeclaredFormat()
        {
            WithClient((controller, client) =>
            {
                Execute(client, "SELECT \"PANEL\"");
                Execute(client, "!PANEL,0i,DIM count AS INTEGER");
                Execute(client, "!PANEL,1i,DIM speed AS FLOAT");
                object info;
                string error;
                Assert.Equal(TECPErrorCode.NO_ERROR, client.VarInfo("count", "PANEL", out info, TECPClient.SyncMode.SYNC_TIMEOUT, 3000, out error));
                Assert.Equal((int)DataFormat.DF_INT32, Convert.ToInt32(info));
                Assert.Equal(TECPErrorCode.NO_ERROR, client.VarInfo("speed", "PANEL", out info, TECPClient.SyncMode.SYNC_TIMEOUT, 3000, out error));
                Assert.Equal((int)DataFormat.DF_NUMBER, Convert.ToInt32(info));

                // a variable the program does not declare is the controller's error
                Assert.Equal(TECPErrorCode.SERVER_ERROR, client.VarInfo("other", "PANEL", out info, TECPClient.SyncMode.SYNC_TIMEOUT, 3000, out error));
            });
        }

        [Fact]
        public void ProgramListShowsWhatIsCompiled()
        {
            WithClient((controller, client) =>
            {
                Execute(client, "SELECT \"MAIN\"");
                Execute(client, "!MAIN,0i,VR(1) = 2");
                Execute(client, "COMPILE");
                string error;
                ArrayList programs = new ArrayList();
                Assert.Equal(TECPErrorCode.NO_ERROR, client.ListProgs(ref programs, TECPClient.SyncMode.SYNC_TIMEOUT, 3000, out error));
                TECPProgData main = (TECPProgData)programs[0];
                Assert.True(main.m_Compiled);
                Assert.True(main.m_CodeSize > 0);

                // an edit leaves the program to be compiled again
                Execute(client, "!MAIN,1i,VR(2) = 3");
                programs = new ArrayList();
                Assert.Equal(TECPErrorCode.NO_ERROR, client.ListProgs(ref programs, TECPClient.SyncMode.SYNC_TIMEOUT, 3000, out error));
                main = (TECPProgData)programs[0];
                Assert.False(main.m_Compiled);
                Assert.Equal(0, main.m_CodeSize);
            });
        }

        [Fact]
        public void WrittenChannelReachesTheCommandLine()
        {
            WithClient((controller, client) =>
            {
                using (TcpClient commandLine = new TcpClient("127.0.0.1", controller.CommandPort))
                {
                    // the connection is open once the controller answers a line
                    NetworkStream stream = commandLine.GetStream();
                    stream.ReadTimeout = 3000;
                    byte[] line = Encoding.ASCII.GetBytes("?1\r");
                    stream.Write(line, 0, line.Length);
                    StringBuilder read = new StringBuilder();
                    byte[] buffer = new byte[256];
                    // reads until the text arrives; a closed connection fails the test
                    Action<string> readUntil = text =>
                    {
                        while (!read.ToString().Contains(text))
                        {
                            int count = stream.Read(buffer, 0, buffer.Length);
                            Assert.True(count > 0, "the command line closed before \"" + text + "\" arrived");
                            read.Append(Encoding.ASCII.GetString(buffer, 0, count));
                        }
                    };
                    readUntil(">>");

                    string error;
                    Assert.Equal(TECPErrorCode.NO_ERROR, client.WriteChannel(0, "KEY 13", TECPClient.SyncMode.SYNC_TIMEOUT, 3000, out error));
                    readUntil("KEY 13");
                }
            });
        }
    }
}
