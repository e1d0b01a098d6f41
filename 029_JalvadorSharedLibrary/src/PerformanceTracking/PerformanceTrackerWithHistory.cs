/*
 * Measures the milliseconds between successive Timestamp calls and keeps the minimum, maximum,
 * last interval and a rolling average over recent intervals. Each instance adds itself to the
 * static PerformanceTrackerRegistry when constructed and removes itself on Dispose. Timestamp and
 * the IsEnabled setter share state under one lock. Turning tracking on or off clears every
 * statistic. RaiseUpdate only pushes change notifications so bound views can refresh.
 */
namespace Jalvador.SharedLibrary.PerformanceTracking
{
    using System;
    using System.Diagnostics;
    using Jalvador.BaseLib;
    using Jalvador.SharedLibrary.Properties;

    public class PerformanceTrackerWithHistory : NotifyPropertyChangedBase, IPerformanceTracker, IDisposable
    {
        public PerformanceTrackerWithHistory(string displayName)
        {
            DisplayName = displayName;

            PerformanceTrackerRegistry.Register(this);
        }

        public void Dispose()
        {
            PerformanceTrackerRegistry.Unregister(this);
        }

        public bool IsEnabled
        {
            get { return _isPerformanceTrackingEnabled; }
            set
            {
                // The notification is raised after the lock is released, so handlers run without
                // holding _dataLock.
                var sendUpdateNotification = false;

                lock (_dataLock)
                {
                    if (_isPerformanceTrackingEnabled != value)
                    {
                        sendUpdateNotification = true;

                        if (!value)
                        {
                            // Only disabling stops the stopwatch. When tracking is enabled again,
                            // the stopwatch is not running, so the next Timestamp restarts it and
                            // takes a fresh baseline.
                            _stopWatch.Stop();
                        }

                        // Any state change resets the statistics and the history, so values from
                        // before a toggle never mix with values from after it.
                        _lastTimestamp  = 0;
                        _minValue       = 0;
                        _minValid       = false;
                        _maxValue       = 0;
                        _maxValid       = false;
                        _averageValue   = 0;
                        _history.Clear();
                        _isPerformanceTrackingEnabled = value;
                    }
                }

                if (sendUpdateNotification)
                {
                    NotifyPropertyChanged(nameof(IsEnabled));
                }
            }
        }

        public string DisplayName { get; }

        public string Units { get { return Localizable.StrTimeout_ms_; } }

        public double Minimum { get { return _minValue; } }

        public double Maximum { get { return _maxValue; } }

        public double Average { get { return _averageValue; } }

        public double Last { get { return _lastValue; } }

        /// <summary>
        ///     Used to timestamp an event. The first call to timestamp is used to
        ///     establish the start time for this instance of the class.
        /// </summary>
        public void Timestamp()
        {
            // Calls made while tracking is disabled are ignored and record nothing.
            if (!IsEnabled)
                return;

            lock (_dataLock)
            {
                // The first call after enabling only sets the baseline time. No interval exists
                // yet, so no statistic changes.
                if (!_stopWatch.IsRunning)
                {
                    _stopWatch.Start();

                    _lastTimestamp = _stopWatch.ElapsedMilliseconds;
                }
                else
                {
                    // This is the interval since the previous call. For example, a baseline of 100
                    // ms and a current reading of 135 ms give 35.
                    var timestampOut = _stopWatch.ElapsedMilliseconds;
                    long newValue = timestampOut - _lastTimestamp;

                    _lastTimestamp = timestampOut;

                    // The valid flags let the first interval seed both minimum and maximum,
                    // instead of being compared against the reset value of zero.
                    if (!_minValid || _minValue > newValue)
                    {
                        _minValid  = true;
                        _minValue = newValue;
                    }

                    if (!_maxValid || _maxValue < newValue)
                    {
                        _maxValid = true;
                        _maxValue = newValue;
                    }

                    _lastValue = newValue;

                    _history.Put(_lastValue);

                    // Peek copies up to ten buffered intervals into the scratch array and returns
                    // how many it copied. The average is taken over those, so 10, 20 and 30 give
                    // 20.
                    var items = _history.Peek(_average, _average.Length);

                    if (items > 0)
                    {
                        double total = 0;

                        for (int index = 0; index < items; ++index)
                        {
                            total += _average[index];
                        }

                        _averageValue = total / (double)items;
                    }
                }
            }
        }

        /// <summary>
        /// Values are computed in Timestamp; this only announces them, so callers invoke it
        /// periodically to refresh displays.
        /// </summary>
        public void RaiseUpdate()
        {
            NotifyPropertyChanged("Last");
            NotifyPropertyChanged("Minimum");
            NotifyPropertyChanged("Maximum");
            NotifyPropertyChanged("Average");
        }

        /// <summary>
        ///     Used to capture the current system time to be used to calculate
        ///     elapsed time.
        /// </summary>
        private Stopwatch _stopWatch = new Stopwatch();

        private bool _isPerformanceTrackingEnabled;

        /// <summary>
        /// Stopwatch reading at the previous Timestamp, which marks the start of the current
        /// interval.
        /// </summary>
        private long _lastTimestamp;

        /// <summary>
        ///     The minimum and maximum durations of time from the first update
        ///     till the last.
        /// </summary>
        private bool _minValid;
        private double _minValue;

        private bool _maxValid;
        private double _maxValue;

        /// <summary>
        /// Scratch array sized to the history capacity, so a single Peek can fill it.
        /// </summary>
        private double[] _average = new double[10];

        private double _averageValue;

        /// <summary>
        ///     The duration of the last update cycle.
        /// </summary>
        private double _lastValue;

        /// <summary>
        /// Holds the most recent intervals that feed the rolling average.
        /// </summary>
        private CircularBuffer<double> _history = new CircularBuffer<double>(10);

        /// <summary>
        ///     The object used to lock op accessing the data fields. Why use an
        ///     object and not <tt>typeof(PerformanceTracker)</tt>?
        ///     http://stackoverflow.com/questions/2158191/c-sharp-type-object-lock
        ///     It seems that 'lock (typeof(Type))' is not advisable.
        /// </summary>
        private object _dataLock = new object();
    }
}
