using Jalvador.SharedLibrary.Modules;

namespace Jalvador.SharedLibrary.TextEditing
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using ICSharpCode.AvalonEdit.Rendering;

    /// <summary>
    /// a vertical line "decorator" that does not re-compute line text widths every frame 
    /// </summary>
    public sealed class TextLimitBackgroundDecorator : IBackgroundRenderer
    {

        /// <summary>
        /// Each instance starts with the shared static brushes. The setters below replace them for
        /// that instance only.
        /// </summary>
        private Brush _brushNormal = s_brushNormal;
        private Brush _brushAlerted = s_brushAlerted;
        private static readonly SolidColorBrush s_brushNormal = new SolidColorBrush(Color.FromArgb(0x40, 0xDC, 0xDC, 0xDC));
        private static readonly SolidColorBrush s_brushAlerted = new SolidColorBrush(Color.FromArgb(255, 255, 196, 196));


        /// <summary>
        /// Initializes a new instance of the <see cref="TextLimitBackgroundDecorator"/> class.
        /// </summary>
        /// <param name="textColumn"></param>
        public TextLimitBackgroundDecorator(int textColumn)
        {
            TextColumn = textColumn;
        }


        /// <summary>
        /// Gets whether the line text is too long
        /// </summary>
        public bool IsAlerted
        {
            // Only picks the brush on the next Draw. Setting it does not trigger a redraw by
            // itself.
            get;
            set;

        }

        /// <summary>
        /// Gets the text column of the line 
        /// </summary>
        public int TextColumn
        {
            get;
            set;

        }

        /// <summary>
        /// Sets the brush for normal state lines 
        /// </summary>
        public Brush BrushNormal
        {
            set
            {
                _brushNormal = value;
            }
        }

        /// <summary>
        /// Sets the brush for alerted state lines 
        /// </summary>
        public Brush BrushAlerted
        {
            set
            {
                _brushAlerted = value;
            }
        }
        

        /// <summary>
        /// Gets the rendering layer/depth in the call stack 
        /// </summary>
        public KnownLayer Layer
        {
            // Background layer, so the guide line is drawn under the text.
            get
            {
                return KnownLayer.Background;
            }
        }


        /// <summary>
        /// draws the vertical line
        /// </summary>
        /// <param name="textView"></param>
        /// <param name="drawingContext"></param>
        public void Draw(TextView textView, DrawingContext drawingContext)
        {

            // The width of one "9" is used as the column width, so column N sits at N times this
            // width. This holds only for a fixed-pitch font.
            const string SAMPLE_CHARACTER = "9";

            var _typeface = textView.CreateTypeface_();
            double _fontSize = (double)textView.GetValue(TextBlock.FontSizeProperty);

            // # create formattedtext object
            FormattedText _lineText = TextFormatterFactory_.CreateFormattedText(textView, SAMPLE_CHARACTER, _typeface, _fontSize, (Brush)textView.GetValue(Control.ForegroundProperty));

            // # offset line start pos with the current scroll position 
            var _offset = textView.ScrollOffset;

            // # get the 'dpi factor' 
            var _presentationSource = PresentationSource.FromVisual(textView);
            // M11 is device pixels per DIP horizontally. At 150% scaling it is 1.5, so the pen
            // below is 1/1.5 ≈ 0.667 DIP, which is one device pixel.
            Matrix _m = _presentationSource.CompositionTarget.TransformToDevice;
            double _dpiFactor = 1.0 / _m.M11;

            // # get the pen to be used for drawinng - make the pen as thin as possible/pixel level 
            var _pen = new Pen(IsAlerted ? _brushAlerted : _brushNormal, (1.0 * _dpiFactor));


            // # compute -> apply half the line thikness for pixel perfection
            var _adjustedPixelPos = _pen.Thickness / 2;

            // Example: column 80, glyph width 7.2 and horizontal scroll 100 give x = 576 - 100 =
            // 476.
            var _x = ((double)TextColumn * _lineText.Width) - _offset.X;

            var _p1 = new Point(_x, 0.0);
            var _p2 = new Point(_x, textView.ActualHeight);

            // A guideline at the pen's centre snaps the one-pixel line onto a single device pixel
            // column, so it is not blurred across two.
            var _gl = new GuidelineSet();
            _gl.GuidelinesX.Add(_x + _adjustedPixelPos);
            drawingContext.PushGuidelineSet(_gl);
            drawingContext.DrawLine(_pen, _p1, _p2);
            // Pop balances PushGuidelineSet, so drawing done after this renderer is not snapped to
            // the guideline.
            drawingContext.Pop();
        }

    }
}
