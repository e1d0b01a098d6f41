/*
 * Collects raw bytes from a channel and turns them into chars with a UTF-8 style scheme, appending
 * them to a growable dispatch buffer. Receive appends bytes to receiveBuffer and, when flush is
 * set, calls Decode. Decode picks a decoder from each lead byte's bit pattern and feeds it bytes
 * until it reports a complete char, which PushDecodedChar appends. The decoder in progress is kept
 * in currentDecoder across Decode calls, so a multi-byte sequence split between Receive calls
 * still completes.
 */
using System;

namespace Jalvador.CommunicationsLibrary
{
    internal class MpeReceiveBuffer
    {
        private const int GROW_SIZE = 1024;

        public readonly Channel_t channel;

        private byte[] receiveBuffer = new byte[GROW_SIZE];

        /// <summary>
        /// Count of bytes in receiveBuffer not yet decoded; Decode sets it back to 0 after
        /// consuming them all.
        /// </summary>
        private int receivedLength;

        private SingleByteCharDecoder decoder1 = new SingleByteCharDecoder();
        private MultiByteCharDecoder decoder2 = new MultiByteCharDecoder(0xE0, 0xC0, 2);
        private MultiByteCharDecoder decoder3 = new MultiByteCharDecoder(0xF0, 0xE0, 3);
        private MultiByteCharDecoder decoder4 = new MultiByteCharDecoder(0xF8, 0xF0, 4);
        /// <summary>
        /// Decoder partway through a sequence, or null when the next byte starts a new char.
        /// </summary>
        private CharDecoder currentDecoder;

        public bool canDispatch;

        public char[] dispatchBuffer = new char[GROW_SIZE];

        public int dispatchOffset;

        public int dispatchLength;

        public abstract class CharDecoder
        {
            public abstract bool DecodeByte(byte value);

            public char DecodedChar { get; protected set; }

            public const byte MASK_1 = 0x80;
            public const byte MASKED_1 = 0x00;
            public const byte MASK_2 = 0xE0;
            public const byte MASKED_2 = 0xC0;
            public const byte MASK_3 = 0xF0;
            public const byte MASKED_3 = 0xE0;
            public const byte MASK_4 = 0xF8;
            public const byte MASKED_4 = 0xF0;

            public const byte MASK_ADDITIONAL = 0xC0;
            public const byte MASKED_ADDITIONAL = 0x80;

            public static void ThrowInvalidByte()
            {
                throw new System.Text.DecoderFallbackException("Invalid value");
            }

            public abstract void Reset();

        }

        private class SingleByteCharDecoder : CharDecoder
        {
            public override bool DecodeByte(byte value)
            {
                // A byte with the high bit set cannot be a one-byte char. Decode also routes stray
                // continuation bytes (0x80 to 0xBF) and bytes from 0xF8 up here, so they become
                // '*'.
                if ((value & MASK_1) != MASKED_1)
                {
                    // unsupported, use replacement
                    this.DecodedChar = '*';
                }
                else
                {
                    ushort decodedValue = (ushort)(value & ~MASK_1);
                    this.DecodedChar = (char)decodedValue;
                }
                return true;
            }

            public override void Reset()
            {
            }
        }

        private class MultiByteCharDecoder : CharDecoder
        {
            private int byteIndex = 0;
            private int byteCount;
            private byte mask;
            private byte masked;

            public MultiByteCharDecoder(byte mask, byte masked, int byteCount)
            {
                this.byteCount = byteCount;
                this.mask = mask;
                this.masked = masked;
            }

            /// <summary>
            /// Returns true once the char is complete or the sequence is abandoned. For 0xC3 0xA9
            /// with the two-byte decoder, the lead gives 0xC3 &amp; 0x1F = 0x03, then (0x03
            /// &lt;&lt; 6) | (0xA9 &amp; 0x3F) = 0xC0 | 0x29 = 0xE9.
            /// </summary>
            public override bool DecodeByte(byte value)
            {
                if (byteIndex == 0)
                {
                    if ((value & mask) != masked)
                    {
                        // Decode picks this decoder only when the lead byte matches, so this check
                        // does not fire on that path.
                        ThrowInvalidByte();
                    }
                    this.DecodedChar = (char)(value & ~mask);
                    byteIndex++;
                }
                else if ((value & MASK_ADDITIONAL) != MASKED_ADDITIONAL)
                {
                    // bad byte sequence, emit replacement
                    this.DecodedChar = '*';
                    // Making byteIndex equal byteCount sets done, so Decode emits the replacement
                    // and resets; the offending byte is consumed, not retried as a new lead byte.
                    byteIndex = byteCount; // reset
                }
                else
                {
                    // Each continuation byte adds its low six bits below the bits gathered so far.
                    int decoded = this.DecodedChar;
                    decoded <<= 6;
                    decoded |= (value & ~MASK_ADDITIONAL);
                    this.DecodedChar = (char)decoded;
                    byteIndex++;
                }

                bool done = (byteIndex == byteCount);

                return done;
            }

