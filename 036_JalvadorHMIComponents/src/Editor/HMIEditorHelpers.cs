/*
 * Provides editor helpers for moving controls and watching their properties, plus a shared palette
 * of WPF pens, brushes and images that can be re-tinted. ControlPosition captures a host's bounds
 * in editor coordinates and lets the caller edit NewPos. ApplyToControl writes NewPos back in the
 * parent's coordinates, and CreateUndoAction yields a Bounds undo entry when the content's bounds
 * differ from those captured at construction. PropertyBinder subscribes to one property descriptor
 * and reports each ValueChanged event to a callback, together with the previous value it
 * remembered. UIElements keeps one lazily built, frozen drawing object per ObjectIndex slot;
 * ChangeColorSchemeTo rotates every slot's hue by one amount measured from the original base
 * color, and each object rebuilds its cache and raises a change for Instance. It also rounds
 * bitmap sizes to 16-pixel steps and converts points, rectangles and colors between System.Drawing
 * and WPF.
 */
using System;
using System.CodeDom;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Jalvador.BaseLib;
using Jalvador.HMIComponents.Editor.Undo;
using Jalvador.HMIComponents.Properties;
using Jalvador.TGDLib;
using static Jalvador.TGDLib.TGDData;
using Application = System.Windows.Forms.Application;
using Color = System.Windows.Media.Color;
using ContentAlignment = System.Drawing.ContentAlignment;
using Cursor = System.Windows.Input.Cursor;
using Keyboard = System.Windows.Input.Keyboard;
using Point = System.Drawing.Point;
using PropertyDescriptor = System.ComponentModel.PropertyDescriptor;
using TypeDescriptor = System.ComponentModel.TypeDescriptor;

namespace Jalvador.HMIComponents.Editor
{
    /// <summary>
    /// Snapshot of one host's position during an edit: OriginalPos and OriginalPosF are fixed at
    /// construction, NewPos and NewPosF are the working values the caller changes, and
    /// _originalBounds holds the content's own bounds for the undo entry.
    /// </summary>
    internal class ControlPosition
    {
        public readonly ControlHost Host;
        public readonly Rectangle OriginalPos;
        public readonly RectangleF OriginalPosF;

        /// <summary>
        /// Kept apart from OriginalPos, which is in editor coordinates, because the undo entry must
        /// record the value the Bounds property itself held.
        /// </summary>
        private readonly Rectangle _originalBounds;

        public Rectangle NewPos;
        public RectangleF NewPosF;

        /// <summary>
        /// Find returns null when the content type has no Bounds property; the descriptor is passed
        /// unchanged into the undo action.
        /// </summary>
        private PropertyDescriptor _propertyBounds;

        public ControlPosition(ControlHost c)
        {
            if (c == null)
                throw new ArgumentNullException("c");

            Host = c;
            // GetBounds yields editor coordinates, the same space that ApplyToControl converts
            // back out of.
            NewPos = OriginalPos = c.Editor.GetBounds(c);
            // The integer rectangle converts implicitly to RectangleF, so both float fields start
            // with whole-number values.
            NewPosF = OriginalPosF = NewPos;

            _originalBounds = c.ContentBounds;
            _propertyBounds = TypeDescriptor.GetProperties(c.Content).Find("Bounds", false);
        }

        /// <summary>
        /// Builds a fresh snapshot for c from its current bounds. If src described the same host
        /// and its NewPos matches those bounds, src.NewPosF becomes the float original, so the
        /// fractional position src ended at is the starting point instead of the rounded integer
        /// one; NewPosF itself stays integral.
        /// </summary>
        public ControlPosition(ControlPosition src, ControlHost c)
            : this(c)
        {
            if (src.Host == c && src.NewPos.Equals(OriginalPos))
            {
                OriginalPosF = src.NewPosF;
            }
        }

        public void ApplyToControl()
        {
            // Only the integer NewPos is written; NewPosF is not applied here.
            Host.ContentBounds = EditorToLocal(NewPos);
        }

