/*
 * Pans the camera while the tracked mouse button is dragged. Each move passes only the pixel delta
 * since the previous move to Camera.Pan, then advances the stored last position. When tracking
 * ends with the change applied, the camera's pivot depth is corrected before the base class
 * finishes ending the track.
 */
using System.Windows.Input;
using Jalvador.SharedLibrary;

namespace Jalvador.Lib3D
{
    /// <summary>
    /// Defines the processing of mouse events related to view panning using the mouse.
    /// </summary>
    public class Pan<TEngine> : ViewModeBase<ViewNavigator3DBase<TEngine>> where TEngine : EngineBase
    {
        public Pan(ViewNavigator3DBase<TEngine> nav,
                   MouseButton defaultTrackBtn,
                   string hintLMB, string hintRMB)
            : base(nav, ViewCursors.Pan, defaultTrackBtn)
        {
            LMBHint = hintLMB;
            RMBHint = hintRMB;
        }

        public override void OnMouseMove(MouseEventArgs e)
        {
            if (_isTrackingMouse)
            {
                System.Windows.Point curMousePos = _nav.PixelTransform.GetMousePixelPosition(e);

                // The delta is taken against _lastMousePos and not the anchor, because the camera
                // has already been moved by every earlier delta.
                _nav.Engine.Camera.Pan((float)(curMousePos.X - _lastMousePos.X),
                                       (float)(curMousePos.Y - _lastMousePos.Y), false);

                _lastMousePos = curMousePos;
                e.Handled = true;
            }
            // Moves made while not tracking, or left unhandled, fall through to the base mode.
            if (!e.Handled)
                base.OnMouseMove(e);
        }

        protected override void EndTracking(bool apply)
        {
            if (_isTrackingMouse && apply)
                _nav.Engine.Camera.CorrectPivotZ();
            base.EndTracking(apply);
        }
    }
}
