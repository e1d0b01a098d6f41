// Stands in for AvalonEdit (ICSharpCode.AvalonEdit.Folding): a folding of a document; its ends follow the
// document's changes.
using System;

using ICSharpCode.AvalonEdit.Document;

namespace ICSharpCode.AvalonEdit.Folding
{
    public sealed class FoldingSection : ISegment
    {
        readonly TextAnchor start;
        readonly TextAnchor end;

        internal FoldingSection(FoldingManager manager, int startOffset, int endOffset)
        {
            start = manager.Document.CreateAnchor(startOffset);
            start.SurviveDeletion = true;
            start.MovementType = AnchorMovementType.AfterInsertion;
            end = manager.Document.CreateAnchor(endOffset);
            end.SurviveDeletion = true;
            end.MovementType = AnchorMovementType.BeforeInsertion;
        }

        public int StartOffset { get { return start.Offset; } }
        public int EndOffset { get { return Math.Max(start.Offset, end.Offset); } }
        int ISegment.Offset { get { return StartOffset; } }
        int ISegment.Length { get { return EndOffset - StartOffset; } }

        /// <summary>Whether the folding is collapsed (kept; nothing is drawn).</summary>
        public bool IsFolded { get; set; }
    }
}
