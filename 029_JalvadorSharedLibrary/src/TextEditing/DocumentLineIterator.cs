/*
 * Walks an AvalonEdit TextDocument line by line, exposing the current line's zero-based index,
 * start offset and text. It starts before the first line, so MoveNext must be called before
 * reading; LineIndex and Offset are then -1 and Text is null. Past the last line MoveNext returns
 * false and resets the index to -1. Dispose drops the document, so later MoveNext calls return
 * false.
 */
using ICSharpCode.AvalonEdit.Document;

using Jalvador.SharedLibrary.Interfaces;

namespace Jalvador.SharedLibrary.TextEditing
{
    public class DocumentLineIterator : ILineIterator
    {
        DocumentLine _line;
        int _lineIndex = -1;

        TextDocument _doc;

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

        public int LineIndex { get { return _lineIndex; } }

        public int Offset { get { return _line == null ? -1 : _line.Offset; } }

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
        /// The first call takes the line at offset 0; every later call follows NextLine, which is
        /// null after the last line.
        /// </summary>
        public bool MoveNext()
        {
            if (_doc == null)
                return false;

            if (_line == null)
            {
                _line = _doc.GetLineByOffset(0);
            }
            else _line = _line.NextLine;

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
