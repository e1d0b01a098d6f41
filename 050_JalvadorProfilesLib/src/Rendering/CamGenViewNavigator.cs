/*
 * Translates keyboard and mouse input on a profile view into mode changes, viewport zoom and pan,
 * control-point highlighting, selection and dragging, and hover and pick events raised on the
 * IProfileView. A StackedModeManager holds a permanent pan mode as its default. Quick pan, zoom
 * and zoom-rectangle modes are restarted on demand by number keys or by moving the mouse with a
 * button pressed, and have AutoEnd set once started. Each mouse handler first hit-tests the view's
 * root canvas object; when it consumes the event it invalidates the view, otherwise it passes the
 * event on to the base navigator. The Highlighted and Selected objects are shared between the
 * mouse handlers and the cursor update, and the Ctrl/Shift state picks the right-button hint shown
 * by the mode manager.
 */
using System;
using Jalvador.MathLib;
using System.Windows;
using System.Windows.Input;
using Jalvador.SharedLibrary;
using System.Linq;
using Jalvador.ProfilesLib.Profile;

namespace Jalvador.ProfilesLib.Rendering
{
    /// <summary>
    /// This CamGenViewNavigator class is a CamGens main viewer navigator class,
    /// it stores which modes are used and abilities like the ability to load
    /// certain cursor types and mousebutton functionality.
    /// </summary>
    public class CamGenViewNavigator : ViewNavigatorWithMouseActivation
    {
        /// <summary>
        /// Permanent left-button pan mode registered as the manager's default; CancelCurrentMode
        /// and the CurrentMode setter end every mode stacked above it but never this one.
        /// </summary>
        private ViewMode_Base _defaultMode;
        /// <summary>
        /// The quick modes are built once here and reused; StartQuickMode ends and restarts the
        /// same instance rather than creating a new one.
        /// </summary>
        private ViewMode_Base _quickZoomMode;
        private ViewMode_Base _quickPanMode;
        private ViewMode_Base _quickZoomRectMode;
        /// <summary>
        /// View whose root canvas object is hit-tested and whose viewport is zoomed and panned; it
        /// also receives hover, pick and help requests.
        /// </summary>
        private IProfileView _view;
        /// <summary>
        /// Same instance as the inherited ModeManager, kept with its concrete type so hints and
        /// EndChildModesOf can be reached without a cast.
        /// </summary>
        private StackedModeManager _modeManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="CamGenViewNavigator"/> class.
        /// </summary>
        /// <param name="uiElement">The user interface element.</param>
        /// <param name="view">The view.</param>
        public CamGenViewNavigator(FrameworkElement uiElement, IProfileView view)
            : base(uiElement)
        {
            _view = view;
            _defaultMode = new ViewMode_Pan(this, MouseButton.Left);
            // The flags are OR-ed onto whatever the pan mode already set, so its own behaviour
            // bits are kept.
            _defaultMode.Behaviour |= ViewModeBehaviour.DisableMouseCapture | ViewModeBehaviour.IsAlwaysAlive | ViewModeBehaviour.InterruptAutoEnd;
            _quickPanMode = new ViewMode_Pan(this, MouseButton.Left, true);
            _quickZoomMode = new ViewMode_Zoom(this, MouseButton.Middle, true);
            _quickZoomRectMode = new ViewMode_ZoomRect(this, MouseButton.Left, true);
            // Must be assigned before UpdateMouseHints runs, because that method writes hints
            // through _modeManager and would hit a null field if called earlier.
            ModeManager = _modeManager = new StackedModeManager();
            _modeManager.DefaultMMBHint = Jalvador.SharedLibrary.Properties.Localizable.StrZoomView;
            UpdateMouseHints(false, false);

            _modeManager.SetDefaultMode(_defaultMode);
        }

        /// <summary>
        /// Ends the given view mode if it is started and starts it again with the specified mouse button.
        /// The started mode has autoend enabled.
        /// </summary>
        /// <param name="mode">The mode.</param>
        /// <param name="button">The mouse button.</param>
        private bool StartQuickMode(ViewMode_Base mode, MouseButton button)
        {
            // A running instance is ended first, so the same object is never started while it is
            // still active.
            if (mode.IsStarted)
            {
                mode.End(true);
            }

            var ret = ModeManager.StartMode(mode, button);
            if (ret)
            {
                // AutoEnd is set only after a successful start; on failure the mode stays ended
                // and false goes back to the caller, such as OnActivateByMove.
                mode.AutoEnd = true;
            }
            return ret;
        }

