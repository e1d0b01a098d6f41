/*
 * Shared base for the profile view's interaction modes. It binds each mode to the navigator's
 * view, makes the mouse wheel zoom about the cursor, and closes any active mouse tracking before
 * the mode itself ends. Escape or Cancel first aborts a running drag and keeps the mode; a press
 * while nothing is being tracked ends the mode as cancelled.
 */
using Jalvador.SharedLibrary;
using Jalvador.ProfilesLib.Logic;
using System.Windows.Input;
using Point = System.Windows.Point;

namespace Jalvador.ProfilesLib.Views
{
    internal class ViewMode_Base : ViewModeBase<CamGenViewNavigator>
    {
        protected IProfileView _view;
        
        /// <summary>
        /// Captures nav.View once, so the mode stays bound to the view the navigator held when the
        /// mode was created; the string and Cursor overloads differ only in how the cursor is
        /// given.
        /// </summary>
        protected ViewMode_Base(CamGenViewNavigator nav, string cursorName, MouseButton defaultTrackBtn, bool autoEnd)
            : base(nav, cursorName, defaultTrackBtn)
        {
            _view = nav.View;
            AutoEnd = autoEnd;
        }

        protected ViewMode_Base(CamGenViewNavigator nav, Cursor cursor, MouseButton defaultTrackBtn, bool autoEnd)
            : base(nav, cursor, defaultTrackBtn)
        {
            _view = nav.View;
            AutoEnd = autoEnd;
        }

        public virtual bool IsTrackingMouse
        {
            get { return _isTrackingMouse; }
        }

        /// <summary>
        /// Tracking is closed before the base end runs, with its result applied only when the mode
        /// is not cancelled, so a pending drag is committed or discarded first.
        /// </summary>
        public override void End(bool cancel)
        {

            if (IsTrackingMouse)
                EndTracking(!cancel);

            base.End(cancel);

        }

        public override void OnMouseWheel(MouseWheelEventArgs e)
        {
            // A positive Delta zooms by -0.1 and any other delta, zero included, by +0.1, both
            // about the mouse pixel position.
            if (e.Delta > 0)
                _view.Root.Viewport.Zoom(-0.1, _nav.PixelTransform.GetMousePixelPosition(e));
            else
                _view.Root.Viewport.Zoom(0.1, _nav.PixelTransform.GetMousePixelPosition(e));

            _view.Invalidate();
            e.Handled = true;
        }

        /// <summary>
        /// Empty hook for overlays drawn over the view; ViewMode_ZoomRect draws its selection
        /// rectangle here.
        /// </summary>
        public virtual void Render(ICoordTransform transform, System.Drawing.Graphics g)
        {

        }

        public override void UpdateMouseCursor()
        {
            _nav.UpdateMouseCursor(_cursor, _oldCursor);
        }

        public override void OnKeyUp(KeyEventArgs e)
        {
            if (IsCancelKey(e))
            {
                // While tracking, the key aborts only the current tracking without applying it and
                // the mode stays active.
                if (IsTrackingMouse)
                    EndTracking(false);
                else
                    End(true);
                e.Handled = true;
            }
            else
                base.OnKeyUp(e);
        }

        protected bool IsCancelKey(KeyEventArgs e)
        {
            return e.Key == Key.Cancel || e.Key == Key.Escape;
        }
    }
}
