// Stands in for AvalonEdit (ICSharpCode.AvalonEdit.Document): a stretch of a document's text.
namespace ICSharpCode.AvalonEdit.Document
{
    /// <summary>A stretch of text: start offset and length.</summary>
    public interface ISegment
    {
        int Offset { get; }
        int Length { get; }
        int EndOffset { get; }
    }

    /// <summary>A fixed segment.</summary>
    public struct SimpleSegment : ISegment
    {
        readonly int offset;
        readonly int length;

        public SimpleSegment(int offset, int length)
        {
            this.offset = offset;
            this.length = length;
        }

        public int Offset { get { return offset; } }
        public int Length { get { return length; } }
        public int EndOffset { get { return offset + length; } }

        public override string ToString()
        {
            return "[Offset=" + offset + ", Length=" + length + "]";
        }
    }
}
