/*
 * Implements Modbus ASCII framing over an ITransport. A request is written as ':', then the
 * hex-encoded unit, PDU and LRC, then CR LF, and the reply is parsed back the same way. Request
 * takes an exclusive channel flag, writes the frame and returns a Request bound to a
 * RequestQueueASCII. Executing that Request calls Push, which reads the reply on the same thread
 * through ReceiveResponseSync and returns a ResponseASCII whose Dispose releases the flag. Open,
 * Close and Request all contend for the same _busy flag, so Close waits until an outstanding
 * response has been disposed. Open must run before Request, since it creates the encoding streams
 * and the queue.
 */
using System;
using System.Diagnostics;
using Jalvador.CommunicationsLibrary;
using Jalvador.ModbusLib.Models.Core;
using Jalvador.ModbusLib.Models.Core.Functions;
using Jalvador.ModbusLib.Models.Interfaces;
using Jalvador.ModbusLib.Models.Transport;
using Jalvador.ModbusLib.Properties;
using Jalvador.SharedLibrary;
using Thread = System.Threading.Thread;

namespace Jalvador.ModbusLib.Models.ASCII
{
    /// <summary>
    /// A queue that does no buffering: each push reads the reply at once on the calling thread.
    /// </summary>
    class RequestQueueASCII : IRequestQueue
    {
        System.IO.Stream _writer;
        ApplicationLayerASCII _app;

        /// <summary>
        /// Holds the channel taken in ApplicationLayerASCII.Request. Disposing it releases that
        /// channel once, then clears _app so that a second Dispose does nothing.
        /// </summary>
        private class ResponseASCII : Response
        {
            ApplicationLayerASCII _app;

            public ResponseASCII(Request request, ApplicationLayerASCII app)
                :base(request)
            {
                _app = app;
            }

            public override void Dispose()
            {
                base.Dispose();
                if (_app != null)
                {
                    _app.ReleaseChannel();
                    _app = null;
                }
            }
        }

        public RequestQueueASCII(System.IO.Stream stream, ApplicationLayerASCII app)
        {
            _writer = stream;
            _app = app;
        }

        public void Dispose()
        {
            _writer = null;
            _app = null;
        }

        public Response Push(Request request, ICommunicationsContext context)
        {
            Debug.Assert(request != null);

            ResponseASCII response = new ResponseASCII(request, _app);

            // The reply is read here, before the response is returned, so the caller's Wait
            // normally finds it already signalled.
            _app.ReceiveResponseSync(response, context);
            return response;
        }
    }

    class ApplicationLayerASCII : IApplicationLayer
    {
        ByteToASCIIStreamWithLrc _reader;
        ByteToASCIIStreamWithLrc _writer;
        const int MAX_FRAME_LENGTH = 260;
        System.IO.MemoryStream _memoryStream;

        /// <summary>
        /// 0 when free, 1 while Open, Close or a request cycle owns the transport; it is changed
        /// only through Interlocked.
        /// </summary>
        volatile int _busy;

        public void ReleaseChannel()
        {
            System.Threading.Interlocked.Exchange(ref _busy, 0);
        }

        void AcquireChannel(ICommunicationsContext context)
        {
            // Spins until it swaps 0 for 1, sleeping 10 ms between tries. A context gets a chance
            // to end the wait through CheckForCancelAndThrow; with a null context the wait has no
            // end but the release.
            while (System.Threading.Interlocked.CompareExchange(ref _busy, 1, 0) == 1)
            {
                Thread.Sleep(10);
                context?.CheckForCancelAndThrow();
            }
        }

        RequestQueueASCII _queue;
        System.Threading.EventWaitHandle _eventShutdown;

        private ITransport _transport;
        byte[] _valueBuffer = new byte[2];
        byte[] _aduBuffer = new byte[MAX_FRAME_LENGTH];

        public ApplicationLayerASCII(ITransport transport
            , Models.Interfaces.Capabilities capabilities)
        {
            _transport = transport;
            Capabilities = capabilities;
        }

        public Models.Interfaces.Capabilities Capabilities { get; private set; }

        public bool IsCommsOK()
        {
            return _transport != null && _transport.IsConnected;
        }

        public bool IsHostAccessible(ICommunicationsContext context)
        {
            return _transport != null && _transport.CanConnect(context);
        }

        public void Close(ICommunicationsContext context)
        {
            // Takes the channel so the streams are not disposed while a request still holds it.
            AcquireChannel(context);
            try
            {
                if (_eventShutdown != null)
                {
                    // The event is set before it is disposed, so a waiter in CheckForAbort sees
                    // shutdown.
                    _eventShutdown.Set();
                    _eventShutdown.Dispose();
                    _eventShutdown = null;
                }


                if (_reader != null)
                {
                    // Disposing the wrappers also disposes the transport reader and writer streams
                    // that they wrap.
                    _reader.Dispose();
                    _reader = null;
                }

                if (_writer != null)
                {
                    _writer.Dispose();
                    _writer = null;
                }

                if (_memoryStream != null)
                {
                    _memoryStream.Dispose();
                    _memoryStream = null;
                }

                _transport.Disconnect();
            }
            finally
            {
                ReleaseChannel();
            }
        }

        public void Reconnect(ICommunicationsContext context)
        {
            Close(context);
            Open(context);
        }

        public void Open(ICommunicationsContext context)
        {
            // Checked before taking the channel, so a second Open throws at once instead of
            // reconnecting.
            if (_transport.IsConnected)
            {
                throw new System.InvalidOperationException("Transport layer already open.");
            }

            AcquireChannel(context);
            try
            {
                _transport.Connect(context);

                _eventShutdown = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset);
                _reader = new ByteToASCIIStreamWithLrc(_transport.Reader);
                _writer = new ByteToASCIIStreamWithLrc(_transport.Writer);
                _queue = new RequestQueueASCII(_writer, this);
                // A writable view over the fixed _aduBuffer of MAX_FRAME_LENGTH bytes, so its
                // capacity never grows.
                _memoryStream = new System.IO.MemoryStream(_aduBuffer, 0, MAX_FRAME_LENGTH, true);
            }
            finally
            {
                ReleaseChannel();
            }
        }

