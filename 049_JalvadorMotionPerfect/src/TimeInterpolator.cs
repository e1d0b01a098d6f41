/*
 * Keeps a running estimate of a controller's clock by reading it now and then and extrapolating
 * with the PC clock in between. A System.Threading.Timer ticks every 100 ms while enabled, with
 * Enable and Disable counted so nested callers share it. On every Nth tick, N derived from the
 * ControllerClockRefresh setting, the controller is queried up to three times and a reply with a
 * round trip under half a second becomes the new anchor of controller and PC times. Each tick sets
 * InterpolatedTime to the anchor plus elapsed PC time, which in turn updates the whole-second
 * ControllerTime and, on a day change, ControllerDate.
 */
using System;
using System.Threading;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    public class TimeInterpolator : NotifyPropertyChangedBase
    {
        #region Fields

        /// <summary>
        /// Timer period in milliseconds.
        /// </summary>
        private const int _defaultInterpolatePeriod = 100;
        /// <summary>
        /// How many accepted readings in a row may be ignored when they differ only slightly from
        /// the estimate.
        /// </summary>
        private const int _maxSkipDelta = 5;

        private Controller _controller;
        /// <summary>
        /// Ticks between controller reads; a 2 s refresh setting gives 2 * 1000 / 100 = 20.
        /// </summary>
        private int _numSkipUpdate;
        /// <summary>
        /// With _lastPCTime this forms the anchor pair the estimate is extrapolated from.
        /// </summary>
        private DateTime _lastControllerTime;
        private DateTime _lastPCTime;
        private DateTime _controllerTime;
        private DateTime _interpolatedTime;
        private Timer _timerInterpolate;
        /// <summary>
        /// Remaining number of small-difference readings to ignore before the anchor is moved
        /// again.
        /// </summary>
        private int _countSkipDelta;
        private int _countSkipUpdate;
        /// <summary>
        /// Number of outstanding Enable calls; the timer runs while it is above zero.
        /// </summary>
        private int _enableCount;

        private object _controllerTimeLock = new object();
        private object _interpolationlock = new object();
        /// <summary>
        /// Limits the timeout warning to one log entry per run of timed-out reads; reset after a
        /// read that was not cancelled.
        /// </summary>
        private bool _displayTimeoutWarning = true;

        #endregion Fields

        #region Properties

        public DateTime ControllerTime
        {
            get
            {
                lock (_controllerTimeLock)
                {
                    return _controllerTime;
                }
            }
            private set
            {
                DateTime previous;
                // The comparison and store happen under the lock, while notifications are raised
                // outside it.
                lock (_controllerTimeLock)
                {
                    if (_controllerTime == value) return;

                    previous = _controllerTime;
                    _controllerTime = value;
                }

                NotifyPropertyChanged("ControllerTime");
                // ControllerDate is announced only when the calendar date changes, for example
                // from 23:59:59 to 00:00:00.
                if (previous.Date != value.Date)
                {
                    NotifyPropertyChanged("ControllerDate");
                }
            }
        }

        public DateTime ControllerDate
        {
            get
            {
                lock (_controllerTimeLock)
                {
                    return _controllerTime.Date;
                }
            }
        }

        public DateTime InterpolatedTime
        {
            get
            {
                lock (_interpolationlock)
                {
                    return _interpolatedTime;
                }
            }
            private set
            {
                lock (_interpolationlock)
                {
                    if (_interpolatedTime == value) return;

                    _interpolatedTime = value;
                }

                NotifyPropertyChanged("InterpolatedTime");
                // Rebuilding from its fields drops the fractional second, so ControllerTime and
                // its notification change at most once per second although the timer ticks every
                // 100 ms.
                ControllerTime = new DateTime(value.Year, value.Month, value.Day, value.Hour, value.Minute, value.Second);
            }
        }

        #endregion Properties

        #region Construction

        /// <summary>
        /// The single-argument Timer constructor leaves the timer stopped until Enable starts it.
        /// The settings handler recomputes the skip count when the refresh interval changes.
        /// </summary>
        public TimeInterpolator(Controller c)
        {
            _controller = c;
            _timerInterpolate = new Timer(obj => OnTimeInterpolate());
            InitNumUpdateSkips();

            Properties.Settings.Default.PropertyChanged += (o, e) =>
            {
                if (e.PropertyName == "ControllerClockRefresh")
                {
                    InitNumUpdateSkips();
                }
            };
        }

        #endregion Construction

        #region Public

        public void Enable()
        {
            lock (_interpolationlock)
            {
                // Only the first Enable starts the timer; due time 0 fires it at once, and the
                // zero skip counter makes that first tick read the controller.
                if (_enableCount++ == 0)
                {
                    _timerInterpolate.Change(0, _defaultInterpolatePeriod);
                    _countSkipUpdate = 0;
                }
            }
        }

        public void Disable()
        {
            lock (_interpolationlock)
            {
                // Only the Disable matching the last outstanding Enable stops the timer.
                if (--_enableCount == 0)
                {
                    _timerInterpolate.Change(Timeout.Infinite, Timeout.Infinite);
                }
            }
        }

        #endregion Public

        #region Private

        private void InitNumUpdateSkips()
        {
            _numSkipUpdate = Properties.Settings.Default.ControllerClockRefresh * 1000 / _defaultInterpolatePeriod;
            _countSkipUpdate = 0;
        }

        private void OnTimeInterpolate()
        {
            // When disconnected or unsupported the tick returns before extrapolating, so
            // InterpolatedTime stays where it was.
            if (_controller == null || !_controller.IsConnected || !_controller.SupportsDateAndTime) return;

            // These defaults only matter when no read happens; a successful GetDateTime overwrites
            // controllerTime.
            var controllerTime = DateTime.Now;
            var requestTime = controllerTime;
            var responseTime = controllerTime;
            var gotTime = false;

            try
            {
                // The counter is tested before it is decremented, so with N = 20 a read happens,
                // then 20 ticks pass, then the next read: one read every 21 ticks, about 2.1 s.
                if (_countSkipUpdate-- <= 0)
                {
                    _countSkipUpdate = _numSkipUpdate;

                    // Allows half the refresh interval in milliseconds; a 2 s setting gives 2 *
                    // 500 = 1000 ms for all attempts together.
                    var context = new TimeoutCommunicationsContext(Properties.Settings.Default.ControllerClockRefresh * 500);
                    for (var attempt = 1; !context.Cancel && !gotTime && attempt <= 3; attempt++)
                    {
                        requestTime = DateTime.Now;
                        if (_controller.GetDateTime(out controllerTime, context))
                        {
                            responseTime = DateTime.Now;
                            // Replies that took half a second or more are discarded, since an
                            // uncertain latency that large would skew the anchor.
                            gotTime = (responseTime - requestTime).TotalSeconds < 0.5;
                        }
                    }

                    // A cancelled read skips this tick entirely; three quick failures without
                    // cancellation fall through and extrapolate from the old anchor.
                    if (!gotTime && context.Cancel)
                    {
                        if (_displayTimeoutWarning)
                        {
                            _displayTimeoutWarning = false;
                            Logger.LogMessage(LogMessageType.Warning, StringTable.StrUpdateOfControllersDateAndTimeTookTooLongAndWasCancelled, default(LogMessageSystemInfo));
                        }
                        return;
                    }

                    _displayTimeoutWarning = true;
                }
            }
            catch (Exception ex)
            {
                // Every exception is logged, not just the first, and the tick is skipped.
                Logger.LogMessage(LogMessageType.Warning, ex.Message, ex, default(LogMessageSystemInfo));
                return;
            }

            lock (_interpolationlock)
            {
                if (gotTime)
                {
                    // Difference in milliseconds between the current estimate and the fresh
                    // reading.
                    var delta = Math.Abs((_interpolatedTime - controllerTime).TotalMilliseconds);
                    // A difference between 0.5 and 5 ms keeps the old anchor for up to five
                    // readings and skips this tick's update; smaller or larger differences move
                    // the anchor at once.
                    if (_countSkipDelta > 0 && delta > 0.5 && delta < 5d)
                    {
                        _countSkipDelta--;
                        return;
                    }

                    // Each re-anchoring restores the full skip budget.
                    _countSkipDelta = _maxSkipDelta;
                    _lastPCTime = responseTime;
                    _lastControllerTime = controllerTime;
                }

                // Example: anchor 10:00:00.000 taken at PC time 09:59:58.200; at PC time
                // 09:59:59.500 the estimate is 10:00:01.300.
                InterpolatedTime = _lastControllerTime + (DateTime.Now - _lastPCTime);
            }
        }

        #endregion Private

        #region Internal

        /// <summary>
        /// Makes the next timer tick read the controller instead of waiting out the refresh
        /// interval.
        /// </summary>
        internal void ForceSync()
        {
            _countSkipUpdate = 0;
        }

        #endregion Internal
    }
}