        /// <summary>
        /// Updates the mouse hints.
        /// </summary>
        /// <param name="controlPressed">if set to <c>true</c> [control pressed].</param>
        /// <param name="shiftPressed">if set to <c>true</c> [shift pressed].</param>
        private void UpdateMouseHints(bool controlPressed, bool shiftPressed)
        {
            // With exactly one of Ctrl or Shift held, Ctrl alone shows the pan hint and Shift
            // alone the zoom hint for the right button; neither or both falls back to the pan
            // hint. This matches OnActivateByMove, where a right-button drag zooms with Shift held
            // and pans otherwise.
            if (controlPressed ^ shiftPressed)
            {
                if (controlPressed)
                {
                    _modeManager.DefaultRMBHint = Jalvador.SharedLibrary.Properties.Localizable.StrPanView; 
                }
                else
                {
                    _modeManager.DefaultRMBHint = Jalvador.SharedLibrary.Properties.Localizable.StrZoomView;
                }
            }
            else
            {
                _modeManager.DefaultRMBHint = Jalvador.SharedLibrary.Properties.Localizable.StrPanView;
            }
        }


        /// <summary>
        /// Ends all modes started from the default mode.
        /// </summary>
        public void CancelCurrentMode()
        {
            // Casts instead of using _modeManager, so nothing is ended if ModeManager has been
            // replaced by a manager of another type.
            var mgr = ModeManager as StackedModeManager;
            if (mgr != null)
            {
                mgr.EndChildModesOf(_defaultMode);
            }
        }

        /// <summary>
        /// Updates the mouse cursor.
        /// </summary>
        /// <param name="cursor">The cursor.</param>
        /// <param name="oldCursor">The old cursor.</param>
        public void UpdateMouseCursor(Cursor cursor, Cursor oldCursor)
        {
            // A highlighted control point overrides any mode cursor with the hand cursor.
            // Otherwise the new cursor is used while the current mode is started and the previous
            // one is kept while it is not; with no manager or no current mode the new cursor is
            // used.
            if (Highlighted != null && Highlighted is CanvasObjectControlPoint)
            {
                Cursor = LoadCursor("Hand");
            }
            else if (ModeManager != null && ModeManager.CurrentMode != null)
            {
                if (ModeManager.CurrentMode.IsStarted)
                {
                    Cursor = cursor;
                }
                else
                {
                    Cursor = oldCursor;
                }
            }
            else
            {
                Cursor = cursor;
            }
        }
        /// <summary>
        /// Gets the View attribute which holds the current view.
        /// </summary>
        /// <value>The view.</value>
        public IProfileView View
        {
            get { return _view; }
        }

        /// <summary>
        /// Gets sets the current viewing mode.
        /// Allows one to check and change the current viewing mode.
        /// </summary>
        /// <value>The current mode.</value>
        public ViewerModes CurrentMode
        {
            get
            {
                return ViewerModeToEnumConverter.ToEnum(ModeManager.CurrentMode);
            }
            set
            {
                // Setting the value already reported does nothing, so the active mode is not
                // restarted. Otherwise every mode above the default is ended and a fresh mode
                // object built from the enum is started with no mouse button.
                if (value != CurrentMode)
                {
                    if (_modeManager != null)
                    {
                        _modeManager.EndChildModesOf(_defaultMode);
                        _modeManager.StartMode(ViewerModeToEnumConverter.FromEnum(value, this), null);
                    }
                }
            }
        }

        /// <summary>
        /// Canvas object under the mouse, set by OnMouseMove with its IsHighlighted flag kept in
        /// step; when it is a control point, UpdateMouseCursor shows the hand cursor.
        /// </summary>
        private ICanvasObject Highlighted { get; set; }
        /// <summary>
        /// Control point chosen by a left click in OnMouseDown, with IsSelected kept in step; at
        /// most one object is selected at a time.
        /// </summary>
        private ICanvasObject Selected { get; set; }


        #region IViewNavigator Members

