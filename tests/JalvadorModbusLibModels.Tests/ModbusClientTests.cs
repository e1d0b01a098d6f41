using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Jalvador.CommunicationsLibrary;
using Jalvador.ModbusLib.Models.Client;
using Jalvador.ModbusLib.Models.Interfaces;
using ModbusTcpDevice;
using Xunit;

namespace JalvadorModbusLibModels.Tests
{
    // The drive stand-in on 127.0.0.1 and a free port, talked to through ModbusClient.CreateModbusTcpClient.
    public class ModbusTcpClientTests : IDisposable
    {
        private readonly Device _device = new Device(IPAddress.Loopback, 0);
        private readonly ICommunicationsContext _context = new SimpleCommunicationsContext();
        private readonly IModbusClient _client;

        public ModbusTcpClientTests()
        {
            _client = ModbusClient.CreateModbusTcpClient("127.0.0.1", _device.Port, 1, false, Capabilities.All, _context);
        }

        public void Dispose()
        {
            _client.Dispose();
            _device.Dispose();
        }

        [Fact]
        public void ReadsHoldingRegisters()
        {
            _device.SetRegisters(0x100, 11, 22, 0xBEEF);
            ushort[] values = new ushort[3];

            _client.ReadHoldingRegisters(0x100, 3, values, _context);

            Assert.Equal(new ushort[] { 11, 22, 0xBEEF }, values);
        }

        [Fact]
        public void WritesSingleAndMultipleRegistersAndReadsThemBack()
        {
            _device.SetRegisters(0x200, 0, 0, 0);

            _client.WriteSingleRegister(0x200, 7, _context);
            _client.WriteMultipleRegisters(0x201, 2, new ushort[] { 8, 9 }, _context);
            ushort[] values = new ushort[3];
            _client.ReadHoldingRegisters(0x200, 3, values, _context);

            Assert.Equal(new ushort[] { 7, 8, 9 }, values);
        }

        [Fact]
        public void ByteWrittenToARegisterReadsBackAsThatByte()
        {
            _device.SetRegisters(0x210, 0);

            _client.WriteMultipleRegisters(0x210, 1, Jalvador.ModbusLib.Models.Core.Encoder.GetRegisterValues((byte)200), _context);
            ushort[] values = new ushort[1];
            _client.ReadHoldingRegisters(0x210, 1, values, _context);

            Assert.Equal(200, Jalvador.ModbusLib.Models.Core.Encoder.ToUInt8(values, 0));
        }

        [Fact]
        public void AddressTheDeviceLacksGivesTheExceptionReply()
        {
            _device.SetRegisters(0x300, 1);

            // 0x301 is absent: exception 0x02 (illegal data address)
            ApplicationException e = Assert.Throws<ApplicationException>(
                () => _client.ReadHoldingRegisters(0x300, 2, new ushort[2], _context));

            Assert.Contains("error code 2", e.Message);
        }

        [Fact]
        public void BufferReadGoesThroughOffsetAndSizeRegisters()
        {
            ushort[] buffer = Enumerable.Range(0, 300).Select(i => (ushort)(i * 3 + 0x0100)).ToArray();
            _device.MapBuffer(0x1000, 0x5241, 0x5242, buffer);

            byte[] read = new byte[600];
            int count = 0;
            using (ModbusBufferRead stream = new ModbusBufferRead(_client, 0x1000, 600, 0x5241, 0x5242, 120, _context, null, false, null, false))
            {
                DateTime end = DateTime.UtcNow.AddSeconds(20);
                while (count < read.Length && DateTime.UtcNow < end)
                {
                    int n = stream.Read(read, count, read.Length - count);
                    if (n == 0) Thread.Sleep(10);
                    count += n;
                }
            }

            Assert.Equal(600, count);
            // each register low byte first
            Assert.Equal(buffer, Enumerable.Range(0, 300).Select(i => (ushort)(read[2 * i] | (read[2 * i + 1] << 8))).ToArray());
            // 300 registers in segments of 120, 120 and 60: offset and size are written before each one
            Assert.Equal((ushort)60, _device[0x5242]);
        }
    }

