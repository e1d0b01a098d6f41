/*
 * A tooltip that is opened from code against a target element and closes on a timeout, when the
 * mouse leaves the target, or when WPF closes it. Show first calls Hide to detach any earlier
 * target and stop the timer, then opens, starts the timer and subscribes to the target's
 * MouseLeave. Hide undoes each of these steps, so any of the three close paths leaves no handler
 * or running timer behind.
 */
namespace Jalvador.SharedLibrary
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Threading;

    public class TooltipPopup : ToolTip
    {
        private DispatcherTimer _timerClose;

        private UIElement _target;

        public TooltipPopup()
        {
            // Setting IsOpen to false inside Hide raises Closed again, but the second Hide finds
            // IsOpen already false and stops there.
            this.Closed += (sender, e) => { Hide(); };
        }

        private void TargetMouseLeaveEventHandler(object sender, MouseEventArgs e)
        {
            Hide();
        }

        public void Show(UIElement target, PlacementMode placement, object content)
        {
            // The default auto-hide timeout is five seconds.
            this.Show(target, placement, content, new TimeSpan(0,0,5));
        }

        public void Show(UIElement target, PlacementMode placement, object content, TimeSpan autoHideTimeout)
        {
            this.Hide();

            this.PlacementTarget = target;
            this.Content = content;
            this.Placement = placement;
            this.IsHitTestVisible = true;
            this.Focusable = true;

            this.IsOpen = true;

            if (_timerClose == null)
            {
                // The timer is built only on the first Show, so it keeps that call's interval and
                // the dispatcher current at that time.
                _timerClose = new System.Windows.Threading.DispatcherTimer(autoHideTimeout, System.Windows.Threading.DispatcherPriority.Normal,
                    (sender, args) => { Hide(); },
                    System.Windows.Threading.Dispatcher.CurrentDispatcher);
            }

            // Hide disabled the timer, so enabling it here starts a fresh countdown.
            _timerClose.IsEnabled = true; 

            _target = target;
            _target.MouseLeave += TargetMouseLeaveEventHandler;
        }

        public void Hide()
        {
            if (_timerClose != null)
            {
                _timerClose.IsEnabled = false;
            }

            if (_target != null)
            {
                _target.MouseLeave -= TargetMouseLeaveEventHandler;
                _target = null;
            }

            if (this.IsOpen)
            {
                this.IsOpen = false;
            }
        }

        void CloseClickHandler(object sender, RoutedEventArgs e) 
        {
            Hide(); 
        }

    }

}