        /// <summary>
        /// Renders the current view mode.
        /// </summary>
        /// <param name="localToScreenTransform">The local to screen transform.</param>
        /// <param name="g">The graphics to draw on.</param>
        public void Render(ICoordTransform localToScreenTransform, System.Drawing.Graphics g)
        {
            // Only a current mode of type ViewMode_Base can draw; any other mode type, or no mode,
            // renders nothing here.
            var mode = ModeManager.CurrentMode as ViewMode_Base;
            if (mode != null)
            {
                mode.Render(localToScreenTransform, g);
            }
        }

        /// <summary>
        /// Loads the WPF cursor.
        /// </summary>
        /// <param name="cursorName">Name of the cursor.</param>
        /// <returns></returns>
        private static System.Windows.Input.Cursor LoadWPFCursor(string cursorName)
        {
            try
            {
                // A name matching a public static property of Cursors, such as "Hand" from
                // UpdateMouseCursor, returns that built-in cursor; any other name goes to
                // CursorLoader.LoadCursorFromResource with this class as the type argument.
                var myInfo = typeof(System.Windows.Input.Cursors).GetProperty(cursorName);
                if (myInfo != null)
                {
                    return myInfo.GetValue(null, null) as System.Windows.Input.Cursor;
                }
                return CursorLoader.LoadCursorFromResource<CamGenViewNavigator>(cursorName);
            }
            catch (Exception)
            {
            }
            // Reached when any step throws: the exception is swallowed and the caller gets a null
            // cursor.
            return null;
        }

        /// <summary>
        /// Loads a Cursor which is a mouse pointer that looks like a certain picture.
        /// </summary>
        /// <param name="cursorName">the name of the cursor.</param>
        /// <returns>The searched cursor</returns>
        public override System.Windows.Input.Cursor LoadCursor(string cursorName)
        {
            return LoadWPFCursor(cursorName);
        }