        /// <summary>
        /// Converts a rectangle from editor coordinates into the space of Host's parent by
        /// subtracting the location of each ancestor from Host.Parent up to the page host. Example:
        /// a parent at (10, 20) inside a group at (5, 5) on the page turns (100, 100) into (85,
        /// 75). The loop relies on reaching the page host by following Parent.
        /// </summary>
        private Rectangle EditorToLocal(Rectangle rect)
        {
            var pageHost = Host.Editor.PageHost;
            // Direct children of the page host already use editor coordinates.
            if (Host.Parent == pageHost)
                return rect;

            var r = rect;
            for (var h = Host.Parent; h != pageHost; h = h.Parent)
            {
                var box = h.ContentBounds;
                var loc = box.Location;
                r.Offset(-loc.X, -loc.Y);
            }
            return r;
        }

        public void Revert()
        {
            // Restores both working values, so a following ApplyToControl puts the control back
            // where it started.
            NewPos = OriginalPos;
            NewPosF = OriginalPosF;
        }

        /// <summary>
        /// Compares the content's bounds now with those captured at construction and returns a
        /// Bounds change from old to new, or null when nothing moved; callers must handle the null.
        /// </summary>
        public IUndoAction CreateUndoAction()
        {
            var current = Host.ContentBounds;
            if (!current.Equals(_originalBounds))
            {
                return new UndoPropertyValueChange(Host.Editor, Host.Name,
                                                   _propertyBounds, _originalBounds, current);
            }
            else
                return null;
        }
    }

    /// <summary>
    /// Takes care of monitoring a component's property changes
    /// </summary>
    internal class PropertyBinder : IDisposable
    {
        private PropertyDescriptor _propDescr;
        private PropertyChangedHandler _handler;
        private object _object;
        /// <summary>
        /// Value seen at the last notification or at construction, passed to the callback as the
        /// previous value on the next change.
        /// </summary>
        private object _oldValue;

        private PropertyValueThroughDescriptor _propertyValueService;

        public PropertyDescriptor Descriptor
        {
            get { return _propDescr; }
        }

        /// <summary>
        /// The starting value is read before subscribing, so the first change already has a
        /// previous value to report; propertyValueService must not be null because it is used right
        /// away.
        /// </summary>
        public PropertyBinder(object c,
                              PropertyDescriptor pd, PropertyChangedHandler handler,
                              PropertyValueThroughDescriptor propertyValueService)
        {
            if (pd == null)
                throw new ArgumentException("pd");

            if (c == null)
                throw new ArgumentNullException("c");

            if (handler == null)
                throw new ArgumentNullException("handler");

            _propDescr = pd;
            _handler = handler;
            _object = c;
            _propertyValueService = propertyValueService;

            _oldValue = _propertyValueService.GetValue(_object, _propDescr);
            pd.AddValueChanged(c, ContentPropertyChangedHandler);
        }

        /// <summary>
        /// Reads the new value, stores it in _oldValue and only then calls the handler with object,
        /// descriptor, previous and current. A change the handler itself triggers therefore sees
        /// the updated previous value.
        /// </summary>
        private void ContentPropertyChangedHandler(object sender, EventArgs args)
        {
            var v = _propertyValueService.GetValue(_object, _propDescr);
            var o = _oldValue;
            _oldValue = v;

            _handler(_object, _propDescr, o, v);
        }

        #region IDisposable Members

        /// <summary>
        /// Unsubscribes with the same handler that was added, then drops all references; the null
        /// check turns a second Dispose into a no-op.
        /// </summary>
        public void Dispose()
        {
            if (_propDescr != null)
                _propDescr.RemoveValueChanged(_object, ContentPropertyChangedHandler);

            _handler = null;
            _object = null;
            _propDescr = null;
            _oldValue = null;
            _propertyValueService = null;
        }

        #endregion
    }

