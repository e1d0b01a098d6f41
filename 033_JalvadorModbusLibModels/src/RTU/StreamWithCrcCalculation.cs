/*
 * Wraps a stream so that every byte read or written also updates a running Modbus CRC-16 (start
 * value 0xFFFF, reflected polynomial 0xA001) and is appended as hex to a dump text. A caller calls
 * Init before a frame, passes the frame through Read or Write, takes Crc, and then calls Flush,
 * which flushes the inner stream and clears the dump. Every other member forwards to the wrapped
 * stream, which this wrapper disposes.
 */
using System;
using System.IO;
using System.Text;

namespace Jalvador.ModbusLib.Models.RTU
{
    class StreamWithCrcCalculation : Stream
    {
        Stream _aggregatedStream;
        ushort _crc;
        /// <summary>
        /// One array reused by every Crc get, so anyone holding it sees it change on the next get.
        /// </summary>
        byte[] _calculatedCRC = new byte[2];
        StringBuilder _dump = new StringBuilder();

        public StreamWithCrcCalculation(Stream aggregated)
        {
            _aggregatedStream = aggregated;
        }

        /// <summary>
        /// Only the first call disposes the wrapped stream; later calls find it null.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_aggregatedStream != null)
            {
                _aggregatedStream.Dispose();
                _aggregatedStream = null;
            }
        }

        public void Init()
        {
            _crc = 0xFFFF; // CRC must be FFFF
            _calculatedCRC[0] = _calculatedCRC[1] = 0;
            _dump.Clear();
        }

        /// <summary>
        /// Splits the running value low byte first; a _crc of 0x4B37 gives {0x37, 0x4B}.
        /// </summary>
        public byte[] Crc
        {
            get
            {
                _calculatedCRC[1] = (byte)((_crc >> 8) & 0xFF); // high byte, transmitted last
                _calculatedCRC[0] = (byte)((_crc) & 0xFF); // low byte, transmitted first
                return _calculatedCRC;
            }
        }

        public override bool CanRead
        {
            get { return _aggregatedStream.CanRead; }
        }

        public override bool CanSeek
        {
            get { return _aggregatedStream.CanSeek; }
        }

        public override bool CanWrite
        {
            get { return _aggregatedStream.CanWrite; }
        }

        public override long Length
        {
            get { return _aggregatedStream.Length; }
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
            _aggregatedStream.Flush();
            String debug = _dump.ToString();
            _dump.Clear();
        }

        /// <summary>
        /// The Rx or Tx tag is added only when the dump is empty, so each frame's text starts with
        /// a single direction tag.
        /// </summary>
        void DumpBytes(bool received, bool prepend, byte[] bytes, uint offset, uint length)
        {
            if (prepend)
            {
                if (received)
                    _dump.Append("Rx << ");
                else
                    _dump.Append("Tx >> ");
            }

            for (uint i=0;i<length;++i)
            {
                _dump.Append(String.Format("{0:X2} ", bytes[offset + i]));
            }
        }

        /// <summary>
        /// Each byte is XORed into the low bits; then, eight times, the value shifts right and is
        /// XORed with 0xA001 whenever the bit shifted out was 1.
        /// </summary>
        void CalculateCrc(byte[] buffer, int offset, int count)
        {
            for(int i=0;i<count;++i)
            {
                byte b = buffer[offset + i];
                _crc ^= (byte)(b);
                for (int j = 0; j < 8; j++)
                {
                    if ((_crc & 0x0001) != 0)
                    {
                        _crc = (ushort)(_crc >> 1);
                        _crc = (ushort)(_crc ^ (0xa001));
                    }
                    else
                        _crc = (ushort)(_crc >> 1);
                }
            }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // read on the input stream
            int result = _aggregatedStream.Read(buffer, offset, count);

            // perform CRC calculation
            if (result > 0)
            {
                // Uses the count actually returned, since a read may deliver fewer bytes than
                // asked.
                CalculateCrc(buffer, offset, result); // update crc with the actual number of bytes read
                {
                    DumpBytes(true, _dump.Length == 0, buffer, (UInt32)offset, (UInt32)result);
                }
            }

            return result;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return _aggregatedStream.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            _aggregatedStream.SetLength(value);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // write on the output stream
            _aggregatedStream.Write(buffer, offset, count);

            // A zero-length write leaves the CRC and the dump unchanged.
            if (count > 0)
            {
                CalculateCrc(buffer, offset, count); // update crc with the bytes written

                {
                    DumpBytes(false, _dump.Length == 0, buffer, (UInt32)offset, (UInt32)count);
                }
            }
        }
    }
}
