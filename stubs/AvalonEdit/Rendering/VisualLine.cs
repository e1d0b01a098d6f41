// Stands in for AvalonEdit (ICSharpCode.AvalonEdit.Rendering): a laid-out line and its elements. The stand-in
// lays nothing out, so a TextView never holds any; the types are here for the callers' code.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Media.TextFormatting;

using ICSharpCode.AvalonEdit.Document;

namespace ICSharpCode.AvalonEdit.Rendering
{
    public sealed class VisualLine
    {
        readonly TextView textView;
        readonly List<VisualLineElement> elements = new List<VisualLineElement>();
        readonly List<TextLine> textLines = new List<TextLine>();

        internal VisualLine(TextView textView, DocumentLine firstDocumentLine)
        {
            this.textView = textView;
            FirstDocumentLine = firstDocumentLine;
            LastDocumentLine = firstDocumentLine;
        }

        public DocumentLine FirstDocumentLine { get; private set; }
        public DocumentLine LastDocumentLine { get; private set; }
        public double VisualTop { get; internal set; }
        public double Height { get; internal set; }
        public int VisualLength { get; internal set; }
        public ReadOnlyCollection<VisualLineElement> Elements { get { return elements.AsReadOnly(); } }
        public ReadOnlyCollection<TextLine> TextLines { get { return textLines.AsReadOnly(); } }

        /// <summary>Without laid-out elements, a visual column is the column within the line.</summary>
        public int GetVisualColumn(int relativeTextOffset)
        {
            return relativeTextOffset;
        }

        /// <summary>The visual column nearest to a point (relative to the document's top-left); a point past
        /// the end of the line gives the line's end.</summary>
        public int GetVisualColumn(System.Windows.Point point)
        {
            int column = (int)System.Math.Round(point.X / textView.WideSpaceWidth, System.MidpointRounding.AwayFromZero);
            if (column < 0)
                column = 0;
            return System.Math.Min(column, VisualLength);
        }

        public int GetRelativeOffset(int visualColumn)
        {
            return visualColumn;
        }

        /// <summary>Where the visual column would be drawn, relative to the line's top.</summary>
        public System.Windows.Point GetVisualPosition(int visualColumn, VisualYPosition yPositionMode)
        {
            double y;
            switch (yPositionMode)
            {
                case VisualYPosition.LineTop:
                    y = VisualTop;
                    break;
                case VisualYPosition.LineBottom:
                    y = VisualTop + Height;
                    break;
                default:
                    y = VisualTop + Height / 2;
                    break;
            }
            return new System.Windows.Point(visualColumn * textView.WideSpaceWidth, y);
        }

        public TextViewPosition GetTextViewPosition(int visualColumn)
        {
            return new TextViewPosition(FirstDocumentLine.LineNumber, visualColumn + 1, visualColumn);
        }
    }

    public abstract class VisualLineElement
    {
        internal VisualLineElement()
        {
            TextRunProperties = new VisualLineElementTextRunProperties();
        }

        public int VisualLength { get; internal set; }
        public int VisualColumn { get; internal set; }
        public VisualLineElementTextRunProperties TextRunProperties { get; private set; }
    }

    /// <summary>An element holding a piece of the line's text.</summary>
    public class VisualLineText : VisualLineElement
    {
        public VisualLineText(VisualLine parentVisualLine, int length)
        {
            if (parentVisualLine == null)
                throw new System.ArgumentNullException("parentVisualLine");
            VisualLength = length;
        }
    }

    /// <summary>A piece of text that is a link; the editor shows its target and follows it on Ctrl+click.</summary>
    public class VisualLineLinkText : VisualLineText
    {
        public VisualLineLinkText(VisualLine parentVisualLine, int length)
            : base(parentVisualLine, length)
        {
        }

        public System.Uri NavigateUri { get; set; }
    }

    /// <summary>The brushes a colorizer gives an element's text.</summary>
    public sealed class VisualLineElementTextRunProperties
    {
        System.Windows.Media.Brush foreground;
        System.Windows.Media.Brush background;

        internal VisualLineElementTextRunProperties()
        {
        }

        public void SetForegroundBrush(System.Windows.Media.Brush brush) { foreground = brush; }
        public void SetBackgroundBrush(System.Windows.Media.Brush brush) { background = brush; }
    }
}
