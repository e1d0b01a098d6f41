// Stands in for AvalonEdit (ICSharpCode.AvalonEdit.Rendering): collects rectangles (given directly, or the
// lines a text segment covers in a TextView) and makes one geometry of them for a background renderer to draw.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

using ICSharpCode.AvalonEdit.Document;

namespace ICSharpCode.AvalonEdit.Rendering
{
    public sealed class BackgroundGeometryBuilder
    {
        readonly List<Rect> rectangles = new List<Rect>();

        public bool AlignToWholePixels { get; set; }
        public double BorderThickness { get; set; }
        public bool ExtendToFullWidthAtLineEnd { get; set; }
        public double CornerRadius { get; set; }

        /// <summary>Adds the rectangle between two corners (in view coordinates).</summary>
        public void AddRectangle(double left, double top, double right, double bottom)
        {
            if (AlignToWholePixels)
            {
                double half = BorderThickness / 2;
                left = Math.Round(left - half) + half;
                top = Math.Round(top - half) + half;
                right = Math.Round(right - half) + half;
                bottom = Math.Round(bottom - half) + half;
            }
            if (right < left || bottom < top)
                return;
            rectangles.Add(new Rect(new Point(left, top), new Point(right, bottom)));
        }

        /// <summary>Adds one rectangle per document line the segment covers, where the view would draw it.</summary>
        public void AddSegment(TextView textView, ISegment segment)
        {
            if (textView == null)
                throw new ArgumentNullException("textView");
            if (segment == null)
                throw new ArgumentNullException("segment");
            TextDocument document = textView.Document;
            if (document == null || segment.Length < 0)
                return;
            int start = Math.Max(0, Math.Min(segment.Offset, document.TextLength));
            int end = Math.Max(start, Math.Min(segment.EndOffset, document.TextLength));
            Vector scroll = textView.ScrollOffset;
            DocumentLine line = document.GetLineByOffset(start);
            while (line != null)
            {
                int from = Math.Max(start, line.Offset) - line.Offset;
                int to = Math.Min(end, line.EndOffset) - line.Offset;
                var topLeft = textView.GetVisualPosition(new TextViewPosition(line.LineNumber, from + 1), VisualYPosition.LineTop);
                var bottomRight = textView.GetVisualPosition(new TextViewPosition(line.LineNumber, to + 1), VisualYPosition.LineBottom);
                double right = bottomRight.X - scroll.X;
                if (ExtendToFullWidthAtLineEnd && end > line.EndOffset)
                    right = Math.Max(right, textView.ActualWidth);
                AddRectangle(topLeft.X - scroll.X, topLeft.Y - scroll.Y, right, bottomRight.Y - scroll.Y);
                if (end <= line.EndOffset + line.DelimiterLength)
                    break;
                line = line.NextLine;
            }
        }

        /// <summary>The collected rectangles as one geometry, or null when there are none.</summary>
        public Geometry CreateGeometry()
        {
            if (rectangles.Count == 0)
                return null;
            var group = new GeometryGroup { FillRule = FillRule.Nonzero };
            foreach (Rect r in rectangles)
                group.Children.Add(new RectangleGeometry(r, CornerRadius, CornerRadius));
            group.Freeze();
            return group;
        }
    }
}
