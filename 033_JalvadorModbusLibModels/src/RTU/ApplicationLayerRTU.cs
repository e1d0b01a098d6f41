/*
 * Runs Modbus RTU request and response exchanges over a caller-supplied transport. Open connects
 * the transport and wraps its reader and writer in CRC-computing streams. Request writes the
 * server ID, the encoded PDU and the CRC straight to the writer, and the queue's Push then reads
 * the reply synchronously through ReceiveResponseSync. A single busy flag serialises the channel:
 * Request takes it and, on success, keeps it until the response built by the queue is disposed,
 * which releases it. Open and Close take the same flag, so they wait for an outstanding exchange
 * before swapping streams.
 */
using System;
using System.IO;
using System.Threading;

using Jalvador.ModbusLib.Models.Core;
using Jalvador.ModbusLib.Models.Interfaces;
using Jalvador.ModbusLib.Models.Core.Functions;
using Jalvador.ModbusLib.Models.Transport;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using Jalvador.ModbusLib.Properties;

namespace Jalvador.ModbusLib.Models.RTU
{
    class ApplicationLayerRtu : IApplicationLayer
    {
        const int MAX_FRAME_LENGTH = 0xFF + 5; // max allowed 260, not 256

        StreamWithCrcCalculation _reader;
        StreamWithCrcCalculation _writer;

        MemoryStream _memoryStream;

        /// <summary>
        /// 0 when the channel is free and 1 while an exchange owns it; it is changed only through
        /// Interlocked calls.
        /// </summary>
        volatile int _busy = 0;

        public void ReleaseChannel()
        {
            Interlocked.Exchange(ref _busy, 0);
        }

        /// <summary>
        /// Spins in 10 ms sleeps until it swaps _busy from 0 to 1. A cancelled context throws from
        /// inside the loop, so that caller never gets the channel. The flag is not reentrant: a
        /// thread that already holds it waits like any other caller.
        /// </summary>
        void AcquireChannel(ICommunicationsContext context)
        {
            while (Interlocked.CompareExchange(ref _busy, 1, 0) == 1)
            {
                Thread.Sleep(10);
                context?.CheckForCancelAndThrow();
            }
        }

        byte[] _valueBuffer = new byte[2];
        byte[] _aduBuffer = new byte[MAX_FRAME_LENGTH];