    /// <summary>
    /// Static palette for editor overlays plus conversion helpers. All drawing objects live in
    /// _gObjects, indexed by ObjectIndex, and are exposed only through the IGObject and
    /// IImageGObject interfaces.
    /// </summary>
    public static class UIElements
    {
        /// <summary>
        /// Slot numbers in _gObjects; _ARRAY_SIZE must stay last because its value sizes the array.
        /// </summary>
        private enum ObjectIndex
        {
            PenBoundaryMove,
            PenBoundarySelection,
            PenHighlightedComponent,
            BrushHoverComponent,
            PenOutlineComponent,
            PenSnapSideLine,
            PenSnapCenterLine,

            BrushGripper,
            BrushGripperLight,
            BrushGripperMid,
            BrushGripperDark,

            ImageGripper,
            ImageGripperMove,
            ImageAnchor,

            _ARRAY_SIZE,
        }

        public interface IGObject
        {
            /// <summary>
            /// Returned as object; depending on the slot it is a Pen, a DrawingBrush, a
            /// SolidColorBrush or a BitmapSource.
            /// </summary>
            object Instance { get; }
        }

        public interface IImageGObject
        {
            BitmapSource Src { get; }
        }

        /// <summary>
        /// Base for palette entries: Instance returns a cached, frozen WPF object, and ShiftColor
        /// re-derives colors from the entry's base color, drops the cache and raises a change for
        /// Instance so bound consumers fetch the rebuilt object.
        /// </summary>
        private abstract class GObject : NotifyPropertyChangedBase, IGObject
        {
            public abstract object Instance { get; }

            public abstract void ShiftColor(double hueShift);

            /// <summary>
            /// Rotates the hue of c by hueShift and keeps its alpha; the byte channels go straight
            /// to ColorHelper and the results are cast back to bytes.
            /// </summary>
            public static System.Windows.Media.Color ShiftColor(System.Windows.Media.Color c, double hueShift)
            {
                double h, s, v;
                ColorHelper.HsvFromRgb(c.R, c.G, c.B, out h, out s, out v);
                double r, g, b;
                ColorHelper.RgbFromHsv(h + hueShift, s, v, out r, out g, out b);

                return System.Windows.Media.Color.FromArgb(c.A, (byte)r, (byte)g, (byte)b);
            }

