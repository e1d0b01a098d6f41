namespace Jalvador.SharedLibrary.TextEditing
{
    /// <summary>
    /// A folded range of a document, by start and end offset, as the folding state is saved and
    /// restored.
    /// </summary>
    public class CollapsedSection
    {
        public int StartOffset { get; private set; }
        public int EndOffset { get; private set; }

        public CollapsedSection(int startOffset, int endOffset)
        {
            StartOffset = startOffset;
            EndOffset = endOffset;
        }
    }
}
