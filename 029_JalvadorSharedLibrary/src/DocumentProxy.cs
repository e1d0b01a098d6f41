using System;
using System.Collections.Generic;

using ICSharpCode.AvalonEdit.Document;

using Jalvador.CommunicationsLibrary.Properties;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// This class enables a document to change it's content while we are enumerating it's lines. 
    /// Changes are applied to document when <see cref="ApplyChanges(int)"/> is called.
    /// </summary>
    public class DocumentProxy
    {
        #region Internal Classes
        internal class CachedLine
        {
            #region Fields
            internal string _text;
            internal bool _isModified;
            internal int _lineNumber;
            internal int _lineOffset;
            internal IDocumentLine _documentLine;
            #endregion Fields

            #region Constructors
            internal CachedLine(string text, int lineNumber, int lineOffset, IDocumentLine docLine)
            {
                _text = text;
                _lineNumber = lineNumber;
                _lineOffset = lineOffset;
                _documentLine = docLine;
            }
            #endregion Constructors
        }
        #endregion Internal Classes

        #region Fields
        LinkedListNode<CachedLine> _firstModified;
        LinkedListNode<CachedLine> _lastModified;
        #endregion Fields

        #region Private Fields
        IDocument _doc;
        LinkedListNode<CachedLine> _lastReadLine;
        LinkedListNode<CachedLine> _lastWrittenLine;
        IDocumentLine _lastReadDocLine;
        int _lineCount;
        #endregion Private Fields

        #region Public Properties
        public int LineCount
        {
            get { return _lineCount; }
        }
        #endregion Public Properties

        #region Constructors
        public DocumentProxy(IDocument doc, int startLine, int lineCount)
        {
            if (doc == null)
            {
                throw new ArgumentNullException("doc");
            }

            if ((startLine < 0) || (startLine > doc.LineCount))
            {
                throw new ArgumentException(string.Format(Localizable.StrStartLineShouldBeBetween0And_0_, doc.LineCount - 1), "startLine");
            }

            if (lineCount <= 0)
            {
                throw new ArgumentException(Localizable.StrLineCountShouldBe1OrMore, "lineCount");
            }

            if ((startLine + lineCount) > doc.LineCount)
            {
                throw new ArgumentException(Localizable.StrStartLineLineCountSpansOutsidePossibleLineRange);
            }

            _doc = doc;
            _lineCount = _doc.LineCount;

            _firstModified = null;
            _lastModified = null;

            int i = startLine;
            IDocumentLine docLine = _lastReadDocLine = doc.GetLineByNumber(i + 1);
            while ((lineCount > 0) && (_lastReadDocLine != null))
            {
                _lastReadLine = Lines.AddLast(new CachedLine(doc.GetText(docLine), i, docLine.Offset, docLine));
                _lastReadDocLine = docLine;
                lineCount--;
                i++;
                docLine = docLine.NextLine;
            }

            _lastWrittenLine = _lastReadLine;
        }
        #endregion Constructors

        internal LinkedList<CachedLine> Lines
        {
            get
            {
                if (_lines == null)
                {
                    _lines = new LinkedList<CachedLine>();
                }

                return _lines;
            }
        }

        LinkedList<CachedLine> _lines;

        #region Public Methods
        public int GetLineOffset(int lineNumber)
        {
            if ((lineNumber < 0) || (lineNumber >= _lineCount))
            {
                throw new ArgumentException(string.Format(Localizable.StrNumberShouldBeBetween0And_0_NowIs_1_, _lineCount - 1, lineNumber), "lineNumber");
            }

            if (_lastReadLine.Value._lineNumber == lineNumber)
            {
                return (_lastReadLine.Value._lineOffset);
            }
            else if (lineNumber < _lastReadLine.Value._lineNumber)
            { 
                for (LinkedListNode<CachedLine> node = _lastReadLine.Previous; node != null; node = node.Previous)
                {
                    if (node.Value._lineNumber == lineNumber)
                    {
                        return node.Value._lineOffset;
                    }
                }
            }
            else if (lineNumber > _lastReadLine.Value._lineNumber)
            {
                for (LinkedListNode<CachedLine> node = _lastReadLine.Next; node != null; node = node.Next)
                {
                    if (node.Value._lineNumber == lineNumber)
                    {
                        return node.Value._lineOffset;
                    }
                }
            }

            return (_doc.GetOffset(lineNumber + 1, 0));
        }

        public int GetOffset(int number, int column)
        {
            string s = GetLine(number);
            if (s.Length + 1 < column)
            {
                throw new ArgumentException(string.Format(Resources.StrColumnShouldBeBetween1And_0_NotIs_1_, s.Length + 1, column), "column");
            }

            return GetLineOffset(number) + column - 1;
        }

        /// <summary> Returns specific LineText </summary>
        /// <remarks> If we have this line modified then it returns modified Text, even if modification is not "committed" </remarks>
        public string GetLine(int number)
        {
            if (number < 0 || number >= _lineCount)
            {
                throw new ArgumentException(string.Format(Localizable.StrNumberShouldBeBetween0And_0_NowIs_1_, _lineCount - 1, number), "number");
            }

            if (_lastReadLine.Value._lineNumber == number)
            {
                return _lastReadLine.Value._text;
            }

            bool bNextLine = (number > _lastReadLine.Value._lineNumber);
            while (number != _lastReadLine.Value._lineNumber)
            {
                CacheLine(bNextLine);
            }

            return _lastReadLine.Value._text;
        }
        #endregion Public Methods

        private void CacheLine(bool bNextLine)
        {
            int lineNum = _lastReadLine.Value._lineNumber;

            var doc = _lastReadLine;
            if (bNextLine)
            {
                _lastReadLine = _lastReadLine.Next;
                if (_lastReadLine == null)
                {
                    _lastReadDocLine = doc.Value._documentLine.NextLine;
                    _lastReadLine = Lines.AddLast(new CachedLine(_doc.GetText(_lastReadDocLine), lineNum + 1, _lastReadDocLine.Offset, _lastReadDocLine));
                }
            }
            else
            {
                _lastReadLine = _lastReadLine.Previous;
                if (_lastReadLine == null)
                {
                    _lastReadDocLine = doc.Value._documentLine.PreviousLine;
                    _lastReadLine = Lines.AddFirst(new CachedLine(_doc.GetText(_lastReadDocLine), lineNum - 1, _lastReadDocLine.Offset , _lastReadDocLine));
                }
            }
        }

        /// <summary> Sets line text=value </summary>
        public void SetLine(int number, string text)
        {
            if (number < Lines.First.Value._lineNumber || number > Lines.Last.Value._lineNumber)
            {
                throw new ArgumentException(string.Format(Localizable.StrLine_0_IsNotCachedAndCannotBeChanged, number), "number");
            }

            if (_lastWrittenLine.Value._lineNumber != number)
            {
                if (number > _lastWrittenLine.Value._lineNumber)
                {
                    _lastWrittenLine = _lastWrittenLine.Next;
                    while (number > _lastWrittenLine.Value._lineNumber)
                    {
                        _lastWrittenLine = _lastWrittenLine.Next;
                    } 
                }
                else
                {
                    _lastWrittenLine = _lastWrittenLine.Previous;
                    while (number < _lastWrittenLine.Value._lineNumber)
                    {
                        _lastWrittenLine = _lastWrittenLine.Previous;
                    }
                }
            }

            _lastWrittenLine.Value._text = text;
            _lastWrittenLine.Value._isModified = true;
            if ((_firstModified == null) || (_firstModified.Value._lineNumber >= number))
            {
                _firstModified = _lastWrittenLine;
            }

            if ((_lastModified == null) || (_lastModified.Value._lineNumber <= number))
            {
                _lastModified = _lastWrittenLine;
            }
        }

        /// <summary>
        /// Applies changes to the IDocument
        /// </summary>
        /// <param name="maxLength"> Maxiumum length of string that we are allowed to readd/write to the document. If greater - missed. </param>
        public void ApplyChanges(int maxLength)
        {
            if (_firstModified != null)
            {
                int number = _firstModified.Value._lineNumber + 1;
                IDocumentLine line = _doc.GetLineByNumber(number);
                LinkedListNode<CachedLine> cur = _firstModified;
                while (true)
                {
                    if (cur.Value._isModified)
                    {
                        if (cur.Value._text.Length <= maxLength)
                        {
                            _doc.Replace(line.Offset, line.Length, cur.Value._text);
                            cur.Value._isModified = false;
                        }
                    }

                    if (cur == _lastModified)
                    {
                        break;
                    }
#if DEBUG
                    if (cur.Next == null)
                    {
                        System.Diagnostics.Debugger.Break();
                    }
#endif
                    cur = cur.Next;
                    number++;
                    line = _doc.GetLineByNumber(number);
                }
            }
        }

        /// <summary>
        ///  Lets you know what line indent has been changed to according to provided text </summary>
        /// <returns> Position of first non-SpaceOrTab character in a specific line </returns>
        public int GetLineIndentChange(int line, string originalText)
        {
            if ((_firstModified == null) || (_lastModified == null) || 
                (line < _firstModified.Value._lineNumber) || (line > _lastModified.Value._lineNumber))
            {
                return 0;
            }

            string text = GetLine(line);
            int indent = 0;
            while ((indent < text.Length) && char.IsWhiteSpace(text[indent]))
            {
                indent++;
            }

            int origIndent = 0;
            while ((origIndent < originalText.Length) && char.IsWhiteSpace(originalText[origIndent]))
            {
                origIndent++;
            }

            return indent - origIndent;
        }
    }
}
