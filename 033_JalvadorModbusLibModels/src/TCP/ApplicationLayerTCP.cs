/*
 * Runs Modbus TCP exchanges. Each request gets a pooled 260-byte buffer holding a 7-byte MBAP
 * header (transaction id, protocol id, length, unit id) followed by the encoded PDU, and a
 * transaction id from an atomic counter. The request queue sends the frame and registers it;
 * replies are matched back by transaction id, either by ReceiveResponseSync on the sending thread
 * or, when opened multi-threaded, by a background ClientThread that polls the socket until
 * shutdown. ReceiveResponse reads the header, pops the matching request and hands off to
 * ReceiveBody, which fills that request's buffer and decodes it; frames with unknown ids are read
 * and dropped. Setting the manual-reset shutdown event in Close stops both reading paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Jalvador.ModbusLib.Models.Core;
using Jalvador.ModbusLib.Models.Core.Functions;
using Jalvador.ModbusLib.Models.Interfaces;
using Jalvador.ModbusLib.Models.Transport.TCP;
using Jalvador.CommunicationsLibrary;
using Jalvador.ModbusLib.Properties;

namespace Jalvador.ModbusLib.Models.TCP
{
    class ApplicationLayerTcp : IApplicationLayer
    {
        const int MBAP_LENGTH = 7;
        /// <summary>
        /// Checked before a buffer is added, so creation is refused only once the list already
        /// holds more than 50, giving at most 51 buffers.
        /// </summary>
        const int MAX_ALLOCATED_BUFFERS = 50;

        /// <summary>
        /// Incremented atomically and cast to ushort, so the first id is 1 and the 65536th request
        /// wraps to 0.
        /// </summary>
        int _nextRequestId;
        TcpTransport _transport;
        bool _multiThreadedRequest;
        Thread _clientThread;
        RequestQueueTcp _queue;
        EventWaitHandle _eventShutdown;

        /// <summary>
        /// Every buffer ever created; a buffer in use is here but not in _bufferPool, and Close
        /// disposes all of them.
        /// </summary>
        List<MemoryBufferTcp> _allocatedBuffers = new List<MemoryBufferTcp>();
        List<MemoryBufferTcp> _bufferPool = new List<MemoryBufferTcp>();
        object _bufferPoolLock = new object();
        /// <summary>
        /// Used only by the synchronous receive path; the client thread has its own header array.
        /// </summary>
        byte[] _headerBufferSync = new byte[MBAP_LENGTH];

        /// <summary>
        /// Reuses the oldest returned buffer when one is free, otherwise creates one, throwing
        /// OutOfMemoryException past the cap. Reset runs outside the lock because the buffer now
        /// belongs to this caller alone.
        /// </summary>
        MemoryBufferTcp RequestBuffer()
        {
            MemoryBufferTcp buffer = null;
            lock (_bufferPoolLock)
            {
                if (_bufferPool.Count == 0)
                {
                    if (_allocatedBuffers.Count > MAX_ALLOCATED_BUFFERS)
                        throw new OutOfMemoryException("Exceeded maximum number of message buffers.");

                    buffer = new MemoryBufferTcp();
                    _allocatedBuffers.Add(buffer);
                }
                else
                {
                    buffer = _bufferPool.First();
                    _bufferPool.RemoveAt(0);
                }
            }

            buffer.Reset();
            return buffer;
        }

        /// <summary>
        /// Adds without checking for duplicates, so each buffer must be returned only once or two
        /// requests could get the same buffer.
        /// </summary>
        public void ReleaseBuffer(MemoryBufferTcp buffer)
        {
            lock (_bufferPoolLock)
            {
                _bufferPool.Add(buffer);
            }
        }

        /// <summary>
        /// The transport is created and owned here; Open supplies its address and port.
        /// </summary>
        public ApplicationLayerTcp(Capabilities capabilities)
        {
            _transport = new TcpTransport();
            Capabilities = capabilities;
        }

        /// <summary>
        /// Returns the functional capabilities of the transmission medium.
        /// </summary>
        public Capabilities Capabilities { get; }

        public bool IsCommsOK()
        {
            return ((_transport != null) && _transport.IsConnected);
        }

        public bool IsHostAccessible(ICommunicationsContext context)
        {
            return ((_transport != null) && _transport.CanConnect(context));
        }

        /// <summary>
        /// Returns at once if never opened or already closed, since the shutdown event is null
        /// then. A client thread gets up to 5 s to finish. The queue and every pooled buffer are
        /// disposed, including buffers that pending requests still reference.
        /// </summary>
        public void Close(ICommunicationsContext context)
        {
            if (_eventShutdown == null)
                return;

            _eventShutdown.Set(); // shutdown

            // the client thread disconnects the transport itself when it exits
            bool hadClientThread = (_clientThread != null);
            if (_clientThread != null)
            {
                try
                {
                    _clientThread.Join(5000);
                }
                catch (Exception)
                {
                    // ignore failures while waiting for the client thread
                }
                _clientThread = null;
            }

            // With this null, a later ReceiveResponseSync reports the connection as closed.
            _eventShutdown = null;

            // Without a client thread nobody else disconnects the transport, so Close does it
            // here.
            if ((_transport != null) && !hadClientThread)
                _transport.Disconnect();

            _queue.Dispose();

            lock (_bufferPoolLock)
            {
                foreach (MemoryBufferTcp buffer in _allocatedBuffers)
                {
                    buffer.Dispose();
                }
                _allocatedBuffers.Clear();
                _bufferPool.Clear();
            }
        }

        /// <summary>
        /// Reopens with the same address, port and threading mode; they are read from the transport
        /// and fields before Close runs.
        /// </summary>
        public void Reconnect(ICommunicationsContext context)
        {
            string ipAddress = _transport.IpAddress;
            int port = _transport.Port;
            bool multiThreadedRequest = _multiThreadedRequest;

            Close(context);
            Open(ipAddress, port, multiThreadedRequest, context);
        }

        /// <summary>
        /// If Connect throws, the shutdown event and queue are never made, so a later Close returns
        /// early.
        /// </summary>
        public void Open(string ipAddress, int port, bool multiThreadedRequest, ICommunicationsContext context)
        {
            _transport.IpAddress = ipAddress;
            _transport.Port = port;
            _multiThreadedRequest = multiThreadedRequest;

            _transport.Connect(context);

            _eventShutdown = new EventWaitHandle(false, EventResetMode.ManualReset);
            _queue = new RequestQueueTcp(_transport, this);

            // In this mode all replies are read on the background thread, and ReceiveResponseSync
            // returns at once.
            if (multiThreadedRequest)
            {
                _clientThread = new Thread(new ThreadStart(ClientThread));
                _clientThread.Start();
            }
        }

        public void Dispose()
        {
            Close(null);

            if (_transport != null)
            {
                _transport.Dispose();
            }
        }

        public static void DumpBytes(bool received, byte[] bytes, uint offset, uint length)
        {
            System.Text.StringBuilder dump = new System.Text.StringBuilder();
            for (uint i = 0; i < length; ++i)
            {
                dump.Append(String.Format("{0:X2} ", bytes[offset + i]));
            }
            dump.ToString();
        }

        /// <summary>
        /// Works on local copies of the transport, shutdown event and queue, so Close clearing the
        /// fields does not disturb the loop. Every 10 ms it checks for shutdown, then reads whole
        /// frames for as long as the socket stays readable; a failed frame ends the inner loop and
        /// exceptions are swallowed, so the thread keeps listening. On exit it disconnects the
        /// transport and disposes the event, which is why Close skips both when a thread existed.
        /// </summary>
        void ClientThread()
        {
            byte[] headerBuffer = new byte[MBAP_LENGTH];
            TcpTransport transport = _transport;
            EventWaitHandle shutdownEvent = _eventShutdown;
            RequestQueueTcp queue = _queue;
            string error = string.Empty;

            while (true)
            {
                error = string.Empty;
                if (shutdownEvent.WaitOne(10))
                    break;

                try
                {
                    while (transport.WaitForRead(10))
                    {
                        // Clears the previous frame's header so no stale bytes remain before the
                        // new one is read.
                        Array.Clear(headerBuffer, 0, headerBuffer.Length);
                        if (!ReceiveResponse(queue, transport, shutdownEvent, headerBuffer, null, out error))
                            break;
                    }
                }
                catch (Exception)
                {
                    // keep listening until shutdown
                }
            }

            transport.Disconnect();
            shutdownEvent.Dispose();
        }

        public bool ReceiveResponseSync(RequestQueueTcp queue, ICommunicationsContext context, out string error)
        {
            error = string.Empty;

            // responses are received by the client thread
            if (_clientThread != null)
                return true;

            TcpTransport transport = _transport;
            EventWaitHandle shutdownEvent = _eventShutdown;
            if ((transport == null) || (shutdownEvent == null))
            {
                error = Jalvador.ModbusLib.Properties.Resources.StrConnectionClosed_;
                return false;
            }

            // Polls in 20 ms steps until data is readable, checking for shutdown or a forced
            // cancel on each pass.
            bool dataAvailable = false;
            while (!dataAvailable)
            {
                try
                {
                    dataAvailable = transport.WaitForRead(20);
                }
                catch (Exception ex)
                {
                    error = ex.Message;
                    return false;
                }

                if (CheckForAbort(shutdownEvent, context))
                {
                    error = Jalvador.ModbusLib.Properties.Resources.StrOperationCanceled_;
                    return false;
                }
            }

            Array.Clear(_headerBufferSync, 0, _headerBufferSync.Length);
            // Exactly one frame is read; it may answer a different queued transaction, which is
            // then completed instead.
            return ReceiveResponse(queue, transport, shutdownEvent, _headerBufferSync, context, out error);
        }

        /// <summary>
        /// Same rule as the RTU layer: shutdown seen within 1 ms, or a cancel carrying the Forced
        /// reason.
        /// </summary>
        bool CheckForAbort(EventWaitHandle shutdownEvent, ICommunicationsContext context)
        {
            if (shutdownEvent.WaitOne(1))
                return true;

            return (context != null) && context.Cancel && ((context.CancelReasons & CancelReasons.Forced) == CancelReasons.Forced);
        }

        /// <summary>
        /// The socket does not block, so a read gives 0 both when nothing has arrived yet and when
        /// the peer has closed. A socket that polls readable and still reads 0 is closed, which
        /// throws; the callers' catch gives its message, connection closed, as the error.
        /// </summary>
        static int Receive(TcpTransport transport, byte[] buffer, int offset, int count)
        {
            int received = transport.Reader.Read(buffer, offset, count);
            // A second read happens only if a 20 ms poll says the socket is readable; if the poll
            // times out, 0 is returned and the caller keeps looping.
            if ((received == 0) && transport.WaitForRead(20))
            {
                received = transport.Reader.Read(buffer, offset, count);
                if (received == 0)
                    throw new System.IO.EndOfStreamException(Jalvador.ModbusLib.Properties.Resources.StrConnectionClosed_);
            }
            return received;
        }

        /// <summary>
        /// Reads the six header bytes before the unit id, then the unit id only when the length
        /// field is non-zero. Returning true means the stream is positioned at the next frame;
        /// false carries an error or cancellation to the caller.
        /// </summary>
        bool ReceiveResponse(RequestQueueTcp queue, TcpTransport transport, EventWaitHandle shutdownEvent, byte[] headerBuffer, ICommunicationsContext context, out string error)
        {
            if (headerBuffer.Length < MBAP_LENGTH)
            {
                error = Jalvador.ModbusLib.Properties.Resources.StrInsufficientBufferSpaceAllocatedForModbusHeader_;
                return false;
            }

            using (transport.BeginIO(context))
            {
                error = string.Empty;

                const int headerLengthWithoutUnit = MBAP_LENGTH - 1;
                int received = 0;

                // transaction id, protocol id and length
                while (received < headerLengthWithoutUnit)
                {
                    try
                    {
                        received += Receive(transport, headerBuffer, received, headerLengthWithoutUnit - received);
                        if (CheckForAbort(shutdownEvent, context))
                        {
                            error = Jalvador.ModbusLib.Properties.Resources.StrOperationCanceled_;
                            return false;
                        }
                    }
                    catch (Exception ex)
                    {
                        error = ex.Message;
                        return false;
                    }

                    if (CheckForAbort(shutdownEvent, context))
                    {
                        error = Jalvador.ModbusLib.Properties.Resources.StrOperationCanceled_;
                        return false;
                    }
                }

                // Big-endian length at bytes 4 and 5, counting the unit id plus the PDU; 00 06
                // means the unit id and five PDU bytes follow.
                ushort followingLength = Encoder.Word(headerBuffer[4], headerBuffer[5]);

                // unit id
                if (followingLength > 0)
                {
                    while (received < MBAP_LENGTH)
                    {
                        try
                        {
                            received += Receive(transport, headerBuffer, received, MBAP_LENGTH - received);
                            if (CheckForAbort(shutdownEvent, context))
                            {
                                error = Jalvador.ModbusLib.Properties.Resources.StrOperationCanceled_;
                                return false;
                            }
                        }
                        catch (Exception ex)
                        {
                            error = ex.Message;
                            return false;
                        }

                        if (CheckForAbort(shutdownEvent, context))
                        {
                            error = Jalvador.ModbusLib.Properties.Resources.StrOperationCanceled_;
                            return false;
                        }
                    }
                }

                // The transaction id is big-endian in bytes 0 and 1 and selects the pending
                // request.
                ushort transactionId = Encoder.Word(headerBuffer[0], headerBuffer[1]);

                Request request = null;
                Response response = null;
                // Pop removes the pair, so a second reply with the same id is handled as unknown
                // and dropped.
                if (queue.Pop(transactionId, out request, out response))
                {
                    ADUTcp adu = request.Adu as ADUTcp;
                    MemoryBufferTcp buffer = adu.Buffer;
                    // Resets the request's buffer and copies the 7 header bytes to its start, so
                    // MBAPStream reads them back from position 0.
                    byte[] frame = buffer.ResponseFrame(headerBuffer);

                    adu.Header.TransactionId = Encoder.ReadWord(buffer.MBAPStream, buffer.ValueBuffer);
                    adu.Header.ProtocolId = Encoder.ReadWord(buffer.MBAPStream, buffer.ValueBuffer);
                    adu.Header.FollowingBytesLength = Encoder.ReadWord(buffer.MBAPStream, buffer.ValueBuffer);

                    if (followingLength > 0)
                    {
                        adu.Header.UnitId = Encoder.ReadByte(buffer.MBAPStream);
                        return ReceiveBody(transport, shutdownEvent, adu, frame, response, context, out error);
                    }

                    // A zero length leaves no unit id; the popped request's response is not
                    // signalled here, and the error goes back to the caller.
                    error = Jalvador.ModbusLib.Properties.Resources.StrInvalidUnitIDSpecified_;
                    return false;
                }

                // unknown transaction: discard the rest of the frame
                if (followingLength > 0)
                    followingLength--;

                // The unit id was already read, so one byte less remains; the rest are read one at
                // a time into headerBuffer[0] and dropped. Example: a length of 6 leaves 5 bytes
                // to skip.
                received = 0;
                while (received < followingLength)
                {
                    try
                    {
                        received += Receive(transport, headerBuffer, 0, 1);
                        if (CheckForAbort(shutdownEvent, context))
                        {
                            error = Jalvador.ModbusLib.Properties.Resources.StrOperationCanceled_;
                            return false;
                        }
                    }
                    catch (Exception ex)
                    {
                        error = ex.Message;
                        return false;
                    }

                    if (CheckForAbort(shutdownEvent, context))
                    {
                        error = Jalvador.ModbusLib.Properties.Resources.StrOperationCanceled_;
                        return false;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// The body is the length field minus the unit id and must fit after the 7-byte header in
        /// the 260-byte buffer, so capacity is 253. A length of 254 gives a 253-byte body that
        /// fits; 255 gives 254, which is drained and reported as an error. A decode failure still
        /// returns true, since the stream stays aligned and only this response fails.
        /// </summary>
        bool ReceiveBody(TcpTransport transport, EventWaitHandle shutdownEvent, ADUTcp adu, byte[] buffer, Response response, ICommunicationsContext context, out string error)
        {
            error = string.Empty;

            int bodyLength = adu.Header.FollowingBytesLength - 1; // unit id already read
            int received = 0;

            int capacity = buffer.Length - MBAP_LENGTH;
            if (bodyLength > capacity)
            {
                // discard the oversized body so the next frame starts at its header
                while (received < bodyLength)
                {
                    try
                    {
                        // Drained in chunks of at most capacity into the same region, so an
                        // oversized body never writes past the buffer.
                        received += Receive(transport, buffer, MBAP_LENGTH, Math.Min(capacity, bodyLength - received));
                    }
                    catch (Exception ex)
                    {
                        error = ex.Message;
                        return false;
                    }

                    if (CheckForAbort(shutdownEvent, context))
                    {
                        error = Jalvador.ModbusLib.Properties.Resources.StrOperationCanceled_;
                        return false;
                    }
                }

                error = "Response frame exceeds the maximum frame length.";
                return false;
            }

            while (received < bodyLength)
            {
                try
                {
                    // Appends after the bytes already received, directly behind the header.
                    received += Receive(transport, buffer, MBAP_LENGTH + received, bodyLength - received);
                    if (CheckForAbort(shutdownEvent, context))
                    {
                        error = Jalvador.ModbusLib.Properties.Resources.StrOperationCanceled_;
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    error = ex.Message;
                    return false;
                }

                if (CheckForAbort(shutdownEvent, context))
                {
                    error = Jalvador.ModbusLib.Properties.Resources.StrOperationCanceled_;
                    return false;
                }
            }

            DumpBytes(true, buffer, 0, (uint)(MBAP_LENGTH + received));

            try
            {
                // ADUStream views the buffer from offset 7 and was rewound by ResponseFrame, so
                // decoding starts at the function code.
                response.Function.DecodeResponse(adu.Buffer.ADUStream, true);
                response.Signal(true, "");
            }
            catch (Exception ex)
            {
                response.Signal(false, ex.Message);
            }

            return true;
        }

        public Request Request(Function function, ICommunicationsContext context)
        {
            MemoryBufferTcp buffer = RequestBuffer();
            ADUTcp adu = new ADUTcp(this, buffer);

            // The length counts the unit id plus the encoded PDU; a 5-byte PDU gives 6.
            adu.Header = new MBAP
            {
                TransactionId = (ushort)Interlocked.Increment(ref _nextRequestId),
                ProtocolId = 0,
                FollowingBytesLength = (ushort)(function.GetEncodedRequestLength(true) + 1),
                UnitId = function.Unit
            };

            // MBAPStream is a fixed 7-byte view at the start of the buffer; these four writes fill
            // it exactly, and the PDU then goes to ADUStream at offset 7.
            Encoder.WriteWord(buffer.MBAPStream, adu.Header.TransactionId, buffer.ValueBuffer);
            Encoder.WriteWord(buffer.MBAPStream, adu.Header.ProtocolId, buffer.ValueBuffer);
            Encoder.WriteWord(buffer.MBAPStream, adu.Header.FollowingBytesLength, buffer.ValueBuffer);
            Encoder.WriteByte(buffer.MBAPStream, adu.Header.UnitId);

            function.EncodeRequest(buffer.ADUStream, true);

            adu.Pdu = new PDU { FunctionCode = function.Code };

            ushort totalLength = 0;
            // The whole 260-byte array is returned; only the first totalLength bytes, 7 plus the
            // PDU length, are sent by the queue.
            adu.Data = buffer.RequestFrame(out totalLength);
            adu.Length = totalLength;

            return new Request(function, adu, _queue);
        }
    }
}
