// Stands in for MicroLibrary's SystemTimer: a System.Threading.Timer calling its callback every interval
// milliseconds.
using System;
using System.Threading;

namespace MicroLibrary
{
    public class SystemTimer
    {
        private Timer _timer;
        private uint _interval = 1;
        private TimerCallback _callback;

        /// <summary>Period in milliseconds (0 runs as 1).</summary>
        public void SetTimerInterval(uint milliseconds)
        {
            _interval = milliseconds;
        }

        public void SetCallback(TimerCallback callback)
        {
            _callback = callback;
        }

        public void Start()
        {
            Stop();
            int period = (int)Math.Max(1, _interval);
            _timer = new Timer(state => _callback?.Invoke(state), null, period, period);
        }

        public void Stop()
        {
            Timer timer = _timer;
            _timer = null;
            timer?.Dispose();
        }
    }
}
