// Stands in for AvalonEdit (ICSharpCode.AvalonEdit.Document): a document seen through an interface.
namespace ICSharpCode.AvalonEdit.Document
{
    public interface IDocument
    {
        string Text { get; set; }
        int TextLength { get; }
        int LineCount { get; }
        IDocumentLine GetLineByNumber(int lineNumber);
        IDocumentLine GetLineByOffset(int offset);
        int GetOffset(int line, int column);
        string GetText(int offset, int length);
        string GetText(ISegment segment);
        void Replace(int offset, int length, string newText);
        ITextAnchor CreateAnchor(int offset);
    }
}
