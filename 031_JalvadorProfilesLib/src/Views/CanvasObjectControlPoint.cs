namespace Jalvador.ProfilesLib.Views
{
    using System;
    using Logic;
    using Jalvador.ProfilesLib.Models;

    /// <summary>
    /// Represents a <see cref="CanvasObjectPoint"/> that is linked with a <see cref="ProfileControlPoint"/>.
    /// </summary>
    internal class CanvasObjectControlPoint : CanvasObjectPoint
    {
        #region Fields

        /// <summary>
        /// Gets or sets the unmodified profile <see cref="ControlPoint"/> to which a <see cref="CanvasObjectControlPoint"/> is linked.
        /// </summary>
        private ProfileControlPoint _controlPoint;

        /// <summary>
        /// The ViewModel in which the value changes will be reflected.
        /// </summary>
        private PointViewModel _sourceElement;

        /// <summary>
        /// Gets or sets whether or not the x value is locked.
        /// </summary>
        private bool _lockX;

        /// <summary>
        /// Gets or sets whether or not the y value is locked.
        /// </summary>
        private bool _lockY;

        /// <summary>
        /// Caches a reference to the profileview for RaisePropertyChangedEvents.
        /// </summary>
        private IProfileView _view;

        #endregion

        #region c'tors

        /// <summary>
        /// Creates a new instance of a <see cref="CanvasObjectControlPoint"/>.
        /// </summary>
        /// <param name="x">The x value.</param>
        /// <param name="y">The y value.</param>
        /// <param name="controlPoint">The profile control point</param>
        /// <param name="sourceElement">The information about the visual part of the control point.</param>
        /// <param name="lockX">True, if the x value shall be locked, false otherwise.</param>
        /// <param name="lockY">True, if the y value shall be locked, false otherwise.</param>
        /// <param name="view">The profile view.</param>
        /// <param name="transform">The coordinate transform to use for this control point.</param>
        public CanvasObjectControlPoint(double x, double y, ProfileControlPoint controlPoint, PointViewModel sourceElement, bool lockX, bool lockY, IProfileView view, ICoordTransform transform)
            :base(x, y, transform)
        {
            // The point size is in pixels; 6 draws a small square handle.
            this.PointSize = 6;
            if (controlPoint != null)
            {
                this.IsSelected = controlPoint.IsSelected;
                // The handle subscribes to its profile point, so Dispose must unsubscribe it or
                // the point keeps the handle alive.
                controlPoint.PropertyChanged += OnControlPointPropertyChanged;
            }
            _controlPoint = controlPoint;
            _sourceElement = sourceElement;
            _lockX = lockX;
            _lockY = lockY;
            _view = view;
        }

        #endregion

        #region private help functions

        /// <summary>
        /// Handles when one of the properties of the <see cref="ProfileControlPoint"/> changes.
        /// </summary>
        /// <param name="sender">The callee.</param>
        /// <param name="e">The change properties.</param>
        private void OnControlPointPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSelected")
            {
                // Only real changes are copied, so the IsSelected setter, which writes back to the
                // point, does not loop.
                if (IsSelected != _controlPoint.IsSelected)
                {
                    IsSelected = _controlPoint.IsSelected;
                    // Only position handles trigger a redraw.
                    if (SourceElement.PropertyName == "Position")
                    {
                        // we need to update the LAP handles
                        if (_view != null)
                            _view.Invalidate();
                    }
                }
            }
            else if (e.PropertyName == "IsXLocked")
            {
                _lockX = _controlPoint.IsXLocked;
            }
            else if (e.PropertyName == "IsYLocked")
            {
                _lockY = _controlPoint.IsYLocked;
            }
        }

        #endregion

        #region overrides

        public override void Dispose()
        {
            if (_controlPoint != null)
            {
                _controlPoint.PropertyChanged -= OnControlPointPropertyChanged;
                _controlPoint = null;
            }
            base.Dispose();
        }

        #endregion

        /// <summary>
        /// Converts the given pixel position and updates the source element..
        /// </summary>
        /// <param name="x">x-position.</param>
        /// <param name="y">y-position.</param>
        public void MoveTo(double x, double y)
        {
            // Locked axes keep their old pixel coordinate.
            if (_lockX == false)
            {
                _x = x;
            }
            if (_lockY == false)
            {
                _y = y;
            }

            if (_controlPoint != null)
            {
                Transform.ConvertBack(ref x, ref y);


                if (_lockX == false)
                {
                    _controlPoint.X = x;
                }
                if (_lockY == false)
                {
                    _sourceElement.SetValue(_controlPoint, y);
                }

                // update pixel positions
                x = _controlPoint.X;
                y = _sourceElement.GetValue(_controlPoint);

                Transform.Convert(ref x, ref y);
                this._x = x;
                this._y = y;
            }
        }

        public override bool IsSelected
        {
            get
            {
                return base.IsSelected;
            }
            set
            {
                base.IsSelected = value;
                if (_controlPoint != null)
                {
                    // The selection is pushed to the profile point; the change handler stops the
                    // echo from bouncing back.
                    _controlPoint.IsSelected = value;
                }
            }
        }

        /// <summary>
        /// Gets the associated <see cref="ProfileControlPoint"/>.
        /// </summary>
        public ProfileControlPoint ControlPoint
        {
            get
            {
                return _controlPoint;
            }
        }

        /// <summary>
        /// Gets whether or not the x value is locked.
        /// </summary>
        public bool IsXLocked
        {
            get
            {
                return _lockX;
            }
        }

        /// <summary>
        /// Gets whether or not the y value is locked.
        /// </summary>
        public bool IsYLocked
        {
            get
            {
                return _lockY;
            }
        }

        /// <summary>
        /// Gets the view model in which the value changes are reflected.
        /// </summary>
        public PointViewModel SourceElement
        {
            get
            {
                return _sourceElement;
            }
        }
    }
}