            public override void Reset()
            {
                byteIndex = 0;
            }
        }

        private MpeReceiveBuffer()
        {
        }

        public MpeReceiveBuffer(Channel_t channel)
        {
            this.channel = channel;
        }

        /// <summary>
        /// Growing by the larger of GROW_SIZE and length always leaves room. For example, with 1000
        /// bytes held in 1024 and 100 new, 1100 &gt; 1024, so the array becomes 2048. Without
        /// flush, bytes wait for a later flushing call or Decode.
        /// </summary>
        public void Receive(byte[] buffer, int offset, int length, bool flush)
        {
            // check for bytes in buffer
            if (length + receivedLength > receiveBuffer.Length)
            {
                // not enough room, resize
                Array.Resize<byte>(ref receiveBuffer, Math.Max(GROW_SIZE, length) + receiveBuffer.Length);
            }

            // copy bytes into receiveBuffer
            for (int i = 0; i < length; ++i)
            {
                receiveBuffer[i + receivedLength] = buffer[offset + i];
            }
            receivedLength += length;

            if (flush)
            {
                Decode();
            }
        }

        public void Receive(byte chr, bool flush)
        {
            if (receivedLength + 1 > receiveBuffer.Length)
            {
                // not enough room, resize
                Array.Resize<byte>(ref receiveBuffer, receiveBuffer.Length + GROW_SIZE);
            }
            receiveBuffer[receivedLength] = chr;
            ++receivedLength;

            if (flush)
            {
                Decode();
            }
        }

        /// <summary>
        /// Consumes every buffered byte; a trailing incomplete sequence is carried in
        /// currentDecoder's state rather than in receiveBuffer.
        /// </summary>
        public void Decode()
        {
            if (receivedLength > 0)
            {
                int decodedLength = 0;
                int receiveLength = receivedLength;

                for (int receiveIndex = 0; receiveIndex < receiveLength; ++receiveIndex)
                {
                    byte currentByte = receiveBuffer[receiveIndex];
                    // The lead byte picks the width: 0xxxxxxx is one byte, 110xxxxx two, 1110xxxx
                    // three, 11110xxx four.
                    if (currentDecoder == null)
                    {
                        // determine character width
                        if ((currentByte & CharDecoder.MASK_1) == CharDecoder.MASKED_1)
                        {
                            currentDecoder = decoder1;
                        }
                        else if ((currentByte & CharDecoder.MASK_2) == CharDecoder.MASKED_2)
                        {
                            currentDecoder = decoder2;
                        }
                        else if ((currentByte & CharDecoder.MASK_3) == CharDecoder.MASKED_3)
                        {
                            currentDecoder = decoder3;
                        }
                        else if ((currentByte & CharDecoder.MASK_4) == CharDecoder.MASKED_4)
                        {
                            currentDecoder = decoder4;
                        }
                        else
                        {
                            // unsupported, emit easily idetified char and use single byte decoder
                            currentDecoder = decoder1;
                        }
                    }

                    ++decodedLength;
                    if (currentDecoder.DecodeByte(currentByte))
                    {
                        PushDecodedChar(currentDecoder.DecodedChar);
                        // Resetting before dropping the reference makes the shared decoder start
                        // at its first byte the next time it is picked.
                        currentDecoder.Reset();
                        currentDecoder = null;
                    }
                }
                // All bytes have been handed to decoders, so the next Receive writes from index 0.
                receivedLength = 0;
            }
        }

        /// <summary>
        /// Appends after the dispatchOffset + dispatchLength chars already pending, growing by
        /// GROW_SIZE when the next slot would reach the end, and sets canDispatch to show chars are
        /// waiting.
        /// </summary>
        private void PushDecodedChar(char ch)
        {
            if (((dispatchOffset + dispatchLength + 1) >= dispatchBuffer.Length))
            {
                // not enough room, resize
                Array.Resize<char>(ref dispatchBuffer, dispatchBuffer.Length + GROW_SIZE);
            }

            dispatchBuffer[dispatchOffset + dispatchLength] = ch;
            ++dispatchLength;
            canDispatch = true;
        }
    }
}
