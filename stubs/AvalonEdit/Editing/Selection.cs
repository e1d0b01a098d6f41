// Stands in for AvalonEdit (ICSharpCode.AvalonEdit.Editing): the selection of a TextArea: empty or one range.
using System;
using System.Collections.Generic;

using ICSharpCode.AvalonEdit.Document;

namespace ICSharpCode.AvalonEdit.Editing
{
    /// <summary>A selected range of a document.</summary>
    public class SelectionSegment : ISegment
    {
        readonly int startOffset, endOffset;

        internal SelectionSegment(int startOffset, int endOffset)
        {
            this.startOffset = Math.Min(startOffset, endOffset);
            this.endOffset = Math.Max(startOffset, endOffset);
        }

        public int StartOffset { get { return startOffset; } }
        public int EndOffset { get { return endOffset; } }
        public int Offset { get { return startOffset; } }
        public int Length { get { return endOffset - startOffset; } }
    }

    public abstract class Selection
    {
        readonly TextArea textArea;

        internal Selection(TextArea textArea)
        {
            if (textArea == null)
                throw new ArgumentNullException("textArea");
            this.textArea = textArea;
        }

        internal TextArea TextArea { get { return textArea; } }

        public static Selection Create(TextArea textArea, int startOffset, int endOffset)
        {
            if (textArea == null)
                throw new ArgumentNullException("textArea");
            if (startOffset == endOffset)
                return textArea.EmptySelection;
            return new SimpleSelection(textArea, startOffset, endOffset);
        }

        public static Selection Create(TextArea textArea, ISegment segment)
        {
            if (segment == null)
                throw new ArgumentNullException("segment");
            return Create(textArea, segment.Offset, segment.EndOffset);
        }

        public abstract ISegment SurroundingSegment { get; }
        public abstract IEnumerable<SelectionSegment> Segments { get; }

        internal virtual bool IsEmpty { get { return Length == 0; } }

        public virtual int Length
        {
            get
            {
                ISegment s = SurroundingSegment;
                return s == null ? 0 : s.Length;
            }
        }

        public virtual string GetText()
        {
            TextDocument doc = textArea.Document;
            if (doc == null)
                return string.Empty;
            var text = new System.Text.StringBuilder();
            foreach (SelectionSegment s in Segments)
                text.Append(doc.GetText(s));
            return text.ToString();
        }

        /// <summary>Replaces the selected text, or inserts at the caret when nothing is selected.</summary>
        public abstract void ReplaceSelectionWithText(string newText);
    }

    sealed class EmptySelection : Selection
    {
        public EmptySelection(TextArea textArea)
            : base(textArea)
        {
        }

        public override ISegment SurroundingSegment { get { return null; } }
        public override IEnumerable<SelectionSegment> Segments { get { return new SelectionSegment[0]; } }
        internal override bool IsEmpty { get { return true; } }
        public override int Length { get { return 0; } }
        public override string GetText() { return string.Empty; }

        public override void ReplaceSelectionWithText(string newText)
        {
            TextDocument doc = TextArea.Document;
            if (doc == null || string.IsNullOrEmpty(newText))
                return;
            int offset = TextArea.Caret.Offset;
            doc.Insert(offset, newText);
            TextArea.Caret.Offset = offset + newText.Length;
        }
    }

    sealed class SimpleSelection : Selection
    {
        readonly int startOffset, endOffset;

        public SimpleSelection(TextArea textArea, int startOffset, int endOffset)
            : base(textArea)
        {
            this.startOffset = startOffset;
            this.endOffset = endOffset;
        }

        public override ISegment SurroundingSegment
        {
            get { return new SelectionSegment(startOffset, endOffset); }
        }

        public override IEnumerable<SelectionSegment> Segments
        {
            get { return new[] { new SelectionSegment(startOffset, endOffset) }; }
        }

        public override void ReplaceSelectionWithText(string newText)
        {
            TextDocument doc = TextArea.Document;
            if (doc == null)
                return;
            int start = Math.Min(startOffset, endOffset);
            int length = Math.Abs(endOffset - startOffset);
            doc.Replace(start, length, newText ?? string.Empty);
            TextArea.ClearSelection();
            TextArea.Caret.Offset = start + (newText ?? string.Empty).Length;
        }
    }
}
