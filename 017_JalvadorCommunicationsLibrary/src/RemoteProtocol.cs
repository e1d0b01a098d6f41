using System;

namespace Jalvador.CommunicationsLibrary
{
    /// <summary>
    /// A class to implement the remote protocol.
    /// </summary>
    public class RemoteProtocol
    {
        /// <summary>
        /// Every Write and Read below delegates to this interface, tagging each call with the
        /// remote capability.
        /// </summary>
        protected HardwareInterface port;

        /// <summary>
        /// The port is stored without a null check, so a null argument only surfaces when the first
        /// Write or Read calls it.
        /// </summary>
        public RemoteProtocol(HardwareInterface port)
        {
            this.port = port;
        }

        public bool Write(String buffer, ICommunicationsContext context)
        {
            return port.Write(global::Jalvador.CommunicationsLibrary.CommunicationsCapability_t.remote, buffer, context);
        }

        /// <summary>
        /// Writing always starts at index 0 and sends bufferLength characters, so the caller cannot
        /// pick an offset here.
        /// </summary>
        public bool Write(Char[] buffer, int bufferLength, ICommunicationsContext context)
        {
            return port.Write(global::Jalvador.CommunicationsLibrary.CommunicationsCapability_t.remote, buffer, 0, bufferLength, context);
        }

        public bool Write(Byte[] buffer, int offset, int length, ICommunicationsContext context)
        {
            return port.Write(global::Jalvador.CommunicationsLibrary.CommunicationsCapability_t.remote, buffer, offset, length, context);
        }
        
        /// <summary>
        /// The ref parameter is passed on as out, so whatever string the caller supplied is ignored
        /// and replaced.
        /// </summary>
        public bool Read(ref String buffer, ICommunicationsContext context)
        {
            return port.Read(global::Jalvador.CommunicationsLibrary.CommunicationsCapability_t.remote, out buffer, context);
        }

        public bool Read(ref Char[] buffer, out int bufferLength, ICommunicationsContext context)
        {
            // Assigned before the call so the out parameter holds 0 when the read fails.
            bufferLength = 0;
            if (!port.Read(global::Jalvador.CommunicationsLibrary.CommunicationsCapability_t.remote, out buffer, context))
                return false;
            // The length is the whole array returned by the port.
            bufferLength = buffer.Length;
            return true;
        }

        public bool Read(ref Byte[] buffer, out int bufferLength, ICommunicationsContext context)
        {
            // The offset the port reports stays in this local; only buffer and bufferLength reach
            // the caller.
            int offset;
            return port.Read(global::Jalvador.CommunicationsLibrary.CommunicationsCapability_t.remote, out buffer, out offset, out bufferLength, context);
        }
    }
}
