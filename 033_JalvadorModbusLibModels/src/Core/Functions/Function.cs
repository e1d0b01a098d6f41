/*
 * The base type for one Modbus function. It holds the unit id, the function code and the code a
 * device returns for an exception reply. Subclasses encode the request PDU, and they decode and
 * check the reply. The application layer writes the unit byte itself before calling EncodeRequest,
 * and it calls DecodeResponse with the stream positioned at the function code.
 */
using System.IO;

namespace Jalvador.ModbusLib.Models.Core.Functions
{
    /// <summary>
    /// <para>Base abstract class to handle standard Modbus function.</para>
    /// </summary>
    public abstract class Function
    {
        private byte _code;
        private byte _error;
        private byte _unit;

        public Function(byte unit, byte code, byte error)
        {
            _code = code;
            _error = error;
            _unit = unit;
        }

        public byte Unit
        {
            get
            {
                return _unit;
            }
        }

        public byte Code
        {
            get
            {
                return _code;
            }
        }

        public byte Error
        {
            get
            {
                return _error;
            }
        }

        public byte ExceptionCode
        {
            get;
            // Set by subclasses when the device sends an exception reply, just before they throw.
            protected set;
        }

        public abstract void EncodeRequest(Stream stream, bool binary);
        public abstract uint GetEncodedRequestLength(bool binary);
        public abstract void DecodeResponse(Stream stream, bool binary);
    }
}
