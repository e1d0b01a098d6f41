using System.Windows;
using System.Windows.Input;

using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.ProfilesLib.Views
{
    /// <summary>
    /// object that allows panning on mouse down and dragging
    /// </summary>
    public class ViewMode_Pan<TView> : ViewMode_Base<TView> where TView : ICurvesView
    {
        #region data

        /// <summary>
        /// whether the view is panning in this view mode
        /// </summary>
        protected bool _isPanning = false;
        #endregion 

        #region constructors

        /// <summary>
        /// public ctor
        /// </summary>
        /// <param name="nav">the navigator of the intended view</param>
        /// <param name="defaultTrackBtn">the default button to track the mouse</param>
        public ViewMode_Pan(CurveViewNavigator<TView> nav, MouseButton defaultTrackBtn)
            : this(nav, ViewCursors.Pan, defaultTrackBtn, false)
        {
            // setup the mouse hints
            LMBHint = Localizable.StrPanView;
            // Only the left button gets a hint; the right button shows none in this mode.
            RMBHint = null;
        }

        /// <summary>
        /// a panning mode with (potentially) custom cursor
        /// </summary>
        /// <param name="nav">the navigator of the intended view</param>
        /// <param name="defaultTrackBtn">the button to singal the drag</param>
        /// <param name="cursor">the cursor</param>
        /// <param name="autoEnd">indicates to parent if ended automatically in button-up, or keyboard</param>
        private ViewMode_Pan(CurveViewNavigator<TView> nav, Cursor cursor, MouseButton defaultTrackBtn, bool autoEnd)
            : base(nav, cursor, defaultTrackBtn, autoEnd)
        {
            // setup the mouse hints
            this.LMBHint = this.RMBHint = null;
        }

        /// <summary>
        /// a pan mode with autoend setting
        /// </summary>
        /// <param name="nav">the navigator of the desired view</param>
        /// <param name="defaultTrackBtn">left or right mouse button</param>
        /// <param name="autoEnd">true to have invoking parent stop calling base</param>
        public ViewMode_Pan(CurveViewNavigator<TView> nav, MouseButton defaultTrackBtn, bool autoEnd)
            : this(nav, ViewCursors.Pan, defaultTrackBtn, autoEnd)
        {
            // setup the mouse hints
            this.LMBHint = this.RMBHint = null;
        }


        #endregion 


 


        #region ViewModeBase_View implementation

        /// <summary>
        /// called whenever the mouse moves (with this current mode)
        /// </summary>
        /// <param name="e">mouse event arguments</param>
        override public void OnMouseMove(MouseEventArgs e)
        {
            // if the mouse can track
            if (this.Pan(_nav.PixelTransform.GetMousePixelPosition(e)))
            {
                // event handled
                e.Handled = true;
            }
            else
                // base
                base.OnMouseMove(e);
        }
        #endregion 

        #region ViewModeBase_Track implementation

        /// <summary>
        /// Panning is switched on only when the base accepts the start of tracking.
        /// </summary>
        protected override bool StartTracking()
        {
            if (base.StartTracking())
            {
                this.BeginPanning();
                return true;

            }
            else
                return false;
        }

        /// <summary>
        /// Panning is always stopped before the base finishes tracking, whether or not the result
        /// is applied.
        /// </summary>
        override protected void EndTracking(bool apply)
        {
            // end panning
            this.EndPanning();

            // base
            base.EndTracking(apply);
        }

        #endregion 

        #region private methods

        /// <summary>
        /// called to start panning
        /// </summary>
        protected void BeginPanning()
        {
            // start panning
            this._isPanning = true;
        }

        /// <summary>
        /// called to end panning
        /// </summary>
        /// <returns>true iff panning was being tracked, and end was issued</returns>
        protected bool EndPanning()
        {
            // exit out of function, if not panning
            if (!this._isPanning)
                return false;

            // cancel panning
            this._isPanning = false;

            // invalidate view
            _view.Invalidate(false);

            // Returns false when no pan was active, so ending twice has no effect.
            return true;
        }

        /// <summary>
        /// handles the logic for when the mouse moved
        /// </summary>
        /// <param name="point">the latest movement point</param>
        /// <returns>true iff handled</returns>
        protected bool Pan(Point point)
        {
            // Moves that arrive without an active pan return false, so the base mode still gets to
            // handle them.
            if (!this._isPanning)
                return false;

            // update viewport
            _view.Root.Viewport.Pan(this._lastMousePos.X - point.X, this._lastMousePos.Y - point.Y);

            // cache last position
            this._lastMousePos = point;

            // invalidate view
            _view.Invalidate(false);

            // The viewport moves by the pixel difference from the last position, opposite to the
            // mouse motion. Going from (100,50) to (110,40) calls Pan(-10, 10). The last position
            // is updated after each move so the deltas never add up twice.
            return true;
        }

        /// <summary>
        /// Stops any pan still being tracked before the base ends the mode.
        /// </summary>
        override public void End(bool cancel)
        {
            // end panning
            if (this._isPanning)
                this.EndPanning();

            // base implementation
            base.End(cancel);

        }

        #endregion 
    }//end class
}
