/*
 * Maps between a logical coordinate space and a pixel clip rectangle, with an optionally flipped Y
 * axis. The visible part of the logical space, the zoom window, is stored as fractions of the
 * logical extents. CalculateScales turns those fractions into absolute logical bounds and
 * pixels-per-unit scales, and must run after any change to extents, canvas or fractions, which the
 * mutators do. Zoom and pan requests are first turned into an absolute window and then accepted,
 * or silently ignored, by ApplyLimitedZoom's limits. Only the fractions are written to and read
 * from XML, so a restored zoom is relative to whatever extents are current.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using Jalvador.SharedLibrary;

namespace Jalvador.ProfilesLib.Rendering
{
    /// <summary>
    /// Class that represents a coordinate transformation between two coordinate systems.
    /// </summary>
    /// <remarks>
    /// The point values are converted in place, which means that no new point objects will be instantiated while the transformation occurs.
    /// All access to the identity object goes over the static property <see cref="Identity"/>. When this property is first accessed, the identity is lazy-instantiated.
    /// Any further access will return the same object again.
    /// </remarks>
    internal class CoordTransform : ICoordTransform, IXmlSerializable
    {
        /// <summary>
        /// Logical extents, the full range the zoom fractions refer to; by default 0 to 1 on both
        /// axes.
        /// </summary>
        private double _minLogicalX = 0.0;
        private double _minLogicalY = 0.0;
        private double _maxLogicalX = 1.0;
        private double _maxLogicalY = 1.0;

        /// <summary>
        /// Zoom window as fractions of the extents: 0 and 1 show the whole range, and values
        /// outside 0..1 show area beyond it. These are the persisted state.
        /// </summary>
        private double _minZoomXPercentage = 0.0;
        private double _minZoomYPercentage = 0.0;
        private double _maxZoomXPercentage = 1.0;
        private double _maxZoomYPercentage = 1.0;

        /// <summary>
        /// Pixel target rectangle that Convert maps the zoom window onto.
        /// </summary>
        private System.Drawing.Rectangle _clipRect = new System.Drawing.Rectangle(0, 0, 1, 1);
        /// <summary>
        /// Absolute zoom window in logical units, derived from the fractions by
        /// CalculateActialZoomWindow.
        /// </summary>
        private double _minZoomX = 0.0;
        private double _minZoomY = 0.0;
        private double _maxZoomX = 1.0;
        private double _maxZoomY = 1.0;

        /// <summary>
        /// Pixels per logical unit on each axis; zero until CalculateScales first runs.
        /// </summary>
        private double _scaleX = 0.0;
        private double _scaleY = 0.0;

        /// <summary>
        /// When set, Y is mirrored inside the clip rectangle, so the window's minimum Y lands on
        /// the bottom edge and logical Y grows upward on screen.
        /// </summary>
        private bool _isFlipped = false;
        private bool _isReadOnly = false;

        private static CoordTransform _identity = null;

        /// <summary>
        /// XML attribute names for the four zoom fractions: Left and Right hold the X fractions,
        /// Top and Bottom the Y fractions.
        /// </summary>
        private const string s_keyLeft = "Left";
        private const string s_keyTop = "Top";
        private const string s_keyRight = "Right";
        private const string s_keyBottom = "Bottom";

        protected CoordTransform(bool readOnly, bool flipped)
        {
            _isReadOnly = readOnly;
            _isFlipped = flipped;
        }

        /// <summary>
        /// Linear interpolation: factor 0 gives min, 1 gives max, and 0.25 over 0..100 gives 25.
        /// </summary>
        private double CalculateActualValue(double factor, double min, double max)
        {
            return min + ((max - min) * factor);
        }

        /// <summary>
        /// Inverse of CalculateActualValue: 25 over 0..100 gives 0.25.
        /// </summary>
        private double CalculatePercentageValue(double actualValue, double min, double max)
        {
            return ((actualValue - min) / (max - min));
        }

        private void CalculateActialZoomWindow()
        {
            _minZoomX = CalculateActualValue(_minZoomXPercentage, _minLogicalX, _maxLogicalX);
            _minZoomY = CalculateActualValue(_minZoomYPercentage, _minLogicalY, _maxLogicalY);
            _maxZoomX = CalculateActualValue(_maxZoomXPercentage, _minLogicalX, _maxLogicalX);
            _maxZoomY = CalculateActualValue(_maxZoomYPercentage, _minLogicalY, _maxLogicalY);
        }

        /// <summary>
        /// Rejects a window that reaches more than one full extent beyond either side: with X
        /// extents 0..10 the window may span at most -10..20.
        /// </summary>
        private bool IsZoomBiggerThanExtents(double minZoomX, double minZoomY, double maxZoomX, double maxZoomY)
        {
            double difX = _maxLogicalX - _minLogicalX;
            double difY = _maxLogicalY - _minLogicalY;
            if ((minZoomX < (_minLogicalX - difX)) ||
                (minZoomY < (_minLogicalY - difY)) ||
                (maxZoomX > (_maxLogicalX + difX)) ||
                (maxZoomY > (_maxLogicalY + difY)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Rejects a window narrower than 1 percent of the extents on either axis: with extents
        /// 0..10, a width under 0.1 is too small.
        /// </summary>
        private bool IsZoomTooSmall(double minZoomX, double minZoomY, double maxZoomX, double maxZoomY)
        {
            double difX = _maxLogicalX - _minLogicalX;
            double difY = _maxLogicalY - _minLogicalY;
            if ((((maxZoomX - minZoomX) / difX) < 0.01) ||
                (((maxZoomY - minZoomY) / difY) < 0.01))
            {
                return true;
            }
            return false;
        }

        private bool IsZoomInLimits(double minZoomX, double minZoomY, double maxZoomX, double maxZoomY)
        {
            return !IsZoomBiggerThanExtents(minZoomX, minZoomY, maxZoomX, maxZoomY) &&
                !IsZoomTooSmall(minZoomX, minZoomY, maxZoomX, maxZoomY);
        }

        /// <summary>
        /// An accepted window is stored as fractions and the scales are recomputed; a rejected
        /// window changes nothing and raises no error, so a zoom or pan past the limits just stops.
        /// </summary>
        private void ApplyLimitedZoom(double minZoomX, double minZoomY, double maxZoomX, double maxZoomY)
        {
            if (IsZoomInLimits(minZoomX, minZoomY, maxZoomX, maxZoomY))
            {
                _minZoomXPercentage = CalculatePercentageValue(minZoomX, _minLogicalX, _maxLogicalX);
                _minZoomYPercentage = CalculatePercentageValue(minZoomY, _minLogicalY, _maxLogicalY);
                _maxZoomXPercentage = CalculatePercentageValue(maxZoomX, _minLogicalX, _maxLogicalX);
                _maxZoomYPercentage = CalculatePercentageValue(maxZoomY, _minLogicalY, _maxLogicalY);
                CalculateScales();
            }
        }

        /// <summary>
        /// Example: a zoom window of 0..1 on a 300x400 clip gives scales of 300 and 400 pixels per
        /// unit.
        /// </summary>
        private void CalculateScales()
        {
            CalculateActialZoomWindow();
            _scaleX = _clipRect.Width / (_maxZoomX - _minZoomX);
            _scaleY = _clipRect.Height / (_maxZoomY - _minZoomY);
        }

        #region ICoordTransform Members

        /// <summary>
        /// Special identity object.
        /// This object is lazy-instantiated on its first access. Further accesses will not instantiate new objects.
        /// </summary>
        public static ICoordTransform Identity
        {
            get
            {
                // Created once on first access and shared afterwards; it is built read-only and
                // unflipped, and UnitTest clones it to get fresh transforms.
                if(_identity == null)
                {
                    _identity = new CoordTransform(true, false);
                }
                return _identity;
            }
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <param name="readOnly">If set to <c>true</c> the clone is a read only object.</param>
        /// <param name="flipped">If set to <c>true</c> the clone is a flipped object.</param>
        /// <returns></returns>
        public ICoordTransform Clone(bool readOnly, bool flipped)
        {
            // The read-only and flip flags come from the arguments, not from this instance; all
            // numeric state, including the derived window and scales, is copied, so no
            // recalculation is needed.
            var trafo = new CoordTransform(readOnly, flipped);

            //Copy the current internal state.
            trafo._minLogicalX = this._minLogicalX;
            trafo._minLogicalY = this._minLogicalY;
            trafo._maxLogicalX = this._maxLogicalX;
            trafo._maxLogicalY = this._maxLogicalY;

            trafo._minZoomX = this._minZoomX;
            trafo._minZoomY = this._minZoomY;
            trafo._maxZoomX = this._maxZoomX;
            trafo._maxZoomY = this._maxZoomY;

            trafo._minZoomXPercentage = this._minZoomXPercentage;
            trafo._minZoomYPercentage = this._minZoomYPercentage;
            trafo._maxZoomXPercentage = this._maxZoomXPercentage;
            trafo._maxZoomYPercentage = this._maxZoomYPercentage;

            trafo._clipRect.Location = this._clipRect.Location;
            trafo._clipRect.Size = this._clipRect.Size;

            trafo._scaleX = this._scaleX;
            trafo._scaleY = this._scaleY;

            return trafo;
        }

        /// <summary>
        /// Sets new logical extents
        /// </summary>
        /// <param name="minLogicalX">Minimum x.</param>
        /// <param name="minLogicalY">Minimum y.</param>
        /// <param name="maxLogicalX">Maximum x.</param>
        /// <param name="maxLogicalY">Maximum y.</param>
        public void UpdateLogicalExtents(double minLogicalX, double minLogicalY, double maxLogicalX, double maxLogicalY)
        {
            // The zoom fractions are kept, so the window keeps its relative place: fractions
            // 0.25..0.75 show 25..75 on extents 0..100, and 50..150 after the extents change to
            // 0..200.
            _minLogicalX = minLogicalX;
            _minLogicalY = minLogicalY;
            _maxLogicalX = maxLogicalX;
            _maxLogicalY = maxLogicalY;

            CalculateScales();
        }

        public void UpdateHorizontalLogicalExtents(double minLogicalX, double maxLogicalX)
        {
            // Only X changes; the Y window and Y scale come out the same after the recalculation.
            _minLogicalX = minLogicalX;
            _maxLogicalX = maxLogicalX;
            CalculateScales();
        }


        /// <summary>
        /// Moves the current logical x and y extents.
        /// </summary>
        /// <param name="logicalX">The x.</param>
        /// <param name="logicalY">The y.</param>
        public void MoveLogicalWindow(double logicalX, double logicalY)
        {
            // Shifting both ends by the same amount keeps the width, and with unchanged fractions
            // the zoom window moves by the same logical offset.
            _minLogicalX += logicalX;
            _maxLogicalX += logicalX;

            _minLogicalY += logicalY;
            _maxLogicalY += logicalY;

            CalculateScales();
        }

        /// <summary>
        /// Sets the clip rectangle to where the logical space is painted on.
        /// </summary>
        /// <param name="clipRect">The clip rect.</param>
        public void UpdateCanvas(System.Drawing.Rectangle clipRect)
        {
            // Only the scales change; the same logical window is stretched over the new rectangle.
            _clipRect = clipRect;
            CalculateScales();
        }

        public void ZoomAll()
        {
            // Resets to the full extents directly, without going through ApplyLimitedZoom.
            _minZoomXPercentage = 0.0;
            _minZoomYPercentage = 0.0;
            _maxZoomXPercentage = 1.0;
            _maxZoomYPercentage = 1.0;
            CalculateScales();
        }

        private void Swap(ref double a, ref double b)
        {
            double c = a;
            a = b;
            b = c;
        }

        public void ZoomToRect(double left, double top, double right, double bottom)
        {
            // The arguments are screen pixels. They are ordered first, and because a flipped Y
            // axis reverses their order again after ConvertBack, Min and Max reorder the logical
            // values before the limit check.
            if (left > right) Swap(ref left, ref right);
            if (top > bottom) Swap(ref top, ref bottom);
            ConvertBack(ref left, ref top);
            ConvertBack(ref right, ref bottom);
            ApplyLimitedZoom(Math.Min(left, right), Math.Min(top, bottom), Math.Max(left, right), Math.Max(top, bottom));
        }

        public void Pan(double screenDeltaX, double screenDeltaY)
        {
            double zoomedCenterX, oldCenterX;
            // Pan works in screen pixels: the window centre is taken to the screen, moved by the
            // delta and brought back, and the logical difference shifts the whole window. On a
            // 300-pixel-wide view of 0..1, a delta of 30 moves the window by 0.1; on a flipped
            // transform a positive Y delta lowers the logical Y.
            zoomedCenterX = oldCenterX = (_maxZoomX + _minZoomX) * 0.5;
            double zoomedCenterY, oldCenterY;
            zoomedCenterY = oldCenterY = (_maxZoomY + _minZoomY) * 0.5;

            Convert(ref zoomedCenterX, ref zoomedCenterY);
            zoomedCenterX += screenDeltaX;
            zoomedCenterY += screenDeltaY;
            ConvertBack(ref zoomedCenterX, ref zoomedCenterY);

            double newCenterX = zoomedCenterX - oldCenterX;
            double newCenterY = zoomedCenterY - oldCenterY;

            ApplyLimitedZoom(_minZoomX + newCenterX, _minZoomY + newCenterY, _maxZoomX + newCenterX, _maxZoomY + newCenterY);
        }

        public void Zoom(double amount, System.Windows.Point? pivot)
        {
            // Without a pivot these values are never used, and the zoom is centred on the window
            // centre.
            double pivotX = pivot.HasValue ? pivot.Value.X : 0.0;
            double pivotY = pivot.HasValue ? pivot.Value.Y : 0.0;
            ConvertBack(ref pivotX, ref pivotY);

            double width = _maxZoomX - _minZoomX;
            double height = _maxZoomY - _minZoomY;

            // amount is a relative size change: 0.01 grows a 10-unit window to 10.1 (zoom out) and
            // -0.01 shrinks it to 9.9 (zoom in), both around the current centre.
            width = width + width * amount;
            height = height + height * amount;

            double centerX = (_maxZoomX + _minZoomX) * 0.5;
            double centerY = (_maxZoomY + _minZoomY) * 0.5;

            ApplyLimitedZoom(centerX - 0.5 * width, centerY - 0.5 * height,
                             centerX + 0.5 * width, centerY + 0.5 * height);

            // With a pivot, the logical point under the pivot pixel before zooming is compared
            // with the point now under it, and the window is shifted by the difference so the same
            // logical point stays under that pixel. If the shifted window is rejected, the centred
            // zoom remains.
            if (pivot.HasValue)
            {
                double x = pivot.Value.X;
                double y = pivot.Value.Y;
                ConvertBack(ref x, ref y);
                double xDif = pivotX - x;
                double yDif = pivotY - y;


                ApplyLimitedZoom(centerX + xDif - 0.5 * width, centerY + yDif - 0.5 * height,
                                centerX + xDif + 0.5 * width, centerY + yDif + 0.5 * height);
            }
        }

        /// <summary>
        /// Converts a logical value to a screen value.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public void Convert(ref double x, ref double y)
        {
            // Example on a flipped transform with window 0..1 on clip (0,0,300,400): logical (0.5,
            // 0.25) gives x 150 and y 100, which the flip mirrors to 300.
            x = _clipRect.Left + (x - _minZoomX) * _scaleX;
            y = _clipRect.Top + (y - _minZoomY) * _scaleY;

            if (_isFlipped)
            {
                y = _clipRect.Top + (_clipRect.Bottom - y);
            }
        }

        /// <summary>
        /// Converts a screen value to a logical value.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public void ConvertBack(ref double x, ref double y)
        {
            x = _minZoomX + (x - _clipRect.Left) / _scaleX;

            // The flip is undone on the pixel value before scaling, the reverse of Convert's
            // order: pixel y 300 becomes 100 and then 0.25.
            if (_isFlipped)
            {
                y = _clipRect.Top + (_clipRect.Bottom - y);
            }

            y = _minZoomY + (y - _clipRect.Top) / _scaleY;
        }

        public void FromXml(XElement element)
        {
            // Missing attributes default to the full view, fractions 0 to 1 on each axis.
            _minZoomXPercentage = element.GetAttributeValueOrDefault<double>(s_keyLeft, 0.0);
            _minZoomYPercentage = element.GetAttributeValueOrDefault<double>(s_keyTop, 0.0);
            _maxZoomXPercentage = element.GetAttributeValueOrDefault<double>(s_keyRight, 1.0);
            _maxZoomYPercentage = element.GetAttributeValueOrDefault<double>(s_keyBottom, 1.0);
            CalculateScales();
        }


        public XElement ToXml(string elementName)
        {
            // Extents, canvas and flip are not written, only the zoom fractions.
            var element = new XElement(elementName,
                new XAttribute(s_keyLeft, _minZoomXPercentage),
                new XAttribute(s_keyTop, _minZoomYPercentage),
                new XAttribute(s_keyRight, _maxZoomXPercentage),
                new XAttribute(s_keyBottom, _maxZoomYPercentage));
            return element;
        }

        #endregion

        public static void UnitTest()
        {
            // Traces one screen point through two transforms. After a 30,40-pixel pan, the screen
            // window is 0.1..1.1 in X by -0.1..0.9 in Y, so pixel (300,400) maps to (1.1,-0.1). On
            // the -100..100 logic transform with its default 1x1 canvas, that becomes (120,-120).
            // Nothing is asserted.
            CoordTransform screenTransform = Identity.Clone(false, true) as CoordTransform; // note the Y flip
            CoordTransform logicTransform = Identity.Clone(false, false) as CoordTransform;
            screenTransform.UpdateLogicalExtents(0, 0, 1, 1);
            screenTransform.UpdateCanvas(new System.Drawing.Rectangle(0, 0, 300, 400));

            logicTransform.UpdateLogicalExtents(-100, -100, 100, 100);
            screenTransform.Pan(30, 40);

            //convert screen to logical
            double x = 300;
            double y = 400;
            screenTransform.ConvertBack(ref x, ref y);
            logicTransform.ConvertBack(ref x, ref y);


        }
    }
}
