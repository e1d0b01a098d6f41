using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Rendering;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// Paints the background of text spans (the lines of invalid actions in the direct editor) in
    /// one brush; the spans follow the text as it is edited.
    /// </summary>
    public class OffsetColorizer : DocumentColorizingTransformer
    {
        private readonly List<AnchorSegment> _spans = new List<AnchorSegment>();

        public OffsetColorizer(Brush bkgBrush)
        {
            BkgBrush = bkgBrush;
        }

        public Brush BkgBrush { get; set; }

        public void AddSpan(AnchorSegment span)
        {
            if (span != null)
                _spans.Add(span);
        }

        public void ClearSpans()
        {
            _spans.Clear();
        }

        protected override void ColorizeLine(DocumentLine line)
        {
            foreach (var span in _spans.Where(s => s.EndOffset >= line.Offset && s.Offset <= line.EndOffset))
            {
                int start = System.Math.Max(span.Offset, line.Offset);
                int end = System.Math.Min(span.EndOffset, line.EndOffset);
                if (end > start)
                    ChangeLinePart(start, end, e => e.TextRunProperties.SetBackgroundBrush(BkgBrush));
            }
        }

        /// <summary>
        /// A span of the document from start to end, kept in place as the text changes.
        /// </summary>
        public class AnchorSegment : ISegment
        {
            private readonly ICSharpCode.AvalonEdit.Document.AnchorSegment _segment;

            public AnchorSegment(int startOffset, int endOffset, TextDocument document)
            {
                _segment = new ICSharpCode.AvalonEdit.Document.AnchorSegment(document, startOffset, System.Math.Max(0, endOffset - startOffset));
            }

            public int Offset => _segment.Offset;
            public int Length => _segment.Length;
            public int EndOffset => _segment.EndOffset;
        }
    }
}
