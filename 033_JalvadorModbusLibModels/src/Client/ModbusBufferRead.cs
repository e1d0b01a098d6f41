/*
 * Streams a device-side buffer out of a Modbus server without blocking the caller. The constructor
 * allocates a byte array of the buffer size and starts a background thread that fills it chunk by
 * chunk, and Read hands out whatever bytes have arrived so far. For each chunk the thread writes
 * the wanted register offset and length into control registers, then reads holding registers at
 * the buffer's fixed address. A failure on the thread is stored and thrown from the next Read.
 * Dispose signals the thread, releases the client if owned, and runs the dispose callback.
 */
using System;
using System.Threading;
using Jalvador.CommunicationsLibrary;
using Jalvador.ModbusLib.Models.Core;
using Jalvador.ModbusLib.Models.Interfaces;
using Jalvador.SharedLibrary;

namespace Jalvador.ModbusLib.Models.Client
{
    /// <summary>
    /// To make avoid blocking of buffer reading by respond to ModbusRequest in another thread.
    /// Can operate using another IModbusClient to use a different port
    /// </summary>
    public class ModbusBufferRead : System.IO.Stream
    {
        /// <summary>
        /// When true, Dispose also disposes _client; otherwise only the reference is dropped and
        /// the caller keeps the client.
        /// </summary>
        private bool _takeClientOwnership;
        private IModbusClient _client;
        private ICommunicationsContext _context;
        private Thread _backgroundThread;
        private EventWaitHandle _shutdownEvent;
        /// <summary>
        /// Optional predicate on the offset register's address; returning false forces
        /// single-register writes even when the client supports multiple writes, and null means
        /// multiple writes are used whenever supported.
        /// </summary>
        private Func<uint, bool> _useMultiWriteForRegister;

        /// <summary>
        /// Modbus controller registers for setting segments
        /// </summary>
        private ushort _request_offset_register;
        /// <summary>
        /// Register that receives the chunk length in the single-register write path.
        /// </summary>
        private ushort _request_size_register;
        /// <summary>
        /// Largest chunk per read, in registers; it also sizes the thread's read array.
        /// </summary>
        private ushort _request_max_registers;

        private uint _address; // buffer address in modbus address space
        private uint _size; // buffer size in bytes
        private uint _pos; // current read position within the buffer
        private uint _count; // bytes transferred
        private byte[] _data; // the actual buffer
        /// <summary>
        /// Set by the background thread on failure and thrown by the next Read.
        /// </summary>
        private Exception _readException;
        /// <summary>
        /// Runs once, from Dispose or from a failed construction, and is cleared afterwards so it
        /// cannot run twice.
        /// </summary>
        private Action _onDispose;
        /// <summary>
        /// When true, control registers are written only before the first chunk, and only the
        /// offset, not the length.
        /// </summary>
        private bool _supportsAutoOffset;

        public ModbusBufferRead(
            IModbusClient client,
            uint address,
            uint size,
            ushort request_offset_register,
            ushort request_size_register,
            ushort request_max_registers,
            ICommunicationsContext context,
            Action onDispose,
            bool supportsAutoOffset,
            Func<uint, bool> useMultiWriteForRegister,
            bool takeClientOwnership)
        {
            try
            {
                _takeClientOwnership = takeClientOwnership;
                _client = client; // the client to use to read the data
                _context = context; // ongoing modbus transaction on this buffer in case of collision
                _address = address; // buffer's address in modbus space
                _size = size; // the size of the buffer in bytes
                _pos = 0;
                _count = 0;
                _data = new byte[_size]; // allocate memory for the buffer
                _useMultiWriteForRegister = useMultiWriteForRegister;
                _onDispose = onDispose;
                _supportsAutoOffset = supportsAutoOffset;

                // Modbus controller registers for setting buffers
                _request_offset_register = request_offset_register;
                _request_size_register = request_size_register;
                _request_max_registers = request_max_registers;

                _shutdownEvent = new EventWaitHandle(false, EventResetMode.ManualReset);
                _backgroundThread = new Thread(BackgroundReader);

                // Reading starts at once, so Read may be called straight away and returns only
                // bytes already fetched.
                _backgroundThread.Start();
            }
            catch (Exception)
            {
                if (_onDispose != null)
                {
                    _onDispose();
                    _onDispose = null;
                    throw;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_backgroundThread != null)
                {
                    // Sets the shutdown event, then waits at most one second for the thread before
                    // disposing the event.
                    _shutdownEvent.Set();
                    _backgroundThread.Join(TimeSpan.FromMilliseconds(1000)); // Wait for background thread to exit
                    _shutdownEvent.Dispose();
                    _shutdownEvent = null;
                    _backgroundThread = null;
                }

                if (_client != null)
                {
                    if (_takeClientOwnership)
                    {
                        _client.Dispose();
                    }
                    _client = null;
                }

                if (_onDispose != null)
                {
                    _onDispose();
                    _onDispose = null;
                }

                _useMultiWriteForRegister = null;
            }
            // _data, _client and _readException are dropped after the base dispose whether or not
            // disposing is true.
            base.Dispose(disposing);

            _data = null;
            _client = null;
            _readException = null;
        }

