/*
 * Zooms the camera about the press point while the tracked button is dragged vertically. The
 * factor is recomputed on each move from the one saved at Start, or at a new press of the tracked
 * button, so moves set an absolute value and do not compound. When tracking ends with the change
 * applied, the pivot depth is corrected.
 */
using System;
using System.Windows.Input;
using Jalvador.SharedLibrary;

namespace Jalvador.Lib3D
{
    /// <summary>
    /// Defines the processing of mouse events related to Zooming using the mouse.
    /// </summary>
    public class Zoom<TEngine> : ViewModeBase<ViewNavigator3DBase<TEngine>> where TEngine : EngineBase
    {
        public float _startZoom;
        public Zoom(ViewNavigator3DBase<TEngine> nav,
                    MouseButton defaultTrackBtn,
                    string hintLMB, string hintRMB)
            : base(nav, ViewCursors.Zoom, defaultTrackBtn)
        {
            LMBHint = hintLMB;
            RMBHint = hintRMB;
        }

        public override void Start(MouseButton? track)
        {
            base.Start(track);
            _startZoom = _nav.Camera.ZoomFactor;
        }

        public override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.ChangedButton == _trackBtn)
            { // button tracked by this mode is pressed again: save the current zoom factor
                // Saving the factor again makes a new drag continue from the current zoom instead
                // of jumping back.
                _startZoom = _nav.Camera.ZoomFactor;
            }
        }

        public override void OnMouseMove(MouseEventArgs e)
        {
            if (_isTrackingMouse)
            {
                System.Windows.Point curMousePos = _nav.PixelTransform.GetMousePixelPosition(e);
                // Multiplies the saved factor by 1.01 per pixel of vertical offset from the
                // anchor: 100 pixels down gives about 2.70 times, and 100 up about 0.37 times. The
                // zoom stays centred on the anchor, not the current pointer.
                _nav.Engine.Camera.ZoomAt((float)(_startZoom * Math.Pow(1.01, curMousePos.Y - _anchorPos.Y)),
                                          (float)_anchorPos.X,
                                          (float)_anchorPos.Y, false);
                e.Handled = true;
            }
            else
                base.OnMouseMove(e);
        }

        protected override void EndTracking(bool apply)
        {
            // The correction runs only for an applied drag, not a cancelled one.
            if (_isTrackingMouse && apply)
                _nav.Engine.Camera.CorrectPivotZ();
            base.EndTracking(apply);
        }
    }
}
