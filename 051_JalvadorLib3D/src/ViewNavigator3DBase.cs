/*
 * Turns mouse and keyboard input on a WPF element into camera operations on an engine. The
 * constructor creates a stacked mode manager and three reusable fast modes (rotate, pan, zoom).
 * OnActivateByMove chooses one of them from the pressed button and the modifier keys and starts it
 * through the manager. The wheel zooms at the cursor, then a single reused timer runs one pivot
 * correction after the wheel goes quiet. Keys rotate, pan, zoom, switch standard views and fill,
 * cull or projection modes, and Ctrl/Shift changes keep the right-button hint in line with the
 * mode a right drag would start.
 */
using SharpDX;
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Jalvador.Lib3D.Render;
using Jalvador.SharedLibrary;

namespace Jalvador.Lib3D
{
    /// <summary>
    /// Generic over the engine type so that Pan, Zoom, Rotate and ZoomRect modes reach the typed
    /// engine and its Camera through Engine without casting.
    /// </summary>
    public abstract class ViewNavigator3DBase<TEngine> : ViewNavigatorWithMouseActivation where TEngine : EngineBase
    {
        #region member

        /// <summary>
        /// Name passed to NotifyPropertyChanged when UserRotationMode changes; listeners must match
        /// this exact string.
        /// </summary>
        public const string UserRotationMode_PropertyName = "UserRotationMode";

        /// <summary>
        /// Set once in the constructor; every camera action in this class reaches the camera
        /// through this engine.
        /// </summary>
        private TEngine _engine;

        /// <summary>
        /// The three fast modes are built once in the constructor, reused on every activation, and
        /// disposed in Dispose.
        /// </summary>
        private Rotate<TEngine> _modeFastRotate;
        private IViewMode _modeFastPan, _modeFastZoom;

        /// <summary>
        /// Created on the first wheel zoom and reused afterwards; it is never recreated.
        /// </summary>
        private DispatcherTimer _timerCorrectPivotZ;
        /// <summary>
        /// The same instance is also assigned to base.ModeManager, so base class and subclass drive
        /// one shared mode stack.
        /// </summary>
        private StackedModeManager _modeManager;

        #endregion member

        #region public member

        public TEngine Engine { get { return _engine; } }
        public StackedModeManager ModeManager { get { return _modeManager; } }

        /// <summary>
        /// Defaults to XYZ; the constructor writes it directly, so no change notification is raised
        /// during construction.
        /// </summary>
        InteractiveRotationMode _userRotationMode;

        /// <summary>
        /// Raises a change notification only when the new value differs, so assigning the current
        /// value is silent.
        /// </summary>
        public InteractiveRotationMode UserRotationMode
        {
            get { return _userRotationMode; }
            set
            {
                if (_userRotationMode != value)
                {
                    _userRotationMode = value;
                    NotifyPropertyChanged(UserRotationMode_PropertyName);
                }
            }
        }

        #endregion public member

        #region ctor

        /// <summary>
        /// Order matters: the mode manager must exist before UpdateMouseHints writes its default
        /// hints, and the fast modes take this navigator, so they are created last.
        /// </summary>
        public ViewNavigator3DBase(FrameworkElement element, TEngine engine)
            : base(element)
        {
            _userRotationMode = InteractiveRotationMode.XYZ;
            _engine = engine;

            base.ModeManager = _modeManager = new StackedModeManager();

            // Left and middle hints are fixed here; only the right-button hint changes later with
            // the modifier keys.
            _modeManager.DefaultLMBHint = Jalvador.SharedLibrary.Properties.Localizable.StrPanView;
            _modeManager.DefaultMMBHint = Jalvador.SharedLibrary.Properties.Localizable.StrZoomView;
            // With no modifiers the right-button hint starts as rotate, matching a plain right
            // drag.
            UpdateMouseHints(false, false);

            // The engine starts in solid fill; the S key restores this later.
            _engine.FillMode = RenderDevice.FillMode.Solid;

            // All three take Right as their default track button, but StartMode passes the button
            // that is actually pressed, so pan can also track Left and zoom can also track Middle.
            _modeFastRotate = new Rotate<TEngine>(this, MouseButton.Right, null, null);
            _modeFastPan = new Pan<TEngine>(this, MouseButton.Right, null, null);
            _modeFastZoom = new Zoom<TEngine>(this, MouseButton.Right, null, null);
        }

