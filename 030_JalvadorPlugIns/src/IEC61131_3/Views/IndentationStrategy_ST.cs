using System;
using System.Collections.Generic;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Indentation;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    /// <summary>
    /// Indents structured text by its blocks, as STTraverser reports them (the same scopes the
    /// folding strategy folds): each line gets the indent of the scopes around it, a level being
    /// the editor's tab size in spaces; lines inside a comment are left as they are.
    /// IndentationCompleted tells when a pass is done.
    /// </summary>
    public class IndentationStrategy_ST : DefaultIndentationStrategy, ITraverseCode<IDocument>
    {
        private readonly TextEditor _editor;
        private readonly Dictionary<int, int> _indents = new Dictionary<int, int>();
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

        public override void IndentLine(TextDocument document, DocumentLine line)
        {
            IndentLines(document, line.LineNumber, line.LineNumber);
        }

        public override void IndentLines(TextDocument document, int beginLine, int endLine)
        {
            if (_indenting)
                return;
            try
            {
                _indenting = true;
                // The text is traversed from its start, so a line's indent counts every scope
                // opened above it; the lines are changed once the traversal is done.
                _indents.Clear();
                STTraverser.TraverseCode(document, 1, 0, document.LineCount, TabSize, this);
                for (int number = beginLine; number <= endLine; number++)
                {
                    int indent;
                    if (!_indents.TryGetValue(number, out indent))
                        continue;
                    DocumentLine line = document.GetLineByNumber(number);
                    int leadingSpaces = STParser.CountLeadingSpaces(document.GetText(line));
                    string newIndent = new string(' ', Math.Max(0, indent));
                    if (document.GetText(line.Offset, leadingSpaces) != newIndent)
                        document.Replace(line.Offset, leadingSpaces, newIndent);
                }
            }
            finally
            {
                _indenting = false;
            }
            IndentationCompleted?.Invoke(this, EventArgs.Empty);
        }

        #region ITraverseCode<IDocument> Members

        public bool OnScopeOpen(int line, string text, int indent, string openingTag, int offset, int tabWidth, bool isLabel)
        {
            return true;
        }

        public bool OnScopeClosed(int line, int indent, string closingTag)
        {
            return true;
        }

        public bool OnLineTraversed(IDocument dp, int startLine, int currLine, int indent, int leadingSpaces, int tabWidth, bool currentScopeAffectsIndent, int maxLineLength)
        {
            _indents[currLine] = indent;
            return true;
        }

        public bool OnCommentTraversed(IDocument dp, int line, int startOffset, int endOffset)
        {
            return true;
        }

        #endregion
    }
}
