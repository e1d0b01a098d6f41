/*
 * Keeps a whole string together with a position and length inside it, checks that range on
 * construction, and returns the covered substring from ToString.
 */
using System;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Represents a part of a text document.
    /// </summary>
    public class TextSegment
    {
        private string _text;
        private int _segmentPos;
        private int _segmentLength;

        public TextSegment(string text, int segmentPos, int segmentLength)
        {
            if (text == null) throw new ArgumentNullException("text");
            // The start must lie inside the text, except that empty text skips this check. For
            // "abc", positions 0 to 2 are accepted and 3 is rejected.
            if (segmentPos < 0 || (segmentPos >= text.Length && text.Length > 0))
                throw new ArgumentException(string.Format(Localizable.StrSegmentPos_0_NotInRange0_1_, segmentPos, text.Length - 1), "segmentPos");
            // The segment must end within the text. For "abc", position 2 with length 1 passes and
            // length 2 fails. With empty text, only position 0 and length 0 get through both
            // checks.
            if (segmentLength < 0 || segmentPos + segmentLength > text.Length)
                throw new ArgumentException(string.Format(Localizable.StrSegmentLength_0_NotInRange0_1_, segmentLength, text.Length), "segmentLength");
            _text = text;
            _segmentLength = segmentLength;
            _segmentPos = segmentPos;
        }


        public string Text { get { return _text; } }
        /// <summary>
        /// Derived classes can move or resize the segment through these setters, which do not
        /// repeat the constructor's range checks.
        /// </summary>
        public int SegmentPos { get { return _segmentPos; } protected set { _segmentPos = value; } }
        public int SegmentLength { get { return _segmentLength; } protected set { _segmentLength = value; } }

        public override string ToString()
        {
            // Empty text returns an empty string without calling Substring.
            if(string.IsNullOrEmpty(_text)) return string.Empty;
            return _text.Substring(_segmentPos, _segmentLength);
        }
    }
}
