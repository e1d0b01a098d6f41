/*
 * Pairs a TCP application data unit with its MBAP header and a buffer lent by an
 * ApplicationLayerTcp. Dispose runs the base cleanup, disposes the header, then gives the buffer
 * back.
 */
using System;
using Jalvador.SharedLibrary;
using Jalvador.ModbusLib.Models.Core;

namespace Jalvador.ModbusLib.Models.TCP
{
    class ADUTcp
        : ADU
    {
        ApplicationLayerTcp _app;
        MemoryBufferTcp _buffer;

        #region TCP-Specific Properties
        public MBAP Header { get; set; }
        public MemoryBufferTcp Buffer { get { return _buffer; } }
        #endregion

        public ADUTcp(ApplicationLayerTcp app, MemoryBufferTcp buffer)
        {
            _app = app;
            _buffer = buffer;
        }

        public override void Dispose()
        {
            base.Dispose();
            if (this.Header != null)
            {
                this.Header.Dispose();
                this.Header = null;
            }
            // Clearing _app makes a later Dispose skip the release, so the buffer is returned at
            // most once.
            if (_app != null)
            {
                _app.ReleaseBuffer(_buffer);
                _app = null;
                _buffer = null;
            }
        }
    }
}
