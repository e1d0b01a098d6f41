// Stands in for AvalonEdit (ICSharpCode.AvalonEdit.Rendering): the view that would lay out and draw the text.
// It keeps the renderers, colorizers, layers and scroll position it is given; it lays out and draws nothing,
// so it never has visual lines.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Design;
using System.Windows;

using ICSharpCode.AvalonEdit.Document;

namespace ICSharpCode.AvalonEdit.Rendering
{
    public class TextView : FrameworkElement
    {
        readonly ObservableCollection<IBackgroundRenderer> backgroundRenderers = new ObservableCollection<IBackgroundRenderer>();
        readonly ObservableCollection<IVisualLineTransformer> lineTransformers = new ObservableCollection<IVisualLineTransformer>();
        readonly List<UIElement> layers = new List<UIElement>();
        readonly ServiceContainer services = new ServiceContainer();
        readonly ReadOnlyCollection<VisualLine> noVisualLines = new ReadOnlyCollection<VisualLine>(new VisualLine[0]);
        TextDocument document;
        Vector scrollOffset;

        public event EventHandler VisualLinesChanged;
        public event EventHandler ScrollOffsetChanged;

        public TextDocument Document
        {
            get { return document; }
            set
            {
                if (document != value)
                {
                    document = value;
                    Raise(VisualLinesChanged);
                }
            }
        }

        public IList<IBackgroundRenderer> BackgroundRenderers { get { return backgroundRenderers; } }
        public IList<IVisualLineTransformer> LineTransformers { get { return lineTransformers; } }
        internal ServiceContainer Services { get { return services; } }

        /// <summary>The layers added over/under the text, in the order asked for.</summary>
        public void InsertLayer(UIElement layer, KnownLayer referencedLayer, LayerInsertionPosition position)
        {
            if (layer == null)
                throw new ArgumentNullException("layer");
            if (!layers.Contains(layer))
                layers.Add(layer);
        }

        public void InvalidateLayer(KnownLayer knownLayer)
        {
        }

        public void Redraw()
        {
        }

        public void Redraw(VisualLine visualLine)
        {
        }

        public void Redraw(ISegment segment, System.Windows.Threading.DispatcherPriority redrawPriority)
        {
        }

        public void EnsureVisualLines()
        {
        }

        public ReadOnlyCollection<VisualLine> VisualLines { get { return noVisualLines; } }
        public bool VisualLinesValid { get { return false; } }

        public VisualLine GetVisualLine(int documentLineNumber)
        {
            return null;
        }

        public VisualLine GetVisualLineFromVisualTop(double visualTop)
        {
            return null;
        }

        public DocumentLine GetDocumentLineByVisualTop(double visualTop)
        {
            if (document == null)
                return null;
            int line = (int)(visualTop / DefaultLineHeight) + 1;
            return document.GetLineByNumber(Math.Max(1, Math.Min(line, document.LineCount)));
        }

        public TextViewPosition? GetPosition(Point visualPosition)
        {
            DocumentLine line = GetDocumentLineByVisualTop(visualPosition.Y);
            if (line == null)
                return null;
            int column = Math.Max(0, (int)(visualPosition.X / WideSpaceWidth));
            return new TextViewPosition(line.LineNumber, Math.Min(column, line.Length) + 1, column);
        }

        /// <summary>Where a position would be drawn, counting every line as DefaultLineHeight high.</summary>
        public Point GetVisualPosition(TextViewPosition position, VisualYPosition yPositionMode)
        {
            double top = (position.Line - 1) * DefaultLineHeight;
            double y = top;
            if (yPositionMode == VisualYPosition.LineBottom)
                y = top + DefaultLineHeight;
            else if (yPositionMode == VisualYPosition.LineMiddle || yPositionMode == VisualYPosition.Baseline)
                y = top + DefaultLineHeight / 2;
            int column = position.VisualColumn >= 0 ? position.VisualColumn : Math.Max(0, position.Column - 1);
            return new Point(column * WideSpaceWidth, y);
        }

        /// <summary>The project's own addition to its editor build: the typeface of the view's font.</summary>
        public System.Windows.Media.Typeface CreateTypeface_()
        {
            return new System.Windows.Media.Typeface(
                (System.Windows.Media.FontFamily)GetValue(System.Windows.Controls.TextBlock.FontFamilyProperty),
                (FontStyle)GetValue(System.Windows.Controls.TextBlock.FontStyleProperty),
                (FontWeight)GetValue(System.Windows.Controls.TextBlock.FontWeightProperty),
                (FontStretch)GetValue(System.Windows.Controls.TextBlock.FontStretchProperty));
        }

        internal double DefaultLineHeight { get { return 16; } }
        internal double WideSpaceWidth { get { return 8; } }

        public double DocumentHeight
        {
            get { return document == null ? 0 : document.LineCount * DefaultLineHeight; }
        }

        public Vector ScrollOffset { get { return scrollOffset; } }
        public double HorizontalOffset { get { return scrollOffset.X; } }
        public double VerticalOffset { get { return scrollOffset.Y; } }

        internal void SetScrollOffset(Vector offset)
        {
            if (scrollOffset != offset)
            {
                scrollOffset = offset;
                Raise(ScrollOffsetChanged);
            }
        }

        void Raise(EventHandler handler)
        {
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
