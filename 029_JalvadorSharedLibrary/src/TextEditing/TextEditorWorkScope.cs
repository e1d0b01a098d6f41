/*
 * Tracks one or more ranges of an AvalonEdit document through anchors, so each range moves with
 * edits, and answers where offsets fall relative to those ranges. The public constructor covers
 * the whole text with one range. The internal constructor copies the given segments sorted by
 * start offset, and FindNext and FindPrev depend on that order when they pick the nearest range
 * after or before an offset. AlignToScope clips another range to the first stored range that
 * touches it. Dispose empties the list, after which the surrounding-offset properties have nothing
 * to take a minimum or maximum of.
 */
using ICSharpCode.AvalonEdit.Document;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalvador.SharedLibrary.TextEditing
{
    public class TextEditorWorkScope : IDisposable
    {
        #region ScopeSegment

        /// <summary>
        /// Offsets are read live from the two anchors, so Offset, Length and EndOffset follow text
        /// inserted or removed around them.
        /// </summary>
        public class ScopeSegment : IScopeSegment, ISegment, IDisposable
        {
            internal ScopeSegment(ITextAnchor begin, ITextAnchor end)
            {
                this.Begin = begin;
                this.End = end;
            }

            public ITextAnchor Begin { get; private set; }

            public ITextAnchor End { get; private set; }

            public int Offset => Begin.Offset;

            public int Length => End.Offset - Begin.Offset;

            public int EndOffset => End.Offset;

            /// <summary>
            /// A null anchor makes the comparison null, which is not false, so a disposed segment
            /// reports invalid.
            /// </summary>
            public bool IsValid => (Begin?.IsDeleted == false) && (End?.IsDeleted == false);

            public void Dispose()
            {
                Begin = null;
                End = null;
            }
        }

        #endregion ScopeSegment

        #region Private members

        private readonly IDocument _document;
        private readonly IList<ScopeSegment> _segments = new List<ScopeSegment>();

        #endregion Private members

        public TextEditorWorkScope(IDocument document)
        {
            _document = document;
            // Anchors at 0 and TextLength span the whole text as it is at construction time.
            _segments.Add(new ScopeSegment(document.CreateAnchor(0), document.CreateAnchor(document.TextLength)));
        }

        internal TextEditorWorkScope(IDocument document, IEnumerable<ISegment> segments)
        {
            _document = document;
            // Sorting keeps _segments in document order.
            _segments.AddRange(segments.OrderBy(s => s.Offset).Select(item => new ScopeSegment(document.CreateAnchor(item.Offset), document.CreateAnchor(item.EndOffset))));
        }

        internal IEnumerable<ScopeSegment> Segments => _segments;

        internal bool InScope(ISegment segment)
        {
            return InScope(segment.Offset, segment.EndOffset);
        }

        internal bool InScope(int offset, int endOffset)
        {
            // Both ends must lie inside one stored range, so a span straddling two adjacent ranges
            // is out of scope. With ranges 0–10 and 10–20, span 5–15 gives false and 12–18 gives
            // true.
            return _segments.Any(segment => (segment.Begin.Offset <= offset) && (endOffset <= segment.End.Offset));
        }

        /// <summary>
        /// A range containing the offset wins, with both bounds counted. Otherwise the first range
        /// starting after the offset is returned, or null once the offset is past every range.
        /// </summary>
        internal ScopeSegment FindNext(int offset)
        {
            ScopeSegment nextSegment = _segments.FirstOrDefault(segment => IsInScope(segment, offset));
            if (nextSegment == null)
            {
                nextSegment = _segments.FirstOrDefault(segment => segment.Begin.Offset > offset);
            }
            return nextSegment;
        }

        /// <summary>
        /// Without a containing range, the backward scan returns the last range starting before the
        /// offset. With ranges 0–5 and 10–15 and offset 8, the result is 0–5.
        /// </summary>
        internal ScopeSegment FindPrev(int offset)
        {
            ScopeSegment prevSegment = _segments.FirstOrDefault(segment => IsInScope(segment, offset));

            if (prevSegment == null)
            {
                for (int i = _segments.Count - 1; i >= 0; i--)
                {
                    var segment = _segments[i];
                    if (segment.Begin.Offset < offset)
                    {
                        prevSegment = segment;
                        break;
                    }
                }
            }
            return prevSegment;
        }

        /// <summary>
        /// Intersects the given range with the first stored range that contains either of its ends,
        /// reusing the later begin anchor and the earlier end anchor. Stored range 10–30 and scope
        /// 5–20 yield 10–20. Returns null when neither end lies inside a stored range.
        /// </summary>
        internal ScopeSegment AlignToScope(ScopeSegment scope)
        {
            ScopeSegment alignedSegment = null;
            var currentSegment = _segments.FirstOrDefault(segment => IsInScope(segment, scope.Begin.Offset) || IsInScope(segment, scope.End.Offset));

            if (currentSegment != null)
            {
                var begin = (currentSegment.Begin.Offset > scope.Begin.Offset) ? currentSegment.Begin : scope.Begin;
                var end = (currentSegment.End.Offset < scope.End.Offset) ? currentSegment.End : scope.End;
                alignedSegment = new ScopeSegment(begin, end);
            }
            return alignedSegment;
        }

        public static bool IsInScope(ISegment segment, int offset)
        {
            // Both bounds are inclusive, so an offset equal to EndOffset still counts as inside.
            return (segment.Offset <= offset) && (offset <= segment.EndOffset);
        }

        /// <summary>
        /// Min and Max throw on an empty list, as after Dispose.
        /// </summary>
        internal int SurroundingOffset => _segments.Min(item => item.Begin.Offset);

        internal int SurroundingEndOffset => _segments.Max(item => item.End.Offset);

        #region IDisposable Support

        private bool disposedValue = false; // これは、冗長な呼び出しを検出するために使用されます

        /// <summary>
        /// Clears the list without calling Dispose on each ScopeSegment. The disposedValue flag
        /// turns repeat calls into no-ops.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    _segments.Clear();
                }
                disposedValue = true;
            }
        }

        // このコードは、破棄可能なパターンを正しく実装できるように追加されました。
        public void Dispose()
        {
            // このコードを変更しないでください。クリーンアップ コードを上の Dispose(bool disposing) に記述します。
            Dispose(true);
        }

        #endregion IDisposable Support
    }
}
