/*
 * Turns keyboard and mouse input on a profile view into view navigation and control-point editing.
 * A StackedModeManager holds a default mode (pan while enabled, a disabled mode otherwise), and
 * quick modes and the point-moving mode are stacked on top of it. The key and mouse overrides act
 * on the input they recognise, mark the event handled and invalidate the view, and pass everything
 * else to the base navigator. Hover and click hit tests share the Highlighted and Selected
 * objects. Modifier keys decide the right-button hint and whether a right-button drag pans or
 * zooms. While IsEnabled is false the handlers only mark events handled, except that key-up still
 * reaches the base first.
 */
namespace Jalvador.ProfilesLib.Views
{
    using System;
    using System.Drawing;
    using System.Windows;
    using System.Windows.Input;
    using Jalvador.ProfilesLib.Logic;
    using Jalvador.SharedLibrary;

    /// <summary>
    /// Represents a view navigator that provides all functions that are available within the layer- or the profileview.
    /// </summary>
    public class CamGenViewNavigator : ViewNavigatorWithMouseActivation
    {
        /// <summary>
        /// Holds the current disabled mode.
        /// </summary>
        private ViewMode_Base _disabledMode;
        /// <summary>
        /// Holds the current pan mode.
        /// </summary>
        private ViewMode_Base _panMode;
        /// <summary>
        /// Holds the current default mode.
        /// </summary>
        private ViewMode_Base _defaultMode;
        /// <summary>
        /// Holds the current quick zoom mode.
        /// </summary>
        private ViewMode_Base _quickZoomMode;
        /// <summary>
        /// Holds the current quick pan mode.
        /// </summary>
        private ViewMode_Base _quickPanMode;
        /// <summary>
        /// Holds the current quick zoom rectangle mode.
        /// </summary>
        private ViewMode_Base _quickZoomRectMode;

        #region Fields

        /// <summary>
        /// Caches whether we are disabled or not.
        /// </summary>
        private bool _isEnabled;
        /// <summary>
        /// Caches the profileview for later use.
        /// </summary>
        private IProfileView _view;
        /// <summary>
        /// Caches the StackedModeManager object for later use.
        /// </summary>
        private StackedModeManager _modeManager;

        #endregion

        #region constructors

        /// <summary>
        /// Creates every mode once, so StartQuickMode can restart the same instances later. Pan on
        /// the left button is the first default mode.
        /// </summary>
        public CamGenViewNavigator(FrameworkElement uiElement, IProfileView view)
            :base(uiElement)
        {
            // Set before UpdateMouseHints runs below, because that method returns early while the
            // navigator is disabled.
            _isEnabled = true;
            _view = view;

            _panMode = new ViewMode_Pan(this, MouseButton.Left);
            // The flags are OR-ed onto the pan mode's existing Behaviour, so the flags it already
            // has are kept.
            _panMode.Behaviour |= ViewModeBehaviour.SkipEvents
                | ViewModeBehaviour.AllowRaiseEvents
                | ViewModeBehaviour.AllowQuickModes;
            _disabledMode = new ViewMode_Disabled(this, string.Empty, MouseButton.Left, false);
            // The default is the same instance as _panMode, which the IsEnabled setter restores
            // when the navigator is enabled again.
            _defaultMode = _panMode;
            _quickPanMode = new ViewMode_Pan(this, MouseButton.Left, true);
            _quickZoomMode = new ViewMode_Zoom(this, MouseButton.Middle, true);
            _quickZoomRectMode = new ViewMode_ZoomRect(this, MouseButton.Left, true);

            // Assigns one manager to both the base ModeManager and the cached field; this must
            // happen before UpdateMouseHints, which writes hints through _modeManager.
            this.ModeManager = _modeManager = new StackedModeManager();
            _modeManager.DefaultMMBHint = Jalvador.SharedLibrary.Properties.Localizable.StrZoomView;
            UpdateMouseHints(false, false);

            // Installed only after the hints are set up.
            _modeManager.SetDefaultMode(_defaultMode);
        }

        #endregion

        #region private helpFunctions