        // update mouse button hints with respect to modifier keys
        private void UpdateMouseHints(bool controlPressed, bool shiftPressed)
        {
            // Mirrors the right-button choice in OnActivateByMove: Ctrl alone means pan, Shift
            // alone means zoom, and anything else, including none or both, means rotate.
            if (controlPressed && !shiftPressed)
                _modeManager.DefaultRMBHint = Jalvador.SharedLibrary.Properties.Localizable.StrPanView;
            else if (!controlPressed && shiftPressed)
                _modeManager.DefaultRMBHint = Jalvador.SharedLibrary.Properties.Localizable.StrZoomView;
            else
                _modeManager.DefaultRMBHint = Jalvador.SharedLibrary.Properties.Localizable.StrRotateView;
        }

        #endregion ctor

        #region Methods

        /// <summary>
        /// Hands the mode to the stacked manager along with the button it should track; a null
        /// button is passed through unchanged.
        /// </summary>
        public void StartMode(IViewMode mode, MouseButton? trackbutton)
        {
            ModeManager.StartMode(mode, trackbutton);
        }

        /// <summary>
        /// Checks the buttons in the order left, right, middle, and the first pressed one wins. For
        /// example, left plus right held together starts pan tracking Left. Returns true only when
        /// a mode was started.
        /// </summary>
        protected override bool OnActivateByMove(object sender, MouseEventArgs e)
        {
            if (MouseHelpers.IsPressed(e, MouseButton.Left))
            {
                StartMode(_modeFastPan, MouseButton.Left);
                return true;
            }
            else if (MouseHelpers.IsPressed(e, MouseButton.Right))
            {
                IViewMode mode;
                // Exact equality with Keyboard.Modifiers, so Ctrl+Alt or Ctrl+Shift do not count
                // as Ctrl and fall through to rotate.
                if (Keyboard.Modifiers == ModifierKeys.Control)
                    mode = _modeFastPan;
                else if (Keyboard.Modifiers == ModifierKeys.Shift)
                    mode = _modeFastZoom;
                else
                    mode = _modeFastRotate;

                StartMode(mode, MouseButton.Right);
                return true;
            }
            else if (MouseHelpers.IsPressed(e, MouseButton.Middle))
            {
                StartMode(_modeFastZoom, MouseButton.Middle);
                return true;
            }

            return false;
        }

        #endregion Methods

        #region Mouse

        /// <summary>
        /// Runs base handling first; if that marks the event handled, the camera is left untouched.
        /// </summary>
        protected override void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            base.OnMouseWheel(sender, e);

            if (e.Handled)
                return;

            // The zoom is centered on the cursor's pixel position, so the point under the mouse
            // anchors the zoom.
            Point pixel = PixelTransform.GetMousePixelPosition(e);

            // Only a negative delta zooms out; a delta of zero or above takes the zoom-in branch.
            if (e.Delta < 0)
            {
                _engine.Camera.ZoomOut((float)pixel.X, (float)pixel.Y);
            }
            else
            {
                _engine.Camera.ZoomIn((float)pixel.X, (float)pixel.Y);
            }

            // The pivot correction is scheduled rather than run immediately, so a quick series of
            // wheel notches costs only one correction.
            DefferedCameraCorrectPivotZ();

            e.Handled = true;
        }

        #endregion Mouse

        /// <summary>
        /// Debounce for CorrectPivotZ. With wheel events at 0, 100 and 200 ms, each one restarts
        /// the 300 ms interval, so the correction runs once, at about 500 ms.
        /// </summary>
        private void DefferedCameraCorrectPivotZ()
        {
            if (_timerCorrectPivotZ == null)
            {
                _timerCorrectPivotZ = new DispatcherTimer();
                _timerCorrectPivotZ.Interval = TimeSpan.FromMilliseconds(300d);
                // The handler stops the timer after correcting, so each burst produces exactly one
                // CorrectPivotZ call rather than one every 300 ms.
                _timerCorrectPivotZ.Tick += (o, e) =>
                    {
                        _engine.Camera.CorrectPivotZ();
                        _timerCorrectPivotZ.Stop();
                    };
            }

            // Stop followed by Start restarts the full interval even when the timer is already
            // running.
            _timerCorrectPivotZ.Stop();
            _timerCorrectPivotZ.Start();
        }

