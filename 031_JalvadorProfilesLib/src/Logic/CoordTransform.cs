/*
 * Maps points between logical data coordinates and screen pixels inside a clip rectangle, through
 * a zoom window stored as fractions of the logical extents. Every change to extents, canvas or
 * zoom ends in CalculateScales, which turns the fractions into an absolute zoom window and then
 * into pixels-per-unit scales that Convert and ConvertBack read. ZoomToRect, Pan and Zoom convert
 * screen positions back to logical ones, build a candidate window and pass it to ApplyLimitedZoom,
 * which discards windows outside the allowed range. Only the zoom fractions are serialized to XML.
 */
using System;
using System.Drawing;
using System.Xml.Linq;
using Jalvador.SharedLibrary;

namespace Jalvador.ProfilesLib.Logic
{
    public class CoordTransform : ICoordTransform, IXmlSerializable
    {
        /// <summary>
        /// Full logical data range; the zoom fractions below are measured against these extents.
        /// </summary>
        private double _minLogicalX = 0;
        private double _maxLogicalX = 1;
        private double _minLogicalY = 0;
        private double _maxLogicalY = 1;
        /// <summary>
        /// Zoom window as fractions of the logical extents, where 0 and 1 mean the whole range;
        /// because they are relative, the view follows any later extent change.
        /// </summary>
        private double _minZoomXPercentage = 0;
        private double _maxZoomXPercentage = 1;
        private double _minZoomYPercentage = 0;
        private double _maxZoomYPercentage = 1;
        /// <summary>
        /// Pixel rectangle that the zoom window is mapped onto.
        /// </summary>
        private Rectangle _clipRect = new Rectangle(0, 0, 1, 1);
        /// <summary>
        /// Pixels per logical unit on each axis; they stay 0 until CalculateScales has run.
        /// </summary>
        private double _scaleX = 0;
        private double _scaleY = 0;
        /// <summary>
        /// Absolute zoom window, derived from the fractions by CalculateActialZoomWindow and read
        /// by the conversion methods.
        /// </summary>
        private double _minZoomX = 0;
        private double _minZoomY = 0;
        private double _maxZoomX = 1;
        private double _maxZoomY = 1;
        /// <summary>
        /// When set, screen Y runs opposite to logical Y inside the clip rectangle.
        /// </summary>
        private bool _isFlipped = false;
        private bool _isReadOnly = false;

        /// <summary>
        /// Lazily created shared instance returned by Identity.
        /// </summary>
        private static CoordTransform _identity;

        /// <summary>
        /// XML attribute names for the four zoom fractions.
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
        /// Linear interpolation between min and max, for example factor 0.25 between 10 and 30
        /// gives 15.
        /// </summary>
        private double CalculateActualValue(double factor, double min, double max)
        {
            return min + (max - min)*factor;
        }

        /// <summary>
        /// Inverse of CalculateActualValue: 15 between 10 and 30 gives 0.25; equal min and max make
        /// the divisor zero.
        /// </summary>
        private double CalculatePercentageValue(double actualValue, double min, double max)
        {
            return (actualValue - min)/(max - min);
        }

        private void CalculateActialZoomWindow()
        {
            _minZoomX = CalculateActualValue(_minZoomXPercentage, _minLogicalX, _maxLogicalX);
            _minZoomY = CalculateActualValue(_minZoomYPercentage, _minLogicalY, _maxLogicalY);
            _maxZoomX = CalculateActualValue(_maxZoomXPercentage, _minLogicalX, _maxLogicalX);
            _maxZoomY = CalculateActualValue(_maxZoomYPercentage, _minLogicalY, _maxLogicalY);
        }

        /// <summary>
        /// Lets the window reach one full extent beyond each side: with logical X from 0 to 1,
        /// minZoomX may go down to -1 and maxZoomX up to 2.
        /// </summary>
        private bool IsZoomBiggerThanExtents(double minZoomX, double minZoomY, double maxZoomX, double maxZoomY)
        {
            var xScale = _maxLogicalX - _minLogicalX;
            var yScale = _maxLogicalY - _minLogicalY;

            return
                minZoomX < _minLogicalX - xScale ||
                minZoomY < _minLogicalY - yScale ||
                maxZoomX > _maxLogicalX + xScale ||
                maxZoomY > _maxLogicalY + yScale;
        }