        /// <summary>
        /// The transport is owned from here on; Dispose disposes it.
        /// </summary>
        public ApplicationLayerRtu(ITransport transport, Capabilities capabilities)
        {
            _transport = transport;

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

        RequestQueueRTU _queue;
        EventWaitHandle _eventShutdown;
        ITransport _transport;

        /// <summary>
        /// Takes the channel first so no exchange is mid-frame, then signals and drops the shutdown
        /// event, disposes both CRC streams (which dispose the reader and writer they wrap) and the
        /// memory stream, and disconnects. Each field is null-checked, so a second call skips them,
        /// but Disconnect still runs every time.
        /// </summary>
        public void Close(ICommunicationsContext context)
        {
            AcquireChannel(context);

            try
            {
                if (_eventShutdown != null)
                {
                    _eventShutdown.Set(); // shutdown
                    _eventShutdown.Dispose();
                    _eventShutdown = null;
                }

                if (_reader != null)
                {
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
            // Checked before the channel is taken, so opening a connected transport fails at once
            // instead of waiting.
            if (_transport.IsConnected)
                throw new InvalidOperationException("Transport layer already open.");

            AcquireChannel(context);

            try
            {
                _transport.Connect(context);

                _eventShutdown = new EventWaitHandle(false, EventResetMode.ManualReset);

                _reader = new StreamWithCrcCalculation(_transport.Reader);
                _writer = new StreamWithCrcCalculation(_transport.Writer);

                // The queue keeps this layer so its Push can read the reply and its response can
                // release the channel.
                _queue = new RequestQueueRTU(_writer, this);

                _memoryStream = new MemoryStream(_aduBuffer, 0, MAX_FRAME_LENGTH, true);
            }
            finally
            {
                ReleaseChannel();
            }
        }

        /// <summary>
        /// Close gets a null context, so waiting for a busy channel here cannot be cancelled.
        /// </summary>
        public void Dispose()
        {
            Close(null);

            if (_transport != null)
            {
                _transport.Dispose();
                _transport = null;
            }

            _valueBuffer = null;
        }

        /// <summary>
        /// True when shutdown has been signalled, waiting at most 1 ms, or when the context is
        /// cancelled with the Forced reason; a cancel without Forced does not abort.
        /// </summary>
        bool CheckForAbort(EventWaitHandle shutdownEvent, ICommunicationsContext context)
        {
            if (shutdownEvent.WaitOne(1))
                return true;

            return (context != null) && context.Cancel && ((context.CancelReasons & CancelReasons.Forced) == CancelReasons.Forced);
        }

        /// <summary>
        /// Called by the queue right after Request, while the channel is still held. Any exception
        /// while reading becomes a failed signal on the response instead of propagating.
        /// </summary>
        public void ReceiveResponseSync(Response response, ICommunicationsContext context)
        {
            if ((_reader == null) || (_eventShutdown == null))
            {
                response.Signal(false, Jalvador.ModbusLib.Properties.Resources.StrConnectionClosed_);
                return;
            }

            using (_transport.BeginIO(context))
            {
                try
                {
                    ADURTU adu = response.Adu as ADURTU;
                    byte[] valueBuffer = _valueBuffer;

                    // Resets the running CRC so it covers only this reply: server ID, then the
                    // function's response bytes.
                    _reader.Init();

                    adu.ServerID = Encoder.ReadByte(_reader); // server ID
                    response.Function.DecodeResponse(_reader, true);

                    // Crc copies the running value into its array at this moment, so the two CRC
                    // bytes read next are left out of the comparison.
                    byte[] crc = _reader.Crc; // calculated CRC
                    Encoder.ReadWord(_reader, valueBuffer); // receive CRC, sent low byte first
                    // The CRC arrives low byte first, so the bytes are swapped back; a calculated
                    // 0x1234 arrives as 34 12 and is rebuilt as 0x1234.
                    adu.CRC = Encoder.Word(valueBuffer[1], valueBuffer[0]);

                    // verify
                    if (!CheckCRC(adu, crc))
                    {
                        response.Signal(false, Jalvador.ModbusLib.Properties.Resources.StrReceivedACorruptedMessageWithCrcMismatch_);
                    }
                    else
                    {
                        response.Signal(true, "");
                    }
                }
                catch (Exception ex)
                {
                    response.Signal(false, ex.Message);
                }
                finally
                {
                    // Runs on success and failure alike, clearing the stream's dump text for the
                    // next frame.
                    _reader.Flush();
                }
            }
        }

        /// <summary>
        /// On a little-endian machine BitConverter reads the {low, high} array from Crc as the CRC
        /// value itself, so it compares directly with adu.CRC.
        /// </summary>
        bool CheckCRC(ADURTU adu, byte[] calculatedCrc)
        {
            UInt16 wcrc = BitConverter.ToUInt16(calculatedCrc, 0);
            return (adu.CRC == wcrc);
        }

        /// <summary>
        /// Takes the channel and keeps it when this returns normally; it is released later by the
        /// response's Dispose. If BeginIO or encoding fails, the channel is released here before
        /// the exception goes on.
        /// </summary>
        public Request Request(Function function, ICommunicationsContext context)
        {
            AcquireChannel(context);

            IDisposable io;
            try
            {
                io = _transport.BeginIO(context);
            }
            catch
            {
                ReleaseChannel();
                throw;
            }

            using (io)
            {
                try
                {
                    ADURTU adu = new ADURTU(this);

                    _writer.Init(); // prepare for crc

                    // The unit byte passes through the CRC writer so it is part of the checksum.
                    _valueBuffer[0] = adu.ServerID = function.Unit;
                    _writer.Write(_valueBuffer, 0, 1);
                    function.EncodeRequest(_writer, true);

                    byte[] crc = _writer.Crc; // calculated crc
                    // Low byte first, then high, matching the layout of the Crc array.
                    Encoder.WriteByte(_writer, crc[0]);
                    Encoder.WriteByte(_writer, crc[1]);

                    adu.Pdu = new PDU();
                    adu.Pdu.FunctionCode = function.Code;
                    adu.Data = null; // not used b/c we directly send on our stream
                    adu.Length = 0; // not used b/c we directly send on our stream

                    // The frame has already been sent; the request only carries the function and
                    // ADU to the queue, whose Push reads the reply.
                    return new Request(function, adu, _queue);
                }
                catch(Exception ex)
                {
                    // release IO
                    ReleaseChannel();

                    // rethrow
                    throw ex.PreserveStack();
                }
                finally
                {
                    // Also pushes the written bytes out to the transport's writer and clears the
                    // dump text.
                    _writer.Flush(); // do this here in case an operation fails
                }
            }
        }
    }
}