    // A peer on 127.0.0.1 that answers one read holding registers request by the bytes given, in parts.
    public class ModbusTcpPeerTests
    {
        private static Task<ushort> ReadOneRegister(Action<NetworkStream, byte[]> answer)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Task peer = Task.Run(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    NetworkStream stream = client.GetStream();
                    byte[] request = new byte[12];
                    for (int n = 0; n < request.Length;) n += stream.Read(request, n, request.Length - n);
                    answer(stream, request);
                }
                listener.Stop();
            });
            return Task.Run(() =>
            {
                ICommunicationsContext context = new SimpleCommunicationsContext();
                using (IModbusClient client = ModbusClient.CreateModbusTcpClient("127.0.0.1", port, 1, false, Capabilities.All, context))
                {
                    ushort[] values = new ushort[1];
                    client.ReadHoldingRegisters(0, 1, values, context);
                    peer.Wait();
                    return values[0];
                }
            });
        }

        [Fact]
        public void ReplyWhoseBodyComesLaterIsRead()
        {
            Task<ushort> read = ReadOneRegister((stream, request) =>
            {
                // the request's transaction, protocol 0, 5 bytes follow: unit 1, 0x03, 2 bytes, 42
                stream.Write(new byte[] { request[0], request[1], 0, 0, 0, 5, 1 }, 0, 7);
                Thread.Sleep(300);
                stream.Write(new byte[] { 0x03, 0x02, 0x00, 0x2A }, 0, 4);
            });

            Assert.True(read.Wait(10000));
            Assert.Equal(42, read.Result);
        }

        [Fact]
        public void PeerClosingInTheHeaderFailsTheRead()
        {
            Task<ushort> read = ReadOneRegister((stream, request) => stream.Write(request, 0, 3));

            // the read ends, with the error, instead of spinning on the closed socket
            Assert.Throws<AggregateException>(() => read.Wait(10000));
            Assert.IsType<ApplicationException>(read.Exception.InnerException);
        }
    }

    // A USB device plugged into the LibUsbDotNet stand-in: the request frames the USB clients send, and their
    // check of the reply frame.
    public class ModbusUsbFramingTests
    {
        private static byte[] Exchange(Func<int, int, string, byte, Capabilities, ICommunicationsContext, IModbusClient> create,
            int requestLength, byte[] reply, out ushort value)
        {
            byte[] request = null;
            ICommunicationsContext context = new SimpleCommunicationsContext();
            using (LibUsbDotNet.UsbDevice.Plug(0x1234, 0x0042, "usb-1", written =>
            {
                request = written;
                return written.Length < requestLength ? null : reply;
            }))
            using (IModbusClient client = create(0x1234, 0x0042, "auto", 1, Capabilities.All, context))
            {
                ushort[] values = new ushort[1];
                client.ReadHoldingRegisters(0, 1, values, context);
                value = values[0];
            }
            return request;
        }

        [Fact]
        public void RtuRequestEndsWithCrc16LowByteFirst()
        {
            ushort value;
            byte[] request = Exchange(ModbusClient.CreateModbusRtuOverUsbClient, 8,
                new byte[] { 0x01, 0x03, 0x02, 0x00, 0x2A, 0x39, 0x9B }, out value);

            Assert.Equal(new byte[] { 0x01, 0x03, 0x00, 0x00, 0x00, 0x01, 0x84, 0x0A }, request);
            Assert.Equal(42, value);
        }

        [Fact]
        public void AsciiRequestIsHexWithLrc()
        {
            ushort value;
            byte[] request = Exchange(ModbusClient.CreateModbusAsciiOverUsbClient, 17,
                Encoding.ASCII.GetBytes(":010302002AD0\r\n"), out value);

            Assert.Equal(":010300000001FB\r\n", Encoding.ASCII.GetString(request));
            Assert.Equal(42, value);
        }

        [Fact]
        public void DevicePathPicksThatDeviceAmongIdenticalOnes()
        {
            ICommunicationsContext context = new SimpleCommunicationsContext();
            Func<string, Func<byte[], byte[]>> answer = reply => written => written.Length < 17 ? null : Encoding.ASCII.GetBytes(reply);
            using (LibUsbDotNet.UsbDevice.Plug(0x1234, 0x0042, "usb-1", answer(":0103020007F3\r\n")))
            using (LibUsbDotNet.UsbDevice.Plug(0x1234, 0x0042, "usb-2", answer(":010302002AD0\r\n")))
            using (IModbusClient client = ModbusClient.CreateModbusAsciiOverUsbClient(0x1234, 0x0042, "usb-2", 1, Capabilities.All, context))
            {
                ushort[] values = new ushort[1];
                client.ReadHoldingRegisters(0, 1, values, context);
                Assert.Equal(42, values[0]);
            }
        }
    }
}
