using System.Windows;
using System.Windows.Input;

using Jalvador.ProfilesLib.Logic;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.ProfilesLib.Views
{
    /// <summary>
    /// object that allows zooming on mouse down and dragging (no rectangular selection)
    /// </summary>
    public class ViewMode_Zoom<TView> : ViewMode_Base<TView> where TView : ICurvesView
    {
        #region data

        /// <summary>
        /// if true, the zoom is being tracked with the mouse
        /// </summary>
        protected bool _isZooming = false;

        #endregion 

        /// <summary>
        /// public constructor
        /// </summary>
        /// <param name="nav">the navigator of the intended target view</param>
        /// <param name="defaultTrackButton">button to track zooming</param>
        public ViewMode_Zoom(CurveViewNavigator<TView> nav, MouseButton defaultTrackButton, bool autoEnd)
            : this(nav, ViewCursors.Zoom, defaultTrackButton,autoEnd)
        {
            // setup the mouse hints
            LMBHint = Localizable.StrZoomView;
            // Only the left button gets a hint; the right button shows none in this mode.
            RMBHint = null;
        }

        /// <summary>
        /// a zoom mode with (potentially) custom cursor
        /// </summary>
        /// <param name="nav">the navigator of the intended target view</param>
        /// <param name="defaultTrackButton">button to track zooming</param>
        protected ViewMode_Zoom(CurveViewNavigator<TView> nav, Cursor cursor, MouseButton defaultTrackButton, bool autoEnd)
            : base(nav, cursor, defaultTrackButton,autoEnd)
        {
            // setup the mouse hints
            LMBHint = null;
            // Subclasses with their own cursor start with no hints and set their own after this
            // constructor runs.
            RMBHint = null;
        }

        #region ViewModeBase implementation

        /// <summary>
        /// called whenever the mouse moves (while this mode is active)
        /// </summary>
        /// <param name="e">mouse event argument</param>
        override public void OnMouseMove(MouseEventArgs e)
        {
            // zoom the view
            if (this.Zoom(_nav.PixelTransform.GetMousePixelPosition(e)))
            {
                // handled!
                e.Handled = true;
            }
            else
                base.OnMouseMove(e);
        }

        /// <summary>
        /// Stops any zoom still being tracked before the base ends the mode, so the view is redrawn
        /// without the drag state.
        /// </summary>
        override public void End(bool cancel)
        {
            // end zooming
            if (_isZooming)
                this.EndZooming();

            // base implementation
            base.End(cancel);
        }

        #endregion

        #region ViewModeBase_Track implementation

        /// <summary>
        /// Zooming is switched on only when the base accepts the start of tracking; a refused start
        /// leaves the mode idle.
        /// </summary>
        protected override bool StartTracking()
        {
            if (base.StartTracking())
            {
                this.BeginZooming();
                return true;

            }
            else
                return false;
        }

        /// <summary>
        /// The zoom is always stopped before the base finishes tracking, whether or not the result
        /// is applied.
        /// </summary>
        override protected void EndTracking(bool apply)
        {
            // end zoom
            this.EndZooming();

            // base
            base.EndTracking(apply);
        }

        #endregion 
        /// <summary>
        /// called to start zooming
        /// </summary>
        protected void BeginZooming()
        {
            // start zooming
            this._isZooming = true;
        }

        /// <summary>
        /// called to end zooming
        /// </summary>
        /// <returns>true iff zooming was ended</returns>
        protected bool EndZooming()
        {
            // exit out of function, if not zooming
            if (!this._isZooming)
                return false;
          

            // end zooming
            this._isZooming = false;

            // invalidate view
            _view.Invalidate(false);

            // Returns false when no zoom was active, so callers can tell a real end from a
            // repeated one.
            return true;
        }

        /// <summary>
        /// perform that logic of getting the amount to zoom and applying it
        /// </summary>
        /// <returns>true iff handled</returns>
        protected bool Zoom(Point newPoint)
        {
            // Moves that arrive without an active zoom return false, so the base mode still gets
            // to handle them.
            if (!this._isZooming)
                return false;

            // calculate zoom amount
            double amt = (this._lastMousePos.Y > newPoint.Y ? 1.0 : -1.0);

            // set the last mouse position
            this._lastMousePos = newPoint;

            // tell the data range to zoom
            _view.Root.Viewport.Zoom(amt * 0.05d, _anchorPos);

            // invalidate view
            _view.Invalidate(false);
            // Each move zooms by a fixed step of 0.05 about the anchor point, whatever the
            // distance moved. Moving up gives +0.05 and moving down gives -0.05, so a drag of 3
            // moves upward applies three +0.05 steps.
            return true;
        }
    }
}
