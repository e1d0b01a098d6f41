// Stands in for AvalonEdit (ICSharpCode.AvalonEdit.Utils): turns a document into a FlowDocument block for
// printing: one run per line, lines separated by line breaks (the stand-in highlighter adds no colours).
using System;
using System.Windows.Documents;

using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Highlighting;

namespace ICSharpCode.AvalonEdit.Utils
{
    public static class DocumentPrinter
    {
        public static Block ConvertTextDocumentToBlock(IDocument document, IHighlighter highlighter)
        {
            if (document == null)
                throw new ArgumentNullException("document");
            var paragraph = new Paragraph();
            for (int number = 1; number <= document.LineCount; number++)
            {
                if (number > 1)
                    paragraph.Inlines.Add(new LineBreak());
                IDocumentLine line = document.GetLineByNumber(number);
                paragraph.Inlines.Add(new Run(document.GetText(line)));
            }
            return paragraph;
        }
    }
}
