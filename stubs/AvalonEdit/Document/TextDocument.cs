// Stands in for AvalonEdit (ICSharpCode.AvalonEdit.Document): the text of an editor, its lines, anchors,
// change events and undo history. Uses no WPF types, so it runs anywhere.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;

namespace ICSharpCode.AvalonEdit.Document
{
    public sealed class TextDocument : IDocument
    {
        readonly StringBuilder text = new StringBuilder();
        string cachedText;
        readonly List<DocumentLine> lines = new List<DocumentLine>();
        readonly List<WeakReference> anchors = new List<WeakReference>();
        readonly List<ILineTracker> lineTrackers = new List<ILineTracker>();
        readonly UndoStack undoStack = new UndoStack();
        int updateDepth;
        // what the document looked like when the outermost update began, for the events raised at its end
        bool changedInUpdate;
        readonly System.Threading.Thread owner = System.Threading.Thread.CurrentThread;

        public TextDocument()
        {
            Rebuild();
        }

        #region events
        public event EventHandler<DocumentChangeEventArgs> Changed;
        public event EventHandler TextChanged;
        public event EventHandler UpdateStarted;
        public event EventHandler UpdateFinished;
        #endregion

        public UndoStack UndoStack { get { return undoStack; } }
        public IList<ILineTracker> LineTrackers { get { return lineTrackers; } }
        public IList<DocumentLine> Lines { get { return new ReadOnlyCollection<DocumentLine>(lines); } }
        public int LineCount { get { return lines.Count; } }
        public int TextLength { get { return text.Length; } }

        public string Text
        {
            get
            {
                if (cachedText == null)
                    cachedText = text.ToString();
                return cachedText;
            }
            set
            {
                Replace(0, text.Length, value ?? string.Empty);
            }
        }

        /// <summary>Throws unless called on the thread that created the document.</summary>
        public void VerifyAccess()
        {
            if (System.Threading.Thread.CurrentThread != owner)
                throw new InvalidOperationException("The document can be used only on the thread that created it.");
        }

        #region reading
        internal DocumentLine LineAt(int index)
        {
            return lines[index];
        }

        public DocumentLine GetLineByNumber(int number)
        {
            if (number < 1 || number > lines.Count)
                throw new ArgumentOutOfRangeException("number", number, "Value must be between 1 and " + lines.Count);
            return lines[number - 1];
        }

        public DocumentLine GetLineByOffset(int offset)
        {
            CheckOffset(offset);
            // the last line whose start is at or before offset
            int lo = 0, hi = lines.Count - 1;
            while (lo < hi)
            {
                int mid = (lo + hi + 1) / 2;
                if (lines[mid].offset <= offset)
                    lo = mid;
                else
                    hi = mid - 1;
            }
            return lines[lo];
        }

        IDocumentLine IDocument.GetLineByNumber(int lineNumber) { return GetLineByNumber(lineNumber); }
        IDocumentLine IDocument.GetLineByOffset(int offset) { return GetLineByOffset(offset); }

        public int GetOffset(int line, int column)
        {
            DocumentLine docLine = GetLineByNumber(line);
            if (column <= 0)
                return docLine.offset;
            if (column > docLine.length)
                return docLine.offset + docLine.length;
            return docLine.offset + column - 1;
        }

        public int GetOffset(TextLocation location)
        {
            return GetOffset(location.Line, location.Column);
        }

        public TextLocation GetLocation(int offset)
        {
            DocumentLine line = GetLineByOffset(offset);
            return new TextLocation(line.LineNumber, offset - line.offset + 1);
        }

        public char GetCharAt(int offset)
        {
            if (offset < 0 || offset >= text.Length)
                throw new ArgumentOutOfRangeException("offset", offset, "Value must be between 0 and " + (text.Length - 1));
            return text[offset];
        }

        public string GetText(int offset, int length)
        {
            CheckRange(offset, length);
            return text.ToString(offset, length);
        }

        public string GetText(ISegment segment)
        {
            if (segment == null)
                throw new ArgumentNullException("segment");
            return GetText(segment.Offset, segment.Length);
        }

        void CheckOffset(int offset)
        {
            if (offset < 0 || offset > text.Length)
                throw new ArgumentOutOfRangeException("offset", offset, "Value must be between 0 and " + text.Length);
        }

