using System;
using System.Diagnostics;
using System.Linq;

namespace Jalvador.CommunicationsLibrary
{
    /// <summary>
    /// Implementation of a fixed size circular buffer (non-blocking)
    /// </summary>
    public class CircularBufferGeneric<T>
    {
        /// <summary>
        /// size must be positive; Put and Peek wrap indices with _capacity.
        /// </summary>
        public CircularBufferGeneric(int size)
        {
            _buffer = new T[_capacity = size];
        }

        /// <summary>
        /// Clear the buffer of all contents
        /// </summary>
        public void Clear()
        {
            _count = _head = _tail = 0;
        }

        /// <summary>
        /// Put one value at the end of the buffer.  If the buffer is full, the oldest value will
        /// be overwritten
        /// </summary>
        public void Put(T value)
        {
            // When full, the write lands on the oldest slot and _tail advances past it, keeping
            // _count at _capacity.
            _buffer[_head] = value;
            ++_head;
            if (_count == _capacity)
            {
                ++_tail;
            }
            else
            {
                ++_count;
            }

            if (_head == _capacity)
            {
                _head = 0;
            }
            if (_tail == _capacity)
            {
                _tail = 0;
            }
        }

        /// <summary>
        /// Get one value from the buffer.
        /// </summary>
        /// <param name="value">Output value</param>
        /// <returns>True if a value is returned, false if the buffer is empty</returns>
        public bool Get(out T value)
        {
            value = default(T);
            bool valueReturned = false;

            if (_count > 0)
            {
                value = _buffer[_tail];
                --_count;
                ++_tail;
                if (_tail == _capacity)
                {
                    _tail = 0;
                }
                valueReturned = true;
            }

            return valueReturned;
        }

        /// <summary>
        /// Get a copy of the last <count> entries in the buffer
        /// </summary>
        /// <param name="buffer">The destination of the copied data</param>
        /// <param name="count">The maximum amount of data to copy</param>
        /// <returns>The actual number of items copied, may be less than count</returns>
        public int Peek(T[] buffer, int count)
        {
            int actualCount = Math.Min(count, _count);
            if (actualCount > 0)
            {
                for (int tailIndex = 0; tailIndex < actualCount; ++tailIndex)
                {
                    // Reads oldest-first from _tail; e.g. capacity 10, _tail 7, tailIndex 4 gives
                    // index 1.
                    int index = (tailIndex + _tail + _capacity) % _capacity;
                    buffer[tailIndex] = _buffer[index];
                }
            }
            return actualCount;
        }

        private T[] _buffer = null;

        private int _capacity;
        private int _count;
        private int _head;
        private int _tail;
    }

    /// <summary>
    /// Implementation of performance tracker with average history, min/max and 
    /// data update notification via INotifyPropertyChanged
    /// A disposable BeginUpdateValue() method allows elapsed time to be 
    /// tracked easily
    /// </summary>
    public class PerformanceTrackerWithHistory : IPerformanceTracker, IDisposable, System.ComponentModel.INotifyPropertyChanged
    {
        private class ValueUpdateTimer : IDisposable
        {
            private PerformanceTrackerWithHistory _tracker;

            public ValueUpdateTimer(PerformanceTrackerWithHistory tracker)
            {
                // Stop then Start resumes the stopwatch without zeroing it, so elapsed time keeps
                // counting and the start time is taken from it.
                tracker._stopWatch.Stop();
                tracker._stopWatch.Start();
                tracker._lastTimestamp = tracker._stopWatch.ElapsedMilliseconds;

                _tracker = tracker;
            }

            public void Dispose()
            {
                if (_tracker != null)
                {
                    long now = _tracker._stopWatch.ElapsedMilliseconds;
                    // Delta is in whole milliseconds since the timer was created, or since the
                    // last timestamp recorded by Timestamp.
                    double delta = now - _tracker._lastTimestamp;
                    _tracker._lastTimestamp = now;

                    _tracker.UpdateValue(delta);
                }
            }
        }

        private Stopwatch _stopWatch = new Stopwatch();
        private bool _isPerformanceTrackingEnabled = false;
        long _lastTimestamp = 0;

        private bool _minValid = false;
        private double _minValue;

        private bool _maxValid = false;
        private double _maxValue;

        private double _averageValue;

        /// <summary>
        /// Scratch array sized to the history capacity so Peek can fill it with up to all ten
        /// recent values.
        /// </summary>
        private double[] _average = new double[10];

        CircularBufferGeneric<double> _history = new CircularBufferGeneric<double>(10);

        double _lastValue;

        object _dataLock = new object();

        public PerformanceTrackerWithHistory(string displayName)
        {
            this.DisplayName = displayName;
            // The registry keeps this instance until Dispose unregisters it.
            PerformanceTrackerRegistry.Register(this);
        }

        /// <summary>
        /// Time units for goodput/delay values
        /// </summary>
        public string Units { get; set; } = "ms";

        /// <summary>
        /// Unregister this instance from the global registry
        /// </summary>
        public void Dispose()
        {
            PerformanceTrackerRegistry.Unregister(this);
        }