        public void Dispose()
        {
            // Close(null) waits for the channel with no cancel check.
            Close(null);
            if (_transport != null)
            {
                _transport.Dispose();
                _transport = null;
            }

            _valueBuffer = null;
        }

        private bool CheckForAbort(System.Threading.EventWaitHandle shutdownEvent, ICommunicationsContext context)
        {
            // WaitOne(1) blocks up to 1 ms. Only a forced cancel counts; a Cancel without the
            // Forced flag does not abort.
            return shutdownEvent.WaitOne(1)
                || (context != null && (context.Cancel && context.CancelReasons.HasFlag(CancelReasons.Forced)));
        }

        public void ReceiveResponseSync(Core.Response response, ICommunicationsContext context)
        {
            // After Close these are null, so a closed layer reports failure through the response
            // instead of throwing.
            if (_reader == null || _eventShutdown == null)
            {
                response.Signal(false, Resources.StrConnectionClosed_);
                return;
            }

            using (_transport.BeginIO(context))
            {
                try
                {
                    ADUASCII adu = response.Adu as ADUASCII;
                    byte[] buffer = _valueBuffer;

                    // Clears the LRC sum and the trace so that only this frame's bytes are summed.
                    _reader.Init();

                    // Read initial ':' character
                    if (Encoder.ReadByte(_reader.RawStream) != 0x3A)
                        throw new System.Exception("Received unexpected message response.");

                    // The ':' came from the raw stream, so it was neither hex-decoded nor summed;
                    // the unit id is two hex characters decoded into one byte.
                    adu.ServerID = Encoder.ReadByte(_reader);
                    string pduError = string.Empty;
                    try
                    {
                        // A decode error, including a device exception reply, is kept in pduError
                        // instead of thrown, so the LRC and CR LF are still consumed and checked.
                        response.Function.DecodeResponse(_reader, true);
                    }
                    catch (Exception ex)
                    {
                        pduError = ex.Message;
                    }

                    // Captured before the LRC byte is read, because reading it through _reader
                    // adds it to the running sum.
                    byte calculatedLrc = _reader.Lrc;

                    adu.LRC = Encoder.ReadByte(_reader);

                    // Read trailing CRLF characters
                    Encoder.ReadWord(_reader.RawStream, buffer);

                    // An LRC mismatch is reported ahead of any PDU error.
                    if (!CheckLRC(adu, calculatedLrc))
                    {
                        response.Signal(false, Resources.StrReceivedACorruptedMessageWithCrcMismatch_);
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(pduError))
                        {
                            // Adu validation was OK (no exceptions)
                            response.Signal(true, "");
                        }
                        else
                        {
                            // Adu validation was NOK (with exceptions)
                            response.Signal(false, pduError);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any other failure, such as a missing ':' or a reply that ends early, fails
                    // the response with the exception text.
                    response.Signal(false, ex.Message);
                }
                finally
                {
                    // Flush data RX
                    _reader.Flush();
                }
            }
        }

        private bool CheckLRC(ADUASCII adu, byte calculatedLrc)
        {
            return adu.LRC == calculatedLrc;
        }

        public Core.Request Request(Core.Functions.Function function, ICommunicationsContext context)
        {
            // The channel stays held after this method returns. It is released when the
            // ResponseASCII is disposed, or below if anything fails.
            AcquireChannel(context);

            IDisposable io;
            try
            {
                io = _transport.BeginIO(context);
            }
            catch
            {
                // If BeginIO fails, the channel is the only thing to release.
                ReleaseChannel();
                throw;
            }

            using (io)
            {
                try
                {
                    ADUASCII adu = new ADUASCII(this);
                    _writer.Init();

                    // Add initial ':' character
                    Encoder.WriteByte(_writer.RawStream, (byte)0x3A);
                    // The unit byte goes through the hex writer and so into the LRC. _valueBuffer
                    // is shared scratch space, and the channel flag keeps it from concurrent use.
                    _valueBuffer[0] = adu.ServerID = function.Unit;

                    _writer.Write(_valueBuffer, 0, 1);
                    function.EncodeRequest(_writer, true);

                    // Read before the LRC is written, since writing it through _writer also adds
                    // it to the sum. Example: unit 0x01 and PDU bytes 0x03 0x00 0x00 0x00 0x02 sum
                    // to 6, which gives 0xFA.
                    byte lrc = _writer.Lrc;

                    // Write LRC
                    Encoder.WriteByte(_writer, lrc);

                    // End of message
                    Encoder.WriteByte(_writer.RawStream, 0x0D);
                    Encoder.WriteByte(_writer.RawStream, 0x0A);

                    // Compile PDU
                    adu.Pdu = new PDU
                    {
                        FunctionCode = function.Code,
                    };


                    // The ASCII ADU keeps only unit, function code and LRC; no raw frame bytes are
                    // stored.
                    adu.Data = null;
                    adu.Length = 0;

                    return new Core.Request(function, adu, _queue);
                }
                catch (Exception ex)
                {
                    // Without this release the flag would stay 1, and every later AcquireChannel
                    // would wait.
                    ReleaseChannel();
                    throw ex.PreserveStack();
                }
                finally
                {
                    // Runs on success as well, so the frame is pushed to the transport before the
                    // reply is read.
                    _writer.Flush();
                }
            }
        }
    }
}
