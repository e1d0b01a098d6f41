using System;
using System.IO;
using System.Threading;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// An in-memory pipe of fixed capacity between two threads: what is written to Sender is read
    /// from Receiver, in order. Writing waits while the pipe is full; reading waits while it is empty,
    /// and gives 0 (end of stream) once Sender is disposed and everything has been read. Disposing
    /// Receiver makes further writes fail.
    /// </summary>
    public class MemoryPipe
    {
        private readonly byte[] _buffer;
        private readonly object _lock = new object();
        private int _start;
        private int _count;
        private bool _senderClosed;
        private bool _receiverClosed;

        public MemoryPipe(int capacity)
        {
            if (capacity <= 0)
                throw new ArgumentOutOfRangeException("capacity");

            _buffer = new byte[capacity];
            Sender = new SenderStream(this);
            Receiver = new ReceiverStream(this);
        }

        /// <summary>
        /// The writing end.
        /// </summary>
        public Stream Sender { get; private set; }

        /// <summary>
        /// The reading end; its Length is the number of bytes waiting to be read.
        /// </summary>
        public Stream Receiver { get; private set; }

        private int Available
        {
            get { lock (_lock) { return _count; } }
        }

        private void Write(byte[] data, int offset, int count)
        {
            lock (_lock)
            {
                while (count > 0)
                {
                    while (_count == _buffer.Length && !_receiverClosed)
                        Monitor.Wait(_lock);

                    if (_receiverClosed)
                        throw new IOException("The reading end of the pipe is closed.");
                    if (_senderClosed)
                        throw new ObjectDisposedException("Sender");

                    int end = (_start + _count) % _buffer.Length;
                    int chunk = Math.Min(count, Math.Min(_buffer.Length - _count, _buffer.Length - end));
                    Buffer.BlockCopy(data, offset, _buffer, end, chunk);
                    _count += chunk;
                    offset += chunk;
                    count -= chunk;
                    Monitor.PulseAll(_lock);
                }
            }
        }

        private int Read(byte[] data, int offset, int count)
        {
            if (count == 0)
                return 0;

            lock (_lock)
            {
                while (_count == 0 && !_senderClosed && !_receiverClosed)
                    Monitor.Wait(_lock);

                if (_count == 0)
                    return 0;

                int read = 0;
                while (read < count && _count > 0)
                {
                    int chunk = Math.Min(count - read, Math.Min(_count, _buffer.Length - _start));
                    Buffer.BlockCopy(_buffer, _start, data, offset + read, chunk);
                    _start = (_start + chunk) % _buffer.Length;
                    _count -= chunk;
                    read += chunk;
                }
                Monitor.PulseAll(_lock);
                return read;
            }
        }

        private void CloseSender()
        {
            lock (_lock)
            {
                _senderClosed = true;
                Monitor.PulseAll(_lock);
            }
        }

        private void CloseReceiver()
        {
            lock (_lock)
            {
                _receiverClosed = true;
                _count = 0;
                Monitor.PulseAll(_lock);
            }
        }

        private abstract class PipeStream : Stream
        {
            protected readonly MemoryPipe _pipe;

            protected PipeStream(MemoryPipe pipe)
            {
                _pipe = pipe;
            }

            public override bool CanSeek => false;
            public override long Length => _pipe.Available;
            public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
            public override void Flush() { }
            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
        }

        private class SenderStream : PipeStream
        {
            public SenderStream(MemoryPipe pipe) : base(pipe) { }

            public override bool CanRead => false;
            public override bool CanWrite => true;
            public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
            public override void Write(byte[] buffer, int offset, int count) => _pipe.Write(buffer, offset, count);

            protected override void Dispose(bool disposing)
            {
                _pipe.CloseSender();
                base.Dispose(disposing);
            }
        }

        private class ReceiverStream : PipeStream
        {
            public ReceiverStream(MemoryPipe pipe) : base(pipe) { }

            public override bool CanRead => true;
            public override bool CanWrite => false;
            public override int Read(byte[] buffer, int offset, int count) => _pipe.Read(buffer, offset, count);
            public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

            protected override void Dispose(bool disposing)
            {
                _pipe.CloseReceiver();
                base.Dispose(disposing);
            }
        }
    }
}
