using System;
using System.Linq;

namespace Jalvador.BaseLib
{
    /// <summary>
    /// Slice of text
    /// </summary>
    public struct Span
    {
        /// <summary>
        /// Position -1 marks the empty span, but IsEmpty checks only the length, so a zero-length
        /// span anywhere is empty too.
        /// </summary>
        public static readonly Span Empty = new Span(-1, 0);

        public int _pos; // position where span starts

        public int _length; // length of the span

        /// <summary>
        /// Position where the span ends
        /// </summary>
        public int End
        {
            // Exclusive end: a span at 2 with length 3 ends at 5.
            get { return _pos + _length; }
        }

        /// <summary>
        /// Gets a value that indicates whether span is empty
        /// </summary>
        public bool IsEmpty
        {
            get { return _length == 0; }
        }

        /// <summary>
        /// Resets span to an empty one
        /// </summary>
        public void Reset()
        {
            _pos = -1;
            _length = 0;
        }

        /// <summary>
        /// Determines if a position is present in this span
        /// </summary>
        /// <param name="i">Position to check. Usually is current position.</param>
        /// <returns>True if position is present in range (pos, pos + length - 1)</returns>
        public bool Contains(int i)
        {
            return (i >= _pos && i < End);
        }

        /// <summary>
        /// Determines if a span is inside this span
        /// </summary>
        /// <param name="s">Span to check</param>
        /// <returns>True if this span starts and ends inside this span.</returns>
        public bool Contains(Span s)
        {
            // Both edges are inclusive: span (2,3) contains itself and the zero-length span at 5.
            return ((s._pos >= _pos) && (s._pos <= End) && (s.End >= _pos) && !(s.End > End));
        }

        public Span(int start, int length)
        {
            _pos = start;
            _length = length;
        }

        public string Substring(string from)
        {
            if (IsEmpty)
            {
                return string.Empty;
            }
            // The string must hold at least End characters or Substring throws.
            return from.Substring(_pos, _length);
        }
    }
}
