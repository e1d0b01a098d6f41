/*
 * Provides one 260-byte frame buffer split into two fixed-size views: a 7-byte MBAP stream at
 * offset 0 and a 253-byte PDU stream from offset 7, so writing the header and PDU through them
 * lays out one contiguous frame. Reset rewinds both views and zeroes the bytes. RequestFrame
 * reports how much was written, and ResponseFrame loads a received header so it can be read back.
 */
using System;
using System.IO;

using Jalvador.ModbusLib.Models.Core;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.ModbusLib.Models.TCP
{
    class MemoryBufferTcp : IDisposable
    {
        const UInt16 FRAME_MAX_LENGTH = 0xFF + 5; // max allowed 260, not 256

        MemoryStream _streamMBAP;
        MemoryStream _streamADU;
        byte[] _buffer = new byte[FRAME_MAX_LENGTH];
        byte[] _valueBuffer = new byte[2];

        public MemoryBufferTcp()
        {
            // Streams over an existing array cannot grow, so writing past 7 header bytes or 253
            // PDU bytes throws.
            _streamMBAP = new MemoryStream(_buffer, 0, 7);
            _streamADU = new MemoryStream(_buffer, 7, 253);
        }

        public void Reset()
        {
            _streamMBAP.Seek(0, SeekOrigin.Begin);
            _streamADU.Seek(0, SeekOrigin.Begin);

            // Zeroing all 260 bytes keeps a shorter frame from carrying bytes of the previous one.
            for (UInt16 index = 0; index < FRAME_MAX_LENGTH; ++index)
            {
                _buffer[index] = 0;
            }
        }

        public void Dispose()
        {
            _streamADU.Dispose();
            _streamMBAP.Dispose();

            _buffer = null;
            _valueBuffer = null;
        }

        public byte[] ValueBuffer
        {
            get
            {
                return _valueBuffer;
            }
        }

        public MemoryStream MBAPStream
        {
            get
            {
                return _streamMBAP;
            }
        }

        public MemoryStream ADUStream
        {
            get
            {
                return _streamADU;
            }
        }

        /// <summary>
        /// Adds the two write positions; a full header and a 5-byte PDU give 7 + 5 = 12.
        /// </summary>
        public byte[] RequestFrame(out ushort totalLength)
        {
           totalLength = 0;
            totalLength += (ushort)_streamMBAP.Position;
            totalLength += (ushort)_streamADU.Position;

            return _buffer; // full frame current answer
        }

        /// <summary>
        /// Reset rewinds both streams, so after the copy the header reads from position 0 and the
        /// body is written and decoded from offset 7.
        /// </summary>
        public byte[] ResponseFrame(byte[] responseHeader)
        {
            Reset();
            for (int index=0; index<responseHeader.Length; ++index)
            {
                _buffer[index] = responseHeader[index]; // full frame current answer
            }
            return _buffer;
        }
    }
}
