/*
 * Steps through a TextDocument's lines in order, exposing a zero-based index and the current
 * line's text; MoveNext must be called before Text or LineIndex describe a line.
 */
using System;
using ICSharpCode.AvalonEdit.Document;
using Jalvador.SharedLibrary.Interfaces;

namespace Jalvador.MotionPerfect.Editor
{
    /// <summary>
    /// Walks through the lines of a text document one after the other.
    /// </summary>
    class DocumentLineIterator : ILineIterator, IDisposable
    {
        private DocumentLine _line;
        private TextDocument _doc;
        /// <summary>
        /// -1 means there is no current line: before the first MoveNext, after the end, and after
        /// Dispose.
        /// </summary>
        private int _lineIndex = -1;

        public DocumentLineIterator(TextDocument doc)
        {
            _doc = doc;
        }

        public void Dispose()
        {
            if (_doc != null)
            {
                _line = null;
                _doc = null;
            }
            _lineIndex = -1;
        }

        public int LineIndex
        {
            get { return _lineIndex; }
        }

        public string Text
        {
            get
            {
                if (_line != null)
                    return _doc.GetText(_line);
                return null;
            }
        }

        /// <summary>
        /// The first call starts at the line containing offset 0 and sets the index to 0. Past the
        /// last line it returns false with the index back at -1 and no current line, so a further
        /// call starts over from the first line. After Dispose it always returns false.
        /// </summary>
        public bool MoveNext()
        {
            if (_doc == null)
                return false;

            if (_line == null)
                _line = _doc.GetLineByOffset(0);
            else
                _line = _line.NextLine;

            if (_line != null)
            {
                _lineIndex++;
                return true;
            }

            _lineIndex = -1;
            return false;
        }
    }
}
