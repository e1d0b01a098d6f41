// Stands in for MicroLibrary's MicroTimer: a timer that raises MicroTimerElapsed every Interval microseconds.
using System;
using System.Diagnostics;
using System.Threading;

namespace MicroLibrary
{
    /// <summary>
    /// Event data of one tick of a <see cref="MicroTimer"/>.
    /// </summary>
    public class MicroTimerEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Raises <see cref="MicroTimerElapsed"/> on its own thread every <see cref="Interval"/> microseconds
    /// while <see cref="Enabled"/> is true.
    /// </summary>
    public class MicroTimer
    {
        public delegate void MicroTimerElapsedEventHandler(object sender, MicroTimerEventArgs timerEventArgs);

        public event MicroTimerElapsedEventHandler MicroTimerElapsed;

        private readonly object _lock = new object();
        private Thread _thread;
        private volatile bool _stop;
        private long _interval = 1000;

        /// <summary>Tick period in microseconds.</summary>
        public long Interval
        {
            get { return Interlocked.Read(ref _interval); }
            set { Interlocked.Exchange(ref _interval, value); }
        }

        public bool Enabled
        {
            get { lock (_lock) { return _thread != null; } }
            set
            {
                if (value) Start();
                else Stop();
            }
        }

        private void Start()
        {
            lock (_lock)
            {
                if (_thread != null) return;
                _stop = false;
                _thread = new Thread(Run) { IsBackground = true, Priority = ThreadPriority.Highest, Name = "MicroTimer" };
                _thread.Start();
            }
        }

        private void Stop()
        {
            Thread thread;
            lock (_lock)
            {
                thread = _thread;
                _thread = null;
                _stop = true;
            }
            // a handler that stops its own timer does not wait for itself
            if (thread != null && thread != Thread.CurrentThread) thread.Join();
        }

        private void Run()
        {
            Stopwatch watch = Stopwatch.StartNew();
            double next = 0;
            while (!_stop)
            {
                next += Math.Max(1, Interval);
                double nowUs;
                while (!_stop && (nowUs = watch.ElapsedTicks * 1000000.0 / Stopwatch.Frequency) < next)
                {
                    // sleep while more than a millisecond is left, then spin
                    if (next - nowUs > 1500) Thread.Sleep(1);
                    else Thread.SpinWait(10);
                }
                if (_stop) break;
                MicroTimerElapsed?.Invoke(this, new MicroTimerEventArgs());
            }
        }
    }
}
