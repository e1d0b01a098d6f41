// Stands in for AvalonEdit (ICSharpCode.AvalonEdit.Document): a position in a document that follows its changes.
using System;

namespace ICSharpCode.AvalonEdit.Document
{
    /// <summary>How an anchor moves when text is inserted exactly at it.</summary>
    public enum AnchorMovementType
    {
        Default,
        BeforeInsertion,
        AfterInsertion
    }

    public interface ITextAnchor
    {
        int Offset { get; }
        bool IsDeleted { get; }
    }

    public sealed class TextAnchor : ITextAnchor
    {
        readonly TextDocument document;
        int offset;
        bool isDeleted;

        internal TextAnchor(TextDocument document, int offset)
        {
            this.document = document;
            this.offset = offset;
        }

        public TextDocument Document { get { return document; } }
        public AnchorMovementType MovementType { get; set; }
        public bool SurviveDeletion { get; set; }
        public bool IsDeleted { get { return isDeleted; } }
        public event EventHandler Deleted;

        public int Offset
        {
            get
            {
                if (isDeleted)
                    throw new InvalidOperationException("The anchor was deleted.");
                return offset;
            }
        }

        public TextLocation Location { get { return document.GetLocation(Offset); } }
        public int Line { get { return document.GetLineByOffset(Offset).LineNumber; } }
        public int Column { get { return Location.Column; } }

        /// <summary>Follows one change of the document; returns false once the anchor is deleted.</summary>
        internal bool OnDocumentChanged(DocumentChangeEventArgs e)
        {
            if (isDeleted)
                return false;
            if (!SurviveDeletion && e.RemovalLength > 0 && offset > e.Offset && offset < e.Offset + e.RemovalLength)
            {
                isDeleted = true;
                var handler = Deleted;
                if (handler != null)
                    handler(this, EventArgs.Empty);
                return false;
            }
            offset = e.GetNewOffset(offset, MovementType);
            return true;
        }

        public override string ToString()
        {
            return isDeleted ? "[TextAnchor deleted]" : "[TextAnchor Offset=" + offset + "]";
        }
    }

    /// <summary>A segment whose ends are anchors, so it follows the document's changes.</summary>
    public sealed class AnchorSegment : ISegment
    {
        readonly TextAnchor start;
        readonly TextAnchor end;

        public AnchorSegment(TextDocument document, int offset, int length)
        {
            if (document == null)
                throw new ArgumentNullException("document");
            start = document.CreateAnchor(offset);
            start.SurviveDeletion = true;
            start.MovementType = AnchorMovementType.AfterInsertion;
            end = document.CreateAnchor(offset + length);
            end.SurviveDeletion = true;
            end.MovementType = AnchorMovementType.BeforeInsertion;
        }

        public int Offset { get { return start.Offset; } }
        public int Length { get { return Math.Max(0, end.Offset - start.Offset); } }
        public int EndOffset { get { return Offset + Length; } }
    }
}
