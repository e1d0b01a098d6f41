/*
 * Holds a fixed start and end offset pair marking a collapsed range of text, set once at
 * construction.
 */
namespace Jalvador.MotionPerfect.Editor
{
    public class CollapsedSection
    {
        public int StartOffset { get; private set;}
        public int EndOffset { get; private set; }

        public CollapsedSection(int startOffset, int endOffset)
        {
            this.StartOffset = startOffset;
            this.EndOffset = endOffset;
        }
    }
}
