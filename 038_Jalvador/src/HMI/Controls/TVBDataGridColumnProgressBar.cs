/*
 * Draws a grid column whose cells show numeric values as progress bars, optionally followed by the
 * value text. Cell values are converted to doubles once and cached in an array that follows the
 * base column's row count and every indexer write. DrawContent reads that cache and scales both
 * the value and the Zero point into pixel lengths between Minimum and Maximum. It renders the bar
 * into a pooled canvas that is then copied onto the grid. Most appearance properties write into
 * one shared ProgressPaintParams handed to the renderer and request a redraw only when the value
 * actually changes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using Jalvador.HMI.Support;
using Jalvador.HMI.Controls.Rendering;
using static Jalvador.HMI.Controls.Rendering.Renderer;

namespace Jalvador.HMI.Controls
{
    /// <summary>
    /// Extends the text column so text drawing, row storage and invalidation come from the base
    /// class, while this class adds the bar drawn beneath the text.
    /// </summary>
    public class TVBDataGridColumnProgressBar : TVBDataGridColumnText
    {
        /// <summary>
        /// Minimum progress bar value.
        /// </summary>
        protected double _minimum = 0;
        /// <summary>
        /// Maximum progress bar value.
        /// </summary>
        protected double _maximum = 100;
        /// <summary>
        /// Progress bar zero position.
        /// </summary>
        protected double _zero = 0;
        /// <summary>
        /// Double values cached for faster rendering
        /// </summary>
        private double[] _dValues = null;

        /// <summary>
        /// Reads go straight to the base storage; writes also refresh the cached double so drawing
        /// never has to convert the raw object again.
        /// </summary>
        public override object this[int row]
        {
            get
            {
                return base[row];
            }
            set
            {
                base[row] = value;
                // The cache slot for this row must already exist, which UpdateNumRows provides
                // when the row count grows.
                _dValues[row] = SafeToDouble(value);
            }
        }

        /// <summary>
        /// Keeps _dValues at least as long as the base row count, converting only entries that are
        /// new to the cache.
        /// </summary>
        protected override void UpdateNumRows(int numRows)
        {
            base.UpdateNumRows(numRows);
            // A count of zero or less leaves the cache untouched, including any existing array.
            if (numRows > 0)
            {
                // First allocation converts every row currently held by the base column.
                if (_dValues == null)
                {
                    _dValues = new double[numRows];
                    for (int i = 0; i < numRows; i++)
                    {
                        _dValues[i] = SafeToDouble(this[i]);
                    }
                }
                else
                {
                    int oldCount = _dValues.Length;
                    // The cache only grows; a smaller row count keeps the longer array and its
                    // stale tail entries.
                    if (oldCount < numRows)
                    {
                        double[] val = new double[numRows];
                        // Keeps the converted values of existing rows, so only rows from oldCount
                        // upward are read and converted again.
                        Array.Copy(_dValues, val, oldCount);
                        _dValues = val;
                        for (int i = oldCount; i < numRows; i++)
                        {
                            _dValues[i] = SafeToDouble(this[i]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Converts a raw cell value to a double, using NaN as the marker for "no value", which
        /// DrawContent treats as "draw no bar".
        /// </summary>
        private static double SafeToDouble(object value)
        {
            // Null and the grid's undefined marker are compared by reference and both map to NaN.
            if (value == null || value == TGD.UndefinedValue)
            {
                return Double.NaN;
            }
            // Boxed double and float are unboxed directly, skipping the slower general conversion.
            if (value is double)
            {
                return (double)value;
            }
            if (value is float)
            {
                return (float)value;
            }
            // Other types, such as ints, decimals or numeric strings, go through ObjectFactory
            // with the invariant culture, so "1.5" parses the same on every locale.
            try
            {
                // Any conversion failure is swallowed, and the value falls through to NaN instead
                // of breaking the row update.
                return (double)ObjectFactory.ChangeType(value, typeof(double), System.Globalization.CultureInfo.InvariantCulture, false);
            }
            catch (Exception)
            { }
            return Double.NaN;
        }

        /// <summary>
        /// Setting Maximum below Minimum pulls Minimum down to match, e.g. with 0..100, setting
        /// Maximum to -10 gives -10..-10.
        /// </summary>
        [DefaultValue(100.0)]
        [Category("ProgressBar")]
        public double Maximum
        {
            set
            {
                if (this._maximum != value)
                {
                    _maximum = value;
                    if (_minimum > _maximum)
                        _minimum = value;
                    InvalidateMe();
                }
            }
            get
            {
                return _maximum;
            }
        }
        /// <summary>
        /// Setting Minimum above Maximum pushes Maximum up to match, so Minimum never exceeds
        /// Maximum after either setter runs.
        /// </summary>
        [DefaultValue(0.0)]
        [Category("ProgressBar")]
        public double Minimum
        {
            set
            {
                if (this._minimum != value)
                {
                    _minimum = value;
                    if (_maximum < _minimum)
                        _maximum = _minimum;
                    InvalidateMe();
                }
            }
            get
            {
                return _minimum;
            }
        }
        /// <summary>
        /// Value where the bar is anchored; it is scaled exactly like cell values and passed to the
        /// renderer as zeroSize alongside the data size.
        /// </summary>
        [Category("ProgressBar")]
        [DefaultValue(0.0)]
        public double Zero
        {
            set
            {
                if (this._zero != value)
                {
                    _zero = value;
                    InvalidateMe();
                }
            }
            get
            {
                return _zero;
            }
        }
        /// <summary>
        /// Shared paint settings handed to dcDrawProgressBar on every cell; DrawContent temporarily
        /// rewrites its colors during a draw.
        /// </summary>
        internal ProgressPaintParams _paint = new ProgressPaintParams();
        /// <summary>
        /// When true, the current progress bitmap handle is deleted on the next image change or in
        /// Dispose.
        /// </summary>
        private bool _ownProgressImage = false;
        private bool _ownTrackImage = false;
        /// <summary>
        /// A single context reused for every cell, initialized on each draw's Graphics and
        /// dismissed before the canvas is copied out.
        /// </summary>
        private PaintContext _pc = new PaintContext();

        [Category("ProgressBar")]
        public System.Windows.Forms.Orientation ProgressOrientation
        {
            set
            {
                if (_paint.Orientation != value)
                {
                    _paint.Orientation = value;
                    InvalidateMe();
                }
            }
            get
            {
                return _paint.Orientation;
            }
        }
        [Category("Appearance")]
        [DefaultValue(0)]
        public int ProgressPadding
        {
            set
            {
                if (_paint.Padding != value)
                {
                    _paint.Padding = value;
                    InvalidateMe();
                }
            }
            get
            {
                return _paint.Padding;
            }
        }
        [Category("Appearance")]
        [DefaultValue(0)]
        public int ProgressBorderThickness
        {
            set
            {
                if (_paint.BorderThickness != value)
                {
                    _paint.BorderThickness = value;
                    InvalidateMe();
                }
            }
            get
            {
                return _paint.BorderThickness;
            }
        }
        [Category("Appearance")]
        public RenderingStyle ProgressBorderStyle
        {
            set
            {
                if (_paint.BorderStyle != value)
                {
                    _paint.BorderStyle = value;
                    InvalidateMe();
                }
            }
            get
            {
                return _paint.BorderStyle;
            }
        }
        [Category("Appearance")]
        [DefaultValue(typeof(Color), "Transparent")]
        public Color ProgressBorderColor
        {
            set
            {
                if (_paint.BorderColor != value)
                {
                    _paint.BorderColor = value;
                    InvalidateMe();
                }
            }
            get
            {
                return _paint.BorderColor;
            }
        }
        [Category("Appearance")]
        [DefaultValue(typeof(Color), "DarkBlue")]
        public Color ProgressColor
        {
            set
            {
                if (_paint.ProgressColor != value)
                {
                    _paint.ProgressColor = value;
                    InvalidateMe();
                }
            }
            get
            {
                return _paint.ProgressColor;
            }
        }

        [Category("Appearance")]
        [DefaultValue(typeof(Color), "DarkBlue")]
        public Color NegativeProgressColor
        {
            set
            {
                if (_paint.NegativeProgressColor != value)
                {
                    _paint.NegativeProgressColor = value;
                    InvalidateMe();
                }
            }
            get
            {
                return _paint.NegativeProgressColor;
            }
        }
        [Category("Appearance")]
        [DefaultValue(typeof(Color), "Transparent")]
        public Color NonProgressColor
        {
            set
            {
                if (_paint.NonProgressColor != value)
                {
                    _paint.NonProgressColor = value;
                    InvalidateMe();
                }
            }
            get
            {
                return _paint.NonProgressColor;
            }
        }
        [Description("Set/get progress indicator Image")]
        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        public Image ProgressImage
        {
            // Only a change of image reference rebuilds the native handle; assigning the same
            // Image again does nothing.
            set
            {
                if (value != _paint.ProgressImage)
                {
                    _paint.ProgressImage = value;
                    // Deletes the previous handle before the field is overwritten, when this
                    // column is flagged as its owner.
                    if (_ownProgressImage)
                    {
                        UnloadHBITMAP(ref _paint.hProgressImage);
                    }
                    // First asks ImageProvider for a handle; the alpha flag is written through the
                    // out parameter.
                    _paint.hProgressImage = ImageProvider.GetHBitmap(_paint.ProgressImage, false, out _paint.ProgressImageHasAlpha);
                    // Ownership is flagged exactly when GetHBitmap returned no handle, so a handle
                    // later made by CreateHbitmap is the one released by this column.
                    _ownProgressImage = _paint.hProgressImage == IntPtr.Zero;
                    // A Bitmap without a provider handle gets one built directly; other Image
                    // types are left with a zero handle.
                    if (_paint.hProgressImage == IntPtr.Zero && _paint.ProgressImage is Bitmap)
                    {
                        _paint.hProgressImage = ImageProvider.CreateHbitmap((Bitmap)_paint.ProgressImage, ref _paint.ProgressImageHasAlpha);
                    }
                    InvalidateMe();
                }
            }
            get
            {
                return _paint.ProgressImage;
            }
        }

        /// <summary>
        /// Frees a GDI bitmap handle and zeroes the reference only when DeleteObject reports
        /// success, so a failed delete leaves the handle value in place.
        /// </summary>
        protected static void UnloadHBITMAP(ref IntPtr hBmp)
        {
            if (hBmp != IntPtr.Zero && Win32.DeleteObject(hBmp))
            {
                hBmp = IntPtr.Zero;
            }
        }

        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [Description("Set/get progress indicator track Image")]
        public Image TrackImage
        {
            // Mirrors ProgressImage for the track image, using its own handle, alpha flag and
            // ownership flag.
            set
            {
                if (value != _paint.TrackImage)
                {
                    _paint.TrackImage = value;
                    if (_ownTrackImage)
                    {
                        UnloadHBITMAP(ref _paint.hTrackImage);
                    }
                    _paint.hTrackImage = ImageProvider.GetHBitmap(_paint.TrackImage, false, out _paint.TrackImageHasAlpha);
                    _ownTrackImage = _paint.hTrackImage == IntPtr.Zero;
                    if (_paint.hTrackImage == IntPtr.Zero && _paint.TrackImage is Bitmap)
                    {
                        _paint.hTrackImage = ImageProvider.CreateHbitmap((Bitmap)_paint.TrackImage, ref _paint.TrackImageHasAlpha);
                    }
                    InvalidateMe();
                }
            }
            get
            {
                return _paint.TrackImage;
            }
        }
        [Description("Set/get progress end display type")]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [Browsable(true)]
        public bool EndCap
        {
            set
            {
                if (value != _paint.EndCap)
                {
                    _paint.EndCap = value;
                    InvalidateMe();
                }
            }
            get
            {
                return _paint.EndCap;
            }
        }
        [Description("Border corner radius")]
        [Category("Appearance")]
        public int ProgressCornerRadius
        {
            set
            {
                // Negative radii are clamped to zero before comparing, so setting -5 when the
                // radius is already 0 causes no redraw.
                int val = Math.Max(value, 0);
                if (_paint.CornerRadius != val)
                {
                    _paint.CornerRadius = val;
                    InvalidateMe();
                }
            }
            get
            {
                return _paint.CornerRadius;
            }
        }
        /// <summary>
        /// Controls whether the base class draws the value text after the bar; cells without a
        /// value still reach the text step.
        /// </summary>
        private bool _displayText = true;
        [Category("Appearance")]
        [Description("Display value as text")]
        public bool DisplayText
        {
            set
            {
                if (_displayText != value)
                {
                    _displayText = value;
                    InvalidateMe();
                }
            }
            get
            {
                return _displayText;
            }
        }
        /// <summary>
        /// Sets the paint fields to the defaults declared on the Padding, BorderThickness,
        /// NonProgressColor and BorderColor properties, so the designer treats them as unchanged.
        /// </summary>
        public TVBDataGridColumnProgressBar()
        {
            _paint.Padding = 0;
            _paint.BorderThickness = 0;
            _paint.NonProgressColor = Color.Transparent;
            _paint.BorderColor = Color.Transparent;
        }

        /// <summary>
        /// Maps a value to a pixel length within maxSize after clamping it into Minimum..Maximum
        /// and rounding to nearest, e.g. range 0..100, value 42, maxSize 200 gives 0.42 * 200 + 0.5
        /// = 84.5, truncated to 84.
        /// </summary>
        protected int ValueToSize(double value, int maxSize)
        {
            // NaN values and an empty or inverted range (Maximum not above Minimum) yield 0, which
            // also avoids dividing by zero.
            if( !double.IsNaN(value) && _maximum > _minimum )
            {
                // Out-of-range values are clamped, so 150 in a 0..100 range fills the whole
                // maxSize.
                double val = Math.Max(_minimum, Math.Min(value, _maximum));
                double pc = ((val - _minimum) / (_maximum - _minimum));
                return (int)(maxSize * pc + 0.5);
            }
            return 0;
        }

        /// <summary>
        /// Draws the bar for a cell with a numeric value into a temporary canvas sized to the
        /// visible part of the cell, then optionally draws the text on top.
        /// </summary>
        public override void DrawContent(int row, int column, ref Rectangle rectCell, ref Rectangle rectClip)
        {
            TVBDataGrid grid = _grid;
            if (grid == null)
            {
                return;
            }
            // Uses the cached double; NaN means no bar is painted and the text is drawn with the
            // "no value" flag.
            double val = _dValues[row];
            bool hasValue = !double.IsNaN(val);
            if( hasValue )
            {
                // The bar area is the cell minus its bottom pixel row.
                Rectangle rcProgress = new Rectangle(rectCell.X, rectCell.Y, rectCell.Width, rectCell.Height - 1);
                Rectangle r = Rectangle.Intersect(rcProgress, rectClip);
                Rectangle rect = r;
                // A bar area lying wholly outside the clip returns at once, which also skips the
                // text for that cell.
                if (rect.Width <= 0 || rect.Height <= 0)
                {
                    return;
                }
                // Shifts the bar rectangle into canvas coordinates, where the canvas origin is the
                // visible corner, e.g. cell (100,20,80,17) fully visible becomes (0,0,80,17).
                rcProgress.Offset(-rect.X, -rect.Y);
                rect.X = 0;
                rect.Y = 0;
                // Canvases come from a shared cache and must be returned, which the finally block
                // does even when drawing throws.
                CanvasBitmap canvas = CanvasCache.GetCanvas(rect.Width, rect.Height);
                Graphics g = canvas.GetGraphics();
                try
                {
                    g.Clip = new Region(rect);
                    // Bar length runs along width or height by orientation, minus border and
                    // padding on both ends, e.g. width 80 with border 1 and padding 2 gives 80 - 2
                    // - 4 = 74.
                    int maxSize = _paint.Orientation == System.Windows.Forms.Orientation.Horizontal ? rcProgress.Width : rcProgress.Height;
                    if( _paint.BorderThickness > 0 )
                    {
                        maxSize -= (2 * _paint.BorderThickness);
                    }
                    if( _paint.Padding > 0 )
                    {
                        maxSize -= (2 * _paint.Padding);
                    }
                    // Zero and the cell value are scaled with the same maxSize so the renderer can
                    // place the bar relative to the zero point.
                    int zeroSize = ValueToSize(_zero, maxSize);
                    int dataSize = ValueToSize(val, maxSize);
                    _pc.Initialize(g);
                    // Background follows the grid's color for this row and column area, so the
                    // canvas matches the surrounding cell before the bar is drawn.
                    TVBDataGrid.RenderArea renderArea = TVBDataGrid.RenderAreaFromRowAndColumn(row, column);
                    Color backColor = grid.BackColorFromRA(renderArea);
                    _pc.dcFillRect(0, 0, rect.Width, rect.Height, backColor);
                    Color nonProgressColor = _paint.NonProgressColor;
                    // Transparent or empty non-progress and border colors are replaced by the cell
                    // background for this draw, since the canvas was just filled with that color.
                    if (IsColorEmptyOrTransparent(ref nonProgressColor))
                    {
                        _paint.NonProgressColor = backColor;
                    }
                    Color borderColor = _paint.BorderColor;
                    if (IsColorEmptyOrTransparent(ref borderColor))
                    {
                        _paint.BorderColor = backColor;
                    }
                    // Renders into the canvas using the clipped rectangle and the two scaled
                    // sizes; all other appearance comes from _paint.
                    _pc.dcDrawProgressBar(rcProgress, rect, zeroSize, dataSize, _paint);
                    // Restores the saved colors, which are still transparent or empty, so the
                    // substitution does not persist into _paint between cells.
                    if (IsColorEmptyOrTransparent(ref nonProgressColor))
                    {
                        _paint.NonProgressColor = nonProgressColor;
                    }
                    if (IsColorEmptyOrTransparent(ref borderColor))
                    {
                        _paint.BorderColor = borderColor;
                    }
                    // The paint context is released before the canvas is composited onto the grid
                    // at the original clipped screen rectangle r.
                    _pc.Dismiss();
                    grid.DrawCanvasBitmap(canvas, ref r);
                }
                finally
                {
                    g.Dispose();
                    if (canvas != null)
                        CanvasCache.ReturnCanvas(canvas);
                }
            }
            // Text is drawn for every cell that reaches this point, whether or not it has a
            // numeric value, so the base class can show the raw content.
            if( _displayText )
            {
                DrawTextCore(row, column, ref rectCell, ref rectClip, !hasValue);
            }
        }

        /// <summary>
        /// Treats both an unset color and any color with zero alpha as transparent.
        /// </summary>
        private static bool IsColorEmptyOrTransparent(ref Color color)
        {
            return color.IsEmpty || color.A == 0;
        }

        /// <summary>
        /// Releases only the bitmap handles this column owns, then clears both images and handles
        /// so later draws see no image.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_ownProgressImage)
            {
                UnloadHBITMAP(ref _paint.hProgressImage);
                _ownProgressImage = false;
            }
            _paint.hProgressImage = IntPtr.Zero;
            _paint.ProgressImage = null;
            if (_ownTrackImage)
            {
                UnloadHBITMAP(ref _paint.hTrackImage);
                _ownTrackImage = false;
            }
            _paint.hTrackImage = IntPtr.Zero;
            _paint.TrackImage = null;
        }
    }
}
