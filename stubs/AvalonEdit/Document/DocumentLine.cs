// Stands in for AvalonEdit (ICSharpCode.AvalonEdit.Document): one line of a TextDocument.
namespace ICSharpCode.AvalonEdit.Document
{
    /// <summary>A line of a document: its text without the line break (Offset/Length) and the break after it.</summary>
    public interface IDocumentLine : ISegment
    {
        int LineNumber { get; }
        IDocumentLine PreviousLine { get; }
        IDocumentLine NextLine { get; }
    }

    public sealed class DocumentLine : IDocumentLine
    {
        internal TextDocument document;
        internal int index;
        internal int offset;
        internal int length;
        internal int delimiterLength;
        bool isDeleted;

        internal DocumentLine(TextDocument document)
        {
            this.document = document;
        }

        public int Offset { get { return offset; } }
        public int Length { get { return length; } }
        public int EndOffset { get { return offset + length; } }
        internal int TotalLength { get { return length + delimiterLength; } }
        internal int DelimiterLength { get { return delimiterLength; } }
        public int LineNumber { get { return isDeleted ? 0 : index + 1; } }
        public bool IsDeleted { get { return isDeleted; } }

        public DocumentLine PreviousLine
        {
            get { return (isDeleted || index == 0) ? null : document.LineAt(index - 1); }
        }

        public DocumentLine NextLine
        {
            get { return (isDeleted || index + 1 >= document.LineCount) ? null : document.LineAt(index + 1); }
        }

        IDocumentLine IDocumentLine.PreviousLine { get { return PreviousLine; } }
        IDocumentLine IDocumentLine.NextLine { get { return NextLine; } }

        internal void MarkDeleted()
        {
            isDeleted = true;
        }

        public override string ToString()
        {
            return isDeleted ? "[DocumentLine deleted]"
                : "[DocumentLine Number=" + LineNumber + " Offset=" + offset + " Length=" + length + "]";
        }
    }
}
