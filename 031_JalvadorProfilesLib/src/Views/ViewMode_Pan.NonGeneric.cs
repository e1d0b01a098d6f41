/*
 * Mode that pans the view by dragging. Starting to track sets _isPanning; while it is set, each
 * mouse move shifts the viewport by the offset from the last mouse position and then stores the
 * new position. Ending the tracking, or ending the mode, clears the flag and redraws the view.
 */
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;
using System.Windows.Input;
using Point = System.Windows.Point;

namespace Jalvador.ProfilesLib.Views
{
    internal class ViewMode_Pan : ViewMode_Base
    {
        protected bool _isPanning;

        /// <summary>
        /// The private constructor clears both hints first; this one then sets the left-button pan
        /// hint, while the autoEnd overload leaves both hints null.
        /// </summary>
        public ViewMode_Pan(CamGenViewNavigator nav, MouseButton defaultTrackBtn)
            : this(nav, ViewCursors.Pan, defaultTrackBtn, false)
        {
            LMBHint = Localizable.StrPanView;
            RMBHint = null;
        }

        private ViewMode_Pan(CamGenViewNavigator nav, Cursor cursor, MouseButton defaultTrackBtn, bool autoEnd)
            : base(nav, cursor, defaultTrackBtn, autoEnd)
        {
            RMBHint = null;
            LMBHint = null;
        }

        public ViewMode_Pan(CamGenViewNavigator nav, MouseButton defaultTrackBtn, bool autoEnd)
            : this(nav, ViewCursors.Pan, defaultTrackBtn, autoEnd)
        {
            RMBHint = null;
            LMBHint = null;
        }

        public override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            // Moves made while not panning go to the base handler.
            if (Pan(_nav.PixelTransform.GetMousePixelPosition(e)))
                e.Handled = true;
            else
                base.OnMouseMove(e);
        }

        protected override bool StartTracking()
        {
            // Panning starts only when the base accepts the start of tracking.
            if (base.StartTracking())
            {
                BeginPanning();
                return true;
            }
            return false;
        }

        protected override void EndTracking(bool apply)
        {
            EndPanning();
            base.EndTracking(apply);
        }

        protected void BeginPanning()
        {
            _isPanning = true;
        }

        /// <summary>
        /// Returns true and redraws only when a pan was in progress, so repeated calls are
        /// harmless.
        /// </summary>
        protected bool EndPanning()
        {
            if (_isPanning)
            {
                _isPanning = false;
                _view.Invalidate();
                return true;
            }
            return false;
        }

        /// <summary>
        /// The viewport is shifted by last minus current position, e.g. last (100,50) and current
        /// (110,45) give Pan(-10, 5). Updating _lastMousePos after each step makes every call apply
        /// only the offset since the previous move.
        /// </summary>
        protected bool Pan(Point point)
        {
            if (_isPanning)
            {
                _view.Root.Viewport.Pan(_lastMousePos.X - point.X, _lastMousePos.Y - point.Y);
                _lastMousePos = point;
                _view.Invalidate();
                return true;
            }
            return false;
        }

        public override void End(bool cancel)
        {
            if (_isPanning)
                EndPanning();
            base.End(cancel);
        }
    }
}