        #region Keyboard

        /// <summary>
        /// Runs base handling first and does nothing more if that marked the event handled. Each
        /// branch below sets Handled only when its modifier state matches, so other combinations
        /// leave the key unhandled.
        /// </summary>
        protected override void OnKeyDown(object sender, KeyEventArgs e)
        {
            base.OnKeyDown(sender, e);

            if (e.Handled)
                return;

            Camera cam = _engine.Camera;

            // All three flags are exact matches: Ctrl+Shift sets none of them, and only the Key.D
            // test below reacts to that combination.
            ModifierKeys modifiers = Keyboard.Modifiers;
            bool noModifiers = modifiers == ModifierKeys.None;
            bool shiftPressed = modifiers == ModifierKeys.Shift;
            bool ctrlPressed = modifiers == ModifierKeys.Control;

            switch (e.Key)
            {
                case Key.Left:
                    if (noModifiers)
                    {
                        // DegreesToRadians(-10) is about -0.1745 rad, so each press turns the view
                        // 10 degrees through the first RotateView parameter; Right uses +10.
                        cam.RotateView(MathUtil.DegreesToRadians(-10.0f), 0f, 0f);
                        e.Handled = true;
                    }

                    if (ctrlPressed)
                    {
                        // Ctrl+arrow pans by 10 along x or y, with the sign following the arrow
                        // direction.
                        cam.Pan(-10.0f, 0.0f);
                        e.Handled = true;
                    }
                    break;

                case Key.Up:
                    if (noModifiers)
                    {
                        cam.RotateView(0f, MathUtil.DegreesToRadians(-10.0f), 0f);
                        e.Handled = true;
                    }

                    if (ctrlPressed)
                    {
                        cam.Pan(0.0f, -10.0f);
                        e.Handled = true;
                    }

                    if (shiftPressed)
                    {
                        // Shift+Up and Shift+Down zoom in and out without a pixel position, unlike
                        // the cursor-centered wheel zoom.
                        cam.ZoomIn();
                        e.Handled = true;
                    }
                    break;

                case Key.Right:
                    if (noModifiers)
                    {
                        cam.RotateView(MathUtil.DegreesToRadians(10.0f), 0f, 0f);
                        e.Handled = true;
                    }

                    if (ctrlPressed)
                    {
                        cam.Pan(10.0f, 0.0f);
                        e.Handled = true;
                    }
                    break;

                case Key.Down:
                    if (noModifiers)
                    {
                        cam.RotateView(0f, MathUtil.DegreesToRadians(10.0f), 0f);
                        e.Handled = true;
                    }

                    if (ctrlPressed)
                    {
                        cam.Pan(0.0f, 10.0f);
                        e.Handled = true;
                    }

                    if (shiftPressed)
                    {
                        cam.ZoomOut();
                        e.Handled = true;
                    }
                    break;

                case Key.A:
                    if (noModifiers)
                    {
                        // Plain A zooms the camera to fit everything.
                        cam.ZoomAll();
                        e.Handled = true;
                    }
                    break;

                case Key.B:
                    if (noModifiers)
                    {
                        cam.SetView(Camera.View.Back);
                        e.Handled = true;
                    }
                    break;

                case Key.C:
                    if (shiftPressed)
                    {
                        // Cycles the cull mode through integer values 1, 2, 3 using value % 3 + 1:
                        // 1 becomes 2, 2 becomes 3, 3 becomes 1, and 0 becomes 1.
                        _engine.CullMode = (RenderDevice.CullMode)(((int)_engine.CullMode) % 3 + 1);
                        e.Handled = true;
                    }
                    break;

                case Key.D:
                    // A bitmask test rather than equality, so Ctrl+Shift+D toggles debug mode even
                    // while other modifiers such as Alt are also held.
                    if ((modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) == (ModifierKeys.Control | ModifierKeys.Shift))
                    {
                        cam.DebugMode = !cam.DebugMode;
                        e.Handled = true;
                        break;
                    }
                    break;

                case Key.E:
                    break;

                case Key.F:
                    if (noModifiers)
                    {
                        cam.SetView(Camera.View.Front);
                        e.Handled = true;
                    }
                    break;

                case Key.G:
                    break;

                case Key.H:
                    if (noModifiers)
                    {
                        // Plain H and V call the camera's horizontal and vertical axis
                        // corrections.
                        cam.CorrectHorizontalAxis();
                        e.Handled = true;
                    }
                    break;

                case Key.I:
                    if (noModifiers)
                    {
                        cam.SetView(Camera.View.Isometric);
                        e.Handled = true;
                    }
                    break;

                case Key.J:
                case Key.K:
                    break;

                case Key.L:
                    if (noModifiers)
                    {
                        cam.SetView(Camera.View.Left);
                        e.Handled = true;
                    }
                    break;

                case Key.M:
                case Key.N:
                    break;

                case Key.O:
                    if (noModifiers)
                    {
                        cam.SetView(Camera.View.Bottom);
                        e.Handled = true;
                    }
                    break;

                case Key.P:
                    if (noModifiers)
                    {
                        // P, S and W without modifiers select point, solid and wireframe fill.
                        _engine.FillMode = RenderDevice.FillMode.Point;
                        e.Handled = true;
                    }

                    if (shiftPressed)
                    {
                        // Shift+P flips between perspective and the other projection, then calls
                        // Update on the camera.
                        cam.UsePerspective = !cam.UsePerspective;
                        cam.Update();
                        e.Handled = true;
                    }
                    break;

                case Key.Q:
                    break;

                case Key.R:
                    if (noModifiers)
                    {
                        cam.SetView(Camera.View.Right);
                        e.Handled = true;
                    }
                    break;

                case Key.S:
                    if (noModifiers)
                    {
                        _engine.FillMode = RenderDevice.FillMode.Solid;
                        e.Handled = true;
                    }
                    break;

                case Key.T:
                    if (noModifiers)
                    {
                        cam.SetView(Camera.View.Top);
                        e.Handled = true;
                    }
                    break;

                case Key.U:
                    break;

                case Key.V:
                    if (noModifiers)
                    {
                        cam.CorrectVerticalAxis();
                        e.Handled = true;
                    }
                    break;

                case Key.W:
                    if (noModifiers)
                    {
                        _engine.FillMode = RenderDevice.FillMode.WireFrame;
                        e.Handled = true;
                    }
                    break;

                case Key.Add:
                    if (noModifiers)
                    {
                        // Keypad Add and Subtract zoom in and out when no modifiers are held.
                        cam.ZoomIn();
                        e.Handled = true;
                    }
                    break;

                case Key.Subtract:
                    if (noModifiers)
                    {
                        cam.ZoomOut();
                        e.Handled = true;
                    }
                    break;

                default:
                    break;
            }

            // Runs for any key pressed while exactly Ctrl or exactly Shift is held, so the
            // right-button hint follows the mode a right drag would now start.
            if (ctrlPressed || shiftPressed)
                UpdateMouseHints(ctrlPressed, shiftPressed);
        }