            /// <summary>
            /// Writes a hue-shifted copy of bmpSrc into bmpResult. It reuses bmpResult when that is
            /// an unfrozen Pbgra32 WriteableBitmap of the same pixel size, otherwise it allocates a
            /// new one. An alpha below 255 scales each pixel's alpha in proportion, so 128 roughly
            /// halves it.
            /// </summary>
            public static void ShiftImageColor(BitmapSource bmpSrc, ref BitmapSource bmpResult, double hueShift,
                                               byte alpha = 255)
            {
                if (bmpSrc == null)
                {
                    throw new ArgumentNullException(null, Localizable.StrBmpSrcCannotBeNull);
                }

                var bmpDest = bmpResult as WriteableBitmap;

                // A frozen bitmap cannot be written, and another format or size would not match
                // the copy below, so these cases get a new 96-DPI buffer.
                if (bmpDest == null
                    || bmpDest.IsFrozen
                    || bmpDest.Format != PixelFormats.Pbgra32
                    || bmpDest.PixelWidth != bmpSrc.PixelWidth
                    || bmpDest.PixelHeight != bmpSrc.PixelHeight)
                {
                    bmpDest = new WriteableBitmap(bmpSrc.PixelWidth, bmpSrc.PixelHeight, UIElements._dpi, UIElements._dpi,
                                                  PixelFormats.Pbgra32, null);
                }

                try
                {
                    // Lock gives access to BackBuffer; the finally block unlocks even when copying
                    // throws.
                    bmpDest.Lock();

                    // Byte count of the whole back buffer; the stride already includes any row
                    // padding.
                    int len = bmpDest.BackBufferStride * bmpDest.PixelHeight;

                    // CopyPixels needs the destination's pixel format, so other formats are first
                    // converted to Pbgra32.
                    if (bmpSrc.Format == PixelFormats.Pbgra32)
                    {
                        bmpSrc.CopyPixels(Int32Rect.Empty, bmpDest.BackBuffer, len, bmpDest.BackBufferStride);
                    }
                    else
                    {
                        var bmpFmt = new FormatConvertedBitmap(bmpSrc, PixelFormats.Pbgra32, null, 0);
                        bmpFmt.CopyPixels(Int32Rect.Empty, bmpDest.BackBuffer, len, bmpDest.BackBufferStride);
                    }

                    for (int i = 0; i < len; i += 4)
                    {
                        // On a little-endian machine, the B, G, R, A bytes of a Pbgra32 pixel read
                        // as one int with blue in bits 0–7 and alpha in bits 24–31, the layout
                        // unpacked here. Channels are scaled to 0..1 for ColorHelper.
                        int argb = System.Runtime.InteropServices.Marshal.ReadInt32(bmpDest.BackBuffer, i);

                        double r, g, b;
                        double h, s, v;
                        ColorHelper.HsvFromRgb((byte)((argb >> 16) & 0xff) / (double)255, (byte)((argb >> 8) & 0xff) / (double)255,
                                               (byte)((argb >> 0) & 0xff) / (double)255, out h, out s, out v);
                        ColorHelper.RgbFromHsv(h + hueShift, s, v, out r, out g, out b);

                        var A = (argb >> 24) & 0xff;
                        if (alpha < 255)
                        {
                            // Example: a stored alpha of 200 with alpha 128 gives 200 * 128 / 255
                            // = 100.
                            A = (byte)(A) * alpha / 255;
                        }

                        // Repacks in the same byte order; each channel is scaled back from 0..1 to
                        // 0..255 and truncated by the byte cast.
                        int argbr = ((byte)(b * 255) << 0)
                                    + ((byte)(g * 255) << 8)
                                    + ((byte)(r * 255) << 16)
                                    + ((byte)(A) << 24);
                        System.Runtime.InteropServices.Marshal.WriteInt32(bmpDest.BackBuffer, i, argbr);
                    }
                }
                finally
                {
                    // Marking the whole image dirty makes WPF pick up every pixel written above.
                    bmpDest.AddDirtyRect(new Int32Rect(0, 0, bmpDest.PixelWidth, bmpDest.PixelHeight));
                    bmpDest.Unlock();
                }

                // The caller's reference now points at the written bitmap, whether it was reused
                // or new.
                bmpResult = bmpDest;
            }
        }

        /// <summary>
        /// Pen entry with a fixed width and an optional dash pattern; only its color follows the
        /// scheme.
        /// </summary>
        private class PenGObject : GObject
        {
            private System.Windows.Media.Pen _pen;
            private float _width;
            private System.Windows.Media.Color _baseColor;
            private System.Windows.Media.Color _color;
            private double[] _dashPattern;

            public PenGObject(System.Windows.Media.Color color, float width, double[] dashPattern)
            {
                _color = _baseColor = color;
                _width = width;
                _dashPattern = dashPattern;
            }

            public override object Instance
            {
                get
                {
                    // Built on first request and frozen, so the one instance can be shared by many
                    // drawings until ShiftColor discards it.
                    if (_pen == null)
                    {
                        _pen = new System.Windows.Media.Pen(new SolidColorBrush(_color), _width);
                        if (_dashPattern != null)
                            _pen.DashStyle = new DashStyle(_dashPattern, 0);
                        _pen.Freeze();
                    }

                    return _pen;
                }
            }

            public override void ShiftColor(double hueShift)
            {
                // Always shifts from the base color, so successive scheme changes do not
                // accumulate.
                _color = ShiftColor(_baseColor, hueShift);

                // Instance is raised only when a pen had already been handed out; otherwise the
                // next get simply builds one with the new color.
                if (_pen != null)
                {
                    _pen = null;
                    NotifyPropertyChanged("Instance");
                }
            }

            private PenGObject Derive(byte alpha)
            {
                return new PenGObject(
                    System.Windows.Media.Color.FromArgb(alpha, _color.R, _color.G, _color.B),
                    _width,
                    _dashPattern);
            }
        }

