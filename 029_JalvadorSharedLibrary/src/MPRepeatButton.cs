/*
 * Button that keeps firing its Command, or Click when it has no command, at a fixed interval while
 * the left mouse button is held down. A one-shot timer is restarted after each tick, and each way
 * of ending the press stops it.
 */
using System;
using System.Windows.Input;
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.SharedLibrary
{
    public class MPRepeatButton : Button, IDisposable
    {
        public double Interval { get; set; } = 50;
        private System.Timers.Timer _clickTimer = new System.Timers.Timer();
        private bool _repeating;

        public MPRepeatButton() : base()
        {
            // AutoReset is off so the next tick is scheduled only after the previous one has
            // finished on the UI thread. The default Interval of 50 ms is copied to the timer
            // here.
            this._clickTimer.Elapsed += new System.Timers.ElapsedEventHandler(_clickTimer_Elapsed);
            this._clickTimer.AutoReset = false;
            this._clickTimer.Interval = this.Interval;
        }

        /// <summary>
        /// System.Timers raises Elapsed on a pool thread, hence Dispatcher.Invoke. Repeating stops
        /// once CanExecute returns false.
        /// </summary>
        void _clickTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                bool canExecute = true;
                if (this.Command != null)
                {
                    canExecute = this.Command.CanExecute(this.CommandParameter);
                    if (canExecute)
                    {
                        this.Command.Execute(this.CommandParameter);
                    }
                }
                else
                {
                    // raises an event the same way Button class would
                    this.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                }
                if (canExecute && this._repeating)
                {
                    this._clickTimer.Start();
                }
            }));
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Calling base first lets any IsPressed change it causes run OnIsPressedChanged, which
            // stops the timer, before repeating starts here.
            base.OnMouseLeftButtonDown(e);
            this._repeating = true;
            this._clickTimer.Start();
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            this._repeating = false;
            this._clickTimer.Stop();
            base.OnMouseLeftButtonUp(e);
        }

        /// <summary>
        /// Disabling or hiding the button in the middle of a press stops the repeat.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.Property.Name == "IsEnabled" || e.Property.Name == "IsVisible")
            {
                this._repeating = false;
                this._clickTimer.Stop();
            }
            base.OnPropertyChanged(e);
        }

        protected override void OnIsPressedChanged(DependencyPropertyChangedEventArgs e)
        {
            this._repeating = false;
            this._clickTimer.Stop();
            base.OnIsPressedChanged(e);
        }

        /// <summary>
        /// The timer is set to null so a second Dispose does nothing.
        /// </summary>
        public void Dispose()
        {
            if (this._clickTimer != null)
            {
                this._clickTimer.Dispose();
                this._clickTimer = null;
            }
        }


    }
}
