/*
 * Strips the whitespace in front of the first word of each line it is asked to indent, unless that
 * spot lies in a comment. IndentLines applies the same rule line by line over an inclusive range
 * of line numbers.
 */
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Folding;
using ICSharpCode.AvalonEdit.Indentation;
using System.Diagnostics.CodeAnalysis;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    [ExcludeFromCodeCoverage]
    class GlobalDefinesEditorIndentationStrategy : DefaultIndentationStrategy
    {
        #region Fields
        /// <summary>
        /// Set while a line is being rewritten, so IndentLine calls made during the rewrite return
        /// at once.
        /// </summary>
        private bool _indentingLines;
        #endregion

        public override void IndentLine(TextDocument document, DocumentLine line)
        {
            if (_indentingLines)
                return;

            try
            {
                _indentingLines = true;

                var lineText = document.GetText(line);
                int posStart;
                int posEnd;
                bool eol;

                // posStart is where the first word begins; for example, "   FOO" gives 3 and the
                // line becomes "FOO".
                var word = Models.STParser.EatWord(lineText, 0, lineText.Length, out posStart, out posEnd, out eol,
                    Models.STParser.IsCommentToken);

                var isInComment = Models.STParser.IsInComment(line.Offset + posStart - 1, document.Text);

                var newLine = lineText;

                // Blank or whitespace-only lines have no word and stay unchanged.
                if (!isInComment && !string.IsNullOrWhiteSpace(word))
                {
                    newLine = lineText.Substring(posStart);
                }

                // The document is only edited when something was actually stripped.
                if (newLine != lineText)
                    document.Replace(line, newLine);
            }
            finally
            {
                _indentingLines = false;
            }
        }

        public override void IndentLines(TextDocument document, int beginLine, int endLine)
        {
            for (int i = beginLine; i <= endLine; i++)
            {
                var line = document.GetLineByNumber(i);
                if (line != null)
                    IndentLine(document, line);
            }
        }
    }
}