        /// <summary>
        /// Brush that tiles a 4x4 cell: a background square in _bColor with two 1.5-unit dots at
        /// (0,0) and (2,2) in _fColor, which gives a diagonal dot pattern.
        /// </summary>
        private class HatchBrushGObject : GObject
        {
            private System.Windows.Media.DrawingBrush _brush;
            private System.Windows.Media.Color _baseFColor;
            private System.Windows.Media.Color _baseBColor;
            private System.Windows.Media.Color _fColor;
            private System.Windows.Media.Color _bColor;

            public HatchBrushGObject(System.Windows.Media.Color fColor, System.Windows.Media.Color bColor)
            {
                _baseFColor = _fColor = fColor;
                _baseBColor = _bColor = bColor;
            }

            public override object Instance
            {
                get
                {
                    if (_brush == null)
                    {
                        // Hilight brush pattern
                        _brush = new DrawingBrush
                            {
                                TileMode = TileMode.Tile,
                                Viewport = new Rect(0, 0, 4, 4),
                                ViewportUnits = BrushMappingMode.Absolute,
                                Viewbox = new Rect(0, 0, 4, 4),
                                ViewboxUnits = BrushMappingMode.Absolute,
                            };

                        var drawingGroup = new DrawingGroup();
                        _brush.Drawing = drawingGroup;

                        var backgroundDrawing = new GeometryDrawing { Brush = new SolidColorBrush(_bColor) };
                        drawingGroup.Children.Add(backgroundDrawing);
                        backgroundDrawing.Geometry = new RectangleGeometry(new Rect(0, 0, 4, 4));

                        var drawing = new GeometryDrawing { Brush = new SolidColorBrush(_fColor) };
                        drawingGroup.Children.Add(drawing);

                        var dots = new GeometryGroup();
                        drawing.Geometry = dots;

                        dots.Children.Add(new EllipseGeometry(new Rect(0, 0, 1.5, 1.5)));
                        dots.Children.Add(new EllipseGeometry(new Rect(2, 2, 1.5, 1.5)));

                        _brush.Freeze();
                    }

                    return _brush;
                }
            }

            public override void ShiftColor(double hueShift)
            {
                // Transparent base colors stay as they are, so a see-through layer is not given a
                // hue.
                if (_baseFColor != System.Windows.Media.Colors.Transparent)
                {
                    _fColor = ShiftColor(_baseFColor, hueShift);
                }

                if (_baseBColor != System.Windows.Media.Colors.Transparent)
                {
                    _bColor = ShiftColor(_baseBColor, hueShift);
                }

                if (_brush != null)
                {
                    _brush = null;
                    NotifyPropertyChanged("Instance");
                }
            }

            private HatchBrushGObject Derive(byte alpha1, byte alpha2)
            {
                return new HatchBrushGObject(
                    System.Windows.Media.Color.FromArgb(alpha1, _fColor.R, _fColor.G, _fColor.B),
                    System.Windows.Media.Color.FromArgb(alpha1, _bColor.R, _bColor.G, _bColor.B));
            }
        }

        private class SolidBrushGObject : GObject
        {
            private System.Windows.Media.SolidColorBrush _brush;
            private System.Windows.Media.Color _color;
            private System.Windows.Media.Color _baseColor;

            public SolidBrushGObject(System.Windows.Media.Color color)
            {
                _baseColor = _color = color;
            }

            public override object Instance
            {
                get
                {
                    if (_brush == null)
                    {
                        _brush = new SolidColorBrush(_color);
                        _brush.Freeze();
                    }

                    return _brush;
                }
            }

            public override void ShiftColor(double hueShift)
            {
                // A transparent color is left unshifted; otherwise the new color is computed from
                // _baseColor, never from the current one.
                if (_color != System.Windows.Media.Colors.Transparent)
                {
                    _color = ShiftColor(_baseColor, hueShift);
                }

                if (_brush != null)
                {
                    _brush = null;
                    NotifyPropertyChanged("Instance");
                }
            }