        void CheckRange(int offset, int length)
        {
            CheckOffset(offset);
            if (length < 0 || offset + length > text.Length)
                throw new ArgumentOutOfRangeException("length", length, "Value must be between 0 and " + (text.Length - offset));
        }
        #endregion

        #region anchors
        public TextAnchor CreateAnchor(int offset)
        {
            CheckOffset(offset);
            var anchor = new TextAnchor(this, offset);
            anchors.Add(new WeakReference(anchor));
            return anchor;
        }

        ITextAnchor IDocument.CreateAnchor(int offset)
        {
            return CreateAnchor(offset);
        }
        #endregion

        #region updates
        public bool IsInUpdate { get { return updateDepth > 0; } }

        internal void BeginUpdate()
        {
            if (updateDepth++ == 0)
            {
                changedInUpdate = false;
                undoStack.StartUndoGroup();
                Raise(UpdateStarted);
            }
        }

        internal void EndUpdate()
        {
            if (updateDepth == 0)
                throw new InvalidOperationException("EndUpdate without BeginUpdate.");
            if (--updateDepth == 0)
            {
                undoStack.EndUndoGroup();
                RaiseAfterChange(changedInUpdate);
                Raise(UpdateFinished);
            }
        }

        public IDisposable RunUpdate()
        {
            BeginUpdate();
            return new UpdateScope(this);
        }

        sealed class UpdateScope : IDisposable
        {
            TextDocument document;

            public UpdateScope(TextDocument document)
            {
                this.document = document;
            }

            public void Dispose()
            {
                if (document != null)
                {
                    document.EndUpdate();
                    document = null;
                }
            }
        }
        #endregion

        #region changing
        public void Insert(int offset, string text)
        {
            Replace(offset, 0, text);
        }

        public void Remove(int offset, int length)
        {
            Replace(offset, length, string.Empty);
        }

        public void Replace(ISegment segment, string text)
        {
            if (segment == null)
                throw new ArgumentNullException("segment");
            Replace(segment.Offset, segment.Length, text);
        }

        public void Replace(int offset, int length, string newText)
        {
            CheckRange(offset, length);
            newText = newText ?? string.Empty;
            if (length == 0 && newText.Length == 0)
                return;
            var e = new DocumentChangeEventArgs(offset, text.ToString(offset, length), newText);
            BeginChange();
            try
            {
                text.Remove(offset, length);
                text.Insert(offset, newText);
                cachedText = null;
                UpdateLines(offset, length, newText.Length);
                foreach (ILineTracker tracker in lineTrackers.ToArray())
                    tracker.ChangeComplete(e);
                MoveAnchors(e);
                undoStack.Push(new ChangeOperation(this, e));

                var changed = Changed;
                if (changed != null)
                    changed(this, e);
                changedInUpdate = true;
            }
            finally
            {
                EndChange();
            }
        }

        // a single change outside BeginUpdate raises its own TextChanged etc.
        void BeginChange()
        {
            if (updateDepth == 0)
                changedInUpdate = false;
            updateDepth++;
        }

        void EndChange()
        {
            if (--updateDepth == 0)
                RaiseAfterChange(changedInUpdate);
        }

        void RaiseAfterChange(bool changed)
        {
            if (!changed)
                return;
            Raise(TextChanged);
        }