        /// <summary>
        /// Starts a quick mode.
        /// </summary>
        /// <param name="mode">The mode to start.</param>
        /// <param name="button">The button that triggered the mode to start.</param>
        /// <returns>True if the quick mode was started.</returns>
        private bool StartQuickMode(ViewMode_Base mode, MouseButton button)
        {
            // A disabled navigator starts nothing and reports false.
            if (this.IsEnabled == false) return false;
            // A quick mode that is still running is cancelled and then restarted on the new
            // button; for example, pressing 1 twice restarts quick zoom.
            if (mode.IsStarted == true)
                mode.End(true);

            bool ret = this.ModeManager.StartMode(mode, button);
            // AutoEnd is set only on a mode that actually started.
            if (ret == true)
                mode.AutoEnd = true;
            return ret;
        }

        /// <summary>
        /// Updates the MouseHints depending on Ctrl and Shift key.
        /// </summary>
        /// <param name="controlPressed">True if control key is pressed, false otherwise.</param>
        /// <param name="shiftPressed">True if shift key is pressed, false otherwise.</param>
        private void UpdateMouseHints(bool controlPressed, bool shiftPressed)
        {
            // Right-button hint table: Ctrl alone gives pan, Shift alone gives zoom, and neither
            // or both give pan. This matches OnActivateByMove, where a right drag zooms only with
            // Shift.
            if(this.IsEnabled == false) return;
            if (controlPressed != shiftPressed)
            {
                if (controlPressed == true)
                {
                    _modeManager.DefaultRMBHint = Jalvador.SharedLibrary.Properties.Localizable.StrPanView;
                }
                else
                {
                    _modeManager.DefaultRMBHint = Jalvador.SharedLibrary.Properties.Localizable.StrZoomView;
                }
            }
            else
                _modeManager.DefaultRMBHint = Jalvador.SharedLibrary.Properties.Localizable.StrPanView;
        }

        #endregion

        /// <summary>
        /// Cancels an active view mode.
        /// </summary>
        public void CancelCurrentMode()
        {
            // Only a StackedModeManager can end child modes; with any other manager nothing
            // happens. Every mode stacked above the default is ended, and the default keeps
            // running.
            var sm = this.ModeManager as StackedModeManager;
            if (sm != null)
                sm.EndChildModesOf(this._defaultMode);
        }

