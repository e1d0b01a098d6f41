// Stands in for AvalonEdit (ICSharpCode.AvalonEdit.Editing): the caret of a TextArea. It keeps its offset in
// the document (and follows the document's changes); it is never drawn.
using System;

using ICSharpCode.AvalonEdit.Document;

namespace ICSharpCode.AvalonEdit.Editing
{
    public sealed class Caret
    {
        readonly TextArea textArea;
        int offset;
        int visualColumn = -1;

        internal Caret(TextArea textArea)
        {
            this.textArea = textArea;
            DesiredXPos = double.NaN;
        }

        public event EventHandler PositionChanged;

        public double DesiredXPos { get; set; }

        TextDocument Document { get { return textArea.Document; } }

        public int Offset
        {
            get
            {
                TextDocument doc = Document;
                return doc == null ? 0 : Math.Min(offset, doc.TextLength);
            }
            set
            {
                TextDocument doc = Document;
                int newOffset = doc == null ? 0 : Math.Max(0, Math.Min(value, doc.TextLength));
                visualColumn = -1;
                if (newOffset != offset)
                {
                    offset = newOffset;
                    RaisePositionChanged();
                }
            }
        }

        public TextLocation Location
        {
            get
            {
                TextDocument doc = Document;
                return doc == null ? new TextLocation(1, 1) : doc.GetLocation(Offset);
            }
            set { Position = new TextViewPosition(value); }
        }

        public TextViewPosition Position
        {
            get
            {
                TextLocation location = Location;
                return new TextViewPosition(location.Line, location.Column, visualColumn);
            }
            set
            {
                TextDocument doc = Document;
                if (doc == null)
                    return;
                int line = Math.Max(1, Math.Min(value.Line, doc.LineCount));
                Offset = doc.GetOffset(line, Math.Max(1, value.Column));
                visualColumn = value.VisualColumn;
            }
        }

        public int Line
        {
            get { return Location.Line; }
            set { Position = new TextViewPosition(value, Column); }
        }

        public int Column
        {
            get { return Location.Column; }
            set { Position = new TextViewPosition(Line, value); }
        }

        /// <summary>Would scroll the caret into view; nothing is drawn here.</summary>
        public void BringCaretToView()
        {
        }

        internal void OnDocumentChanged(DocumentChangeEventArgs e)
        {
            int newOffset = e.GetNewOffset(offset, AnchorMovementType.AfterInsertion);
            if (newOffset != offset)
            {
                offset = newOffset;
                visualColumn = -1;
                RaisePositionChanged();
            }
        }

        internal void OnDocumentReplaced()
        {
            offset = 0;
            visualColumn = -1;
            RaisePositionChanged();
        }

        void RaisePositionChanged()
        {
            var handler = PositionChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