        /// <summary>
        /// Rejects windows narrower than 1% of the extent on either axis, for example a width of
        /// 0.009 against an extent of 1.
        /// </summary>
        private bool IsZoomTooSmall(double minZoomX, double minZoomY, double maxZoomX, double maxZoomY)
        {
            var xScale = _maxLogicalX - _minLogicalX;
            var yScale = _maxLogicalY - _minLogicalY;

            return
                (maxZoomX - minZoomX) / xScale < 0.01 ||
                (maxZoomY - minZoomY) / yScale < 0.01;
        }

        private bool IsZoomInLimits(double minZoomX, double minZoomY, double maxZoomX, double maxZoomY)
        {
            return !IsZoomBiggerThanExtents(minZoomX, minZoomY, maxZoomX, maxZoomY) &&
                   !IsZoomTooSmall(minZoomX, minZoomY, maxZoomX, maxZoomY);
        }

        /// <summary>
        /// Stores the window as fractions and recomputes scales only when it passes both limit
        /// checks; otherwise the request is silently ignored and the previous view stays.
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

        private void CalculateScales()
        {
            CalculateActialZoomWindow();
            // Example: a clip width of 300 and a zoom window from 0 to 1 give 300 pixels per
            // logical unit; a zero-width window makes the divisor zero.
            _scaleX = _clipRect.Width/(_maxZoomX - _minZoomX);
            _scaleY = _clipRect.Height/(_maxZoomY - _minZoomY);
        }

        /// <summary>
        /// Lazily created, read-only and unflipped; this getter never gives it extents or a canvas,
        /// so its scales keep their initial values.
        /// </summary>
        public static ICoordTransform Identity
        {
            get
            {
                if (_identity == null)
                {
                    _identity = new CoordTransform(true, false);
                }

                return _identity;
            }
        }

        /// <summary>
        /// Copies extents, both forms of the zoom window, the clip rectangle and the scales, so the
        /// copy converts like the source without a recalculation, apart from the flip setting
        /// passed in.
        /// </summary>
        public ICoordTransform Clone(bool readOnly, bool flipped)
        {
            var result = new CoordTransform(readOnly, flipped)
            {
                _minLogicalX = _minLogicalX,
                _minLogicalY = _minLogicalY,
                _maxLogicalX = _maxLogicalX,
                _maxLogicalY = _maxLogicalY,
                _minZoomX = _minZoomX,
                _minZoomY = _minZoomY,
                _maxZoomX = _maxZoomX,
                _maxZoomY = _maxZoomY,
                _minZoomXPercentage = _minZoomXPercentage,
                _minZoomYPercentage = _minZoomYPercentage,
                _maxZoomXPercentage = _maxZoomXPercentage,
                _maxZoomYPercentage = _maxZoomYPercentage,
            };

            // Rectangle is a struct, so setting Location and Size on the field changes the copy's
            // own value.
            result._clipRect.Location = _clipRect.Location;
            result._clipRect.Size = _clipRect.Size;

            result._scaleX = _scaleX;
            result._scaleY = _scaleY;

            return result;
        }

        /// <summary>
        /// The zoom fractions are kept, so the same relative part of the new range stays visible.
        /// </summary>
        public void UpdateLogicalExtents(double minLogicalX, double minLogicalY, double maxLogicalX, double maxLogicalY)
        {
            _minLogicalX = minLogicalX;
            _minLogicalY = minLogicalY;
            _maxLogicalX = maxLogicalX;
            _maxLogicalY = maxLogicalY;

            CalculateScales();
        }

        public void UpdateHorizontalLogicalExtents(double minLogicalX, double maxLogicalX)
        {
            _minLogicalX = minLogicalX;
            _maxLogicalX = maxLogicalX;

            CalculateScales();
        }