        /// <inheritdoc />
        protected override void OnKeyDown(object sender, KeyEventArgs e)
        {
            // ctrlImpl and shiftImpl are true only when that modifier is the sole one held,
            // whereas IsControlPressed and IsShiftPressed read the physical keys and ignore any
            // other modifiers.
            var modifierKeys = Keyboard.Modifiers;
            var shiftImpl = modifierKeys == ModifierKeys.Shift;
            var ctrlImpl = modifierKeys == ModifierKeys.Control;
            // The key tests are separate ifs, and each matching branch sets Handled; a handled key
            // is not forwarded to the base navigator.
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
                // Shift+Up enlarges the zoom window by 1 percent (zoom out) and Shift+Down shrinks
                // it by 1 percent (zoom in); without Shift the vertical arrows pan by 2 screen
                // pixels.
                if (IsShiftPressed)
                {
                    _view.Root.Viewport.Zoom(0.01, null);
                }
                else
                {
                    _view.Root.Viewport.Pan(0.0, 2.0);
                }
                _view.Invalidate();
                e.Handled = true;
            }
            if (e.Key == Key.Down)
            {
                if (IsShiftPressed)
                {
                    _view.Root.Viewport.Zoom(-0.01, null);
                }
                else
                {
                    _view.Root.Viewport.Pan(0.0, -2.0);
                }
                _view.Invalidate();
                e.Handled = true;
            }
            // Left and Right always pan horizontally by 2 screen pixels, whatever modifier is
            // held.
            if (e.Key == Key.Left)
            {
                _view.Root.Viewport.Pan(2.0, 0.0);
                _view.Invalidate();
                e.Handled = true;
            }
            if (e.Key == Key.Right)
            {
                _view.Root.Viewport.Pan(-2.0, 0.0);
                _view.Invalidate();
                e.Handled = true;
            }
            if (e.Key == Key.Add)
            {
                // Ctrl+Add shrinks the window by 1 percent (zoom in) and Ctrl+Subtract enlarges
                // it; without Ctrl these keys are left for the base navigator.
                if (IsControlPressed)
                {
                    _view.Root.Viewport.Zoom(-0.01, null);
                    _view.Invalidate();
                    e.Handled = true;
                }
            }
            if (e.Key == Key.Subtract)
            {
                if (IsControlPressed)
                {
                    _view.Root.Viewport.Zoom(0.01, null);
                    _view.Invalidate();
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.D1) // quick keys.
            {
                // D1, D2 and D3 are tested in the else branch of the Subtract check. They start
                // the quick zoom, zoom-rectangle and pan modes on the left button, but only with
                // no modifier held, so Ctrl+1 and similar keys reach the base navigator.
                if (modifierKeys == ModifierKeys.None)
                {
                    StartQuickMode(_quickZoomMode, MouseButton.Left);
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.D2)
            {
                if (modifierKeys == ModifierKeys.None)
                {
                    StartQuickMode(_quickZoomRectMode, MouseButton.Left);
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.D3)
            {
                if (modifierKeys == ModifierKeys.None)
                {
                    StartQuickMode(_quickPanMode, MouseButton.Left);
                    e.Handled = true;
                }
            }
            if (!e.Handled)
            {
                base.OnKeyDown(sender, e);
            }
            // Hints are refreshed only while Ctrl or Shift alone is held, after base handling;
            // OnKeyUp updates them again when either key is released.
            if (ctrlImpl || shiftImpl)
            {
                UpdateMouseHints(ctrlImpl, shiftImpl);
            }
        }

        /// <inheritdoc />
        protected override void OnKeyUp(object sender, KeyEventArgs e)
        {
            // The base runs first; if it consumes the key, the hints are left as they are.
            base.OnKeyUp(sender, e);

            if (e.Handled)
                return;

            // On releasing Ctrl or Shift, Keyboard.Modifiers already reflects the keys still held.
            // Releasing Shift while Ctrl stays down therefore keeps the pan hint, and releasing
            // the last modifier also gives the pan hint.
            if (e.Key == Key.LeftShift || e.Key == Key.RightShift || e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
            {
                var modifierKeys = Keyboard.Modifiers;
                UpdateMouseHints(modifierKeys == ModifierKeys.Control, modifierKeys == ModifierKeys.Shift);
            }
        }

        /// <inheritdoc />
        protected override void OnMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            double hitX, hitY;
            // The root is hit-tested with its own transform on every move; staying over the same
            // object changes nothing, and the event can still reach the base navigator.
            var mousePos = base.PixelTransform.GetMousePixelPosition(e);
            ICanvasObject obj = _view.Root.HitTest(_view.Root.Transform, mousePos.X, mousePos.Y, out hitX, out hitY);
            if (obj != null)
            {
                // Only a change of highlighted object swaps the IsHighlighted flags and raises a
                // hover event, so each object raises one hover event per entry.
                if (Highlighted != obj)
                {
                    if (Highlighted != null)
                    {
                        Highlighted.IsHighlighted = false;
                    }

                    Highlighted = obj;
                    Highlighted.IsHighlighted = true;

                    // note that the _view.Root.Transform (and thus hitX, hitY) applies to the position transform and not the physical transform.
                    // See ProfilesLibNET.Profile.Profile.Create for clarification.
                    _view.Root.PositionTransform.ConvertBack(ref hitX, ref hitY);
                    _view.RaiseObjectHoverEvent(mousePos, hitX, hitY, obj);
                    e.Handled = true;
                }
            }
            else if (Highlighted != null)
            {
                Highlighted.IsHighlighted = false;
                Highlighted = null;
                e.Handled = true;
            }

            // A highlight change asks the current mode to update its cursor and redraws the view;
            // moves that change nothing are passed to the base navigator.
            if (e.Handled)
            {
                ModeManager.CurrentMode.UpdateMouseCursor();
                _view.Invalidate();
            }
            else
            {
                base.OnMouseMove(sender, e);
            }
        }

        /// <summary>
        /// Reads the physical left and right keys at call time, so it is true even when other
        /// modifiers are held as well.
        /// </summary>
        private static bool IsControlPressed
        {
            get { return Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl); }
        }

        private static bool IsShiftPressed
        {
            get { return Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift); }
        }

