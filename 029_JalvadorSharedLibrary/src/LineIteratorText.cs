/*
 * Walks a string line by line, splitting on '\n' and dropping a '\r' just before it. Each line is
 * reported as a start offset and length into the original text, plus a zero-based index. A fresh
 * iterator is in the same state Reset produces. For "ab\r\ncd", the first call gives start 0,
 * length 2, index 0; the second gives start 4, length 2, index 1; and the third returns false. A
 * trailing newline does not produce an empty last line, and empty text yields no lines.
 */
using System;
using Jalvador.SharedLibrary.Interfaces;

namespace Jalvador.SharedLibrary
{
    public class LineIteratorText : ILineIterator
    {
        private string _text;
        private int _lineStart = -1;
        private int _lineLength;
        private int _nextSearchPos;
        private int _lineIndex;
        public int LineStart
        {
            get { return _lineStart; }
        }
        public int LineLength
        {
            get
            {
                return _lineLength;
            }
        }
        public int LineIndex
        {
            get
            {
                return _lineIndex;
            }
        }

        public int Offset
        {
            get
            {
                return _lineStart;
            }
        }

        public string Text
        {
            get
            {
                if (_nextSearchPos > _text.Length) return  null;
                return _text.Substring(_lineStart, _lineLength);
            }
        }

        public LineIteratorText(string text)
        {
            _text = text;
        }

        public void Reset()
        {
            _lineStart = -1;
            _lineLength = 0;
            _nextSearchPos = 0;
            _lineIndex = 0;
        }

        public bool MoveNext()
        {
            if (_nextSearchPos >= _text.Length)
            {
                // Past the end, start and index become -1 and length becomes 0.
                _lineStart = -1;
                _lineLength = 0;
                _lineIndex = -1;
                return false;
            }

            int lineEnd = _text.IndexOf('\n', _nextSearchPos);
            if (lineEnd != -1)
            {
                // A negative start means no line has been read yet, so the first line begins at 0
                // and keeps index 0; every later line increments the index.
                if(_lineStart < 0)
                {
                    _lineStart = 0;
                    _lineLength = lineEnd;
                }
                else
                {
                    _lineStart = _nextSearchPos;
                    _lineLength = lineEnd - _lineStart;
                    _lineIndex++;
                }

                _nextSearchPos = lineEnd + 1;

                // Only a '\r' immediately before the '\n' is removed; the length check keeps an
                // empty line from reading the character before its start.
                if (_lineLength > 0 && _text[_lineStart + _lineLength - 1] == '\r')
                    _lineLength--;

                return true;
            }

            // Last line without a terminating '\n': it runs to the end of the text, and the search
            // position moves to the end so the next call returns false.
            if (_lineStart >= 0) _lineIndex++;
            _lineStart = _nextSearchPos;
            _lineLength = _text.Length - _lineStart;
            _nextSearchPos = _text.Length;
            return true;
        }
    }
}
