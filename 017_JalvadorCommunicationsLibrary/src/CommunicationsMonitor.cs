/*
 * Turns captured channel traffic into monitor events, raised through the hardware interface given
 * at construction. Text arrives either as a string or as a char array, whole or by offset and
 * length. The array overloads build a string and pass it to the string Capture, which maps the
 * channel to its monitor event type. Raw bytes take a separate path with their own event
 * arguments.
 */
namespace Jalvador.CommunicationsLibrary
{
    public class CommunicationsMonitor
    {
        public CommunicationsMonitor(HardwareInterface port)
        {
            this.port = port;
        }

        public void Capture(Channel_t channel, ChannelDirection_t direction, string buffer)
        {
            // Empty text raises no event; the char[] overloads reach this check too, so a zero
            // length passed to them is also dropped.
            if (buffer.Length == 0)
                return;

            JalvadorEventArgs.JalvadorEventType_t eventType;

            switch (channel)
            {
                case Channel_t.channel0:
                    eventType = JalvadorEventArgs.JalvadorEventType_t.monitorChannel0;
                    break;

                case Channel_t.channel5:
                    eventType = JalvadorEventArgs.JalvadorEventType_t.monitorChannel5;
                    break;

                case Channel_t.channel6:
                    eventType = JalvadorEventArgs.JalvadorEventType_t.monitorChannel6;
                    break;

                case Channel_t.channel7:
                    eventType = JalvadorEventArgs.JalvadorEventType_t.monitorChannel7;
                    break;

                case Channel_t.channel8:
                    eventType = JalvadorEventArgs.JalvadorEventType_t.monitorChannel8;
                    break;

                case Channel_t.channel9:
                    eventType = JalvadorEventArgs.JalvadorEventType_t.monitorChannel9;
                    break;

                case Channel_t.channelMinus1:
                    eventType = JalvadorEventArgs.JalvadorEventType_t.monitorChannelMinus1;
                    break;

                case Channel_t.channelRaw:
                    eventType = JalvadorEventArgs.JalvadorEventType_t.monitorChannelRaw;
                    break;

                // Channels that have no monitor event type are ignored rather than reported.
                default:
                    return;
            }

            port.RaiseJalvadorEvent(this, new JalvadorEventArgs(eventType, channel, direction, buffer));
        }

        public void Capture(Channel_t channel, ChannelDirection_t direction, char[] buffer)
        {
            string str = new string(buffer);
            Capture(channel, direction, str);
        }

        public void Capture(Channel_t channel, ChannelDirection_t direction, char[] buffer, int bufferLength)
        {
            // Takes the first bufferLength characters; the string constructor throws if that
            // length runs past the end of the array.
            string str = new string(buffer, 0, bufferLength);
            Capture(channel, direction, str);
        }

        public void Capture(Channel_t channel, ChannelDirection_t direction, char[] buffer, int bufferOffset, int bufferLength)
        {
            string str = new string(buffer, bufferOffset, bufferLength);
            Capture(channel, direction, str);
        }

        public void CaptureRaw(ChannelDirection_t direction, byte[] buffer, int bufferOffset, int bufferLength)
        {
            // Only a zero length is skipped; the byte array, offset and length are handed to the
            // event arguments as given.
            if (bufferLength == 0)
                return;

            port.RaiseJalvadorEvent(this, new JalvadorEventArgs(
                direction,
                buffer,
                bufferOffset,
                bufferLength
                ));
        }

        /// <summary>
        /// Set once in the constructor; every capture is raised through it.
        /// </summary>
        HardwareInterface port;
    }
}
