/*
 * Navigates a 3D view with mouse and keyboard, routing input to the engine's camera. It owns a
 * StackedModeManager and three shared quick modes that OnActivateByMove starts when a drag begins:
 * left pans, middle zooms, and right rotates, or pans with Control, or zooms with Shift. The wheel
 * zooms at the pointer and schedules a pivot-depth correction through a restartable 300 ms timer,
 * so a burst of wheel steps leads to one correction. Unmodified letter keys choose standard views,
 * fill modes, zoom-all and axis corrections; arrow keys rotate, pan or zoom in steps depending on
 * the modifier. The right-button hint text follows the Control and Shift state.
 */
using Jalvador.Lib3D.Render;
using Jalvador.SharedLibrary;
using SharpDX;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Jalvador.Lib3D
{
    /// <summary>
    /// Provides the the base view navigation of a 3D scene.
    /// </summary>
    /// <typeparam name="TEngine">Base-engine T: the type of an object used as a engine in the FenvaRen library.</typeparam>
    public abstract class ViewNavigator3DBase<TEngine> : ViewNavigatorWithMouseActivation where TEngine : EngineBase
    {
        /// <summary>
        /// Set once in the constructor and used by every handler without a null check, so the
        /// engine passed in must not be null.
        /// </summary>
        private TEngine _engine;
        private Rotate<TEngine> _modeFastRotate;
        private IViewMode _modeFastPan;
        private IViewMode _modeFastZoom;
        /// <summary>
        /// The same instance is also given to base.ModeManager, so this class and the base class
        /// share one mode stack.
        /// </summary>
        private StackedModeManager _modeManager;
        private InteractiveRotationMode _userRotationMode;

        // timer corrects the camera's pivot
        private DispatcherTimer _timerCorrectPivotZ = null;

        // for implementing generic nav controller
        public const string UserRotationMode_PropertyName = "UserRotationMode";

        #region Properties

        /// <summary>
        /// Get a pointer to the view-engine. 
        /// </summary>
        public TEngine Engine => _engine;

        /// <summary>
        /// Gets a StackedModeManager containing all pushed mode onto the current mode.
        /// </summary>
        public StackedModeManager ModeManager => _modeManager;

        /// <summary>
        /// Raises a change notification only when the value actually changes; Rotate reads it at
        /// each drag start to decide whether the circle and Z rotation are offered.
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

        #endregion

        #region Methods

        /// <summary>
        /// The mode manager and its default hints are set up before the quick modes are created,
        /// and each mode keeps a reference to this navigator.
        /// </summary>
        public ViewNavigator3DBase(FrameworkElement element, TEngine engine) : base (element)
        {
            _userRotationMode = InteractiveRotationMode.XYZ;
            _engine = engine;

            _modeManager = new StackedModeManager();
            base.ModeManager = _modeManager;
            _modeManager.DefaultLMBHint = Jalvador.SharedLibrary.Properties.Localizable.StrPanView;
            _modeManager.DefaultMMBHint = Jalvador.SharedLibrary.Properties.Localizable.StrZoomView;
            // No modifier is held at start, so the right-button hint becomes the rotate text.
            UpdateMouseHints(false, false);
            _engine.FillMode = RenderDevice.FillMode.Solid;

            // The quick modes are built with the right button as their default, and
            // OnActivateByMove passes the button that actually started them.
            _modeFastRotate = new Rotate<TEngine>(this, MouseButton.Right, null, null);
            _modeFastPan = new Pan<TEngine>(this, MouseButton.Right, null, null);
            _modeFastZoom = new Zoom<TEngine>(this, MouseButton.Right, null, null);
        }

        /// <summary>
        /// Control alone shows the pan hint, Shift alone the zoom hint, and neither or both show
        /// rotate, which matches the right-button choice in OnActivateByMove.
        /// </summary>
        private void UpdateMouseHints(bool controlPressed, bool shiftPressed)
        {
            if (controlPressed != shiftPressed)
                _modeManager.DefaultRMBHint = controlPressed ?
                    Jalvador.SharedLibrary.Properties.Localizable.StrPanView :
                    Jalvador.SharedLibrary.Properties.Localizable.StrZoomView;
            else
                _modeManager.DefaultRMBHint = Jalvador.SharedLibrary.Properties.Localizable.StrRotateView;
        }

        /// <summary>
        /// Stars a mode using a mouse button as a trigger.
        /// </summary>
        /// <param name="mode"> A mode to start </param>
        /// <param name="trackbutton"> A mouse button to start mode-tracking </param>
        public void StartMode(IViewMode mode, MouseButton? trackbutton = null)
        {
            ModeManager.StartMode(mode, trackbutton);
        }

        /// <summary>
        /// Buttons are checked left, right, middle, so holding left and right together pans.
        /// Returns true only when a mode was started.
        /// </summary>
        protected override bool OnActivateByMove(object sender, MouseEventArgs e)
        {
            if (MouseHelpers.IsPressed(e, MouseButton.Left))
            {
                StartMode(_modeFastPan, MouseButton.Left);
                return true;
            }

            if (MouseHelpers.IsPressed(e, MouseButton.Right))
            {
                Debug.WriteLine("ViewNav3DBase - OnActivateByMove.");
                ModifierKeys modifiers = Keyboard.Modifiers;
                IViewMode mode;
                // The switch matches exact modifier sets, so Control+Shift, Alt or any other
                // combination falls to rotate.
                switch (modifiers)
                {
                    case ModifierKeys.Shift:
                        mode = _modeFastZoom;
                        break;
                    case ModifierKeys.Control:
                        mode = _modeFastPan;
                        break;
                    default:
                        mode = _modeFastRotate;
                        break;
                }
                StartMode(mode, MouseButton.Right);
                return true;
            }
            if (MouseHelpers.IsPressed(e, MouseButton.Middle))
            {
                StartMode(_modeFastZoom, MouseButton.Middle);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The base class gets the first chance; a wheel event it handles is not zoomed here.
        /// </summary>
        protected override void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            base.OnMouseWheel(sender, e);
            if (e.Handled)
                return;

            //we're handling this!!!

            //first record the current mouse point
            var pixelPos = PixelTransform.GetMousePixelPosition(e);

            // A negative delta zooms out and a non-negative delta zooms in, both at the pointer's
            // pixel position.
            if (e.Delta < 0)
            {
                _engine.Camera.ZoomOut((float)pixelPos.X, (float)pixelPos.Y, false);
            }
            else
            {
                _engine.Camera.ZoomIn((float)pixelPos.X, (float)pixelPos.Y, false);
            }

            DefferedCameraCorrectPivotZ();

            e.Handled = true;
            return; 
        }

        /// <summary>
        /// Debounces the pivot correction: each call restarts a 300 ms countdown, and the tick
        /// corrects once and then stops. Example: wheel steps at 0, 100 and 200 ms cause one
        /// correction at about 500 ms.
        /// </summary>
        private void DefferedCameraCorrectPivotZ()
        {
            // create the timer if not already created
            if (_timerCorrectPivotZ == null)
            {
                _timerCorrectPivotZ = new DispatcherTimer();
                _timerCorrectPivotZ.Interval = TimeSpan.FromMilliseconds(300);
                // The handler is attached only once because the timer is created only once; it
                // runs on the dispatcher thread, like the wheel events.
                _timerCorrectPivotZ.Tick += (o, e) => {
                    var c = _engine.Camera;
                    if (c != null)
                        c.CorrectPivotZ();
                    _timerCorrectPivotZ.Stop();
                };
            }

            // turn off the timer first
            _timerCorrectPivotZ.Stop();

            // then start it again
            _timerCorrectPivotZ.Start();
        }

        /// <summary>
        /// noModifier, shift and control each test one exact modifier set, so at most one of them
        /// is true and keys held with extra modifiers are ignored.
        /// </summary>
        protected override void OnKeyDown(object sender, KeyEventArgs e)
        {
            base.OnKeyDown(sender, e);

            if (e.Handled)
                return;

            var camera = _engine.Camera;

            // handling the following:

            // ctrl-up, shift-up, up, arrows, left-right, x, y, z

            var modifier = Keyboard.Modifiers;
            bool noModifier = modifier == ModifierKeys.None;
            bool shift = modifier == ModifierKeys.Shift;
            bool control = modifier == ModifierKeys.Control;

            switch (e.Key)
            {
                case Key.A: // Zoom All
                    if (noModifier)
                    {
                        camera.ZoomAll();
                        e.Handled = true;
                    }
                    break;
                case Key.F:
                    if (noModifier)
                    {
                        camera.SetView(Camera.View.Front);
                        e.Handled = true;
                    }
                    break;
                case Key.B:
                    if (noModifier)
                    {
                        camera.SetView(Camera.View.Back);
                        e.Handled = true;
                    }
                    break;
                case Key.T:
                    if (noModifier)
                    {
                        camera.SetView(Camera.View.Top);
                        e.Handled = true;
                    }
                    break;
                case Key.O:
                    if (noModifier)
                    {
                        camera.SetView(Camera.View.Bottom);
                        e.Handled = true;
                    }
                    break;
                case Key.L:
                    if (noModifier)
                    {
                        camera.SetView(Camera.View.Left);
                        e.Handled = true;
                    }
                    break;
                case Key.R:
                    if (noModifier)
                    {
                        camera.SetView(Camera.View.Right);
                        e.Handled = true;
                    }
                    break;
                case Key.I:
                    if (noModifier)
                    {
                        camera.SetView(Camera.View.Isometric);
                        e.Handled = true;
                    }
                    break;
                case Key.H:
                    if (noModifier)
                    {
                        camera.CorrectHorizontalAxis();
                        e.Handled = true;
                    }
                    break;
                case Key.V:
                    if (noModifier)
                    {
                        camera.CorrectVerticalAxis();
                        e.Handled = true;
                    }
                    break;
                case Key.D:
                    // HasFlag needs both Control and Shift but also accepts extra modifiers such
                    // as Alt.
                    if (modifier.HasFlag(ModifierKeys.Control | ModifierKeys.Shift))
                    {
                        camera.DebugMode = !camera.DebugMode;
                        e.Handled = true;
                    }
                    break;
                case Key.P:
                    if (noModifier)
                    {
                        _engine.FillMode = RenderDevice.FillMode.Point;
                        e.Handled = true;
                    }
                    // P alone switches to point fill; Shift+P toggles perspective and calls Update
                    // so the change takes effect.
                    if (shift)
                    {
                        camera.UsePerspective = !camera.UsePerspective;
                        camera.Update();
                        e.Handled = true;
                    }
                    break;
                case Key.W:
                    if (noModifier)
                    {
                        _engine.FillMode = RenderDevice.FillMode.WireFrame;
                        e.Handled = true;
                    }
                    break;
                case Key.S:
                    if (noModifier)
                    {
                        _engine.FillMode = RenderDevice.FillMode.Solid;
                        e.Handled = true;
                    }
                    break;
                case Key.C:
                    if (shift)
                    {
                        // Cycles the cull mode by underlying value: 1 goes to 2, 2 to 3, 3 back to
                        // 1, and 0 to 1.
                        _engine.CullMode = (RenderDevice.CullMode)((int)_engine.CullMode % 3 + 1);
                        e.Handled = true;
                    }
                    break;
                case Key.Up:
                    if (noModifier)
                    {
                        // Arrow keys without a modifier rotate in 10-degree steps; with Control
                        // they pan 10 pixels; with Shift, Up and Down zoom.
                        camera.RotateView(0, MathUtil.DegreesToRadians(-10), 0);
                        e.Handled = true;
                    }
                    if (control)
                    {
                        camera.Pan(0, -10, true);
                        e.Handled = true;
                    }
                    if (shift)
                    {
                        camera.ZoomIn(true);
                        e.Handled = true;
                    }
                    break;
                case Key.Down:
                    if (noModifier)
                    {
                        camera.RotateView(0, MathUtil.DegreesToRadians(10), 0);
                        e.Handled = true;
                    }
                    if (control)
                    {
                        camera.Pan(0, 10, true);
                        e.Handled = true;
                    }
                    if (shift)
                    {
                        camera.ZoomOut(true);
                        e.Handled = true;
                    }
                    break;
                case Key.Left:
                    if (noModifier)
                    {
                        camera.RotateView(MathUtil.DegreesToRadians(-10), 0, 0);
                        e.Handled = true;
                    }
                    if (control)
                    {
                        camera.Pan(-10, 0, true);
                        e.Handled = true;
                    }
                    break;
                case Key.Right:
                    if (noModifier)
                    {
                        camera.RotateView(MathUtil.DegreesToRadians(10), 0, 0);
                        e.Handled = true;
                    }
                    if (control)
                    {
                        camera.Pan(10, 0, true);
                        e.Handled = true;
                    }
                    break;
                case Key.Add:
                    if (noModifier)
                    {
                        camera.ZoomIn(true);
                        e.Handled = true;
                    }
                    break;
                case Key.Subtract:
                    if (noModifier)
                    {
                        camera.ZoomOut(true);
                        e.Handled = true;
                    }
                    break;
            }
            // Refreshes the right-button hint while Control or Shift alone is held; with both
            // held, neither flag is set, so the hint is left as it was.
            if (control || shift)
                UpdateMouseHints(control, shift);
        }
        /// <summary>
        /// When a Shift or Control key is released, the hint is recomputed from the modifiers still
        /// held, which gives rotate once none remain.
        /// </summary>
        protected override void OnKeyUp(object sender, KeyEventArgs e)
        {
            base.OnKeyUp(sender, e);

            if (e.Handled)
                return;

            if (e.Key == Key.LeftShift || e.Key == Key.RightShift ||
                e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
            {
                ModifierKeys modifier = Keyboard.Modifiers;
                UpdateMouseHints(modifier == ModifierKeys.Control, modifier == ModifierKeys.Shift);
            }
        }

        /// <summary>
        /// SharpDX Utilities.Dispose disposes each mode and nulls the field it was given.
        /// </summary>
        public override void Dispose()
        {
            Utilities.Dispose(ref _modeFastPan);
            Utilities.Dispose(ref _modeFastRotate);
            Utilities.Dispose(ref _modeFastZoom);
            base.Dispose();
        }

        /// <summary>
        /// Shortcut to the engine's camera, read by the modes.
        /// </summary>
        public Camera Camera => _engine.Camera;
        #endregion
    }
}
