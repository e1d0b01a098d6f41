using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Jalvador.MotionPerfect
{
    using Jalvador.SharedLibrary;
    using Jalvador.SharedLibrary.Interfaces;
    using Jalvador.SharedLibrary.TextEditing;

    /// <summary>
    /// Terminal screen of a controller channel: a read-only text view that interprets the VT100
    /// sequences the controller's command line sends (cursor moves, erase line/screen), raises
    /// LineAdded for every line ended by a line feed and PromptReceived when the ">>" prompt arrives.
    /// </summary>
    public class TerminalOutputVT100 : TextBox, IDisposable
    {
        #region LineAddedEventArgs

        /// <summary> A line completed by a line feed. </summary>
        public class LineAddedEventArgs : EventArgs
        {
            public LineAddedEventArgs(string line)
            {
                String = line;
            }

            /// <summary> Text of the line as shown on the terminal. </summary>
            public string String { get; private set; }
        }

        #endregion

        #region Fields

        private const char Esc = '\x1b';
        private const string Prompt = ">>";
        private const int TabSize = 8;

        private readonly List<StringBuilder> _lines = new List<StringBuilder>();
        private int _row;
        private int _col;

        /// <summary> Escape sequence being received, null outside a sequence. </summary>
        private StringBuilder _escape;

        #endregion

        #region Properties

        /// <summary>
        /// Width of the terminal in characters: a character written past it wraps to the start of
        /// the next line (no LineAdded, that is only for line feeds). 0 or less: no wrapping.
        /// </summary>
        public int TerminalColumns { get; set; }

        #endregion

        #region Construction

        public TerminalOutputVT100()
        {
            IsReadOnly = true;
            IsReadOnlyCaretVisible = true;
            AcceptsReturn = true;
            AcceptsTab = true;
            TextWrapping = TextWrapping.NoWrap;
            FontFamily = new FontFamily("Consolas");
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            _lines.Add(new StringBuilder());
        }

        #endregion

        #region Events

        /// <summary> Raised for every line the controller ends with a line feed. </summary>
        public event EventHandler<LineAddedEventArgs> LineAdded;

        /// <summary> Raised when the controller's prompt ">>" is received. </summary>
        public event EventHandler PromptReceived;

        #endregion

        #region Terminal

        /// <summary> Interprets received characters and shows the result. </summary>
        public void OnProcessIncommingData(char[] data, int offset, int length)
        {
            for (int i = offset; i < offset + length; i++)
            {
                ProcessChar(data[i]);
            }
            UpdateText();
        }

        /// <summary> Brings the terminal cursor into view. </summary>
        public void ScrollToTerminalCaret()
        {
            if (LineCount > 0)
            {
                ScrollToLine(Math.Min(_row, LineCount - 1));
            }
        }

        /// <summary> Clears the screen and puts the cursor home. </summary>
        public void ClearText()
        {
            _lines.Clear();
            _lines.Add(new StringBuilder());
            _row = _col = 0;
            _escape = null;
            UpdateText();
        }

        public void Dispose()
        {
            LineAdded = null;
            PromptReceived = null;
            _lines.Clear();
        }

        private void ProcessChar(char ch)
        {
            if (_escape != null)
            {
                ProcessEscape(ch);
                return;
            }

            switch (ch)
            {
                case Esc:
                    _escape = new StringBuilder();
                    break;
                case '\r':
                    _col = 0;
                    break;
                case '\n':
                    LineAdded?.Invoke(this, new LineAddedEventArgs(_lines[_row].ToString()));
                    _row++;
                    if (_row == _lines.Count)
                        _lines.Add(new StringBuilder());
                    break;
                case '\b':
                    if (_col > 0)
                        _col--;
                    break;
                case '\t':
                    do
                        Put(' ');
                    while (_col % TabSize != 0);
                    break;
                default:
                    if (ch >= ' ')
                    {
                        Put(ch);
                        if (_col == Prompt.Length && _lines[_row].ToString(0, _col) == Prompt)
                            PromptReceived?.Invoke(this, EventArgs.Empty);
                    }
                    break;
            }
        }

        /// <summary> Writes a character over the one under the cursor. </summary>
        private void Put(char ch)
        {
            if (TerminalColumns > 0 && _col >= TerminalColumns)
            {
                _col = 0;
                MoveToRow(_row + 1);
            }
            StringBuilder line = _lines[_row];
            if (line.Length < _col)
                line.Append(' ', _col - line.Length);
            if (_col < line.Length)
                line[_col] = ch;
            else
                line.Append(ch);
            _col++;
        }

        /// <summary>
        /// ESC '[' params final: A up, B down, C right, D left (count, default 1), H/f position
        /// (row;col from 1, counted from the first line kept), J erase screen and K erase line (0 from cursor, 1 to cursor, 2 all);
        /// other finals (m attributes ...) and ESC with any other character are ignored.
        /// </summary>
        private void ProcessEscape(char ch)
        {
            if (_escape.Length == 0)
            {
                if (ch == '[')
                    _escape.Append(ch);
                else
                    _escape = null;
                return;
            }
            if (char.IsDigit(ch) || ch == ';' || ch == '?')
            {
                _escape.Append(ch);
                return;
            }

            string[] args = _escape.ToString(1, _escape.Length - 1).TrimStart('?').Split(';');
            _escape = null;
            int n = Arg(args, 0, 1);
            switch (ch)
            {
                case 'A':
                    _row = Math.Max(0, _row - Math.Max(1, n));
                    break;
                case 'B':
                    MoveToRow(_row + Math.Max(1, n));
                    break;
                case 'C':
                    _col += Math.Max(1, n);
                    break;
                case 'D':
                    _col = Math.Max(0, _col - Math.Max(1, n));
                    break;
                case 'H':
                case 'f':
                    MoveToRow(Math.Max(1, n) - 1);
                    _col = Math.Max(1, Arg(args, 1, 1)) - 1;
                    break;
                case 'J':
                    EraseScreen(Arg(args, 0, 0));
                    break;
                case 'K':
                    EraseLine(_lines[_row], Arg(args, 0, 0));
                    break;
            }
        }

        private static int Arg(string[] args, int index, int defaultValue)
        {
            int value;
            if (index < args.Length && int.TryParse(args[index], out value))
                return value;
            return defaultValue;
        }

        private void MoveToRow(int row)
        {
            while (_lines.Count <= row)
                _lines.Add(new StringBuilder());
            _row = row;
        }

        private void EraseLine(StringBuilder line, int mode)
        {
            switch (mode)
            {
                case 0:
                    if (_col < line.Length)
                        line.Length = _col;
                    break;
                case 1:
                    for (int i = 0; i < Math.Min(_col + 1, line.Length); i++)
                        line[i] = ' ';
                    break;
                default:
                    line.Length = 0;
                    break;
            }
        }

        private void EraseScreen(int mode)
        {
            switch (mode)
            {
                case 0:
                    EraseLine(_lines[_row], 0);
                    _lines.RemoveRange(_row + 1, _lines.Count - _row - 1);
                    break;
                case 1:
                    for (int i = 0; i < _row; i++)
                        _lines[i].Length = 0;
                    EraseLine(_lines[_row], 1);
                    break;
                default:
                    _lines.Clear();
                    MoveToRow(_row);
                    break;
            }
        }

        /// <summary> Shows the lines and puts the caret at the terminal cursor, keeping a selection the user made. </summary>
        private void UpdateText()
        {
            int selStart = SelectionStart;
            int selLength = SelectionLength;

            var text = new StringBuilder();
            int caret = 0;
            for (int i = 0; i < _lines.Count; i++)
            {
                if (i > 0)
                    text.Append(NewLineSeparator);
                if (i == _row)
                    caret = text.Length + Math.Min(_col, _lines[i].Length);
                text.Append(_lines[i]);
            }
            Text = text.ToString();

            if (selLength > 0 && selStart + selLength <= Text.Length)
                Select(selStart, selLength);
            else
                CaretIndex = caret;
        }

        #endregion

        #region Find

        public string NewLineSeparator
        {
            get { return "\r\n"; }
        }

        public bool CanSearchBackwards
        {
            get { return true; }
        }

        public IFindReplaceScopeEntryCollection<FindReplaceScope> SupportedScopes
        {
            get { return EditorFindReplaceScopeEntryCollection.DocumentOnly; }
        }

        public IFindReplaceScopeEntryCollection<FindReplaceContentScope> SupportedContentScopes
        {
            get { return FindReplaceContentScopeEntryCollection.AllScopesText; }
        }

        public void ActivateSearch(IFindReplaceTextParams search)
        {
            search.SupportedScopes = SupportedScopes;
            search.SupportedContentScopes = SupportedContentScopes;
        }

        public void DeactivateSearch()
        {
        }

        /// <summary> Selects the next match after (or before) the selection. The terminal keeps no match object: result is null. </summary>
        public bool FindNext(IFindReplaceTextParams search, bool forward, out IFindReplaceResult result, bool wrapAround)
        {
            result = null;
            Regex regex = search.ToRegex(forward);
            string text = Text;
            int start = forward ? SelectionStart + SelectionLength : SelectionStart;

            Match match = regex.Match(text, start);
            if (!match.Success && wrapAround)
                match = regex.Match(text, forward ? 0 : text.Length);
            if (!match.Success || match.Length == 0)
                return false;

            Focus();
            Select(match.Index, match.Length);
            ScrollToLine(GetLineIndexFromCharacterIndex(match.Index));
            return true;
        }

        /// <summary> The terminal is read-only: nothing is replaced. </summary>
        public bool ReplaceNext(IFindReplaceTextParams search, bool forward, out IFindReplaceResult result, bool wrapAround)
        {
            result = null;
            return false;
        }

        /// <summary> The terminal is read-only: nothing is replaced. </summary>
        public int ReplaceAll(IFindReplaceTextParams search, List<IFindReplaceResult> results)
        {
            return 0;
        }

        #endregion
    }
}
