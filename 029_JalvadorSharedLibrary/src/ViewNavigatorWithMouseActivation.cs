using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// View navigator over a WPF element: it takes the element's mouse and keyboard events and
    /// sends them to its mode manager. A button pressed on the element that no mode takes arms
    /// the activation; dragging beyond the system drag distance then calls OnActivateByMove, so a
    /// drag can start a mode while a plain click (such as a right click for a menu) starts none.
    /// The navigator is also the pixel transform of the element.
    /// </summary>
    public abstract class ViewNavigatorWithMouseActivation : NotifyPropertyChangedBase, IViewNavigator, IPixelTransform, IDisposable
    {
        private readonly FrameworkElement _element;

        /// <summary>
        /// Pixel position of the button press that no mode handled; null while no activation is
        /// armed.
        /// </summary>
        private Point? _activationAnchor;

        /// <summary>
        /// Set while this navigator releases the capture itself, so that the LostMouseCapture
        /// event raised by that release is not sent to the modes as a lost capture.
        /// </summary>
        private bool _releasingCapture;

        protected ViewNavigatorWithMouseActivation(FrameworkElement element)
        {
            element.ThrowOnNull(nameof(element));
            _element = element;

            _element.MouseDown += OnMouseDown;
            _element.MouseUp += OnMouseUp;
            _element.MouseMove += OnMouseMove;
            _element.MouseWheel += OnMouseWheel;
            _element.KeyDown += OnKeyDown;
            _element.KeyUp += OnKeyUp;
            _element.LostMouseCapture += OnLostMouseCapture;
        }

        /// <summary>
        /// The mode manager that receives the input; set by the derived navigator.
        /// </summary>
        public IModeManager ModeManager { get; protected set; }

        #region Activation

        /// <summary>
        /// Called on the first drag of a button press that no mode took. Returns true when a mode
        /// was started for the drag.
        /// </summary>
        protected abstract bool OnActivateByMove(object sender, MouseEventArgs e);

        #endregion

        #region Event handling

        protected virtual void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (ModeManager != null)
                ModeManager.OnMouseDown(e);
            if (!e.Handled)
                _activationAnchor = GetMousePixelPosition(e);
        }

        protected virtual void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            _activationAnchor = null;
            if (ModeManager != null)
                ModeManager.OnMouseUp(e);
        }

        protected virtual void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (ModeManager != null)
                ModeManager.OnMouseMove(e);
            if (e.Handled || !_activationAnchor.HasValue)
                return;

            // The drag distance is a logical size; it is compared in pixels like the anchor.
            var pos = GetMousePixelPosition(e);
            var anchor = _activationAnchor.Value;
            if (Math.Abs(pos.X - anchor.X) >= VisualToPixels(SystemParameters.MinimumHorizontalDragDistance)
                || Math.Abs(pos.Y - anchor.Y) >= VisualToPixels(SystemParameters.MinimumVerticalDragDistance))
            {
                // One press activates at most once.
                _activationAnchor = null;
                if (OnActivateByMove(sender, e))
                    e.Handled = true;
            }
        }

        protected virtual void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (ModeManager != null)
                ModeManager.OnMouseWheel(e);
        }

        protected virtual void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (ModeManager != null)
                ModeManager.OnKeyDown(e);
        }

        protected virtual void OnKeyUp(object sender, KeyEventArgs e)
        {
            if (ModeManager != null)
                ModeManager.OnKeyUp(e);
        }

        protected virtual void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            _activationAnchor = null;
            if (!_releasingCapture && ModeManager != null)
                ModeManager.OnLostMouseCapture(e);
        }

        #endregion

        #region IViewNavigator

        public bool IsMouseButtonPressed(MouseButton button)
        {
            switch (button)
            {
                case MouseButton.Left:
                    return Mouse.LeftButton == MouseButtonState.Pressed;
                case MouseButton.Right:
                    return Mouse.RightButton == MouseButtonState.Pressed;
                case MouseButton.Middle:
                    return Mouse.MiddleButton == MouseButtonState.Pressed;
                case MouseButton.XButton1:
                    return Mouse.XButton1 == MouseButtonState.Pressed;
                case MouseButton.XButton2:
                    return Mouse.XButton2 == MouseButtonState.Pressed;
            }
            return false;
        }

        public IPixelTransform PixelTransform => this;

        public bool CaptureMouse()
        {
            return _element.CaptureMouse();
        }

        public void ReleaseMouseCapture()
        {
            _releasingCapture = true;
            try
            {
                _element.ReleaseMouseCapture();
            }
            finally
            {
                _releasingCapture = false;
            }
        }

        /// <summary>
        /// Looks the cursor up from the element's resources.
        /// </summary>
        public virtual Cursor LoadCursor(ComponentResourceKey cursorKey)
        {
            return CursorLoader.LoadCursorFromResource(cursorKey, _element);
        }

        public Cursor Cursor
        {
            get { return _element.Cursor; }
            set { _element.Cursor = value; }
        }

        #endregion

        #region IPixelTransform

        /// <summary>
        /// Device pixels per logical unit of the element's window; 1 while the element is not
        /// shown.
        /// </summary>
        private Matrix ToDevice
        {
            get
            {
                var source = PresentationSource.FromVisual(_element);
                return source != null && source.CompositionTarget != null ? source.CompositionTarget.TransformToDevice : Matrix.Identity;
            }
        }

        public Point GetMouseLogicalPosition()
        {
            return Mouse.GetPosition(_element);
        }

        public Point GetMousePixelPosition()
        {
            return VisualToPixels(GetMouseLogicalPosition());
        }

        public Point GetMouseLogicalPosition(MouseEventArgs e)
        {
            return e.GetPosition(_element);
        }

        public Point GetMousePixelPosition(MouseEventArgs e)
        {
            return VisualToPixels(GetMouseLogicalPosition(e));
        }

        public double VisualToPixels(double visualCoordinate)
        {
            return visualCoordinate * ToDevice.M11;
        }

        public Point VisualToPixels(Point visualCoordinates)
        {
            return VisualToPixels(visualCoordinates.X, visualCoordinates.Y);
        }

        public Point VisualToPixels(double visualX, double visualY)
        {
            var m = ToDevice;
            return new Point(visualX * m.M11, visualY * m.M22);
        }

        public Point PixelsToVisual(double pixelX, double pixelY)
        {
            var m = ToDevice;
            return new Point(pixelX / m.M11, pixelY / m.M22);
        }

        #endregion

        /// <summary>
        /// Detaches the navigator from the element's events.
        /// </summary>
        public virtual void Dispose()
        {
            _element.MouseDown -= OnMouseDown;
            _element.MouseUp -= OnMouseUp;
            _element.MouseMove -= OnMouseMove;
            _element.MouseWheel -= OnMouseWheel;
            _element.KeyDown -= OnKeyDown;
            _element.KeyUp -= OnKeyUp;
            _element.LostMouseCapture -= OnLostMouseCapture;
        }
    }
}