            private SolidBrushGObject Derive(byte alpha)
            {
                return new SolidBrushGObject(System.Windows.Media.Color.FromArgb(alpha, _color.R, _color.G, _color.B));
            }
        }

        /// <summary>
        /// Image entry: _baseImage keeps the untouched source and _image holds the current tinted
        /// version.
        /// </summary>
        private class ImageGObject : GObject, IImageGObject
        {
            private BitmapSource _image;
            private BitmapSource _baseImage;

            public ImageGObject(BitmapSource image)
            {
                _baseImage = _image = image ?? throw new ArgumentNullException("image");
            }

            public override object Instance
            {
                get
                {
                    // Freezing makes the image shareable, but a frozen image can no longer serve
                    // as a write target in ShiftImageColor, so a later shift allocates a new
                    // bitmap.
                    _image.Freeze();
                    return _image;
                }
            }

            public BitmapSource Src
            {
                get { return _image; }
            }

            public override void ShiftColor(double hueShift)
            {
                // _image is passed by ref so it can be written in place while still writable and
                // replaced otherwise; Instance is raised every time because the object may change
                // in either case.
                ShiftImageColor(_baseImage, ref _image, hueShift);
                NotifyPropertyChanged("Instance");
            }

            private ImageGObject Derive(byte alpha)
            {
                BitmapSource bmpResult = null;
                ShiftImageColor(_baseImage, ref bmpResult, 0, alpha);
                return new ImageGObject(bmpResult);
            }
        }

        /// <summary>
        /// Reference color that hue shifts are measured from; this class never reassigns it.
        /// </summary>
        private static Color _originalBaseColor = Color.FromArgb(0xff, 0x0a, 0xeb, 0x00);
        /// <summary>
        /// Current scheme color; starts equal to the original, and ChangeColorSchemeTo compares
        /// against it to skip repeated requests.
        /// </summary>
        private static Color _baseColor = _originalBaseColor;
        private static Color _baseColorLight = Color.FromArgb(0xff, 0xbc, 0xeb, 0xc1);
        private static Color _baseColorMid = Color.FromArgb(0xff, 0x8d, 0xeb, 0x97);
        private static Color _baseColorDark = Color.FromArgb(0xff, 0x2b, 0xb9, 0x25);

        /// <summary>
        /// Static field initializers, including _gObjects declared further down, run before this
        /// body, so the array already exists when it is filled. The snap and highlight pens start
        /// from fixed named colors, but ChangeColorSchemeTo hue-shifts them like every other entry.
        /// </summary>
        static UIElements()
        {
            _gObjects[(int)ObjectIndex.PenBoundaryMove] = new PenGObject(_baseColor, 1.0f, new double[] { 3, 3 });
            _gObjects[(int)ObjectIndex.PenBoundarySelection] = new PenGObject(_baseColor, 1.0f, new double[] { 3, 3 });
            _gObjects[(int)ObjectIndex.PenHighlightedComponent] = new PenGObject(System.Windows.Media.Colors.YellowGreen, 2.0f, null);
            _gObjects[(int)ObjectIndex.PenOutlineComponent] = new PenGObject(
                Color.FromArgb(0xc6, System.Windows.Media.Colors.LightGreen.R, System.Windows.Media.Colors.LightGreen.G, System.Windows.Media.Colors.LightGreen.B),
                1.0f, null);
            _gObjects[(int)ObjectIndex.PenSnapSideLine] = new PenGObject(System.Windows.Media.Colors.Blue, 1.0f, null);
            _gObjects[(int)ObjectIndex.PenSnapCenterLine] = new PenGObject(System.Windows.Media.Colors.Orange, 1.0f, null);

            // Base hue at low alpha, for a faint hover tint.
            _gObjects[(int)ObjectIndex.BrushHoverComponent] = new SolidBrushGObject(Color.FromArgb(0x20, _baseColor.R, _baseColor.G, _baseColor.B));
            _gObjects[(int)ObjectIndex.BrushGripper] = new SolidBrushGObject(_baseColor);
            _gObjects[(int)ObjectIndex.BrushGripperLight] = new SolidBrushGObject(_baseColorLight);
            _gObjects[(int)ObjectIndex.BrushGripperMid] = new SolidBrushGObject(_baseColorMid);
            _gObjects[(int)ObjectIndex.BrushGripperDark] = new SolidBrushGObject(_baseColorDark);

            // ImageGObject throws when a resource is null, and a throw here fails the whole type
            // initializer.
            _gObjects[(int)ObjectIndex.ImageGripper] = new ImageGObject(HMIEditorResourceDictionary.GripperImage);
            _gObjects[(int)ObjectIndex.ImageGripperMove] = new ImageGObject(HMIEditorResourceDictionary.GripperMoveImage);
            _gObjects[(int)ObjectIndex.ImageAnchor] = new ImageGObject(HMIEditorResourceDictionary.AnchorImage);
        }

