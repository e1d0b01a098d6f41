/*
 * Represents a single logical point drawn by a PointRenderer and hit-tested within a 5-pixel
 * screen radius. X and Y are plain fields, protected for subclasses, while PointSize raises a
 * change notification.
 */
using System;

using Jalvador.MathLib;
using Jalvador.ProfilesLib.Logic;

namespace Jalvador.ProfilesLib.Views
{
    /// <summary>
    /// a single point
    /// </summary>
    public class CanvasObjectPoint : CanvasObjectBase
    {
        #region data
        private PointRenderer _renderer;
        protected double _x;
        protected double _y;
        /// <summary>
        /// Default diameter used by the renderer; the highlight is drawn at twice this size.
        /// </summary>
        private double _pointSize = 0.5d;
        #endregion

        public CanvasObjectPoint(double x, double y, ICoordTransform transform, IViewSettings viewSettings)
            : base(transform, viewSettings)
        {
            this._x = x;
            this._y = y;
            this._renderer = new PointRenderer(this);
        }

        public double X
        {
            get { return this._x; }
            set { this._x = value; }
        }

        public double Y
        {
            get { return this._y; }
            set { this._y = value; }
        }

        public double PointSize
        {
            get { return this._pointSize; }
            set
            {
                if (this._pointSize != value)
                {
                    this._pointSize = value;
                    this.NotifyPropertyChanged("PointSize");
                }
            }
        }

        public override ICanvasObjectRenderer Renderer { get { return this._renderer; } }

        public override ICanvasObject HitTest(ICoordTransform localToScreenTransform, double screenX, double screenY, out double hitX, out double hitY)
        {
            hitX = hitY = 0.0d;
            if (!IsVisible || !IsHitTestVisible)
                return null;

            // transform the position
            double x = X;
            double y = Y;
            localToScreenTransform.Convert(ref x, ref y);

            // Squared distance avoids a square root; comparing against 25 equals a 5-pixel radius,
            // so an offset of (3, 3) gives 18 and hits, while (3, 4) gives 25 and misses.
            double distanceSqr = GeomIntersections.PointToPointDistanceSqr(x, y, screenX, screenY);
            // Hit coordinates are the point's logical position, not the mouse position.
            hitX = X;
            hitY = Y;

            // hit if within 5 pixels
            if (Math.Abs(distanceSqr) < 25.0d)
                return this;

            return null;
        }
    }
}
