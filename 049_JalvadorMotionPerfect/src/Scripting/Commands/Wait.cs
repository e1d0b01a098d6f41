/*
 * Script command that blocks the calling thread for the given milliseconds by polling
 * Environment.TickCount in 100 ms sleeps. A delay of 250 takes about 300 ms, and zero or negative
 * returns at once.
 */
using System;
using System.Threading;

namespace Jalvador.MotionPerfect.Scripting.Commands
{
    class Wait : CommandBase
    {
        protected override string Execute(string[] arguments, Jalvador.CommunicationsLibrary.ICommunicationsContext context)
        {
            var delay = int.Parse(arguments[0]);
            var t = Environment.TickCount + delay;
            while (Environment.TickCount < t)
            {
                Thread.Sleep(100);
            }
            return string.Empty;
        }
    }
}