        /// <inheritdoc />
        protected override void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            var mode = ModeManager.CurrentMode as ViewMode_Base;
            // Clicks are interpreted here only while the current mode is not tracking the mouse;
            // otherwise the event goes straight to the base navigator.
            if (mode != null && !mode.IsTrackingMouse)
            {
                double hitX, hitY;
                var mousePos = base.PixelTransform.GetMousePixelPosition(e);
                ICanvasObject obj = _view.Root.HitTest(_view.Root.Transform, mousePos.X, mousePos.Y, out hitX, out hitY);

                if (e.ChangedButton == MouseButton.Left)
                {
                    // Only a left click on a control point is consumed; clicks elsewhere fall
                    // through to the base navigator.
                    if (obj != null && obj is CanvasObjectControlPoint)
                    {
                        // The selection changes on a click on a different point or on any
                        // Ctrl-click: the old selection is cleared, and the clicked point is
                        // selected only without Ctrl. A Ctrl-click, even on the selected point,
                        // therefore leaves nothing selected, while a plain click on the selected
                        // point keeps it.
                        if (Selected != obj || IsControlPressed)
                        {
                            if (Selected != null)
                            {
                                Selected.IsSelected = false;
                                Selected = null;
                            }

                            if (!IsControlPressed)
                            {
                                Selected = obj;
                                Selected.IsSelected = true;
                            }
                        }

                        // With a selection in place, a new move-point mode is started for the
                        // selected point on the clicked button; after a Ctrl-click nothing is
                        // started, but the click is still consumed.
                        if (Selected != null)
                        {
                            ModeManager.StartMode(new ViewMode_MovePoint(this, MouseButton.Left, Selected as CanvasObjectControlPoint), e.ChangedButton);
                        }

                        e.Handled = true;
                    }
                }
            }

            if (e.Handled)
            {
                _view.Invalidate();
            }
            else
            {
                base.OnMouseDown(sender, e);
            }
        }

        /// <inheritdoc /> 
        protected override void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            var mode = ModeManager.CurrentMode as ViewMode_Base;
            if (mode != null && !mode.IsTrackingMouse)
            {
                double hitX, hitY;
                var mousePos = base.PixelTransform.GetMousePixelPosition(e);
                ICanvasObject obj = _view.Root.HitTest(_view.Root.Transform, mousePos.X, mousePos.Y, out hitX, out hitY);

                // A right-button release picks a context object. Empty space gives the root; a
                // control point gives its ControlPoint; any other hit gives the view's Profile.
                if (e.ChangedButton == MouseButton.Right)
                {
                    object contextObj = obj;
                    if (contextObj == null)
                    {
                        // With no hit, the mouse position mapped back through the root Transform
                        // replaces HitTest's output, so the pick point is in the same space as a
                        // real hit before the position-transform conversion.
                        hitX = mousePos.X;
                        hitY = mousePos.Y;
                        _view.Root.Transform.ConvertBack(ref hitX, ref hitY);
                        contextObj = _view.Root;

                    }
                    else if (contextObj is CanvasObjectControlPoint)
                    {
                        contextObj = (contextObj as CanvasObjectControlPoint).ControlPoint;
                    }
                    else
                    {
                        contextObj = _view.Profile;
                    }
                    // When the chosen object is null, no pick event is raised and the release goes
                    // on to the base navigator.
                    if (contextObj != null)
                    {
                        // note that the _view.Root.Transform (and thus hitX, hitY) applies to the position transform and not the physical transform.
                        // See ProfilesLibNET.Profile.Profile.Create for clarification.
                        _view.Root.PositionTransform.ConvertBack(ref hitX, ref hitY);
                        _view.RaiseObjectPickedEvent(mousePos, hitX, hitY, contextObj);
                        
                        e.Handled = true;
                    }
                }
            }

            if (e.Handled)
            {
                _view.Invalidate();
            }
            else
            {
                base.OnMouseUp(sender, e);
            }
        }

        /// <inheritdoc /> 
           protected override bool OnActivateByMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Pressed buttons are checked in the order left, middle, right, and the first pressed
            // one picks the mode. Left pans and middle zooms; right zooms with Shift and pans
            // otherwise, matching the hint from UpdateMouseHints. The mode is bound to the button
            // actually held.
            if (MouseHelpers.IsPressed(e, MouseButton.Left))
            {
                return StartQuickMode(_quickPanMode, MouseButton.Left);
            }

            if (MouseHelpers.IsPressed(e, MouseButton.Middle))
            {
                return StartQuickMode(_quickZoomMode, MouseButton.Middle);
            }

            if (MouseHelpers.IsPressed(e, MouseButton.Right))
            {
                if (IsShiftPressed)
                {
                    return StartQuickMode(_quickZoomMode, MouseButton.Right);
                }
                return StartQuickMode(_quickPanMode, MouseButton.Right);
            }

            // No button is pressed, so nothing is started and false is returned.
            return false;
        }
        #endregion
    }
}
