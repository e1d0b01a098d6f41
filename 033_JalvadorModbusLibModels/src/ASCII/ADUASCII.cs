/*
 * Holds a Modbus ASCII application data unit: the base ADU plus server ID and LRC fields and the
 * frame delimiter bytes, with a reference to its application layer.
 */
using Jalvador.ModbusLib.Models.Core;

namespace Jalvador.ModbusLib.Models.ASCII
{
    class ADUASCII : ADU
    {
        public const byte STX = 0x3A; // colon
        public const byte CR = 0x0D; // carriage return
        public const byte LF = 0x0A; // line feed

        private ApplicationLayerASCII _app;
        public ADUASCII(ApplicationLayerASCII app)
        {
            _app = app;
        }

        public byte ServerID { get; set; }
        public byte LRC { get; set; }

        /// <summary>
        /// Only the reference to the application layer is dropped here; the layer itself is not
        /// disposed.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            if (_app != null)
            {
                _app = null;
            }
        }
    }
}
