/*
 * Carries a Modbus RTU data unit: the base ADU plus the server ID and the CRC that the RTU
 * application layer fills in when it sends or receives a frame.
 */
using Jalvador.ModbusLib.Models.Core;

namespace Jalvador.ModbusLib.Models.RTU
{
    class ADURTU : ADU
    {
        private ApplicationLayerRtu _app;

        public ADURTU(ApplicationLayerRtu app)
        {
            _app = app;
        }

        public byte ServerID { get; set; }

        public ushort CRC { get; set; } // message CRC

        /// <summary>
        /// Clears only the back reference; the application layer stays alive.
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
