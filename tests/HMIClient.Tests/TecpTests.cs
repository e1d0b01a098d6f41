using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Jalvador.TECP;
using Xunit;

namespace HMIClient.Tests
{
    /// <summary>
    /// TECP messages: the wire encoding through TECPStream, and TECPClient (the controller link
    /// the client uses) talking to a TECP server on 127.0.0.1.
    /// </summary>
    public class TecpTests : IDisposable
    {
        sealed class Errors : ITECPErrorCallback
        {
            public string Last;
            public void ErrorOccurred(TECPErrorCode z_Code, string z_ErrorStr) { Last = z_Code + ": " + z_ErrorStr; }
            public void ExceptionOccurred(TECPErrorCode z_Code, Exception e) { Last = z_Code + ": " + e.Message; }
        }

        readonly string _dir = Path.Combine(Path.GetTempPath(), "tecp" + Guid.NewGuid().ToString("N"));
        readonly TECPServer _server = new TECPServer();
        TECPClient _client;

        public TecpTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            if (_client != null)
            {
                _client.ShutDown();
                _client.Disconnect();
            }
            _server.Stop();
            Directory.Delete(_dir, true);
        }

        static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        TECPClient Connect(out string hmiName, out int hmiSize)
        {
            int port = FreePort();
            _server.Start("127.0.0.1", port, _dir);
            _client = new TECPClient(new Errors(), "127.0.0.1", "127.0.0.1", port, 8);
            int poll;
            string error;
            TECPErrorCode rc = _client.Connect(TECPClient.SyncMode.SYNC_TIMEOUT, 3000, out hmiName, out hmiSize, out poll, 0, out error);
            Assert.True(rc == TECPErrorCode.NO_ERROR, error);
            return _client;
        }

        [Fact]
        public void ReplyWrittenWithTecpStreamReadsBack()
        {
            TECPStream data = new TECPStream(4);
            data.EncodeByte((byte)DataFormat.DF_INT32); data.EncodeInt32(-5);
            data.EncodeByte((byte)DataFormat.DF_NUMBER); data.EncodeNumber(2.5);
            data.EncodeByte((byte)DataFormat.DF_TRIOSTRING); data.EncodeJalvadorString("HMI.TGZ");
            data.EncodeByte((byte)DataFormat.DF_ARRAY); data.EncodeInt32(2); data.EncodeInt32(1);
            data.EncodeByte((byte)DataFormat.DF_STRLEN); data.EncodeStrLen("a");
            data.EncodeByte((byte)DataFormat.DF_BOOL); data.EncodeByte(1);
            TECPStream hdr = new TECPStream(12, false);
            hdr.EncodeInt32(8 + data.m_Index);
            hdr.EncodeInt32(77);
            hdr.EncodeChar2("vg");
            hdr.EncodeByte(0);
            hdr.EncodeByte(4);

            TECPResponseMessage msg = new TECPResponseMessage();
            msg.setFields(hdr.m_Buffer, data.m_Buffer);

            Assert.Equal("vg", msg.m_cmd);
            Assert.Equal(77, msg.m_msgID);
            Assert.Equal(-5, msg.m_data[0].m_Value);
            Assert.Equal(2.5, msg.m_data[1].m_Value);
            Assert.Equal("HMI.TGZ", msg.m_data[2].m_Value);
            Assert.Equal("2,1", msg.m_data[3].m_Value);
            Assert.Equal("a", msg.m_data[3].m_ListItems[0][0].m_Value);
            Assert.Equal(true, msg.m_data[3].m_ListItems[1][0].m_Value);
        }

        [Fact]
        public void ReplyLongerThanItsPayloadIsRejected()
        {
            TECPStream hdr = new TECPStream(12, false);
            hdr.EncodeInt32(8 + 5001);
            hdr.EncodeInt32(1);
            hdr.EncodeChar2("pl");
            hdr.EncodeByte(0);
            hdr.EncodeByte(0);
            Assert.Throws<InvalidOperationException>(() => new TECPResponseMessage().setFields(hdr.m_Buffer, new byte[5000]));
        }