        public static IGObject PenBoundaryMove
        {
            get { return _gObjects[(int)ObjectIndex.PenBoundaryMove]; }
        }

        public static IGObject PenBoundarySelection
        {
            get { return _gObjects[(int)ObjectIndex.PenBoundarySelection]; }
        }

        public static IGObject PenHighlightedComponent
        {
            get { return _gObjects[(int)ObjectIndex.PenHighlightedComponent]; }
        }

        public static IGObject BrushHoverComponent
        {
            get { return _gObjects[(int)ObjectIndex.BrushHoverComponent]; }
        }

        public static IGObject PenOutlineComponent
        {
            get { return _gObjects[(int)ObjectIndex.PenOutlineComponent]; }
        }

        public static IGObject PenSnapSideLine
        {
            get { return _gObjects[(int)ObjectIndex.PenSnapSideLine]; }
        }

        public static IGObject PenSnapCenterLine
        {
            get { return _gObjects[(int)ObjectIndex.PenSnapCenterLine]; }
        }

        public static IGObject BrushGripper
        {
            get { return _gObjects[(int)ObjectIndex.BrushGripper]; }
        }

        public static IGObject BrushGripperLight
        {
            get { return _gObjects[(int)ObjectIndex.BrushGripperLight]; }
        }

        public static IGObject BrushGripperMid
        {
            get { return _gObjects[(int)ObjectIndex.BrushGripperMid]; }
        }

        public static IGObject BrushGripperDark
        {
            get { return _gObjects[(int)ObjectIndex.BrushGripperDark]; }
        }

        public static IImageGObject GripperImage
        {
            // The cast holds because the static constructor fills these slots with ImageGObject
            // instances.
            get { return (IImageGObject)_gObjects[(int)ObjectIndex.ImageGripper]; }
        }

        public static IImageGObject GripperMoveImage
        {
            get { return (IImageGObject)_gObjects[(int)ObjectIndex.ImageGripperMove]; }
        }

        public static IImageGObject AnchorImage
        {
            get { return (IImageGObject)_gObjects[(int)ObjectIndex.ImageAnchor]; }
        }

        /// <summary>
        /// Re-tints every palette entry by the hue difference between the original base color and
        /// targetColor. Each entry keeps its own saturation, value and alpha; targetColor's
        /// saturation and value are not used.
        /// </summary>
        public static void ChangeColorSchemeTo(Color targetColor)
        {
            if (_baseColor.Equals(targetColor))
                return;

            // The shift is measured from the original color, not from the previous scheme, because
            // each entry also shifts from its own base; going from scheme A to B and then to C
            // ends the same as going from A to C directly.
            var srcColor = _originalBaseColor;
            _baseColor = targetColor;

            double H1, S1, V1;
            ColorHelper.HsvFromRgb(srcColor.R / 255.0, srcColor.G / 255.0, srcColor.B / 255.0,
                                   out H1, out S1, out V1);

            double H2, S2, V2;
            ColorHelper.HsvFromRgb(targetColor.R / 255.0, targetColor.G / 255.0, targetColor.B / 255.0,
                                   out H2, out S2, out V2);

            double deltaH = H2 - H1;
            // Negative differences are wrapped into 0..360: hues 120 and 30 give -90, which
            // becomes 270. Positive differences are used unchanged.
            if (deltaH < 0)
            {
                deltaH = deltaH % 360 + 360;
            }

            for (int i = 0; i < _gObjects.Length; ++i)
            {
                if (_gObjects[i] != null)
                {
                    _gObjects[i].ShiftColor(deltaH);
                }
            }
        }

