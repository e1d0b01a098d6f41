// Stands in for AvalonEdit (ICSharpCode.AvalonEdit.Highlighting): the highlighter of a document. It keeps its
// document and definition; nothing is drawn, so it computes no highlighting.
using System;

using ICSharpCode.AvalonEdit.Document;

namespace ICSharpCode.AvalonEdit.Highlighting
{
    public interface IHighlighter
    {
    }

    public class DocumentHighlighter : IHighlighter
    {
        readonly TextDocument document;
        readonly IHighlightingDefinition definition;

        public DocumentHighlighter(TextDocument document, IHighlightingDefinition definition)
        {
            if (document == null)
                throw new ArgumentNullException("document");
            if (definition == null)
                throw new ArgumentNullException("definition");
            this.document = document;
            this.definition = definition;
        }

        /// <summary>Would drop the highlighting computed so far; none is computed here.</summary>
        public void InvalidateHighlighting()
        {
        }
    }
}
