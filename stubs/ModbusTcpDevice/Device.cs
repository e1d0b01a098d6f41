// Stands in for a drive that serves Modbus TCP: a holding-register table that answers read holding registers
// (0x03), write single register (0x06) and write multiple registers (0x10) from the table. An address the table
// lacks gets exception 0x02, a bad quantity 0x03, any other function 0x01. A buffer may be mapped at one address:
// reads there return the buffer from the value of its offset register on, and advance that register.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace ModbusTcpDevice
{
    public class Device : IDisposable
    {
        public const byte IllegalFunction = 0x01;
        public const byte IllegalDataAddress = 0x02;
        public const byte IllegalDataValue = 0x03;

        private readonly object _lock = new object();
        private readonly Dictionary<ushort, ushort> _registers = new Dictionary<ushort, ushort>();
        private readonly List<TcpClient> _clients = new List<TcpClient>();
        private TcpListener _listener;
        private Thread _acceptThread;

        private bool _hasBuffer;
        private ushort _bufferAddress;
        private ushort _bufferOffsetRegister;
        private ushort[] _buffer;

        /// <summary>
        /// Starts listening on the address and port given; port 0 takes a free port (see <see cref="Port"/>).
        /// </summary>
        public Device(IPAddress address, int port)
        {
            _listener = new TcpListener(address, port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            _acceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = "ModbusTcpDevice" };
            _acceptThread.Start();
        }

        public int Port { get; private set; }

        /// <summary>
        /// Adds registers to the table (or sets them), from start on.
        /// </summary>
        public void SetRegisters(ushort start, params ushort[] values)
        {
            lock (_lock)
                for (int i = 0; i < values.Length; i++)
                    _registers[(ushort)(start + i)] = values[i];
        }

        /// <summary>
        /// The value of a register of the table.
        /// </summary>
        public ushort this[ushort address]
        {
            get { lock (_lock) return _registers[address]; }
        }

        /// <summary>
        /// Maps a buffer at address: a read there of n registers returns buffer[offset .. offset + n), offset being
        /// the value of offsetRegister, which then advances by n. offsetRegister and sizeRegister join the table.
        /// </summary>
        public void MapBuffer(ushort address, ushort offsetRegister, ushort sizeRegister, ushort[] buffer)
        {
            lock (_lock)
            {
                _hasBuffer = true;
                _bufferAddress = address;
                _bufferOffsetRegister = offsetRegister;
                _buffer = buffer;
                _registers[offsetRegister] = 0;
                _registers[sizeRegister] = 0;
            }
        }

        public void Dispose()
        {
            TcpListener listener = _listener;
            _listener = null;
            if (listener != null) listener.Stop();
            lock (_clients)
            {
                foreach (TcpClient client in _clients) client.Close();
                _clients.Clear();
            }
            if (_acceptThread != null && _acceptThread != Thread.CurrentThread) _acceptThread.Join(2000);
            _acceptThread = null;
        }

        private void AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    TcpListener listener = _listener;
                    if (listener == null) return;
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                lock (_clients) _clients.Add(client);
                new Thread(() => Serve(client)) { IsBackground = true, Name = "ModbusTcpDevice client" }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                NetworkStream stream = client.GetStream();
                byte[] header = new byte[7];
                while (ReadFully(stream, header, 7))
                {
                    int length = (header[4] << 8) | header[5];
                    if (length < 2) break;
                    byte[] pdu = new byte[length - 1];
                    if (!ReadFully(stream, pdu, pdu.Length)) break;

                    byte[] reply = Answer(pdu);
                    byte[] frame = new byte[7 + reply.Length];
                    Array.Copy(header, frame, 4); // transaction and protocol id
                    frame[4] = (byte)((reply.Length + 1) >> 8);
                    frame[5] = (byte)(reply.Length + 1);
                    frame[6] = header[6]; // unit id
                    Array.Copy(reply, 0, frame, 7, reply.Length);
                    stream.Write(frame, 0, frame.Length);
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            catch (SocketException) { }
            finally
            {
                lock (_clients) _clients.Remove(client);
                client.Close();
            }
        }

        private static bool ReadFully(Stream stream, byte[] buffer, int count)
        {
            int received = 0;
            while (received < count)
            {
                int n = stream.Read(buffer, received, count - received);
                if (n <= 0) return false;
                received += n;
            }
            return true;
        }

        private static ushort Word(byte[] pdu, int index)
        {
            return (ushort)((pdu[index] << 8) | pdu[index + 1]);
        }

        private static byte[] Exception(byte function, byte code)
        {
            return new byte[] { (byte)(function | 0x80), code };
        }

        /// <summary>
        /// The reply PDU to a request PDU, from the register table.
        /// </summary>
        private byte[] Answer(byte[] pdu)
        {
            byte function = pdu[0];
            lock (_lock)
            {
                switch (function)
                {
                    case 0x03:
                        {
                            if (pdu.Length < 5) return Exception(function, IllegalDataValue);
                            ushort start = Word(pdu, 1);
                            ushort count = Word(pdu, 3);
                            if (count < 1 || count > 125) return Exception(function, IllegalDataValue);
                            ushort[] values = new ushort[count];
                            if (_hasBuffer && start == _bufferAddress)
                            {
                                int offset = _registers[_bufferOffsetRegister];
                                if (offset + count > _buffer.Length) return Exception(function, IllegalDataAddress);
                                Array.Copy(_buffer, offset, values, 0, count);
                                _registers[_bufferOffsetRegister] = (ushort)(offset + count);
                            }
                            else
                            {
                                for (int i = 0; i < count; i++)
                                    if (!_registers.TryGetValue((ushort)(start + i), out values[i]))
                                        return Exception(function, IllegalDataAddress);
                            }
                            byte[] reply = new byte[2 + 2 * count];
                            reply[0] = function;
                            reply[1] = (byte)(2 * count);
                            for (int i = 0; i < count; i++)
                            {
                                reply[2 + 2 * i] = (byte)(values[i] >> 8);
                                reply[3 + 2 * i] = (byte)values[i];
                            }
                            return reply;
                        }
                    case 0x06:
                        {
                            if (pdu.Length < 5) return Exception(function, IllegalDataValue);
                            ushort address = Word(pdu, 1);
                            if (!_registers.ContainsKey(address)) return Exception(function, IllegalDataAddress);
                            _registers[address] = Word(pdu, 3);
                            return new byte[] { function, pdu[1], pdu[2], pdu[3], pdu[4] };
                        }
                    case 0x10:
                        {
                            if (pdu.Length < 6) return Exception(function, IllegalDataValue);
                            ushort start = Word(pdu, 1);
                            ushort count = Word(pdu, 3);
                            if (count < 1 || count > 123 || pdu[5] != 2 * count || pdu.Length < 6 + 2 * count)
                                return Exception(function, IllegalDataValue);
                            for (int i = 0; i < count; i++)
                                if (!_registers.ContainsKey((ushort)(start + i)))
                                    return Exception(function, IllegalDataAddress);
                            for (int i = 0; i < count; i++)
                                _registers[(ushort)(start + i)] = Word(pdu, 6 + 2 * i);
                            return new byte[] { function, pdu[1], pdu[2], pdu[3], pdu[4] };
                        }
                    default:
                        return Exception(function, IllegalFunction);
                }
            }
        }
    }
}
