/*
 * Shows a message with an icon in a shadowed popup next to a UI element. It hides the popup on a
 * timer, on mouse leave, on an outside click when the popup does not stay open, or when the host
 * window closes. With tracking on, weak listeners on the host window close the popup on
 * deactivation, reopen it on activation and re-place it when the window moves. The _wasOpen flag
 * carries the open state across a deactivation, and the popup's Closed handler drops the window
 * listeners unless that flag is set. ShowAndAutoClose builds a throwaway instance that disposes
 * itself once its popup closes.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;
using System.Windows.Threading;

namespace Jalvador.SharedLibrary
{
    public class ErrorTooltip : IDisposable, IWeakEventListener
    {
        /// <summary>
        /// Value in milliseconds, for callers to pass as millisecondsAutoClose.
        /// </summary>
        public const int DefaultAutoCloseTime = 2500; //2.5s

        private Popup _tooltip = new Popup();
        private readonly Border _border = new Border();

        private Window _window;

        private ResourceKey _iconKey;

        private readonly IconAndMessage _tooltipContent;

        // Used to track whether the popup is currently open.
        private bool _wasOpen;

        private DispatcherTimer _closeTimer;


        public ErrorTooltip()
            : this(Themes.IconSet.ProhibitedIcon24)
        {}

        public ErrorTooltip(ResourceKey iconKey)
            : this(iconKey, new Thickness(0))
        {}

        public ErrorTooltip(ResourceKey iconKey, Thickness iconMargin)
        {
            _iconKey = iconKey;
         
            _border.Effect = new DropShadowEffect();

            _border.Background = SystemColors.InfoBrush;
            _border.BorderBrush = SystemColors.InfoTextBrush;
            _border.BorderThickness = new Thickness(1);

            if (_iconKey != null)
                _tooltipContent = new IconAndMessage(_iconKey, iconMargin, null);
            else
                _tooltipContent = new IconAndMessage(null, null);

            _tooltipContent.__Content.Foreground = SystemColors.InfoTextBrush;

            _tooltip.Child = _border;
            _border.Child = _tooltipContent;

            _tooltipContent.MouseLeave += new MouseEventHandler(OnContent_MouseLeave);

            // Any close, whether by timer, mouse leave or StaysOpen=false, drops the window
            // listeners, except a close caused by host deactivation, so activation can reopen it.
            _tooltip.Closed += (s, e) =>
            {
                if (!_wasOpen)
                    UnhookWindow();
            };
        }

        void UnhookWindow()
        {
            if (_window != null)
            {
                WeakEventManagerT<WindowWeakEventManager.Closed, Window>.RemoveListener(_window, this);
                WeakEventManagerT<WindowWeakEventManager.LocationChanged, Window>.RemoveListener(_window, this);
                WeakEventManagerT<WindowWeakEventManager.Deactivated, Window>.RemoveListener(_window, this);
                WeakEventManagerT<WindowWeakEventManager.Activated, Window>.RemoveListener(_window, this);

                _window = null;
            }
        }

        void OnCloseTimer_Tick(object sender, EventArgs e)
        {
            Hide();
        }

        void OnContent_MouseLeave(object sender, MouseEventArgs e)
        {
            Hide();
        }

        public ResourceKey IconKey
        {
            get { return _iconKey; }
            set
            {
                _iconKey = value;
                _tooltipContent.ImageKey = _iconKey;
            }
        }

        public UIElement PlacementTarget => _tooltip?.PlacementTarget;

        public bool IsVisble => _tooltip == null ? false : _tooltip.IsOpen;

        /// <summary>
        /// Removes the window listeners and the target's mouse-leave handler before closing, so a
        /// handler left from an old target cannot close a later popup.
        /// </summary>
        private void UnhookAndHide()
        {
            UnhookWindow();
            if (_tooltip?.PlacementTarget != null)
            {
                _tooltip.PlacementTarget.MouseLeave -= new MouseEventHandler(CloseOnTargetMouseLeave);
            }
            Hide();
        }

        /// <summary>
        /// Stops and drops the timer first so it cannot tick after disposal, then hides and clears
        /// the placement target. After this _tooltip is null, so any Show with a message returns
        /// early.
        /// </summary>
        public void Dispose()
        {
            if (_closeTimer != null)
            {
                _closeTimer.Stop();
                _closeTimer = null;
            }
            UnhookAndHide();

            if (_tooltip != null)
            {
                _tooltip.PlacementTarget = null;
                _tooltip = null;
            }
        }

        /// <summary>
        /// Shows message at target; without autoHide it stays open, and with focusTarget the target
        /// gets the keyboard focus (to correct the value the message is about).
        /// </summary>
        public void Show(UIElement target, object message, bool autoHide, bool focusTarget, PlacementMode placement)
        {
            // autoHide only sets StaysOpen to false, so the popup closes on an outside click; no
            // close timer is started and host tracking is always on.
            Show(target, message, !autoHide, true, 0, placement);
            if (focusTarget && target != null)
                target.Focus();
        }

        /// <summary>
        /// isOpen keeps the popup open on outside clicks; useMouse places it at the mouse pointer
        /// instead of below the target; toggled other than 0 makes a repeated call on the open
        /// target close the popup.
        /// </summary>
        public void Show(UIElement placement, object message, bool isOpen, int toggled, bool useMouse)
        {
            // Example: with toggled 1 and the popup already open on the same element, the call
            // closes it; on a different element, or when the popup is closed, the call shows it
            // there.
            if (toggled != 0 && IsVisble && _tooltip.PlacementTarget == placement)
                Hide();
            else
                Show(placement, message, isOpen, true, 0, useMouse ? PlacementMode.Mouse : PlacementMode.Bottom);
        }

        public void Show(UIElement placement,
            object message,
            bool staysOpen,
            bool trackHostDeactivation = true,
            int millisecondsAutoClose = 0,
            PlacementMode placementMode = PlacementMode.Bottom)
        {
            // Passing a null message hides the popup through Show.
            if (message == null)
            {
                Hide();
            }
            else
            {
                if (_tooltip == null)
                {
                    return;
                }

                _tooltipContent.Content = message;
                _tooltip.StaysOpen = staysOpen;

                // For the same target while the popup is open, only the text and StaysOpen are
                // updated; the timer is not restarted and the listeners stay as they were.
                if (_tooltip.PlacementTarget == placement
                    && _tooltip.IsOpen)
                    return;

                // Closes any previous popup and drops its window listeners before binding to the
                // new target's window.
                UnhookAndHide();

                // An element that is not inside a window gets no popup; Show returns after the old
                // popup has been hidden.
                _window = Window.GetWindow(placement);
                if (_window == null)
                {
                    return;
                }


                if (_tooltip.IsOpen
                    && placement != _tooltip.PlacementTarget)
                    _tooltip.IsOpen = false;

                if (!_tooltip.IsOpen)
                {
                    _tooltip.Placement = placementMode;
                    _tooltip.PlacementTarget = placement;
                    _tooltip.IsOpen = true;
                }

                // Once created, the timer is reused and restarted on every Show with a positive
                // millisecondsAutoClose. A Show with millisecondsAutoClose of 0 stops and drops it,
                // so that popup stays open.
                if (_closeTimer != null)
                {
                    _closeTimer.Stop();
                    if (millisecondsAutoClose <= 0)
                        _closeTimer = null;
                }
                else if (millisecondsAutoClose > 0)
                {
                    _closeTimer = new DispatcherTimer();
                    _closeTimer.Tick += new EventHandler(OnCloseTimer_Tick);
                }

                if (_closeTimer != null)
                {
                    // Example: a millisecondsAutoClose of 2500 gives an interval of 2.5 seconds.
                    // Tick calls Hide, which stops the timer but keeps it for reuse.
                    _closeTimer.Interval = new TimeSpan(0, 0, 0, 0, millisecondsAutoClose);
                    _closeTimer.Start();
                }


                if (_window != null)
                {
                    // Removing first keeps one registration per event, even if the same window was
                    // hooked before. With trackHostDeactivation false, the window gets no
                    // listeners, so closing, moving or deactivating it does not affect the popup.
                    WeakEventManagerT<WindowWeakEventManager.Closed, Window>.RemoveListener(_window, this);
                    WeakEventManagerT<WindowWeakEventManager.LocationChanged, Window>.RemoveListener(_window, this);
                    WeakEventManagerT<WindowWeakEventManager.Deactivated, Window>.RemoveListener(_window, this);
                    WeakEventManagerT<WindowWeakEventManager.Activated, Window>.RemoveListener(_window, this);

                    if (trackHostDeactivation)
                    {
                        WeakEventManagerT<WindowWeakEventManager.Closed, Window>.AddListener(_window, this);
                        WeakEventManagerT<WindowWeakEventManager.LocationChanged, Window>.AddListener(_window, this);
                        WeakEventManagerT<WindowWeakEventManager.Deactivated, Window>.AddListener(_window, this);
                        WeakEventManagerT<WindowWeakEventManager.Activated, Window>.AddListener(_window, this);
                    }
                }
            }
        }

        /// <summary>
        /// staysOpen is true exactly when a timer is requested, so a timed popup survives outside
        /// clicks until the timer or a mouse leave closes it; without a timer, an outside click
        /// closes it. If the pointer is over the target now, leaving the target disposes the
        /// tooltip. Any close, including one caused by host deactivation, disposes the instance
        /// through the Closed handler, so it is never reopened on activation.
        /// </summary>
        public static void ShowAndAutoClose(UIElement placement, object message, bool trackPlacementWndDeactivation, int millisecondsAutoClose)
        {
            ErrorTooltip tt = new ErrorTooltip();
            if (placement.IsMouseOver)
                placement.MouseLeave += new MouseEventHandler(tt.CloseOnTargetMouseLeave);
            tt.Show(placement, message, millisecondsAutoClose > 0, trackPlacementWndDeactivation, millisecondsAutoClose);
            tt._tooltip.Closed += (s, a) => tt.Dispose();
        }

        private void CloseOnTargetMouseLeave(object sender, MouseEventArgs args)
        {
            // Disposing also closes the popup, and UnhookAndHide removes this handler from the
            // target.
            if (_tooltip != null && !_tooltip.PlacementTarget.IsMouseOver)
                this.Dispose();
        }

        /// <summary>
        /// Hide leaves the listeners and the timer object in place. Clearing _wasOpen stops a later
        /// activation from reopening a popup that was hidden on purpose.
        /// </summary>
        public void Hide()
        {
            if (_closeTimer != null)
            {
                _closeTimer.Stop();
            }
            if (_tooltip != null)
            {
                _tooltip.IsOpen = false;
            }

            _wasOpen = false;
        }

        #region IWeakEventListener Members

        bool IWeakEventListener.ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            if (managerType == typeof(WindowWeakEventManager.Closed)
                || managerType == typeof(WindowWeakEventManager.Deactivated))
            {
                // Hide clears _wasOpen, so it is captured first and then restored after Hide. Only
                // a deactivation keeps it; for a closed host window it stays false, so the popup's
                // Closed handler drops the window listeners.
                bool wasOpen = _tooltip != null && managerType == typeof(WindowWeakEventManager.Deactivated) ? _tooltip.IsOpen : false;
                // The flag is set before Hide as well, so the Closed handler, if it runs while
                // Hide closes the popup, sees the deactivation state and keeps the listeners.
                _wasOpen = wasOpen;
                Hide();
                _wasOpen = wasOpen;
                return true;
            }
            else if (managerType == typeof(WindowWeakEventManager.Activated))
            {
                // Reopens only a popup that was open at deactivation and restarts its timer; the
                // flag is then cleared.
                if (_wasOpen)
                {
                    if (_tooltip != null)
                        _tooltip.IsOpen = true;

                    if (_closeTimer != null)
                        _closeTimer.Start();

                    _wasOpen = false;
                }
                return true;
            }
            else if (managerType == typeof(WindowWeakEventManager.LocationChanged))
            {
                if (_tooltip != null && _tooltip.IsOpen)
                {
                    // Closing and reopening makes the popup place itself again against its target
                    // after the window has moved.
                    _tooltip.IsOpen = false;
                    _tooltip.IsOpen = true;
                }
                return true;
            }
            // Returning false tells the weak event manager that this listener did not handle the
            // event.
            return false;
        }

        #endregion
    }

}