        void Raise(EventHandler handler)
        {
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        void MoveAnchors(DocumentChangeEventArgs e)
        {
            for (int i = anchors.Count - 1; i >= 0; i--)
            {
                var anchor = anchors[i].Target as TextAnchor;
                if (anchor == null || !anchor.OnDocumentChanged(e))
                    anchors.RemoveAt(i);
            }
        }

        /// <summary>Undoes/redoes one change by replacing the text back.</summary>
        sealed class ChangeOperation : IUndoableOperation
        {
            readonly TextDocument document;
            readonly DocumentChangeEventArgs change;

            public ChangeOperation(TextDocument document, DocumentChangeEventArgs change)
            {
                this.document = document;
                this.change = change;
            }

            public void Undo()
            {
                document.Replace(change.Offset, change.InsertionLength, change.RemovedText.Text);
            }

            public void Redo()
            {
                document.Replace(change.Offset, change.RemovalLength, change.InsertedText.Text);
            }
        }
        #endregion

        #region line bookkeeping
        /// <summary>Splits text[start, end) into (length, delimiter length) pairs; the last piece has no delimiter.</summary>
        List<KeyValuePair<int, int>> Split(int start, int end)
        {
            var result = new List<KeyValuePair<int, int>>();
            int lineStart = start;
            for (int i = start; i < end; i++)
            {
                char c = text[i];
                if (c == '\n' || c == '\r')
                {
                    int delimiter = (c == '\r' && i + 1 < end && text[i + 1] == '\n') ? 2 : 1;
                    result.Add(new KeyValuePair<int, int>(i - lineStart, delimiter));
                    i += delimiter - 1;
                    lineStart = i + 1;
                }
            }
            result.Add(new KeyValuePair<int, int>(end - lineStart, 0));
            return result;
        }

        void Rebuild()
        {
            foreach (DocumentLine old in lines)
                old.MarkDeleted();
            lines.Clear();
            int offset = 0;
            foreach (KeyValuePair<int, int> piece in Split(0, text.Length))
            {
                var line = new DocumentLine(this) { index = lines.Count, offset = offset, length = piece.Key, delimiterLength = piece.Value };
                lines.Add(line);
                offset += piece.Key + piece.Value;
            }
            foreach (ILineTracker tracker in lineTrackers.ToArray())
                tracker.RebuildDocument();
        }

        /// <summary>Re-splits the lines touched by replacing removedLength characters at offset by insertedLength ones.</summary>
        void UpdateLines(int offset, int removedLength, int insertedLength)
        {
            // lines touched, by the text before the change
            int first = IndexOfLineAt(offset);
            int last = IndexOfLineAt(offset + removedLength);
            // a "\r" ending the line before may join a "\n" now at the start
            if (first > 0 && lines[first - 1].delimiterLength == 1 && text[lines[first - 1].offset + lines[first - 1].length] == '\r')
                first--;
            int delta = insertedLength - removedLength;
            int start = lines[first].offset;
            bool toEnd = last == lines.Count - 1;
            int end = toEnd ? text.Length : lines[last].offset + lines[last].length + lines[last].delimiterLength + delta;
            List<KeyValuePair<int, int>> pieces = Split(start, end);
            if (!toEnd)
                pieces.RemoveAt(pieces.Count - 1);   // the empty rest belongs to the next, untouched line

            int oldCount = last - first + 1;
            int reuse = Math.Min(oldCount, pieces.Count);
            ILineTracker[] trackers = lineTrackers.ToArray();
            for (int i = oldCount - 1; i >= reuse; i--)
            {
                DocumentLine gone = lines[first + i];
                foreach (ILineTracker tracker in trackers)
                    tracker.BeforeRemoveLine(gone);
                gone.MarkDeleted();
                lines.RemoveAt(first + i);
            }
            int pos = start;
            for (int i = 0; i < pieces.Count; i++)
            {
                DocumentLine line;
                if (i < reuse)
                {
                    line = lines[first + i];
                    int total = pieces[i].Key + pieces[i].Value;
                    if (total != line.TotalLength)
                        foreach (ILineTracker tracker in trackers)
                            tracker.SetLineLength(line, total);
                }
                else
                {
                    line = new DocumentLine(this);
                    lines.Insert(first + i, line);
                }
                line.index = first + i;
                line.offset = pos;
                line.length = pieces[i].Key;
                line.delimiterLength = pieces[i].Value;
                pos += pieces[i].Key + pieces[i].Value;
                if (i >= reuse)
                    foreach (ILineTracker tracker in trackers)
                        tracker.LineInserted(lines[first + i - 1], line);
            }
            for (int i = first + pieces.Count; i < lines.Count; i++)
            {
                lines[i].index = i;
                lines[i].offset += delta;
            }
        }

        int IndexOfLineAt(int offset)
        {
            int lo = 0, hi = lines.Count - 1;
            while (lo < hi)
            {
                int mid = (lo + hi + 1) / 2;
                if (lines[mid].offset <= offset)
                    lo = mid;
                else
                    hi = mid - 1;
            }
            return lo;
        }
        #endregion
    }
}
