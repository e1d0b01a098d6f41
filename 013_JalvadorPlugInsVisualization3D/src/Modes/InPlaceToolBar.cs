/*
 * Shows a user control on a canvas as a pseudo-popup that fades as the mouse moves away. Activate
 * places it above and to the right of a point, adds it to the host canvas and captures the mouse,
 * so moves outside the control still arrive. While captured, each move after the first sets
 * opacity from the distance to the control's edge and deactivates it beyond a threshold. Entering
 * the control makes it opaque and releases capture. Losing capture, clicking outside, turning the
 * wheel or leaving the control can call Deactivate, which removes the control from the canvas,
 * releases capture and collapses it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Jalvador.PlugIns.Visualization3D.Modes
{
    /// <summary>
    /// Implements a user control that is activated programmatically to be as a pseudo-popup
    /// </summary>
    public class InPlaceToolBar : UserControl
    {
        static InPlaceToolBar()
        {
            // A transparent rather than null background keeps the control's empty areas
            // hit-testable.
            BackgroundProperty.OverrideMetadata
                    (typeof(InPlaceToolBar), new FrameworkPropertyMetadata
                                (Brushes.Transparent));
        }

        /// <summary>
        /// Preview mouse moves since Activate; the fade logic skips the first.
        /// </summary>
        int _mouseMoveCount;       
        Canvas _host;
        /// <summary>
        /// True while Deactivate releases capture and collapses the control; Deactivate and
        /// OnMouseLeave ignore calls made during that window.
        /// </summary>
        bool _inDeactivate;

        const double MaxDistanceToVanishOnEnter = 20.0;
        const double MaxDistanceToVanishOnExit = 5.0;
        /// <summary>
        /// Fade distance in use: 20 after Activate, dropped to 5 when the mouse leaves while
        /// keyboard focus is inside the window.
        /// </summary>
        double MaxDistanceToVanish = MaxDistanceToVanishOnEnter;
        /// <summary>
        /// Lowest opacity: distance 0 maps to 1.0 and the threshold distance to 0.2.
        /// </summary>
        const double OpacityBias = 0.2;


        public InPlaceToolBar()
        {            
            DeactivateOnMouseLeave = true;
        }

        protected void Activate(double x, double y, Canvas host)
        {            
            // Kept hidden while it is positioned and measured.
            Visibility = Visibility.Hidden;
            Opacity = OpacityBias;
            MaxDistanceToVanish = MaxDistanceToVanishOnEnter;

            _mouseMoveCount = 0;
            // With the threshold at 20 the left edge sits 12 units right of x.
            Canvas.SetLeft(this, x + MaxDistanceToVanish*0.6);

            // Before the first layout ActualHeight is 0, so the control is measured with unbounded
            // space to get its height.
            double height = ActualHeight;
            if (height == 0.0)
            {
                Measure(new Size(Int32.MaxValue, Int32.MaxValue));
                height = DesiredSize.Height;
            }

            // The bottom edge lands 12 units above y.
            Canvas.SetTop(this, y - MaxDistanceToVanish * 0.6 - height);
            _host = host;

            if (!host.Children.Contains(this))
                host.Children.Add(this);

            Visibility = Visibility.Visible;
            HookMouseCapture();
        }

        protected void HookMouseCapture()
        {
            // Removing before adding keeps exactly one handler however often capture is hooked.
            LostMouseCapture -= OnLostMouseCapture;
            LostMouseCapture += OnLostMouseCapture;

            CaptureMouse();
        }

        protected void UnhookMouseCapture()
        {
            // The handler is removed before release so releasing here does not call Deactivate.
            LostMouseCapture -= OnLostMouseCapture;
            ReleaseMouseCapture();
        }

        void OnLostMouseCapture(Object sender, MouseEventArgs e)
        {
            Deactivate();
        }

        protected virtual void Deactivate()
        {
            if (!_inDeactivate)
            {                
                void Detach()
                {
                    // _host is null once detached, so repeated calls do nothing here.
                    if (_host != null)
                    {
                        _host.Children.Remove(this);
                        _host = null;
                    }
                }

                Detach();

                try
                {
                    _inDeactivate = true;

                    UnhookMouseCapture();
                        
                    Visibility = Visibility.Collapsed;
                    Opacity = OpacityBias;

                }
                finally
                {
                    _inDeactivate = false;
                }
            }
        }
                        
        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {            
            // Only moves while this control holds the capture are measured, and the first one
            // after Activate is skipped.
            if ((_mouseMoveCount++) > 0 && IsMouseCaptured)
            {
                Point p = e.GetPosition(this);
                Size s = RenderSize;
                                
                bool inY = p.Y >= 0 && p.Y < s.Height;
                bool inX = p.X >= 0 && p.X < s.Width;

                if (inY && inX)
                {                    
                    // Inside the bounds the control turns opaque and gives up capture, and leaving
                    // it is then handled by OnMouseLeave.
                    Opacity = 1;
                    UnhookMouseCapture();
                }
                else
                {
                    double dist;

                    // Outside on both axes the distance is to the nearest corner, e.g. p = (-3,
                    // -4) gives 5.
                    if(!inY && !inX)
                    {
                        double distX = p.X - (p.X > 0 ? s.Width : 0);
                        double distY = p.Y - (p.Y > 0 ? s.Height : 0);
                        dist = Math.Sqrt(distX * distX + distY * distY);
                    }
                    else if(inX)
                    {
                        // Within the horizontal span only the distance to the top or bottom edge
                        // counts.
                        dist = p.Y > 0 ? p.Y - s.Height : -p.Y;
                    }
                    else
                    {
                        dist = p.X > 0 ? p.X - s.Width : -p.X;
                    }
                                        
                    if (dist > MaxDistanceToVanish)
                        Deactivate();
                    else
                        Opacity = OpacityBias + 0.8 * (MaxDistanceToVanish - dist) / MaxDistanceToVanish;
                }
            }
            base.OnPreviewMouseMove(e);
        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {                                    
            Point p = e.GetPosition(this);
            Size s = RenderSize;

            // A press outside the bounds closes the toolbar before base handling.
            if (p.X < 0 || p.Y < 0 || p.X >= s.Width || p.Y >= s.Height)
            {
                Deactivate();
            }
            base.OnPreviewMouseDown(e);
        }

        public bool DeactivateOnMouseLeave { get; set; }
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            if (DeactivateOnMouseLeave && !_inDeactivate)
            {
                var source = PresentationSource.FromVisual(this);
                // With keyboard focus in this window the toolbar recaptures with the 5-unit
                // threshold so the mouse may stray briefly; otherwise it closes at once.
                if(source?.RootVisual is UIElement root && root.IsKeyboardFocusWithin)
                {                    
                    MaxDistanceToVanish = MaxDistanceToVanishOnExit;
                    HookMouseCapture();
                }
                else
                    Deactivate();
            }
        }


        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            // Any wheel turn closes the toolbar.
            Deactivate();
            base.OnPreviewMouseWheel(e);
        }
    }
}
