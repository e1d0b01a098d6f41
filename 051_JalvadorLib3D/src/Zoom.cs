/*
 * Drag-to-zoom view mode. While the tracked button is held, vertical mouse travel from the anchor
 * sets the camera zoom exponentially, relative to the zoom factor captured when tracking began.
 * The zoom is centered on the anchor pixel, and moves while not tracking go to the base mode.
 * Ending the drag with apply runs CorrectPivotZ on the camera.
 */
using SharpDX;
using System;
using System.Windows.Input;
using Jalvador.Lib3D.Render;
using Jalvador.SharedLibrary;

namespace Jalvador.Lib3D
{
    public class Zoom<TEngine> : ViewModeBase<ViewNavigator3DBase<TEngine>> where TEngine : EngineBase
    {
        /// <summary>
        /// The camera zoom factor at drag start. Each move computes the zoom from this value rather
        /// than from the previous move, so results do not compound.
        /// </summary>
        public float _startZoom;

        public Zoom(ViewNavigator3DBase<TEngine> nav, MouseButton defaultTrackBtn, String hintLMB, String hintRMB)
            : base(nav, ViewCursors.Zoom, defaultTrackBtn)
        {
            LMBHint = hintLMB;
            RMBHint = hintRMB;
        }

        /// <summary>
        /// Captures the current zoom when the mode starts, so the first drag measures from it.
        /// </summary>
        public override void Start(MouseButton? track)
        {
            base.Start(track);
            _startZoom = _nav.Camera.ZoomFactor;
        }

        public override void OnMouseDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);

            // Pressing the tracked button again re-captures the zoom, so each new drag starts from
            // the camera's current zoom.
            if (e.ChangedButton == _trackBtn)
                _startZoom = _nav.Camera.ZoomFactor;
        }

        public override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            if (_isTrackingMouse)
            {
                System.Windows.Point mp = _nav.PixelTransform.GetMousePixelPosition(e);

                // The factor is start × 1.01^(current Y − anchor Y). A pointer 100 pixels below
                // the anchor gives about 2.70 × start; 100 pixels above gives about 0.37 × start;
                // zero travel leaves the start zoom.
                _nav.Engine.Camera.ZoomAt((float)(_startZoom * Math.Pow(1.01, mp.Y - _anchorPos.Y)), (float)_anchorPos.X, (float)_anchorPos.Y);

                e.Handled = true;
            }
            else
            {
                base.OnMouseMove(e);
            }
        }

        /// <summary>
        /// CorrectPivotZ runs only when a drag was in progress and is applied; a cancelled drag
        /// skips it. Base tracking cleanup follows in both cases.
        /// </summary>
        protected override void EndTracking(bool apply)
        {
            if (_isTrackingMouse)
            {
                if (apply)
                {
                    var cam = _nav.Engine.Camera;
                    cam.CorrectPivotZ();
                }
            }

            base.EndTracking(apply);
        }
    }
}
