namespace Jalvador.BaseLib
{
    /// <summary>
    /// Represents a span in the source file, usually for an element's tags, with additional
    /// information about the span (depth and margins).
    /// </summary>
    public struct RefSpan
    {
        /// <summary>
        /// The total location of the span
        /// </summary>
        public Span Span;

        /// <summary>
        /// Nesting depth at the beginning of the span
        /// </summary>
        public int depth;

        /// <summary>
        /// Size of the left-hand margin
        /// </summary>
        public int marginStart;

        /// <summary>
        /// Size of the right-hand margin
        /// </summary>
        public int marginEnd;

        public int Start { get { return Span._pos; } }
        public int Length { get { return Span._length; } }
        public int End { get { return Span.End; } }

        public bool IsEmpty { get { return Span.IsEmpty; } }

        public string Substring(string from)
        {
            return Span.Substring(from);
        }

        /// <summary>
        /// Margins are trimmed from both ends: a span at 10 of length 8 with margins 2 and 3 gives
        /// inner start 12, length 3 and end 15.
        /// </summary>
        public int InnerStart { get { return Span._pos + marginStart; } }
        public int InnerLength { get { return Span._length - (marginStart + marginEnd); } }
        public int InnerEnd { get { return Span.End - marginEnd; } }
        /// <summary>
        /// Margins that add up to the length or more count as empty, so InnerSubstring never passes
        /// a zero or negative length.
        /// </summary>
        public bool InnerIsEmpty { get { return Span._length <= (marginStart + marginEnd); } }

        public string InnerSubstring(string from)
        {
            if (!InnerIsEmpty)
            {
                return from.Substring(InnerStart, InnerLength);
            }
            return string.Empty;
        }
        public void Reset()
        {
            Span.Reset();
            // Margins and depth are cleared as well, leaving Span at position -1.
            marginEnd = marginStart = 0;
            depth = 0;
        }
    }
}
