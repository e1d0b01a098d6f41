/*
 * A stream adapter that turns each binary byte into two uppercase hex ASCII characters on write,
 * and turns them back on read. It keeps a running sum of the binary bytes for the Modbus ASCII
 * LRC. Init starts a frame by clearing the sum and the trace, and Lrc then gives the check byte
 * for everything read or written since. RawStream exposes the wrapped stream for framing
 * characters that must skip both the encoding and the sum. Length, Position and Seek pass straight
 * through, so they count characters of the wrapped stream, not decoded bytes.
 */
using System;
using System.Text;

namespace Jalvador.ModbusLib.Models.ASCII
{
    class ByteToASCIIStreamWithLrc : System.IO.Stream
    {
        System.IO.Stream _aggregatedStream;
        int _sumIndex;
        /// <summary>
        /// A plain int total of every byte summed since Init; Lrc reduces it modulo 256.
        /// </summary>
        int _sumLrc;

        /// <summary>
        /// A hex trace of the frame's binary bytes behind an Rx or Tx header, emptied by Init and
        /// Flush.
        /// </summary>
        StringBuilder _dump = new StringBuilder();

        private byte[] _readBuffer;
        private byte[] _writeBuffer;

        /// <summary>
        /// Buffers only grow. A larger request allocates a new array and a smaller one reuses the
        /// old array. It also creates the builder that Read uses for hex parsing.
        /// </summary>
        private byte[] EnsureReadBuffer(int count)
        {
            if (_readBuilder == null)
            {
                _readBuilder = new StringBuilder();
            }

            if (_readBuffer == null)
            {
                _readBuffer = new byte[count];
            }
            else if (_readBuffer.Length < count)
            {
                _readBuffer = new byte[count];
            }

            return _readBuffer;
        }
        private byte[] EnsureWriteBuffer(int count)
        {
            if (_writeBuffer == null)
            {
                _writeBuffer = new byte[count];
            }
            else if (_writeBuffer.Length < count)
            {
                _writeBuffer = new byte[count];
            }

            return _writeBuffer;
        }

        public ByteToASCIIStreamWithLrc(System.IO.Stream aggregated)
        {
            _aggregatedStream = aggregated;
        }

        /// <summary>
        /// Disposes the wrapped stream, which this wrapper owns once constructed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_aggregatedStream != null)
            {
                _aggregatedStream.Dispose();
                _aggregatedStream = null;
            }

            _readBuffer = null;
            _writeBuffer = null;
        }

        public System.IO.Stream RawStream
        {
            get
            {
                return _aggregatedStream;
            }
        }

        public void Init()
        {
            _sumIndex = 0;
            _sumLrc = 0;
            _dump.Clear();
        }

        public byte Lrc
        {
            get
            {
                // The two's complement of the byte sum, so the sum plus the LRC is zero modulo
                // 256. Example: bytes 0x01 and 0x03 sum to 4; ~4 + 1 is -4, which as a byte is
                // 0xFC.
                return (byte)(~(_sumLrc % 256) + 1);
            }
        }

        public override bool CanRead
        {
            get
            {
                return _aggregatedStream.CanRead;
            }
        }

        public override bool CanSeek
        {
            get
            {
                return _aggregatedStream.CanSeek;
            }
        }

        public override bool CanWrite
        {
            get
            {
                return _aggregatedStream.CanWrite;
            }
        }

        public override long Length
        {
            get
            {
                return _aggregatedStream.Length;
            }
        }

        public override long Position
        {
            get
            {
                return _aggregatedStream.Position;
            }
            set
            {
                _aggregatedStream.Position = value;
            }
        }

        public override void Flush()
        {
            // Also empties the trace, so the next chunk starts with a fresh Rx or Tx header.
            _aggregatedStream.Flush();
            string traceDump = _dump.ToString();
            _dump.Clear();
        }

        void DumpBytes(bool received, bool prepend, byte[] bytes, uint offset, uint length)
        {
            // The header is added only for the first chunk after Init or Flush; later chunks
            // append to the same trace.
            if (prepend)
            {
                if (received)
                {
                    _dump.Append("Rx << ");
                }
                else
                {
                    _dump.Append("Tx >> ");
                }
            }
            for (uint n = 0; n < length; n++)
            {
                _dump.Append(string.Format("{0:X2} ", bytes[offset + n]));
            }
        }

        private void CalculateLrc(byte[] buffer, int offset, int count)
        {
            for (int n = 0; n < count; n++)
            {
                _sumLrc += buffer[offset + n];
                _sumIndex++;
            }
        }

        StringBuilder _readBuilder;

        /// <summary>
        /// Reads count*2 ASCII characters for count bytes. It returns the number of decoded
        /// bytes, not the number of characters read.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            // Asks for two characters for each requested byte; the wrapped stream may return
            // fewer.
            var bytesRead = _aggregatedStream.Read(EnsureReadBuffer(count * 2), 0, count * 2);
            // An odd count leaves half a pair, so single characters are read until the count is
            // even. If the stream ends first, the lone last character is dropped.
            while ((bytesRead % 2) != 0)
            {
                int more = _aggregatedStream.Read(_readBuffer, bytesRead, 1);
                if (more <= 0)
                {
                    break;
                }
                bytesRead += more;
            }

            if (bytesRead >= 2)
            {
                // Only complete character pairs are decoded.
                for (int n = 0; n + 1 < bytesRead; n += 2)
                {
                    byte b1 = _readBuffer[n + 0];
                    byte b2 = _readBuffer[n + 1];

                    _readBuilder.Clear();
                    _readBuilder.Append((char)b1);
                    _readBuilder.Append((char)b2);

                    byte value = 0;
                    // Example: the characters '1' and 'F' parse to 0x1F. Any pair that is not hex
                    // throws, with the pair text in the message.
                    if (!byte.TryParse(_readBuilder.ToString(), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out value))
                    {
                        throw new System.Exception(string.Format(Properties.Resources.StrInvalidASCIIValueReceived_0_
                            , _readBuilder.ToString()));
                    }

                    buffer[offset + n / 2] = value;
                }

                // The sum covers the decoded bytes, not the characters.
                CalculateLrc(buffer, offset, bytesRead / 2);

                DumpBytes(true, _dump.Length == 0, buffer, (uint)offset, (uint)(bytesRead / 2));
            }

            // Returns 0 when fewer than two characters arrived, which Stream.ReadByte turns into
            // -1.
            return bytesRead / 2;
        }

        public override long Seek(long offset, System.IO.SeekOrigin origin)
        {
            return _aggregatedStream.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            _aggregatedStream.SetLength(value);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // A zero count writes nothing and leaves the sum unchanged.
            if (count > 0)
            {
                // Summed and traced as binary bytes, before encoding.
                CalculateLrc(buffer, offset, count);

                DumpBytes(false, _dump.Length == 0, buffer, (uint)offset, (uint)(count));

                EnsureWriteBuffer(count * 2);
                for (int n = 0; n < count; n++)
                {
                    // Example: 0x1F becomes the characters '1' and 'F', so count bytes become
                    // count*2 characters, written in one call.
                    string text = buffer[offset + n].ToString("X2");
                    byte b1 = (byte)(text[0]);
                    byte b2 = (byte)(text[1]);

                    _writeBuffer[n * 2 + 0] = b1;
                    _writeBuffer[n * 2 + 1] = b2;
                }

                _aggregatedStream.Write(_writeBuffer, 0, count * 2);
            }
        }
    }
}
