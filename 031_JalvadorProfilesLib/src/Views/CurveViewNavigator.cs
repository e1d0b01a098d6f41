namespace Jalvador.ProfilesLib.Views
{
    using System;
    using System.Drawing;
    using System.Windows;
    using System.Windows.Input;
    using Jalvador.ProfilesLib.Logic;
    using Jalvador.SharedLibrary;

    /// <summary>
    /// Mouse and keyboard navigation of a curve view: pan is the default mode, quick zoom, pan and
    /// zoom-rectangle modes start from keys or drags, the arrow keys pan and zoom, and hovering an
    /// object highlights it. The view's mode factory turns <see cref="ViewerModes"/> into modes.
    /// </summary>
    public class CurveViewNavigator<TView> : ViewNavigatorWithMouseActivation where TView : ICurvesView
    {
        #region Fields

        private ViewMode_Base<TView> _disabledMode;
        private ViewMode_Base<TView> _panMode;
        private ViewMode_Base<TView> _defaultMode;
        private ViewMode_Base<TView> _quickZoomMode;
        private ViewMode_Base<TView> _quickPanMode;
        private ViewMode_Base<TView> _quickZoomRectMode;

        /// <summary>
        /// Caches whether we are disabled or not.
        /// </summary>
        private bool _isEnabled;
        private readonly TView _view;
        private readonly IViewerModeFactory<TView> _viewModeFactory;
        private StackedModeManager _modeManager;

        #endregion

        #region constructors

        public CurveViewNavigator(FrameworkElement uiElement, TView view, IViewerModeFactory<TView> viewModeFactory)
            : base(uiElement)
        {
            _isEnabled = true;
            _view = view;
            _viewModeFactory = viewModeFactory;

            _panMode = new ViewMode_Pan<TView>(this, MouseButton.Left);
            _disabledMode = new ViewMode_Disabled<TView>(this, (ComponentResourceKey)null, MouseButton.Left, false);
            _defaultMode = _panMode;
            _quickPanMode = new ViewMode_Pan<TView>(this, MouseButton.Left, true);
            _quickZoomMode = new ViewMode_Zoom<TView>(this, MouseButton.Middle, true);
            _quickZoomRectMode = new ViewMode_ZoomRect<TView>(this, MouseButton.Left, true);

            this.ModeManager = _modeManager = new StackedModeManager();
            _modeManager.DefaultMMBHint = Jalvador.SharedLibrary.Properties.Localizable.StrZoomView;
            UpdateMouseHints(false, false);

            _modeManager.SetDefaultMode(_defaultMode);
        }

        #endregion

        #region private helpFunctions

        /// <summary>
        /// Starts a quick mode; one that is already running is restarted instead of stacked twice.
        /// </summary>
        private bool StartQuickMode(ViewMode_Base<TView> mode, MouseButton button)
        {
            if (this.IsEnabled == false) return false;
            if (mode.IsStarted == true)
                mode.End(true);

            bool ret = this.ModeManager.StartMode(mode, button);
            if (ret == true)
                mode.AutoEnd = true;
            return ret;
        }

        /// <summary>
        /// Ctrl alone hints pan, Shift alone hints zoom, and neither or both hint pan.
        /// </summary>
        private void UpdateMouseHints(bool controlPressed, bool shiftPressed)
        {
            if (this.IsEnabled == false) return;
            if (controlPressed != shiftPressed && shiftPressed)
                _modeManager.DefaultRMBHint = Jalvador.SharedLibrary.Properties.Localizable.StrZoomView;
            else
                _modeManager.DefaultRMBHint = Jalvador.SharedLibrary.Properties.Localizable.StrPanView;
        }

        #endregion

        /// <summary>
        /// Gets the curve view.
        /// </summary>
        public TView View
        {
            get { return _view; }
        }

        /// <summary>
        /// Cancels an active view mode.
        /// </summary>
        public void CancelCurrentMode()
        {
            _modeManager.EndChildModesOf(this._defaultMode);
        }

        /// <summary>
        /// Shows the cursor of the current mode once it has started, the previous one before.
        /// </summary>
        public virtual void UpdateMouseCursor(Cursor cursor, Cursor oldCursor)
        {
            if (this.IsEnabled == false) return;
            if (this.ModeManager != null && this.ModeManager.CurrentMode != null && this.ModeManager.CurrentMode.IsStarted == false)
                this.Cursor = oldCursor;
            else
                this.Cursor = cursor;
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                // The default mode is swapped only on a real change, so setting the same value
                // again does not restart the mode stack.
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    this._modeManager.SetDefaultMode(_defaultMode = _isEnabled ? _panMode : _disabledMode);
                }
            }
        }

        /// <summary>
        /// Gets or sets the current viewer mode, through the view's mode factory.
        /// </summary>
        public ViewerModes CurrentMode
        {
            get { return _viewModeFactory.ToEnum(this.ModeManager.CurrentMode); }
            set
            {
                if (value != this.CurrentMode)
                {
                    _modeManager.EndChildModesOf(this._defaultMode);
                    var mode = _viewModeFactory.FromEnum(value, this);
                    if (mode != null)
                        _modeManager.StartMode(mode, null);
                }
            }
        }

        protected ICanvasObject Highlighted { get; set; }

        protected ICanvasObject Selected { get; set; }

        /// <summary>
        /// Draws what the current mode shows on top of the curves.
        /// </summary>
        public void Render(ICoordTransform localToScreenTransform, Graphics g)
        {
            var mode = this.ModeManager.CurrentMode as ViewMode_Base<TView>;
            if (mode != null)
                mode.Render(localToScreenTransform, g);
        }

        /// <summary>
        /// Gets whether or not the ctrl key is pressed.
        /// </summary>
        protected static bool IsControlPressed
        {
            get { return Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl); }
        }

        /// <summary>
        /// Gets whether or not the shift key is pressed.
        /// </summary>
        protected static bool IsShiftPressed
        {
            get { return Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift); }
        }

        #region event handling

        protected override void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (IsEnabled == false)
            {
                e.Handled = true;
                return;
            }
            var mod = Keyboard.Modifiers;
            bool shiftPressed = mod == ModifierKeys.Shift;
            bool controlPressed = mod == ModifierKeys.Control;

            switch (e.Key)
            {
                case Key.F1:
                    _view.LaunchHelp();
                    e.Handled = true;
                    break;
                case Key.A:
                    _view.Root.Viewport.ZoomAll();
                    e.Handled = true;
                    break;
                case Key.Up:
                    if (IsShiftPressed)
                        _view.Root.Viewport.Zoom(0.01, null);
                    else
                        _view.Root.Viewport.Pan(0, 2);
                    e.Handled = true;
                    break;
                case Key.Down:
                    if (IsShiftPressed)
                        _view.Root.Viewport.Zoom(-0.01, null);
                    else
                        _view.Root.Viewport.Pan(0, -2);
                    e.Handled = true;
                    break;
                case Key.Left:
                    _view.Root.Viewport.Pan(2, 0);
                    e.Handled = true;
                    break;
                case Key.Right:
                    _view.Root.Viewport.Pan(-2, 0);
                    e.Handled = true;
                    break;
                case Key.Add:
                    if (IsControlPressed)
                    {
                        _view.Root.Viewport.Zoom(-0.01, null);
                        e.Handled = true;
                    }
                    break;
                case Key.Subtract:
                    if (IsControlPressed)
                    {
                        _view.Root.Viewport.Zoom(0.01, null);
                        e.Handled = true;
                    }
                    break;
                // Mode shortcuts without modifiers: 1 zoom, 2 zoom rectangle, 3 pan.
                case Key.D1:
                    if (mod == ModifierKeys.None)
                    {
                        StartQuickMode(_quickZoomMode, MouseButton.Left);
                        e.Handled = true;
                    }
                    break;
                case Key.D2:
                    if (mod == ModifierKeys.None)
                    {
                        StartQuickMode(_quickZoomRectMode, MouseButton.Left);
                        e.Handled = true;
                    }
                    break;
                case Key.D3:
                    if (mod == ModifierKeys.None)
                    {
                        StartQuickMode(_quickPanMode, MouseButton.Left);
                        e.Handled = true;
                    }
                    break;
            }

            if (e.Handled)
                _view.Invalidate();
            else
                base.OnKeyDown(sender, e);

            if (controlPressed || shiftPressed)
                UpdateMouseHints(controlPressed, shiftPressed);
        }

        protected override void OnKeyUp(object sender, KeyEventArgs e)
        {
            base.OnKeyUp(sender, e);
            if (e.Handled == true) return;
            if (IsEnabled == false)
            {
                e.Handled = true;
                return;
            }

            if (e.Key == Key.LeftShift || e.Key == Key.RightShift
                || e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
            {
                var mod = Keyboard.Modifiers;
                UpdateMouseHints(mod == ModifierKeys.Control, mod == ModifierKeys.Shift);
            }
        }

        /// <summary>
        /// Highlights the object under the mouse and reports it once when it changes.
        /// </summary>
        protected override void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (IsEnabled == false)
            {
                e.Handled = true;
                return;
            }

            var mode = ModeManager.CurrentMode as ViewMode_Base<TView>;
            if (mode == null || mode.IsTrackingMouse == false)
            {
                double x;
                double y;
                var pt = PixelTransform.GetMousePixelPosition(e);
                var obj = _view.Root.HitTest(_view.Root.Transform, pt.X, pt.Y, out x, out y);
                if (obj != this.Highlighted)
                {
                    if (Highlighted != null)
                        Highlighted.IsHighlighted = false;
                    this.Highlighted = obj;
                    if (obj != null)
                    {
                        obj.IsHighlighted = true;
                        _view.Root.PickTransform(obj).ConvertBack(ref x, ref y);
                        _view.RaiseObjectHoverEvent(pt, x, y, obj.Model ?? obj);
                    }
                    ModeManager.CurrentMode.UpdateMouseCursor();
                    _view.Invalidate();
                }
            }

            base.OnMouseMove(sender, e);
        }

        protected override void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (IsEnabled == false)
            {
                e.Handled = true;
                return;
            }
            base.OnMouseDown(sender, e);
        }

        protected override void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (IsEnabled == false)
            {
                e.Handled = true;
                return;
            }
            base.OnMouseUp(sender, e);
        }

        /// <summary>
        /// Dragging with a button starts a quick mode: left pans, middle zooms, right pans, and
        /// right with Shift zooms.
        /// </summary>
        protected override bool OnActivateByMove(object sender, MouseEventArgs e)
        {
            if (IsEnabled == false)
            {
                e.Handled = true;
                return false;
            }

            if (e.LeftButton == MouseButtonState.Pressed)
                return StartQuickMode(_quickPanMode, MouseButton.Left);
            else if (e.MiddleButton == MouseButtonState.Pressed)
                return StartQuickMode(_quickZoomMode, MouseButton.Middle);
            else if (e.RightButton == MouseButtonState.Pressed)
                return StartQuickMode(IsShiftPressed ? _quickZoomMode : _quickPanMode, MouseButton.Right);
            return false;
        }

        #endregion
    }
}
