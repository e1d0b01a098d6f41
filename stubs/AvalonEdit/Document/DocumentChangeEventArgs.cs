// Stands in for AvalonEdit (ICSharpCode.AvalonEdit.Document): what one change did to a document.
using System;

namespace ICSharpCode.AvalonEdit.Document
{
    public class DocumentChangeEventArgs : EventArgs
    {
        readonly int offset;
        readonly ITextSource removedText;
        readonly ITextSource insertedText;

        internal DocumentChangeEventArgs(int offset, string removedText, string insertedText)
        {
            if (offset < 0)
                throw new ArgumentOutOfRangeException("offset", offset, "offset must not be negative");
            this.offset = offset;
            this.removedText = string.IsNullOrEmpty(removedText) ? StringTextSource.Empty : new StringTextSource(removedText);
            this.insertedText = string.IsNullOrEmpty(insertedText) ? StringTextSource.Empty : new StringTextSource(insertedText);
        }

        public int Offset { get { return offset; } }
        public ITextSource RemovedText { get { return removedText; } }
        public ITextSource InsertedText { get { return insertedText; } }
        public int RemovalLength { get { return removedText.TextLength; } }
        public int InsertionLength { get { return insertedText.TextLength; } }

        /// <summary>Where a position of the text before the change is after it.</summary>
        internal int GetNewOffset(int oldOffset, AnchorMovementType movementType)
        {
            int removedEnd = offset + RemovalLength;
            if (oldOffset < offset)
                return oldOffset;
            if (oldOffset > removedEnd)
                return oldOffset + InsertionLength - RemovalLength;
            if (RemovalLength > 0 && oldOffset == removedEnd)
                return offset + InsertionLength;
            return movementType == AnchorMovementType.AfterInsertion ? offset + InsertionLength : offset;
        }
    }
}
