using System;

namespace Jalvador.CommunicationsLibrary
{
    public class JalvadorEventArgs : EventArgs
    {
        /// <summary>
        /// Low bits give a single-bit mask per event and the high byte holds a distinct index; the
        /// Java note means each new type belongs to exactly one group.
        /// </summary>
        public enum JalvadorEventType_t : uint
        {
            // New event means that the Event Type must be added to either the Errors or non Errors Java tree (not both)

            //Errors
            writeFail = 1, // event generated when a dual port write fails
            /// <summary>
            /// readFail's value is 2 plus 0x01000000; writeFail has no high byte, so it is just 1.
            /// </summary>
            readFail = 2 | 0x01000000, // event generated when a dual port read fails
            message = 4 | 0x02000000, // event generated when a dual port packet contains a message or an error
            receive = 8 | 0x03000000, // event generated when a downloaded tcl file sends a receive = ... instruction. May also indicate that asynchronous diagnostics are being returned to us.
            bufferOverrun = 16 | 0x04000000, // The maximum number of bytes allowed to be queued up for transport has been exceeded

            //Non Errors
            progressCreate = 32 | 0x05000000, // event generated when a progress dialog is required. Always followed by progressSetPos. Last event until a <type>progressDestroy</type> event is received
            progressDestroy = 64 | 0x06000000, // event generated when a progress dialog is no longer required. Always following by the progressSetPos with a value equal to the last progress bar maxed value
            progressSetPos = 128 | 0x07000000, // event generated when the position of a progress bar needs to be set

            //Raw
            monitorChannelRaw = 512 | 0x09000000, // event generated when monitorring the raw channel

            //MP800EventArgs should match OnMonitorEventArgs_t
            monitorChannel0 = 1024 | 0x0A000000, // event generated when monitorring channel 0
            monitorChannel5 = 2048 | 0x0B000000, // event generated when monitorring channel 5
            monitorChannel6 = 4096 | 0x0C000000, // event generated when monitorring channel 6
            monitorChannel7 = 8192 | 0x0D000000, // event generated when monitorring channel 7
            monitorChannel8 = 16384 | 0x0E000000, // event generated when monitorring channel 8
            monitorChannel9 = 32768 | 0x0F000000, // event generated when monitorring channel 9
            monitorChannelMinus1 = 65536 | 0x10000000, // event generated when monitorring channel -1
            //MP800EventArgs

            reconnectionStart = 131072 | 0x11000000, // event generated when reconnection is started
            reconnectionStop = 262144 | 0x12000000, // event generated when reconnection has stopted

            /// <summary>
            /// All bits set, so it overlaps every type in a bitwise test.
            /// </summary>
            allEvents = 0xffffffff,

            /// <summary>
            /// No event: no bits set, so it matches no type (channels that have no monitor event).
            /// </summary>
            Invalid = 0,

            // progress names the connection helpers use
            COMM_START = progressCreate,
            COMM_END = progressDestroy,
            JALVADOR_FILE_PROGRESS = progressSetPos,
            JALVADOR_MESSAGE_AVAILABLE = message,
            /// <summary>
            /// The mask bits of the four events above (no index byte), to subscribe to them at once.
            /// </summary>
            COMM_PROGRESS = 4 | 32 | 64 | 128,

            // names the main window subscribes with (mask bits, as COMM_PROGRESS)
            JALVADOR_EVENT_COMMUNICATIONS_FAILURE = 1 | 2, // a dual port write or read failed
            JALVADOR_EVENT_ERROR_RECEIVED = message,
            JALVADOR_EVENT_BUFFER_OVERRUN = bufferOverrun,
            JALVADOR_EVENT_RECONNECT_START = reconnectionStart,
            JALVADOR_EVENT_RECONNECT_STOP = reconnectionStop,
        }

        public JalvadorEventArgs(JalvadorEventType_t eventType)
        {
            this.eventType = eventType;
        }

        public JalvadorEventArgs(JalvadorEventType_t eventType, string eventString)
        {
            this.eventType = eventType;
            this.eventString = eventString;
        }

        public JalvadorEventArgs(JalvadorEventType_t eventType, int eventInt)
        {
            this.eventType = eventType;
            this.eventInt = eventInt;
        }

        public JalvadorEventArgs(JalvadorEventType_t eventType, int eventInt, string eventString)
        {
            this.eventType = eventType;
            this.eventInt = eventInt;
            this.eventString = eventString;
        }

        public JalvadorEventArgs(JalvadorEventType_t eventType, Channel_t eventChannel, ChannelDirection_t eventDirection, string eventString)
        {
            this.eventType = eventType;
            this.eventChannel = eventChannel;
            this.eventDirection = eventDirection;
            this.eventString = eventString;
        }

        /// <summary>
        /// Raw-capture constructor; it refers to the caller's array at its offset and count,
        /// without copying.
        /// </summary>
        public JalvadorEventArgs(ChannelDirection_t eventDirection, byte[] eventBuffer, int eventBufferOffset, int eventBufferCount)
        {
            eventType = JalvadorEventType_t.monitorChannelRaw;
            eventChannel = Channel_t.channelRaw;
            this.eventDirection = eventDirection;
            this.eventRawBuffer = eventBuffer;
            this.eventRawBufferOffset = eventBufferOffset;
            this.eventRawBufferCount = eventBufferCount;
        }

        public JalvadorEventType_t eventType { get; }

        public string eventString { get; }

        public int eventInt { get; }

        /// <summary>
        /// Defaults mark events that carry no channel or direction.
        /// </summary>
        public Channel_t eventChannel { get; } = Channel_t.invalid;

        public ChannelDirection_t eventDirection { get; } = ChannelDirection_t.ChannelDirections;

        public byte[] eventRawBuffer { get; }

        public int eventRawBufferOffset { get; }

        public int eventRawBufferCount { get; }
    }
}
