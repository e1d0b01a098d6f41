/*
 * Raises ToolTipOpen after the mouse rests over a target element. The constructor hooks the
 * target's mouse events and a 500 ms DispatcherTimer. Entering starts the timer when enabled and
 * leaving stops it, while each move records the position and time. A tick fires the event only if
 * no move happened within the system hover time and the pointer still matches the recorded
 * position; Dispose unhooks everything.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Jalvador.SharedLibrary.TextEditing
{
    internal class TooltipEventGenerator : IDisposable
    {
        #region " Public interface "

        public delegate void TooltipEventHandler(object sender, UIElement target, Point position);

        public event TooltipEventHandler ToolTipOpen;

        /// <summary>
        /// Starts false, so no event fires until it is enabled. Changing it also starts or stops
        /// the timer directly, even when the mouse is not over the target.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    _timer.IsEnabled = _isEnabled;
                }
            }
        }

        #endregion

        #region " Event Handling "

        private void MouseEnterEventHandler(object sender, MouseEventArgs e)
        {
            if (IsEnabled)
            {
                _timer.Start();
            }
        }

        private void MouseLeaveEventHandler(object sender, MouseEventArgs e)
        {
            _timer.Stop();
        }

        private void MouseMoveEventHandler(object sender, MouseEventArgs e)
        {
            // Records where and when the pointer last moved, in target coordinates; the tick
            // handler compares against these values.
            _lastMousePos = e.GetPosition(_target);
            _lastMouseMoveTime = Environment.TickCount;
        }

        private void TimerTickHandler(object sender, EventArgs args)
        {
            // This tick can have happened due to thread timing issues. If
            // we have moved the mouse recently, ignore this tick.
            //
            if ((Environment.TickCount - _lastMouseMoveTime) < SystemParameters.MouseHoverTime.TotalMilliseconds)
            {
                return;
            }
            Point pos = Mouse.GetPosition(_target);
            // The mouse has not moved since the last TimerTick, so send the event
            if ((pos.X == _lastMousePos.X) && (_lastMousePos.Y == _lastMousePos.Y))
            {
                // After raising the event, the stored X is moved far off the target, so the next
                // tick fires again only after a new move records a position.
                if (ToolTipOpen != null)
                {
                    ToolTipOpen(this, _target, pos);
                }
                // set the _lastMousePos to an invalid point for next iteration
                _lastMousePos.X = -100000.0;
            }
        }

        #endregion

        #region " IDisposable "

        /// <summary>
        /// Unhooks all handlers and stops the timer; both fields are nulled, so a second Dispose
        /// does nothing.
        /// </summary>
        public void Dispose()
        {
            if (_target != null)
            {
                _target.PreviewMouseMove -= new MouseEventHandler(MouseMoveEventHandler);
                _target.MouseEnter -= new MouseEventHandler(MouseEnterEventHandler);
                _target.MouseLeave -= new MouseEventHandler(MouseLeaveEventHandler);
                _target = null;
            }
            if (_timer != null)
            {
                _timer.Stop();
                _timer.Tick -= new EventHandler(TimerTickHandler);
                _timer = null;
            }
        }

        #endregion

        #region " Internals "

        private DispatcherTimer _timer;
        private UIElement _target;
        private Point _lastMousePos;
        private bool _isEnabled;
        private int _lastMouseMoveTime = Environment.TickCount;

        public TooltipEventGenerator(UIElement target)
        {
            // A new DispatcherTimer starts disabled; it runs only after IsEnabled is set or the
            // mouse enters while enabled.
            _timer = new DispatcherTimer();
            _timer.Interval = TimeSpan.FromMilliseconds(500);

            _target = target;
            _target.PreviewMouseMove += new MouseEventHandler(MouseMoveEventHandler);
            _target.MouseEnter += new MouseEventHandler(MouseEnterEventHandler);
            _target.MouseLeave += new MouseEventHandler(MouseLeaveEventHandler);
            _timer.Tick += new EventHandler(TimerTickHandler);
            // Seeds the position so that a tick arriving before any move has a value to compare
            // with.
            _lastMousePos = Mouse.GetPosition(_target);
        }

        #endregion
    }
}
