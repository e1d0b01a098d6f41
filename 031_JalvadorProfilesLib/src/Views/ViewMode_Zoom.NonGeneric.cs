/*
 * Mode that zooms the view by dragging. Starting to track sets _isZooming; each later mouse move
 * zooms by a fixed step about _anchorPos, the direction taken from whether the mouse moved up or
 * down. Ending the tracking or the mode clears the flag and redraws. ViewMode_ZoomRect derives
 * from it and reuses the flag and the begin and end steps.
 */
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;
using System.Windows.Input;
using Point = System.Windows.Point;

namespace Jalvador.ProfilesLib.Views
{
    internal class ViewMode_Zoom : ViewMode_Base
    {
        protected bool _isZooming;

        public ViewMode_Zoom(CamGenViewNavigator nav, MouseButton defaultTrackButton,bool autoEnd):
            this(nav, ViewCursors.Zoom, defaultTrackButton, autoEnd)
        {
            LMBHint = Localizable.StrZoomView;
            RMBHint = null;
        }

        /// <summary>
        /// Protected so that ViewMode_ZoomRect can supply its own cursor; both hints start cleared.
        /// </summary>
        protected ViewMode_Zoom(CamGenViewNavigator nav, Cursor cursor, MouseButton defaultTrackButton, bool autoEnd): 
            base(nav, cursor, defaultTrackButton, autoEnd)
        {
            LMBHint = null;
            RMBHint = null;
        }


        public override void OnMouseMove(MouseEventArgs e)
        {
            // Moves made while not zooming go to the base handler.
            if (Zoom(_nav.PixelTransform.GetMousePixelPosition(e)))
                e.Handled=true;
            else
                base.OnMouseMove(e);
        }

        public override void End(bool cancel)
        {
            if (_isZooming)
                EndZooming();
           
            base.End(cancel);
        }


        protected override bool StartTracking()
        {
            if (base.StartTracking())
            {
                BeginZooming();
                return true;
            }
            return false;
        }

        protected override void EndTracking(bool apply)
        {
            EndZooming();
            base.EndTracking(apply);
        }

        protected void BeginZooming()
        {
            _isZooming = true;
        }

        /// <summary>
        /// Returns true and redraws only when a zoom was in progress, so calling it twice is
        /// harmless.
        /// </summary>
        protected bool EndZooming()
        {
            if (_isZooming)
            {
                _isZooming = false;
                _view.Invalidate();
                return true;
            }
            return false;
        }

        protected bool Zoom(Point newPoint)
        {
            if (_isZooming)
            {
                // Only the direction counts, not the distance: a smaller Y than before gives
                // +0.05, and a larger or equal Y gives -0.05, e.g. last Y 120 and new Y 118 give
                // Zoom(0.05, _anchorPos).
                double deltaY = _lastMousePos.Y > newPoint.Y ? 1.0 : -1.0;
                _lastMousePos = newPoint;

                _view.Root.Viewport.Zoom(deltaY*.05, _anchorPos);
                _view.Invalidate();
                return true;
            }
            return false;
        }

    }
}