        private void BackgroundReader()
        {
            // Keep CancelableOperation.Progress visibility state on thread
            bool cancelableProgressVisible = CancelableOperation.Progress.IsVisible;
            try
            {
                var ctx = _context;
                ushort[] data = new ushort[_request_max_registers];
                ushort baseAddress = 0;
                ushort readLength = 0;

                // Counts whole 16-bit registers: a _size of 100 gives 50, and with an odd size the
                // trailing byte is not read.
                uint progressRegs = _size / 2;
                uint remainingRegs = _size / 2;

                CancelableOperation.Progress.IsVisible = true;
                CancelableOperation.Progress.Percentage = 0;

                // Bitmask test against the client's advertised capabilities.
                bool supportsMultiWrite = (_client.Capabilities & Capabilities.MultipleWrite) == Capabilities.MultipleWrite;
                // Holds the chunk's register offset at index 0 and its length at index 1.
                ushort[] cmds = new ushort[2];
                while (ctx.Cancel == false && remainingRegs > 0)
                {
                    // Example with 50 registers and a maximum of 20: chunks of 20, 20 and 10 at
                    // offsets 0, 20 and 40.
                    readLength = (ushort)Math.Min(_request_max_registers, remainingRegs);
                    cmds[0] = baseAddress;
                    cmds[1] = readLength;

                    // With auto-offset, only the first chunk (baseAddress 0) sets up the request;
                    // later chunks just read again.
                    if (_supportsAutoOffset == false || baseAddress == 0)
                    {
                        if (supportsMultiWrite && (_useMultiWriteForRegister == null || _useMultiWriteForRegister(_request_offset_register)))
                        {
                            // Writes the offset alone under auto-offset, otherwise offset and
                            // length into two consecutive registers starting at the offset
                            // register.
                            _client.WriteMultipleRegisters(_request_offset_register, _supportsAutoOffset ? (ushort)1 : (ushort)2, cmds, ctx);
                        }
                        else
                        {
                            // Single-register path: the offset, then the length into its own
                            // register unless auto-offset is on.
                            _client.WriteSingleRegister(_request_offset_register, cmds[0], ctx);
                            if (_supportsAutoOffset == false)
                            {
                                _client.WriteSingleRegister(_request_size_register, cmds[1], ctx);
                            }
                        }
                    }

                    baseAddress += readLength;
                    remainingRegs -= readLength;

                    // Always reads from the same buffer address; which chunk comes back is chosen
                    // by the request registers written above.
                    _client.ReadHoldingRegisters((ushort)_address, readLength, data, ctx);

                    // Each register becomes two bytes, low byte first.
                    for (int i = 0; i < readLength; i++)
                    {
                        _data[_count] = Encoder.LowByte(data[i]);
                        _count++;
                        _data[_count] = Encoder.HighByte(data[i]);
                        _count++;
                    }

                    // In the example above, after the first chunk remaining is 30, so (50 - 30) *
                    // 100 / 50 gives 40 percent.
                    double progressPercentage = ((progressRegs - remainingRegs) * 100.0 / progressRegs);
                    CancelableOperation.Progress.Percentage = progressPercentage;
                }
            }
            catch (Exception ex)
            {
                // Ends the loop with the remaining bytes unfilled; Read throws this exception on
                // its next call.
                _readException = ex;
            }
            finally
            {
                CancelableOperation.Progress.IsVisible = cancelableProgressVisible;
            }
        }

        public override bool CanRead
        {
            get
            {
                return true;
            }
        }

        public override bool CanSeek
        {
            get
            {
                return false;
            }
        }

        public override bool CanWrite
        {
            get
            {
                return false;
            }
        }

        public override long Length
        {
            get
            {
                return _size;
            }
        }

        /// <summary>
        /// Reports how many bytes the caller has consumed; setting it throws because the stream
        /// cannot seek.
        /// </summary>
        public override long Position
        {
            get
            {
                return _pos;
            }
            set
            {
                throw new InvalidOperationException();
            }
        }

        public override void Flush()
        {
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // Surfaces a background failure to the reader, even if earlier fetched bytes are still
            // unread.
            if (_readException != null)
                throw _readException.PreserveStack();

            // _count - _pos is the fetched but unread bytes, so the call returns without waiting
            // and may return 0 if the thread has not caught up.
            uint bytesToRead = Math.Min((uint)count, _count - _pos);
            uint index = 0;

            while (index < bytesToRead)
            {
                buffer[offset + index] = _data[_pos];
                index++;
                _pos++;
            }

            return (int)bytesToRead;
        }

        public override long Seek(long offset, System.IO.SeekOrigin origin)
        {
            throw new InvalidOperationException();
        }

        public override void SetLength(long value)
        {
            throw new InvalidOperationException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new InvalidOperationException();
        }
    }
}
