/*
 * Draws one ScopeCurve on the canvas and owns the interactive children attached to it: two cursor
 * objects and a cursor label, all sharing the curve's transform. ScopeCurve.BuildPolyline creates
 * or rebinds the object, drawing is delegated to ScopeCurveCanvasObjectRenderer, and the colour
 * comes from the curve's colour key. HitTest finds the curve point nearest the mouse and keeps it
 * in LastHitX and LastHitY, which the renderer reads to draw a highlight.
 */
using System;
using System.Drawing.Drawing2D;
using Jalvador.MathLib;
using Jalvador.ProfilesLib.Logic;
using Jalvador.ProfilesLib.Views;

namespace Jalvador.DrivesLib.Views.Scope
{
    internal class ScopeCurveCanvasObject : CanvasObjectBase
    {
        #region Private Fields
        private ScopeCurve _curve;
        private ICanvasObjectRenderer _renderer;
        private IViewport _viewport;
        private ScopeCursorCanvasObject _cursor1;
        private ScopeCursorCanvasObject _cursor2;
        private ICanvasObject _root;
        private double? _hitX;
        private double? _hitY;
        #endregion

        #region Constructors
        /// <summary>
        /// The base takes the curve's CoordTransform, and the cursor and label children get this
        /// object's Transform, so all of them map through the same coordinates. ApplyColorScheme
        /// runs last, after the children exist, so they receive the scheme too.
        /// </summary>
        public ScopeCurveCanvasObject(ScopeCurve curve, IViewSettings viewSettings, ICanvasObject root, IViewport viewport)
            : base(curve.CoordTransform, viewSettings)
        {
            this._root = root;
            this.ID = curve.Id;
            _renderer = new ScopeCurveCanvasObjectRenderer(this);
            _curve = curve;
            _viewport = viewport;

            _cursor1 = new ScopeCursorCanvasObject(this, true, Transform, viewSettings);
            _cursor2 = new ScopeCursorCanvasObject(this, false, Transform, viewSettings);
            this.AddChild(_cursor1);
            this.AddChild(_cursor2);

            this.AddChild(new ScopeCursorLabelCanvasObject(this, Transform, viewSettings));

            ApplyColorScheme();
        }
        #endregion

        #region Curve Properties
        public ICanvasObject Root
        {
            get { return _root; }
        }

        public override ICanvasObjectRenderer Renderer
        {
            get { return _renderer; }
        }
        #endregion

        #region Internal Properties
        public IViewport Viewport
        {
            get { return _viewport; }
        }
        #endregion

        #region Internal Methods
        /// <summary>
        /// Base colours are applied first, then the foreground is overridden with the curve's
        /// channel colour, then each child is refreshed.
        /// </summary>
        public override void ApplyColorScheme()
        {
            base.ApplyColorScheme();

            if (this._curve != null && !String.IsNullOrEmpty(_curve.DisplayColorName))
                ForegroundColor = ViewSettings.GetColor(_curve.DisplayColorName);

            foreach (ICanvasObject child in Children)
                child.ApplyColorScheme();
        }

        public ScopeCurve Curve
        {
            get { return _curve; }
            set { if (_curve != value) _curve = value; }
        }

        /// <summary>
        /// Setting changes only the base flag. Reading also requires a bound curve that is itself
        /// visible, so a hidden or unconfigured channel hides the whole object and its rendering.
        /// </summary>
        public override bool IsVisible
        {
            get
            {
                return base.IsVisible && _curve != null && _curve.IsVisible;
            }
            set
            {
                base.IsVisible = value;
            }
        }
        #endregion

        #region IDisposable Implementation
        public override void Dispose()
        {
            base.Dispose();
        }
        #endregion

        #region ICanvasObject Implementation
        public double? LastHitX { get { return _hitX; } }
        public double? LastHitY { get { return _hitY; } }
        /// <summary>
        /// Tests every curve point against the screen position. On a hit, the nearest point's
        /// logical coordinates are returned and cached for the renderer. On a miss, the cache is
        /// cleared and the base search handles the children, such as the cursors.
        /// </summary>
        public override ICanvasObject HitTest(ICoordTransform localToScreenTransform, double screenX, double screenY, out double hitX, out double hitY)
        {
            HitTester tester = new HitTester(localToScreenTransform, this.Transform, screenX, screenY);
            _curve.EnumPoints(tester.HitTestPoint, false);
            if (tester.hit)
            {
                hitX = tester.hitX;
                hitY = tester.hitY;
                _hitX = hitX;
                _hitY = hitY;
                return this;
            }

            _hitX = null;
            _hitY = null;
            return base.HitTest(localToScreenTransform, screenX, screenY, out hitX, out hitY);
        }

        class HitTester
        {
            ICoordTransform _logicalToNormalizedTransform;
            ICoordTransform _localToScreenTransform;
            double _screenX;
            double _screenY;
            public bool hit;
            public double hitX;
            public double hitY;
            double _bestHitDistance;

            public HitTester(ICoordTransform localToScreenTransform, ICoordTransform logicalToNormalizedTransform, double screenX, double screenY)
            {
                this._localToScreenTransform = localToScreenTransform;
                this._logicalToNormalizedTransform = logicalToNormalizedTransform;
                this._screenX = screenX;
                this._screenY = screenY;
                this._bestHitDistance = double.MaxValue;
                this.hit = false;
            }

            /// <summary>
            /// Maps a logical point through the curve transform and then to screen space, the same
            /// order the renderer uses, and compares squared screen distance. The limit 25 is a 5
            /// pixel radius: a point 3,3 away (18) hits, one 3,4 away (25) does not. Only a
            /// strictly nearer point replaces the best so far, so on ties the earliest point wins.
            /// </summary>
            public bool HitTestPoint(double _x, double _y, bool controlPoint)
            {
                // Get point in normalized coord space
                //
                double npx = _x;
                double npy = _y;

                _logicalToNormalizedTransform.Convert(ref npx, ref npy);
                _localToScreenTransform.Convert(ref npx, ref npy);

                // Calculate the 'distance' to this point
                //
                double distance = GeomIntersections.PointToPointDistanceSqr(npx, npy, _screenX, _screenY);
                if (Math.Abs(distance) < 25 /* just outside selection tolerances */)
                {
                    if (distance < _bestHitDistance)
                    {
                        _bestHitDistance = distance;
                        hitX = _x;
                        hitY = _y;
                        hit = true;
                    }
                }

                // Continue enumerating
                //
                return true;
            }
        }
        #endregion
    }
}