        /// <summary>
        /// Runs base handling first; only unhandled Shift or Ctrl releases reach the hint refresh.
        /// </summary>
        protected override void OnKeyUp(object sender, KeyEventArgs e)
        {
            base.OnKeyUp(sender, e);

            if (e.Handled)
                return;

            // After a modifier is released, the hint is recomputed from the keys still held;
            // releasing every modifier restores the rotate hint.
            if (e.Key == Key.LeftShift || e.Key == Key.RightShift || e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
            {
                ModifierKeys modifiers = Keyboard.Modifiers;
                UpdateMouseHints(modifiers == ModifierKeys.Control, modifiers == ModifierKeys.Shift);
            }
        }

        #endregion Keyboard

        /// <summary>
        /// SharpDX's Utilities.Dispose disposes each fast mode and sets its field to null before
        /// base cleanup runs.
        /// </summary>
        public override void Dispose()
        {
            Utilities.Dispose(ref _modeFastPan);
            Utilities.Dispose(ref _modeFastRotate);
            Utilities.Dispose(ref _modeFastZoom);

            base.Dispose();
        }

        /// <summary>
        /// Read through the engine on each access, so it always returns the engine's current
        /// camera.
        /// </summary>
        public Camera Camera { get { return _engine.Camera; } }
    }
}