        /// <summary>
        /// Over a highlighted control point the Hand cursor wins. Otherwise a started mode shows
        /// the cursor it passes in, a mode that has not started keeps the old cursor, and with no
        /// mode the given cursor is used.
        /// </summary>
        public void UpdateMouseCursor(Cursor cursor, Cursor oldCursor)
        {
            if (this.IsEnabled == false) return;
            if (this.Highlighted != null && this.Highlighted is CanvasObjectControlPoint)
                this.Cursor = LoadCursor("Hand");
            else if (this.ModeManager != null && this.ModeManager.CurrentMode != null)
            {
                if (this.ModeManager.CurrentMode.IsStarted == true)
                    this.Cursor = cursor;
                else
                    this.Cursor = oldCursor;
            }
            else
                this.Cursor = cursor;
        }

        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                // Acts only on a real change, so setting the same value twice does not reset the
                // default. Both branches also update _defaultMode, which CancelCurrentMode and the
                // CurrentMode setter use to know which modes to end.
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    if (_isEnabled == true)
                        this._modeManager.SetDefaultMode(_defaultMode = _panMode);
                    else
                        this._modeManager.SetDefaultMode(_defaultMode = _disabledMode);
                }
            }
        }

        /// <summary>
        /// Gets the profile view.
        /// </summary>
        public IProfileView View
        {
            get
            {
                return _view;
            }
        }

        /// <summary>
        /// Gets or sets the current viewer mode.
        /// </summary>
        public ViewerModes CurrentMode
        {
            get
            {
                return ViewerModeToEnumConverter.ToEnum(this.ModeManager.CurrentMode);
            }
            set
            {
                // Setting the current value does nothing. Otherwise the modes stacked on the
                // default are ended before the new one starts, so only the requested mode sits
                // above the default.
                if (value != this.CurrentMode && this._modeManager != null)
                {
                    this._modeManager.EndChildModesOf(this._defaultMode);
                    this._modeManager.StartMode(ViewerModeToEnumConverter.FromEnum(value, this));
                }
            }
        }

        /// <summary>
        /// The object found under the mouse by the last move; its IsHighlighted flag is kept true
        /// until the pointer leaves it.
        /// </summary>
        private ICanvasObject Highlighted { get; set; }

        /// <summary>
        /// The control point picked by a left click; it becomes null after a Ctrl+click.
        /// </summary>
        private ICanvasObject Selected { get; set; }

        public void Render(ICoordTransform localToScreenTransform, Graphics g)
        {
            // Only a ViewMode_Base can render; any other current mode draws nothing here.
            var mode = this.ModeManager.CurrentMode as ViewMode_Base;
            if (mode != null)
                mode.Render(localToScreenTransform, g);
        }

        /// <summary>
        /// Gets the wpf cursor with the given name.
        /// </summary>
        private static Cursor LoadWPFCursor(string cursorName)
        {
            try
            {
                // The name is matched against the static properties of the WPF Cursors class, so
                // "Hand" yields Cursors.Hand. Any other name is loaded as a resource through
                // CursorLoader. Any exception gives null, so callers must accept a null cursor.
                var prop = typeof(Cursors).GetProperty(cursorName);
                if (prop != null)
                    return prop.GetValue(null, null) as Cursor;
                else
                    return CursorLoader.LoadCursorFromResource<CamGenViewNavigator>(cursorName);
            }
            catch (Exception)
            {
            }
            return null;
        }

        public override Cursor LoadCursor(string cursorName)
        {
            return LoadWPFCursor(cursorName);
        }

        protected override void OnKeyDown(object sender, KeyEventArgs e)
        {
            // While disabled every key is swallowed: the base is not called and the hints stay
            // unchanged.
            if (IsEnabled == false)
            {
                e.Handled = true;
                return;
            }
            // These flags are true only when that modifier is held alone, so Ctrl+Shift makes both
            // false. IsShiftPressed and IsControlPressed instead read the physical keys and ignore
            // other modifiers.
            var mod = Keyboard.Modifiers;
            bool shiftPressed = mod == ModifierKeys.Shift;
            bool controlPressed = mod == ModifierKeys.Control;

            // Each key is tested in its own if, and each key that is handled here invalidates the
            // view.
            if (e.Key == Key.F1)
            {
                _view.LaunchHelp();
                e.Handled = true;
            }
            if (e.Key == Key.A)
            {
                _view.Root.Viewport.ZoomAll();
                _view.Invalidate();
                e.Handled = true;
            }
            if (e.Key == Key.Up)
            {
                // With Shift, Up zooms by 0.01; otherwise it pans by (0, 2). Down below uses the
                // negated values.
                if (IsShiftPressed == true)
                    _view.Root.Viewport.Zoom(0.01);
                else
                    _view.Root.Viewport.Pan(0, 2);
                _view.Invalidate();
                e.Handled = true;
            }
            if (e.Key == Key.Down)
            {
                if (IsShiftPressed == true)
                    _view.Root.Viewport.Zoom(-0.01);
                else
                    _view.Root.Viewport.Pan(0, -2);
                _view.Invalidate();
                e.Handled = true;
            }
            // Left and Right pan horizontally by +2 and -2 and have no Shift variant.
            if (e.Key == Key.Left)
            {
                _view.Root.Viewport.Pan(2, 0);
                _view.Invalidate();
                e.Handled = true;
            }
            if (e.Key == Key.Right)
            {
                _view.Root.Viewport.Pan(-2, 0);
                _view.Invalidate();
                e.Handled = true;
            }
            // The numpad keys act only with Ctrl held. Add passes -0.01 and Subtract passes +0.01,
            // the opposite signs to Shift+Up and Shift+Down.
            if (e.Key == Key.Add)
                if (IsControlPressed == true)
                {
                    _view.Root.Viewport.Zoom(-0.01);
                    _view.Invalidate();
                    e.Handled = true;
                }
            if (e.Key == Key.Subtract)
                if (IsControlPressed == true)
                {
                    _view.Root.Viewport.Zoom(0.01);
                    _view.Invalidate();
                    e.Handled = true;
                }
            // Mode-Shortcuts
            // Key1: Starts _quickZoomMode, if no key is pressed.
            if (e.Key == Key.D1)
            {
                if (mod == ModifierKeys.None)
                {
                    StartQuickMode(_quickZoomMode, MouseButton.Left);
                    e.Handled = true;
                }
            }
            // Key2: Starts _quickZoomRectMode, if no key is pressed.
            else if (e.Key == Key.D2)
            {
                if (mod == ModifierKeys.None)
                {
                    StartQuickMode(_quickZoomRectMode, MouseButton.Left);
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.D3)
            {
                if (mod == ModifierKeys.None)
                {
                    StartQuickMode(_quickPanMode, MouseButton.Left);
                    e.Handled = true;
                }
            }
            // The base only sees keys this method did not handle.
            if (e.Handled == false)
                base.OnKeyDown(sender, e);

            // The hint is refreshed only when exactly one of Ctrl or Shift is held; OnKeyUp resets
            // it when the key is released.
            if (controlPressed == true || shiftPressed == true)
                UpdateMouseHints(controlPressed, shiftPressed);
        }

        protected override void OnKeyUp(object sender, KeyEventArgs e)
        {
            // The base runs first, and if it handled the key no hint is updated.
            base.OnKeyUp(sender, e);
            if (e.Handled == true) return;
            if (IsEnabled == false)
            {
                e.Handled = true;
                return;
            }

            // When a modifier is released, the hint is recomputed from the modifiers still held.
            // For example, releasing Shift while Ctrl stays down gives Ctrl alone and the pan
            // hint; releasing the last modifier also gives pan.
            if (e.Key == Key.LeftShift || e.Key == Key.RightShift
                || e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
            {
                var mod = Keyboard.Modifiers;
                UpdateMouseHints(mod == ModifierKeys.Control, mod == ModifierKeys.Shift);
            }
        }

        protected override void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (IsEnabled == false)
            {
                e.Handled = true;
                return;
            }

            double x;
            double y;
            var pt = base.PixelTransform.GetMousePixelPosition(e);
            // HitTest returns the object under the pixel point and its coordinates through x and
            // y.
            var obj = _view.Root.HitTest(_view.Root.Transform, pt.X, pt.Y, out x, out y);
            if (obj != null)
            {
                // Acts only when the highlighted object changes, so the hover event fires once per
                // object entered, not on every move.
                if (this.Highlighted != obj)
                {
                    if (Highlighted != null)
                        Highlighted.IsHighlighted = false;
                    this.Highlighted = obj;
                    Highlighted.IsHighlighted = true;
                    // The hit coordinates are converted back through the hit object's pick
                    // transform before the hover event is raised with them.
                    _view.Root.PickTransform(obj).ConvertBack(ref x, ref y);
                    _view.RaiseObjectHoverEvent(pt, x, y, obj);
                    e.Handled = true;
                }
            }
            else
            {
                // Leaving all objects clears the highlight once and marks the move handled.
                if (Highlighted != null)
                {
                    Highlighted.IsHighlighted = false;
                    Highlighted = null;
                    e.Handled = true;
                }
            }

            // After a highlight change the current mode recomputes the cursor (Hand over a control
            // point) and the view is redrawn. Such moves never reach the base.
            if (e.Handled == true)
            {
                ModeManager.CurrentMode.UpdateMouseCursor();
                _view.Invalidate();
            }
            else
                base.OnMouseMove(sender, e);
        }

        /// <summary>
        /// Gets whether or not the ctrl key is pressed.
        /// </summary>
        private static bool IsControlPressed
        {
            get
            {
                return Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
            }
        }

        /// <summary>
        /// Gets whether or not the shift key is pressed.
        /// </summary>
        private static bool IsShiftPressed
        {
            get
            {
                return Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
            }
        }

        protected override void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (IsEnabled == false)
            {
                e.Handled = true;
                return;
            }

            var iMode = ModeManager.CurrentMode as ViewMode_Base;
            // Hit handling is skipped while the current mode tracks the mouse, so clicks during a
            // drag go to the base.
            if (iMode != null && iMode.IsTrackingMouse == false)
            {
                double x;
                double y;
                var pt = base.PixelTransform.GetMousePixelPosition(e);
                var obj = _view.Root.HitTest(_view.Root.Transform, pt.X, pt.Y, out x, out y);

                if (e.ChangedButton == MouseButton.Left && obj != null)
                {
                    if (obj is CanvasObjectControlPoint)
                    {
                        // A click on another point deselects the old one and selects the new one.
                        // A Ctrl+click clears any selection and selects nothing. A click on the
                        // already selected point without Ctrl leaves the selection unchanged.
                        if (this.Selected != obj || IsControlPressed)
                        {
                            if (Selected != null)
                            {
                                Selected.IsSelected = false;
                                Selected = null;
                            }
                            if (IsControlPressed == false)
                            {
                                Selected = obj;
                                Selected.IsSelected = true;
                            }
                        }
                        // A move mode starts whenever a point remains selected, so a Ctrl+click
                        // starts none.
                        if (Selected != null)
                            ModeManager.StartMode(new ViewMode_MovePoint(this, MouseButton.Left, Selected as CanvasObjectControlPoint),
                                                  e.ChangedButton);

                        // Every left click on a control point is consumed, including a Ctrl+click.
                        e.Handled = true;
                    }
                }
            }
            if (e.Handled == true)
                _view.Invalidate();
            else
                base.OnMouseDown(sender, e);
        }

        protected override void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (IsEnabled == false)
            {
                e.Handled = true;
                return;
            }

            var iMode = ModeManager.CurrentMode as ViewMode_Base;
            if (iMode != null && iMode.IsTrackingMouse == false)
            {
                double x;
                double y;
                var pt = base.PixelTransform.GetMousePixelPosition(e);
                var obj = _view.Root.HitTest(_view.Root.Transform, pt.X, pt.Y, out x, out y);

                // A right-button release chooses a context object. Empty space gives Root, with
                // the pixel point converted into root coordinates. A control point gives its
                // ProfileControlPoint. Any other object gives the view's profile.
                if (e.ChangedButton == MouseButton.Right)
                {
                    var contextObj = (object)obj;
                    if (contextObj == null)
                    {
                        x = pt.X;
                        y = pt.Y;
                        _view.Root.Transform.ConvertBack(ref x, ref y);
                        contextObj = _view.Root;
                    }
                    else if (contextObj is CanvasObjectControlPoint)
                        contextObj = (contextObj as CanvasObjectControlPoint).ControlPoint;
                    else contextObj = this._view.Profile;
                    // With no context object (a control point whose ControlPoint is null, or no
                    // profile) no event is raised and the release goes to the base.
                    if (contextObj != null)
                    {
                        // obj may be null here, in which case PickTransform(null) converts the
                        // point.
                        _view.Root.PickTransform(obj).ConvertBack(ref x, ref y);
                        _view.RaiseObjectPickedEvent(pt, x, y, contextObj);
                        e.Handled = true;
                    }
                }
            }

            if (e.Handled == true)
                _view.Invalidate();
            else
                base.OnMouseUp(sender, e);
        }

        /// <summary>
        /// The button held during the drag picks the quick mode: left gives pan, middle gives zoom,
        /// and right gives pan, or zoom with Shift. The result is whether a mode started; false
        /// means no button matched.
        /// </summary>
        protected override bool OnActivateByMove(object sender, MouseEventArgs e)
        {
            if (IsEnabled == false)
            {
                e.Handled = true;
                return false;
            }

            if (e.IsPressed(MouseButton.Left) == true)
                return StartQuickMode(_quickPanMode, MouseButton.Left);
            else if (e.IsPressed(MouseButton.Middle) == true)
                return StartQuickMode(_quickZoomMode, MouseButton.Middle);
            else if (e.IsPressed(MouseButton.Right) == true)
            {
                if (IsShiftPressed == false)
                    return StartQuickMode(_quickPanMode, MouseButton.Right);
                else
                    return StartQuickMode(_quickZoomMode, MouseButton.Right);
            }
            return false;
        }
    }
}
