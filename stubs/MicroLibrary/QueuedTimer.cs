// Stands in for MicroLibrary's QueuedTimer (a Windows timer-queue timer): calls its callback every interval
// milliseconds from the thread pool.
using System;
using System.Threading;

namespace MicroLibrary
{
    public class QueuedTimer
    {
        public delegate void WAITORTIMERCALLBACK(IntPtr lpParameter, bool TimerOrWaitFired);

        private static uint _systemTimerResolution;

        private Timer _timer;
        private uint _interval = 1;
        private WAITORTIMERCALLBACK _callback;

        /// <summary>
        /// Asks for a finer system timer resolution in milliseconds. The Windows call has no host here;
        /// the value is kept until <see cref="ResetSystemTimerResolution"/> with the same value.
        /// </summary>
        public static void SetSystemTimerResolution(uint milliseconds)
        {
            _systemTimerResolution = milliseconds;
        }

        public static void ResetSystemTimerResolution(uint milliseconds)
        {
            if (_systemTimerResolution == milliseconds) _systemTimerResolution = 0;
        }

        /// <summary>Period in milliseconds (0 runs as 1).</summary>
        public void SetTimerInterval(uint milliseconds)
        {
            _interval = milliseconds;
        }

        public void SetCallback(WAITORTIMERCALLBACK callback)
        {
            _callback = callback;
        }

        public void Start()
        {
            Stop();
            int period = (int)Math.Max(1, _interval);
            _timer = new Timer(state => _callback?.Invoke(IntPtr.Zero, true), null, period, period);
        }

        public void Stop()
        {
            Timer timer = _timer;
            _timer = null;
            timer?.Dispose();
        }
    }
}