        /// <summary>
        /// Shifts both ends of each extent by the same logical amount; with the fractions
        /// unchanged, the zoom window moves by that amount too.
        /// </summary>
        public void MoveLogicalWindow(double logicalX, double logicalY)
        {
            _minLogicalX += logicalX;
            _maxLogicalX += logicalX;
            _minLogicalY += logicalY;
            _maxLogicalY += logicalY;

            CalculateScales();
        }

        public void UpdateCanvas(Rectangle clipRect)
        {
            _clipRect = clipRect;

            CalculateScales();
        }

        /// <summary>
        /// Restores the fractions to the whole logical range.
        /// </summary>
        public void ZoomAll()
        {
            _minZoomXPercentage = 0;
            _minZoomYPercentage = 0;
            _maxZoomXPercentage = 1;
            _maxZoomYPercentage = 1;

            CalculateScales();
        }

        private void Swap(ref double a, ref double b)
        {
            var t = a;
            a = b;
            b = t;
        }

        /// <summary>
        /// Takes a screen rectangle in pixels; the corners are ordered before conversion, and Min
        /// and Max are applied again afterwards because a flipped transform reverses the Y order
        /// during conversion.
        /// </summary>
        public void ZoomToRect(double left, double top, double right, double bottom)
        {
            if (left > right)
            {
                Swap(ref left, ref right);
            }

            if (top > bottom)
            {
                Swap(ref top, ref bottom);
            }

            ConvertBack(ref left, ref top);
            ConvertBack(ref right, ref bottom);

            ApplyLimitedZoom(Math.Min(left, right), Math.Min(top, bottom), Math.Max(left, right), Math.Max(top, bottom));
        }

        /// <summary>
        /// The window centre is converted to screen space, shifted by the pixel delta and converted
        /// back; the resulting logical difference is added to both edges, so the window size is
        /// preserved.
        /// </summary>
        public void Pan(double screenDeltaX, double screenDeltaY)
        {
            var startX = (_maxZoomX + _minZoomX) * 0.5;
            var startY = (_maxZoomY + _minZoomY) * 0.5;

            Convert(ref startX, ref startY);

            startX += screenDeltaX;
            startY += screenDeltaY;

            ConvertBack(ref startX, ref startY);

            var deltaX = startX - (_maxZoomX + _minZoomX) * 0.5;
            var deltaY = startY - (_maxZoomY + _minZoomY) * 0.5;

            ApplyLimitedZoom(_minZoomX + deltaX, _minZoomY + deltaY, _maxZoomX + deltaX, _maxZoomY + deltaY);
        }

        /// <summary>
        /// amount scales the window size: 0.1 widens a width of 10 to 11, which zooms out, and -0.1
        /// narrows it to 9. The window first stays centred; with a pivot, it is then shifted so the
        /// logical point that was under the pivot is under it again.
        /// </summary>
        public void Zoom(double amount, System.Windows.Point? pivot)
        {
            var zoomPivotX = pivot.HasValue ? pivot.Value.X : 0;
            var zoomPivotY = pivot.HasValue ? pivot.Value.Y : 0;
            ConvertBack(ref zoomPivotX, ref zoomPivotY);

            var width = _maxZoomX - _minZoomX;
            var height = _maxZoomY - _minZoomY;

            width += width * amount;
            height += height * amount;

            var x = (_maxZoomX + _minZoomX) * 0.5;
            var y = (_maxZoomY + _minZoomY) * 0.5;
            ApplyLimitedZoom(x - 0.5 * width, y - 0.5 * height, x + 0.5 * width, y + 0.5 * height);

            // adjust center since zoom was applied
            if (pivot.HasValue)
            {
                var newZoomPivotX = pivot.Value.X;
                var newZoomPivotY = pivot.Value.Y;
                ConvertBack(ref newZoomPivotX, ref newZoomPivotY);

                // Logical drift of the pivot caused by the rescale; adding it to the centre puts
                // the original logical point back under the pivot. If the first step was rejected,
                // the scales are unchanged, the drift is 0 and the same window is tried again.
                var centerDeltaX = zoomPivotX - newZoomPivotX;
                var centerDeltaY = zoomPivotY - newZoomPivotY;

                ApplyLimitedZoom(
                    x + centerDeltaX - 0.5 * width,
                    y + centerDeltaY - 0.5 * height,
                    x + centerDeltaX + 0.5 * width,
                    y + centerDeltaY + 0.5 * height);
            }
        }


