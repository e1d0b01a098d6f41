using System.Windows;
using System.Windows.Input;

using Jalvador.ProfilesLib.Logic;

using Jalvador.SharedLibrary;
using System.Drawing;

namespace Jalvador.ProfilesLib.Views
{
    /// <summary>
    /// A default view mode for a simple Curves view
    /// </summary>
    public class ViewMode_Base<TView> : ViewModeBase<CurveViewNavigator<TView>> where TView : ICurvesView
    {
        /// <summary>
        /// Cached from the navigator at construction, so a later change to nav.View is not seen
        /// here.
        /// </summary>
        protected TView _view;

        #region constructors

        /// <summary>
        /// protected constructor
        /// </summary>
        /// <param name="nav">the navigator of the desired view control</param>
        /// <param name="cursorKey">the resource key of the desired cursor</param>
        protected ViewMode_Base(CurveViewNavigator<TView> nav, ComponentResourceKey cursorKey, MouseButton defaultTrackBtn, bool autoEnd)
            : base(nav, cursorKey, defaultTrackBtn)
        {
            this._view = nav.View;
            AutoEnd = autoEnd;
        }

        /// <summary>
        /// protected constructor
        /// </summary>
        /// <param name="nav">the navigator of the desired view control</param>
        /// <param name="cursor">the desired cursor</param>
        /// <param name="defaultTrackBtn">the button to track the view on mouse down</param>
        protected ViewMode_Base(CurveViewNavigator<TView> nav, Cursor cursor, MouseButton defaultTrackBtn, bool autoEnd)
            : base(nav, cursor, defaultTrackBtn)
        {
            this._view = nav.View;
            AutoEnd = autoEnd;
        }

        #endregion

        public virtual bool IsTrackingMouse { get { return this._isTrackingMouse; } }

        #region ViewModeBase

        /// <summary>
        /// A cancel ends tracking without applying it; a normal end applies it.
        /// </summary>
        public override void End(bool cancel)
        {
            // end tracking appropriately
            if (IsTrackingMouse)
                EndTracking(!cancel);

            // base
            base.End(cancel);

        }

        /// <summary>
        /// Wheel up zooms by -0.1 and wheel down by +0.1, centred on the mouse position. This works
        /// even when no drag is being tracked, and the event is always marked handled.
        /// </summary>
        public override void OnMouseWheel(MouseWheelEventArgs e)
        {
            // zoom in/out
            if (e.Delta > 0)     
                _view.Root.Viewport.Zoom(-0.1d, _nav.PixelTransform.GetMousePixelPosition(e));          
            else            
                _view.Root.Viewport.Zoom(0.1d, _nav.PixelTransform.GetMousePixelPosition(e));
            // update view
            _view.Invalidate(false);
            e.Handled = true;
        }

        /// <summary>
        /// sets the mouse cursor
        /// </summary>
        public override void UpdateMouseCursor()
        {
            _nav.UpdateMouseCursor(_cursor, _oldCursor);
        }

        /// <summary>
        /// Escape first cancels only the drag in progress. A second Escape, with no drag active,
        /// ends the whole mode as cancelled.
        /// </summary>
        public override void OnKeyUp(KeyEventArgs e)
        {
            if (IsCancelKey(e))
            {
                // end
                if (IsTrackingMouse)
                    EndTracking(false);
                else
                    End(true);

                // Marking the key handled stops the Escape from reaching outer handlers that would
                // cancel something else.
                e.Handled = true;       // ensure any pressed escape keys won't propogate the cancel application logic
            }
            else
                // base implementation
                base.OnKeyUp(e);
        }


        /// <summary>
        /// Key.Cancel and Key.Escape are both treated as cancel.
        /// </summary>
        protected bool IsCancelKey(KeyEventArgs e)
        {
            return (e.Key == Key.Cancel || e.Key == Key.Escape);
        }
        #endregion

        #region public methods

        /// <summary>
        /// Draws nothing by default; modes with overlays override this.
        /// </summary>
        virtual public void Render(ICoordTransform transform, Graphics g)
        {
        }


        #endregion
    }//end class
}//end namespace