        [Fact]
        public void ConnectsAndFetchesTheDesignFile()
        {
            byte[] content = new byte[10000];
            new Random(1).NextBytes(content);
            File.WriteAllBytes(Path.Combine(_dir, "DESIGN.TGZ"), content);
            _server.HMIFileName = "DESIGN.TGZ";
            _server.HMIFileSize = content.Length;

            string hmiName;
            int hmiSize;
            TECPClient client = Connect(out hmiName, out hmiSize);
            Assert.Equal("DESIGN.TGZ", hmiName);
            Assert.Equal(content.Length, hmiSize);

            string local = Path.Combine(_dir, "local.tgz");
            int crc = 0;
            bool got;
            string error;
            TECPErrorCode rc = client.FileGet(false, ref crc, hmiName, local, out got, null, TECPClient.SyncMode.SYNC_TIMEOUT, 3000, out error);
            Assert.True(rc == TECPErrorCode.NO_ERROR, error);
            Assert.True(got);
            Assert.Equal(content, File.ReadAllBytes(local));

            // the same CRC again: the controller says the files are the same, nothing is fetched
            rc = client.FileGet(true, ref crc, hmiName, local, out got, null, TECPClient.SyncMode.SYNC_TIMEOUT, 3000, out error);
            Assert.True(rc == TECPErrorCode.NO_ERROR, error);
            Assert.False(got);
        }

        [Fact]
        public void ParameterBlockValuesArePolled()
        {
            _server.SetParameterBlock(3, 0, new TECPParamBlockValue[] {
                new TECPParamBlockValue(0, new TECPResponseData(DataFormat.DF_NUMBER, 1.5)),
                new TECPParamBlockValue(1, new TECPResponseData(DataFormat.DF_NUMBER, -2.0)) }, 2);
            string hmiName;
            int hmiSize;
            TECPClient client = Connect(out hmiName, out hmiSize);

            TECPParamBlockValue[] values = new TECPParamBlockValue[1];
            int count;
            string error;
            TECPErrorCode rc = client.ParamBlockGetValues(3, 0, true, ref values, out count, TECPClient.SyncMode.SYNC_TIMEOUT, 3000, out error);
            Assert.True(rc == TECPErrorCode.NO_ERROR, error);
            Assert.Equal(2, count);
            Assert.Equal(1, values[1].m_Idx);
            Assert.Equal(-2.0, values[1].m_Data.m_Value);
        }

        [Fact]
        public void ServerErrorReplyReachesTheCaller()
        {
            string hmiName;
            int hmiSize;
            TECPClient client = Connect(out hmiName, out hmiSize);
            object value;
            string error;
            TECPErrorCode rc = client.VarGet("VR(10)", null, -1, out value, TECPClient.SyncMode.SYNC_TIMEOUT, 3000, out error);
            Assert.Equal(TECPErrorCode.SERVER_ERROR, rc);
            Assert.Contains("not served", error);
        }

        [Fact]
        public async System.Threading.Tasks.Task ServerErrorToAVariableListEndsTheWait()
        {
            string hmiName;
            int hmiSize;
            TECPClient client = Connect(out hmiName, out hmiSize);
            var call = System.Threading.Tasks.Task.Run(() =>
            {
                System.Collections.ArrayList list = null;
                string error;
                return client.ListVars("MAIN", ref list, TECPClient.SyncMode.SYNC_TIMEOUT, 3000, out error);
            });
            Assert.True(await System.Threading.Tasks.Task.WhenAny(call, System.Threading.Tasks.Task.Delay(5000)) == call,
                "ListVars still waits after the error reply");
            Assert.Equal(TECPErrorCode.SERVER_ERROR, await call);
        }
    }
}