        /// <summary>
        /// Example: with clip (0,0,300,400) and zoom window 0..1 on both axes, the scales are 300
        /// and 400, and logical (0.25, 0.25) becomes (75, 100); when flipped, Y becomes 0 + (400 -
        /// 100) = 300.
        /// </summary>
        public void Convert(ref double x, ref double y)
        {
            x = _clipRect.Left + (x - _minZoomX)*_scaleX;
            y = _clipRect.Top + (y - _minZoomY)*_scaleY;

            if (_isFlipped)
            {
                y = _clipRect.Top + (_clipRect.Bottom - y);
            }
        }

        /// <summary>
        /// Reverses Convert: the flip is undone in screen space before Y is divided by the scale,
        /// so (75, 300) maps back to (0.25, 0.25) in the flipped example.
        /// </summary>
        public void ConvertBack(ref double x, ref double y)
        {
            x = _minZoomX + (x - _clipRect.Left)/_scaleX;

            if (_isFlipped)
            {
                y = _clipRect.Top + (_clipRect.Bottom - y);
            }
            y = _minZoomY + (y - _clipRect.Top) / _scaleY;
        }

        /// <summary>
        /// Missing attributes default to the full view; extents and canvas must be set separately
        /// before the resulting scales are meaningful.
        /// </summary>
        public void FromXml(XElement element)
        {
            _minZoomXPercentage = element.GetAttributeValueOrDefault(s_keyLeft, 0d);
            _minZoomYPercentage = element.GetAttributeValueOrDefault(s_keyTop, 0d);
            _maxZoomXPercentage = element.GetAttributeValueOrDefault(s_keyRight, 1d);
            _maxZoomYPercentage = element.GetAttributeValueOrDefault(s_keyBottom, 1d);

            CalculateScales();
        }

        public XElement ToXml(string elementName)
        {
            return new XElement(
                elementName,
                new XAttribute(s_keyLeft, _minZoomXPercentage),
                new XAttribute(s_keyTop, _minZoomYPercentage),
                new XAttribute(s_keyRight, _maxZoomXPercentage),
                new XAttribute(s_keyBottom, _maxZoomYPercentage));
        }

        /// <summary>
        /// Builds a flipped and an unflipped clone, sets their extents, gives only the flipped one
        /// a canvas, and pans it. The bottom-right pixel is converted back through both clones, the
        /// second call receiving the first call's output; nothing is asserted.
        /// </summary>
        public static void UnitTest()
        {
            var flippedCoordTransform = (Identity.Clone(false, true) as CoordTransform);
            var regularCoordTransform = (Identity.Clone(false, false) as CoordTransform);

            flippedCoordTransform.UpdateLogicalExtents(0, 0, 1, 1);
            flippedCoordTransform.UpdateCanvas(new Rectangle(0, 0, 300, 400));
            regularCoordTransform.UpdateLogicalExtents(-100, -100, 100, 100);

            flippedCoordTransform.Pan(30, 40);

            var testX = 300.0;
            var testY = 400.0;

            flippedCoordTransform.ConvertBack(ref testX, ref testY);

            regularCoordTransform.ConvertBack(ref testX, ref testY);

        }

        
    }

    /// <summary>
    /// Entry point that only forwards to CoordTransform.UnitTest.
    /// </summary>
    public class CoordTransform_UnitTest
    {
        public static void UnitTest()
        {
            CoordTransform.UnitTest();
        }
    }
}
