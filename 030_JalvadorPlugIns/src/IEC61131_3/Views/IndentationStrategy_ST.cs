using System;
using System.Linq;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Indentation;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.PlugIns.IEC61131_3.Properties;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    /// <summary>
    /// Indents structured text by its blocks: a line after one that opens a block (IF ... THEN,
    /// ELSE, FOR ... DO, WHILE ... DO, REPEAT, CASE ... OF, a VAR scope, STRUCT) goes one level in,
    /// a line that closes one (END_IF, END_FOR, END_WHILE, UNTIL, END_REPEAT, END_CASE, END_VAR,
    /// END_STRUCT, and ELSE/ELSIF themselves) one level out. A level is the editor's tab size in
    /// spaces; lines inside a comment are left as they are. IndentationCompleted tells when a
    /// pass is done.
    /// </summary>
    public class IndentationStrategy_ST : DefaultIndentationStrategy
    {
        private static readonly string[] s_openers = { "IF", "ELSIF", "ELSE", "FOR", "WHILE", "REPEAT", "CASE", "STRUCT", "UNION", "TYPE",
                                                       "VAR", "VAR_INPUT", "VAR_OUTPUT", "VAR_IN_OUT", "VAR_GLOBAL", "VAR_EXTERNAL", "VAR_TEMP" };
        private static readonly string[] s_closers = { "END_IF", "ELSIF", "ELSE", "END_FOR", "END_WHILE", "UNTIL", "END_REPEAT", "END_CASE",
                                                       "END_STRUCT", "END_UNION", "END_TYPE", "END_VAR" };

        private readonly TextEditor _editor;
        private bool _indenting;

        public IndentationStrategy_ST(TextEditor editor)
        {
            _editor = editor;
        }

        /// <summary>
        /// A line, or a group of lines, was indented.
        /// </summary>
        public event EventHandler IndentationCompleted;

        private static int TabSize
        {
            get { return Math.Max(1, (int)EditorSettings.Default.NewTabSize); }
        }

        private static string FirstWord(string text, out int start)
        {
            start = 0;
            while (start < text.Length && char.IsWhiteSpace(text[start]))
                start++;
            int end = start;
            while (end < text.Length && (char.IsLetterOrDigit(text[end]) || text[end] == '_'))
                end++;
            return text.Substring(start, end - start).ToUpperInvariant();
        }

        private static bool Opens(string word)
        {
            return s_openers.Contains(word);
        }

        private static bool Closes(string word)
        {
            return s_closers.Contains(word);
        }

        /// <summary>
        /// The indent a line gets from the line above it that is not empty.
        /// </summary>
        private static int IndentFor(TextDocument document, DocumentLine line, string firstWord)
        {
            DocumentLine previous = line.PreviousLine;
            while (previous != null && string.IsNullOrWhiteSpace(document.GetText(previous)))
                previous = previous.PreviousLine;
            if (previous == null)
                return 0;
            int previousStart;
            string previousWord = FirstWord(document.GetText(previous), out previousStart);
            int indent = previousStart;
            if (Opens(previousWord))
                indent += TabSize;
            if (Closes(firstWord))
                indent -= TabSize;
            return Math.Max(0, indent);
        }

        public override void IndentLine(TextDocument document, DocumentLine line)
        {
            if (_indenting)
                return;
            try
            {
                _indenting = true;
                string text = document.GetText(line);
                int start;
                string word = FirstWord(text, out start);
                if (line.Offset > 0 && STParser.IsInComment(line.Offset + start - 1, document.Text))
                    return;
                string newText = new string(' ', IndentFor(document, line, word)) + text.Substring(start);
                if (newText != text)
                    document.Replace(line, newText);
            }
            finally
            {
                _indenting = false;
            }
            IndentationCompleted?.Invoke(this, EventArgs.Empty);
        }

        public override void IndentLines(TextDocument document, int beginLine, int endLine)
        {
            for (int number = beginLine; number <= endLine; number++)
            {
                DocumentLine line = document.GetLineByNumber(number);
                if (line != null)
                    IndentLine(document, line);
            }
        }
    }
}
