// Stands in for AvalonEdit (ICSharpCode.AvalonEdit.Indentation): how lines are indented (e.g. after Enter).
using System;

using ICSharpCode.AvalonEdit.Document;

namespace ICSharpCode.AvalonEdit.Indentation
{
    public interface IIndentationStrategy
    {
        void IndentLine(TextDocument document, DocumentLine line);
        void IndentLines(TextDocument document, int beginLine, int endLine);
    }

    /// <summary>Gives a line the leading whitespace of the line before it.</summary>
    public class DefaultIndentationStrategy : IIndentationStrategy
    {
        public virtual void IndentLine(TextDocument document, DocumentLine line)
        {
            if (document == null)
                throw new ArgumentNullException("document");
            if (line == null)
                throw new ArgumentNullException("line");
            DocumentLine previous = line.PreviousLine;
            if (previous == null)
                return;
            string indentation = LeadingWhitespace(document, previous);
            int current = LeadingWhitespace(document, line).Length;
            document.Replace(line.Offset, current, indentation);
        }

        /// <summary>Does nothing: copying the indentation of the line before would change nothing useful.</summary>
        public virtual void IndentLines(TextDocument document, int beginLine, int endLine)
        {
        }

        static string LeadingWhitespace(TextDocument document, DocumentLine line)
        {
            int end = line.Offset;
            while (end < line.EndOffset)
            {
                char c = document.GetCharAt(end);
                if (c != ' ' && c != '\t')
                    break;
                end++;
            }
            return document.GetText(line.Offset, end - line.Offset);
        }
    }
}
