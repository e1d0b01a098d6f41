// Stands in for AvalonEdit (ICSharpCode.AvalonEdit.Folding): a folding a strategy proposes.
using ICSharpCode.AvalonEdit.Document;

namespace ICSharpCode.AvalonEdit.Folding
{
    public class NewFolding : ISegment
    {
        public NewFolding()
        {
        }

        internal NewFolding(int start, int end)
        {
            StartOffset = start;
            EndOffset = end;
        }

        public int StartOffset { get; set; }
        public int EndOffset { get; set; }
        public string Name { get; set; }

        int ISegment.Offset { get { return StartOffset; } }
        int ISegment.Length { get { return EndOffset - StartOffset; } }
    }
}