        /// <summary>
        /// Bitmap sides are rounded up to multiples of this, so small size changes can reuse the
        /// previous bitmap.
        /// </summary>
        private const int _imageSizeGranularity = 16;
        private const double _dpi = 96;

        public static double DPI
        {
            get { return _dpi; }
        }

        private delegate T BitmapCreator<T>(int width, int height, double dpiX, double dpiY,
                                            PixelFormat format) where T : BitmapSource;

        private static GObject[] _gObjects = new GObject[(int)ObjectIndex._ARRAY_SIZE];

        private static WriteableBitmap CreateWBitmap(int width, int height, double dpiX, double dpiY, PixelFormat format)
        {
            return new WriteableBitmap(width, height, dpiX, dpiY, format, null);
        }

        private static RenderTargetBitmap CreateRTBitmap(int width, int height, double dpiX, double dpiY, PixelFormat format)
        {
            return new RenderTargetBitmap(width, height, dpiX, dpiY, format);
        }

        /// <summary>
        /// Rounds w and h up to the next multiple of 16, with 16 as the minimum. It calls creator
        /// only when previous is null or has another pixel size; otherwise previous is returned
        /// with its old content. Examples: 1 gives 16, 16 gives 16, 17 gives 32, and 0 or a
        /// negative size gives 16.
        /// </summary>
        private static T ResizeBitmap<T>(int w, int h, T previous, BitmapCreator<T> creator) where T : BitmapSource
        {
            w = _imageSizeGranularity * Math.Max(1, (w + _imageSizeGranularity - 1) / _imageSizeGranularity);
            h = _imageSizeGranularity * Math.Max(1, (h + _imageSizeGranularity - 1) / _imageSizeGranularity);

            if (previous == null || previous.PixelWidth != w || previous.PixelHeight != h)
            {
                previous = creator(w, h, _dpi, _dpi, PixelFormats.Pbgra32);
            }

            return previous;
        }

        /// <summary>
        /// Both overloads share the rounding logic and differ only in the bitmap type they create.
        /// </summary>
        public static WriteableBitmap ResizeBitmap(int w, int h, WriteableBitmap previous)
        {
            return ResizeBitmap(w, h, previous, CreateWBitmap);
        }

        public static RenderTargetBitmap ResizeBitmap(int w, int h, RenderTargetBitmap previous)
        {
            return ResizeBitmap(w, h, previous, CreateRTBitmap);
        }

        public static System.Windows.Point ToWPF(this Point point)
        {
            return new System.Windows.Point(point.X, point.Y);
        }

        public static Point ToDr(this System.Windows.Point point)
        {
            // Casting truncates toward zero: (2.7, -1.5) becomes (2, -1).
            return new Point((int)point.X, (int)point.Y);
        }

        public static Rect ToWPF(this Rectangle rect)
        {
            return new Rect(rect.X, rect.Y, rect.Width, rect.Height);
        }

        public static Rectangle ToDr(this Rect rect)
        {
            // Each field is truncated separately, so (0.5, 0.5, 10.9, 10.9) becomes (0, 0, 10,
            // 10).
            return new Rectangle((int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height);
        }

        public static System.Windows.Media.Color ToWPF(this System.Drawing.Color c)
        {
            return System.Windows.Media.Color.FromArgb(c.A, c.R, c.G, c.B);
        }

        public static System.Drawing.Color ToDr(this System.Windows.Media.Color c)
        {
            return System.Drawing.Color.FromArgb(c.A, c.R, c.G, c.B);
        }
    }
}
