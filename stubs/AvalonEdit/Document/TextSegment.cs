// Stands in for AvalonEdit (ICSharpCode.AvalonEdit.Document): a segment whose start and length can be set.
namespace ICSharpCode.AvalonEdit.Document
{
    public class TextSegment : ISegment
    {
        public int StartOffset { get; set; }
        public int Length { get; set; }

        public int EndOffset
        {
            get { return StartOffset + Length; }
            set { Length = value - StartOffset; }
        }

        int ISegment.Offset { get { return StartOffset; } }

        public override string ToString()
        {
            return "[TextSegment Start=" + StartOffset + " Length=" + Length + "]";
        }
    }
}