        /// <summary>
        /// Enable/Disable performance tracking, calculation, and data collection
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return _isPerformanceTrackingEnabled;
            }
            set
            {
                bool changed = false;
                lock (_dataLock)
                {
                    if (_isPerformanceTrackingEnabled != value)
                    {
                        changed = true;

                        if (value == false)
                        {
                            _stopWatch.Stop();
                        }

                        // Toggling in either direction resets statistics, so each enabled period
                        // starts fresh; _lastValue is kept.
                        _lastTimestamp = 0;
                        _minValue = 0;
                        _minValid = false;
                        _maxValue = 0;
                        _maxValid = false;
                        _averageValue = 0;
                        _history.Clear();

                        _isPerformanceTrackingEnabled = value;
                    }
                }

                if (changed)
                {
                    // Raised after the lock is released so handlers cannot block other updates on
                    // this tracker.
                    NotifyPropertyChanged("IsEnabled");
                }
            }
        }

        /// <summary>
        /// Display name of this instance
        /// </summary>
        public string DisplayName { get; }

        /// <summary>
        /// Minimum value
        /// </summary>
        public double Minimum { get { return _minValue; } }

        /// <summary>
        /// Maximum value
        /// </summary>
        public double Maximum { get { return _maxValue; } }

        /// <summary>
        /// Average of 10 most recent values
        /// </summary>
        public double Average { get { return _averageValue; } }

        /// <summary>
        /// Latest value
        /// </summary>
        public double Last { get { return _lastValue; } }

        /// <summary>
        /// Construct an "AutoReset" object to use for timer tracking
        /// using(IDisposable timer = performanceTrackerTimerBegin())
        /// {
        /// }
        /// Will record timing from creation of the timer, to the call of "Dispose()"
        /// </summary>
        public IDisposable BeginUpdateValue()
        {
            return new ValueUpdateTimer(this);
        }

        private void UpdateValue(double valuePoint)
        {
            // Checked outside the lock, so a value racing a disable may still be recorded.
            if (!IsEnabled)
            {
                return;
            }

            lock (_dataLock)
            {
                // The valid flags let the first value set both min and max, whatever its sign.
                if (!_minValid || _minValue > valuePoint)
                {
                    _minValid = true;
                    _minValue = valuePoint;
                }

                if (!_maxValid || _maxValue < valuePoint)
                {
                    _maxValid = true;
                    _maxValue = valuePoint;
                }

                _lastValue = valuePoint;

                _history.Put(_lastValue);
                int count = _history.Peek(_average, _average.Length);
                if (count > 0)
                {
                    double sum = 0;
                    for (int i = 0; i < count; ++i)
                    {
                        sum = sum + _average[i];
                    }
                    // Mean of up to the ten most recent values; e.g. values 4, 6 and 8 give 6.
                    _averageValue = sum / count;
                }
            }
        }

        public void UpdateValueDirectly(double valuePoint)
        {
            if (!IsEnabled)
            {
                return;
            }

            lock (_dataLock)
            {
                if (!_minValid || _minValue > valuePoint)
                {
                    _minValid = true;
                    _minValue = valuePoint;
                }

                if (!_maxValid || _maxValue < valuePoint)
                {
                    _maxValid = true;
                    _maxValue = valuePoint;
                }

                _lastValue = valuePoint;

                _history.Put(_lastValue);
                int count = _history.Peek(_average, _average.Length);
                if (count > 0)
                {
                    double sum = 0;
                    for (int i = 0; i < count; ++i)
                    {
                        sum = sum + _average[i];
                    }
                    _averageValue = sum / count;
                }
            }
        }

        /// <summary>
        /// Clear the value history used for the average
        /// </summary>
        public void ClearHistory()
        {
            // Runs without _dataLock, unlike the update methods that share the buffer.
            _history.Clear();
        }

        /// <summary>
        /// Record latest delta between current timestamp and last used value
        /// </summary>
        public void Timestamp()
        {
            if (!IsEnabled)
            {
                return;
            }

            lock (_dataLock)
            {
                // The first call after enabling only starts the clock; a delta is recorded from
                // the second call on.
                if (!_stopWatch.IsRunning)
                {
                    _stopWatch.Start();
                    _lastTimestamp = _stopWatch.ElapsedMilliseconds;
                }
                else
                {
                    // Deltas are whole milliseconds, so intervals under 1 ms record as 0.
                    long now = _stopWatch.ElapsedMilliseconds;
                    double delta = now - _lastTimestamp;
                    _lastTimestamp = now;

                    if (!_minValid || _minValue > delta)
                    {
                        _minValid = true;
                        _minValue = delta;
                    }

                    if (!_maxValid || _maxValue < delta)
                    {
                        _maxValid = true;
                        _maxValue = delta;
                    }

                    _lastValue = delta;

                    _history.Put(_lastValue);
                    int count = _history.Peek(_average, _average.Length);
                    if (count > 0)
                    {
                        double sum = 0;
                        for (int i = 0; i < count; ++i)
                        {
                            sum = sum + _average[i];
                        }
                        _averageValue = sum / count;
                    }
                }
            }
        }

        /// <summary>
        /// Raise a notification.  This is used when the contents of the structure change, but not the structure itself
        /// Many notifications have been suppressed when data is in rapid change (see UpdateValue, Timestamp overrides) to
        /// reduce system load
        /// </summary>

        public void RaiseUpdate()
        {
            // Value updates raise no notifications themselves; callers invoke this to refresh
            // listeners.
            NotifyPropertyChanged("Last");
            NotifyPropertyChanged("Minimum");
            NotifyPropertyChanged("Maximum");
            NotifyPropertyChanged("Average");
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
