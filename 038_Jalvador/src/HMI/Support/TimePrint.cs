/*
 * Measures time from construction to Dispose using Environment.TickCount, then writes messageFmt
 * filled with the seconds; for example, 1500 ms gives 1.5.
 */
using System;

namespace Jalvador.HMI.Support
{
    public class TimePrint : IDisposable
    {
        private String _messageFmt;
        private int _startTick;
        public TimePrint(String messageFmt)
        {
            _messageFmt = messageFmt;
            _startTick = Environment.TickCount;
        }

        public void Dispose()
        {
            TelteRix.WriteLine(String.Format(_messageFmt, (Environment.TickCount - _startTick) / 1000d));
        }
    }
}
