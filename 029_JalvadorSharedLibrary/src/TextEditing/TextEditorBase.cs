/*
 * Extends the AvalonEdit TextEditor with regex find and replace, printing, line decoration margins
 * and editor-state snapshots, and hides the runtime value displays inserted into the text from
 * searches and from reported offsets. Find, replace and find-all pick a start offset and a work
 * scope, either the whole document or a captured multi-line selection. They then hand a callback
 * to _FindAll, which walks line by line, builds display-free text pieces, matches them through
 * MatchText and lets the callback return where to resume. The fields _runningSearch,
 * _selectionWorkScope and _searchIsActivated are shared by these calls: ActivateSearch captures
 * the selection scope, a caret move outside a running search drops it, and DeactivateSearch
 * restores it. Document edits mark lines as modified through a thread-pool worker that applies
 * decorations on the dispatcher in batches.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Controls;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Collections;
using System.Printing;
using Jalvador.Themes;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary.Interfaces;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Rendering;
using ICSharpCode.AvalonEdit.Folding;
using ICSharpCode.AvalonEdit.Utils;
using ICSharpCode.AvalonEdit.Highlighting;

using static Jalvador.SharedLibrary.TextEditing.Snippets;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary.TextEditing
{
    /// <summary>
    /// Text editor component.
    /// </summary>
    public abstract class TextEditorBase : TextEditor, IFindReplaceTextProvider, IPrintContentCreator, INotifyPropertyChanged, ITextLineControl, IDisposable
    {
        /// <summary>
        /// Background renderer that paints the captured find/replace selection scope; its entries
        /// are keyed by FindReplaceScopeId, and AddFindReplaceRenderers adds it to the text view.
        /// </summary>
        private readonly ScopeBackgroundDecorator _scopeDecorator = new ScopeBackgroundDecorator();
        private const string FindReplaceScopeId = "FindReplace";
        /// <summary>
        /// Search currently executing inside FindNext, ReplaceNext or ReplaceAll, null otherwise.
        /// While it is set, caret moves caused by selecting matches do not end search activation,
        /// GetSearchPos may resume from the caret, and FindAll copies its scope settings.
        /// </summary>
        private IFindReplaceTextParams _runningSearch;
        /// <summary>
        /// Multi-line selection captured by ActivateSearch. GetEditorWorkScope uses it only when
        /// the search asks for the Selection scope, and DeactivateSearch puts it back as the editor
        /// selection.
        /// </summary>
        private TextEditorWorkScope _selectionWorkScope;
        /// <summary>
        /// Makes ActivateSearch capture the selection only once per session; a caret move outside a
        /// running search or DeactivateSearch resets it.
        /// </summary>
        private bool _searchIsActivated;

        /// <summary>
        /// Scopes offered to the find/replace UI; ActivateSearch falls back to DefaultScope when
        /// the search requests a scope not in this collection.
        /// </summary>
        public virtual IFindReplaceScopeEntryCollection<FindReplaceScope> SupportedScopes { get; } = EditorFindReplaceScopeEntryCollection.AllScopes;

        public virtual IFindReplaceScopeEntryCollection<FindReplaceContentScope> SupportedContentScopes { get; } = FindReplaceContentScopeEntryCollection.AllScopesText;

        /// <summary>
        /// ActivateSearch treats a selection containing this separator as multi-line and turns it
        /// into the search scope.
        /// </summary>
        public string NewLineSeparator { get; protected set; } = Environment.NewLine;

        /// <summary>
        /// Called by _FindAll for each match that passes IsValidMatch; the return value is the
        /// editor offset where searching continues, and any negative value stops the search.
        /// </summary>
        private delegate int MatchHandlerDelegate(MatchText match, IFindReplaceTextParams search);
        public delegate void ProgramEditorEventHandler(object sender, TextViewPosition args);
        public delegate void StatusMessageEventHandler(object sender, string message);

        private IEditorNavigationItemsPresenter _findReplaceResultsPresenter = null;

        /// <summary>
        /// Number of spaces appended after each printed line number to separate it from the code.
        /// </summary>
        private const int MARGIN_AFTER_LINENUMBER = 4;
        /// <summary>
        /// Order enforced by CorrectLeftMarginsOrder; Line appears twice so that two separator
        /// lines each keep their own slot, one before and one after the line feature margin.
        /// </summary>
        private static readonly Type[] s_LeftMarginsOrder;
        /// <summary>
        /// Reorder posted by OnLeftTextMargins_CollectionChanged and not yet run; while it is
        /// non-null, further margin additions post no other one.
        /// </summary>
        private DispatcherOperation _scheduledLeftTExtMarginsOrderFix = null;
        /// <summary>
        /// Framework default FontFamily, captured in the static constructor before the metadata
        /// override; CoerceFontFamily uses it when a requested family cannot be resolved.
        /// </summary>
        private static object s_DefaultFontFamily = null;
        private CaretPos _caretXY;
        /// <summary>
        /// Environment.TickCount at the last mouse press on the line feature margin; zero means no
        /// press is pending.
        /// </summary>
        private int _timeLButtonDown;
        /// <summary>
        /// Shared by every queued MarkTextAsModified work item; it is created lazily under
        /// _setDecorationLock and cancelled in Dispose so that pending batches stop.
        /// </summary>
        CancellationTokenSource _cancellationTokenSetDecorations = null;
        /// <summary>
        /// Maximum number of lines marked in one dispatcher call, so a long insertion does not
        /// block the UI thread in a single step.
        /// </summary>
        const int MAX_DECORATIONS_PER_ITERATION = 150;
        private ToolTip _toolTip;
        protected LineFeatureContainer _lineFeatures;
        protected TextMatchBackgroundDecorator _textMatchDecorator = null;
        protected TextMarkerBackgroundDecorator _textMarkerDecorator = null;
        private List<DocumentMarginBase> _documentMargins = new List<DocumentMarginBase>();
        /// <summary>
        /// Serializes the lazy creation of _cancellationTokenSetDecorations.
        /// </summary>
        private readonly object _setDecorationLock = new object();
        protected CodeLineElementCollection<QuickTextMatch> _textMatches = new CodeLineElementCollection<QuickTextMatch>();
        private TextMarkerCollection _textMarkers = new TextMarkerCollection();

        /// <summary>
        /// Used by IsValidMatch to apply the Code and Comments content scopes.
        /// </summary>
        protected abstract bool IsInComment(int pos);
        public abstract IFindReplaceResult CreateFindReplaceResult(string lineText, int lineNumber, int posLineStart, int posMatch, int matchLength, IFindReplaceTextParams search);
        public abstract Tuple<IFindReplaceResult, CodeLabel> FindNearResultMatchToCurrentPosition(IEditorNavigationItemsPresenter presenter);
        public abstract IEnumerable<IFindReplaceResult> GetResultsForCurrentItem(IEnumerable<IFindReplaceResult> findReplaceResults);
        public abstract int ToTextEditorDocumentLine(IFindReplaceResult result);
        protected abstract void OnLineFeatureClick(int line);
        public abstract FoldingProvider FoldingProvider { get; }

        /// <summary>
        /// Holds the document pieces left from one line range after runtime value displays are cut
        /// out, plus the line of the first piece. When the range lies outside the work scope,
        /// GetText returns it with an empty list and a null DocumentLine, and _FindAll stops on
        /// that null line. Dispose only drops references; MatchText disposes the pieces themselves.
        /// </summary>
        internal class SegmentText : IDisposable
        {
            internal SegmentText(IEnumerable<TextEditorWorkScope.ScopeSegment> segments, IDocumentLine documentLine, IDocument document)
            {
                // Materialized once so that First() and the later foreach in MatchText see the
                // same pieces.
                Segments = segments.ToList();
                DocumentLine = documentLine;
                Document = document;
            }

            internal IEnumerable<TextEditorWorkScope.ScopeSegment> Segments { get; private set; }

            internal IDocumentLine DocumentLine { get; private set; }

            internal IDocument Document { get; private set; }


            public void Dispose()
            {
                DocumentLine = null;
                Document = null;
            }
        }

        /// <summary>
        /// Runs the search regex over the joined text of a SegmentText and maps the match back to
        /// editor offsets by adding back the gaps where runtime value displays were removed. Editor
        /// offsets include the display text; DocumentMatchLength does not.
        /// </summary>
        internal class MatchText : IDisposable
        {
            private MatchText() { }

            internal static MatchText Match(SegmentText segment, bool searchForward, IFindReplaceTextParams search)
            {
                // Keeps the text read for each piece so that ToEditorOffset can map indexes
                // without reading the document again.
                var segmentTextMap = new Dictionary<TextEditorWorkScope.ScopeSegment, string>();
                var sbText = new StringBuilder();
                foreach (var textSegment in segment.Segments)
                {
                    var text = segment.Document.GetText(textSegment);
                    segmentTextMap.Add(textSegment, text);
                    sbText.Append(text);
                }

                // With the displays removed, a pattern can match across one: pieces "ab" and "cd"
                // around a display join to "abcd", so "bc" is found.
                var sText = sbText.ToString();
                var pattern = search.ToRegexSearchString();
                var regExOptions = search.ToRegexOptions(searchForward);
                // For a backward search the options include RightToLeft, so Regex.Match returns
                // the last match in the text rather than the first.
                var match = Regex.Match(sText, pattern, regExOptions);
                return new MatchText() { _match = match, _segment = segment, _textSegmentMap = segmentTextMap, Text = sText };
            }

            internal bool Success => _match.Success;

            internal string Text { get; private set; }

            internal IDocumentLine Line => _segment.DocumentLine;

            /// <summary>
            /// Maps the character after the match start and steps back one, so a match starting
            /// exactly at a piece boundary lands at the start of the next piece, not the end of the
            /// previous one. Example: pieces [10,12) "ab" and [20,22) "cd", match "c" at index 2:
            /// ToEditorOffset(3) is 21, minus 1 gives 20, whereas ToEditorOffset(2) would give 12.
            /// A zero-length match at the very end uses the direct mapping.
            /// </summary>
            internal int EditorMatchOffset
            {
                get
                {
                    if (!Success)
                        return -1;
                    return _match.Index < Text.Length ? ToEditorOffset(_match.Index + 1) - 1 : ToEditorOffset(_match.Index);
                }
            }

            /// <summary>
            /// Walks the pieces, taking each piece's length off idx and adding that length plus the
            /// gap before the next piece, until the remainder fits inside a piece. The test is
            /// strictly greater, so an index equal to a piece's length ends at that piece's end,
            /// before the gap. Example: pieces [10,12) and [20,22), idx 3: the first piece takes 2
            /// (offset 12), the gap adds 8 (offset 20), and the remaining 1 gives 21.
            /// </summary>
            private int ToEditorOffset(int idx)
            {
                var prevSegment = new KeyValuePair<TextEditorWorkScope.ScopeSegment, string>();
                var offset = _segment.Segments.First().Offset;
                var remainIdx = idx;
                foreach (var segment in _textSegmentMap)
                {
                    if (prevSegment.Key != null)
                        offset += segment.Key.Offset - prevSegment.Key.EndOffset;
                    if (remainIdx > segment.Value.Length)
                    {
                        remainIdx -= segment.Value.Length;
                        offset += segment.Value.Length;
                    }
                    else
                    {
                        offset += remainIdx;
                        break;
                    }
                    prevSegment = segment;
                }

                return offset;
            }

            /// <summary>
            /// Disposes the piece segments and the SegmentText, so a MatchText must not be used
            /// after disposal; _FindAll wraps forward matches in a using block.
            /// </summary>
            public void Dispose()
            {
                _match = null;

                if (_segment != null)
                {
                    _segment.Dispose();
                    _segment = null;
                }
                if (_textSegmentMap != null)
                {
                    foreach (var key in _textSegmentMap.Keys)
                        key.Dispose();
                    _textSegmentMap = null;
                }
            }

            /// <summary>
            /// Measured in editor offsets, so display text inside the match is counted. With the
            /// pieces above, "bc" at index 1 starts at 11 and ends at ToEditorOffset(3) = 21, a
            /// length of 10: "b", the 8-character gap and "c".
            /// </summary>
            internal int EditorMatchLength
            {
                get
                {
                    if (Success)
                    {
                        var offset = EditorMatchOffset;
                        return ToEditorOffset(_match.Index + _match.Length) - offset;
                    }
                    return -1;
                }
            }

            /// <summary>
            /// Length of the match in the text without displays, which is what find/replace results
            /// report.
            /// </summary>
            internal int DocumentMatchLength => Success ? _match.Length : -1;

            private Match _match;
            private SegmentText _segment;
            private IDictionary<TextEditorWorkScope.ScopeSegment, string> _textSegmentMap;
        }

        /// <summary>
        /// Walks up the visual tree from this editor to the nearest ancestor implementing
        /// IDocumentControl, or returns null when there is none; results use it as their navigation
        /// target.
        /// </summary>
        private IDocumentControl GetDocumentControl()
        {
            DependencyObject parent = this;
            while (parent != null && !(parent is IDocumentControl))
                parent = VisualTreeHelper.GetParent(parent);

            return parent as IDocumentControl;
        }

        /// <summary>
        /// Content scope filter: Code rejects matches that start inside a comment, Comments accepts
        /// only those, and any other or missing content scope accepts every match.
        /// </summary>
        protected virtual bool IsValidMatch(IFindReplaceTextParams search, int pos)
        {
            var match = true;
            if (search.ContentScope != null)
            {
                if (search.ContentScope.Scope == FindReplaceContentScope.Code)
                    match = !IsInComment(pos);
                else if (search.ContentScope.Scope == FindReplaceContentScope.Comments)
                    match = IsInComment(pos);
            }

            return match;
        }

        /// <summary>
        /// Core search loop shared by FindNext, ReplaceNext, ReplaceAll and FindAll. It returns at
        /// once for an empty search string or a start beyond the work scope. Forward, it matches
        /// from startPos to the end of that line, then goes line by line and wraps to the scope's
        /// first line. On reaching the starting line again, only the text before startPos is
        /// searched, and the next failure ends the search. Backward mirrors this towards the
        /// scope's last line. The handler's return value sets where matching resumes.
        /// </summary>
        private void _FindAll(int startPos, IFindReplaceTextParams search, bool searchForward, MatchHandlerDelegate handler, bool wrapAround = true)
        {
            //defined range
            if (string.IsNullOrEmpty(search.SearchString))
                return;

            var document = this.Document;
            var surroundingScope = GetEditorWorkScope(search);
            var surroundingEndOffset = surroundingScope.SurroundingEndOffset;
            if (startPos > surroundingEndOffset)
                return;
            search.ToRegexSearchString();
            var regexSearchOptions = search.ToRegexOptions(searchForward);

            // The starting line is kept so the loop knows when it has gone all the way round.
            IDocumentLine curLine = document.GetLineByOffset(startPos);
            IDocumentLine firstCurLine = curLine;
            int curLineNumber = curLine.LineNumber;
            MatchText match;
            // The direction comes from the regex options built from the search, so RightToLeft
            // selects the backward branch.
            if ((regexSearchOptions & RegexOptions.RightToLeft) == 0)
            {
                //Forward search
                var segmentText = GetText(document, startPos, curLine.EndOffset, surroundingScope, searchForward);
                // GetText may move on to a later scope piece, so the current line is taken from
                // the returned pieces rather than from the offset.
                curLine = segmentText.DocumentLine;
                if (curLine == null)
                    return;
                var curPos = segmentText.Segments.First().Begin.Offset;
                bool oneMoreTime = false;
                while (true)
                {
                    //no match in the current line - go to the next one
                    while ((match = MatchText.Match(segmentText, searchForward, search)).Success == false)
                    {
                        // Set once the wrap has reached the starting line again; a failure there
                        // means the whole scope has been searched.
                        if (oneMoreTime)
                            return;
                        curLine = curLine.NextLine;
                        // With wrapAround false the search stops at the document's last line;
                        // running past the scope's end still jumps back to the scope's first line
                        // below.
                        if (curLine == null && !wrapAround)
                            return;
                        if (curLine == null || surroundingScope.SurroundingEndOffset < curLine.Offset)
                            curLine = document.GetLineByOffset(surroundingScope.SurroundingOffset);
                        var endOffset = curLine.EndOffset;
                        // Back on the starting line after wrapping, only the part before startPos
                        // is left. Example: a search that started at offset 57 on a line spanning
                        // 50 to 80 ends with a pass over 50 to 57.
                        if (curLine == firstCurLine)
                        {
                            endOffset = Math.Max(curLine.Offset, startPos);
                            oneMoreTime = true;
                        }
                        segmentText = GetText(document, curLine.Offset, endOffset, surroundingScope, searchForward);
                        curLine = segmentText.DocumentLine;
                        if (curLine == null)
                            return;
                    }

                    // The match and its pieces are disposed once the handler has run or the match
                    // has been skipped.
                    using (match)
                    {
                        // match found
                        if (IsValidMatch(search, match.EditorMatchOffset))
                        {
                            curPos = handler(match, search);
                            if (curPos < 0)
                                return;
                        }
                        else
                            curPos = match.EditorMatchOffset + match.EditorMatchLength;
                    }

                    // Continues on the same line from the resume offset; when this finds nothing,
                    // the next-line step moves on.
                    segmentText = GetText(document, curPos, curLine.EndOffset, surroundingScope, searchForward);
                    curLine = segmentText.DocumentLine;
                    if (curLine == null)
                        return;
                }
            }
            else
            {
                //search backwards
                var segmentText = GetText(document, curLine.Offset, startPos, surroundingScope, searchForward);
                curLine = segmentText.DocumentLine;
                if (curLine == null)
                    return;

                var oneMoreTime = false;
                var curPos = segmentText.Segments.First().Begin.Offset;
                while (true)
                {
                    //no match in the current line - go to the next one
                    while ((match = MatchText.Match(segmentText, searchForward, search)).Success == false)
                    {
                        if (oneMoreTime)
                            return;
                        // Steps to the previous line and wraps to the scope's last line when it
                        // passes the document start or the scope's start.
                        curLine = curLine.PreviousLine;
                        if (curLine == null && !wrapAround)
                            return;
                        if (curLine == null || curLine.EndOffset < surroundingScope.SurroundingOffset)
                            curLine = document.GetLineByOffset(surroundingScope.SurroundingEndOffset);
                        var startOffset = curLine.Offset;
                        // Back on the starting line after wrapping, only the part from startPos to
                        // the line end remains.
                        if (curLine == firstCurLine)
                        {
                            startOffset = Math.Max(startOffset, startPos);
                            oneMoreTime = true;
                        }

                        segmentText = GetText(document, startOffset, curLine.EndOffset, surroundingScope, searchForward);
                        curLine = segmentText.DocumentLine;
                        if (curLine == null)
                            return;
                    }

                    if (IsValidMatch(search, match.EditorMatchOffset))
                    {
                        if ((curPos = handler(match, search)) < 0)
                            return;
                    }
                    else
                        curPos = match.EditorMatchOffset;

                    // The next backward pass covers the line start up to the resume offset.
                    segmentText = GetText(document, curLine.Offset, curPos, surroundingScope, searchForward);
                    curLine = segmentText.DocumentLine;
                }
            }

        }

        /// <summary>
        /// Builds the SegmentText for an offset range. The range is clipped to the work scope; when
        /// it lies wholly outside, the next scope piece from its start (forward) or the previous
        /// one (backward) is taken. Runtime value displays are then cut out of the result, and an
        /// empty piece list comes with a null line.
        /// </summary>
        private SegmentText GetText(IDocument document, int offset, int endOffset, TextEditorWorkScope workingScope, bool searchForward)
        {
            IDocumentLine line = null;
            TextEditorWorkScope.ScopeSegment alignedScope = null;
            // The temporary query segment and its anchors are disposed once the alignment is done.
            using (var queryScope = new TextEditorWorkScope.ScopeSegment(document.CreateAnchor(offset), document.CreateAnchor(endOffset)))
            {
                alignedScope = workingScope.AlignToScope(queryScope);
                if (alignedScope == null)
                    alignedScope = searchForward ? workingScope.FindNext(queryScope.Begin.Offset) : workingScope.FindPrev(queryScope.Begin.Offset);
            }
            var nonExecutedSegments = new List<TextEditorWorkScope.ScopeSegment>();
            if (alignedScope != null)
            {
                nonExecutedSegments.AddRange(GetTextSegmentsWithoutRuntimeValues(document, alignedScope));
                if (nonExecutedSegments.Count > 0)
                    line = document.GetLineByOffset(nonExecutedSegments[0].Begin.Offset);
            }
            return new SegmentText(nonExecutedSegments, line, document);
        }

        /// <summary>
        /// Splits a scope into the stretches between the runtime value displays found in it.
        /// Example: scope [100,140) with displays [110,115) and [120,130) gives [100,110),
        /// [115,120) and [130,140). Ends that coincide with the scope reuse its anchors; without
        /// displays the scope itself is returned.
        /// </summary>
        private IEnumerable<TextEditorWorkScope.ScopeSegment> GetTextSegmentsWithoutRuntimeValues(IDocument document, TextEditorWorkScope.ScopeSegment scope)
        {
            var segments = new List<TextEditorWorkScope.ScopeSegment>();
            var rtvs = GetRuntimeValuesInScope(scope);
            if (rtvs.Count > 0)
            {
                // Sorting by offset lets each stretch run from the end of one display to the start
                // of the next.
                var orderedRTV = rtvs
                    .Select(m => m.Segment)
                    .OrderBy(s => s.Offset);
                var segs = new List<Tuple<int, int>>();
                var begin = scope.Begin.Offset;
                foreach (var rtvSeg in orderedRTV)
                {
                    segs.Add(new Tuple<int, int>(begin, rtvSeg.Offset));
                    begin = rtvSeg.EndOffset;
                }
                segs.Add(new Tuple<int, int>(begin, scope.EndOffset));
                foreach (var curSeg in segs)
                {
                    // Overlays that only partly overlap the scope produce pieces reaching outside
                    // it or ending before they begin; those pieces are dropped.
                    if ((scope.Begin.Offset <= curSeg.Item1) && (curSeg.Item2 <= scope.End.Offset) && (curSeg.Item1 <= curSeg.Item2))
                    {
                        var begAchor = scope.Begin;
                        if (scope.Begin.Offset != curSeg.Item1)
                            begAchor = document.CreateAnchor(curSeg.Item1);
                        var endAchor = scope.End;
                        if (scope.End.Offset != curSeg.Item2)
                            endAchor = document.CreateAnchor(curSeg.Item2);
                        segments.Add(new TextEditorWorkScope.ScopeSegment(begAchor, endAchor));
                    }
                }
            }
            else
            {
                segments.Add(scope);
            }
            return segments;
        }

        /// <summary>
        /// Joins the text of the segments in the given order.
        /// </summary>
        private static string GetTextByScopes(IDocument document, IEnumerable<ISegment> scopes)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var seg in scopes)
                sb.Append(document.GetText(seg));
            return sb.ToString();
        }

        /// <summary>
        /// Text of one line with displays removed, used as the line text of find/replace results.
        /// </summary>
        private string GetLineTextWithoutRuntimeValues(IDocument document, IDocumentLine line)
        {
            var textScopes = GetTextSegmentsWithoutRuntimeValues(document, new TextEditorWorkScope.ScopeSegment(document.CreateAnchor(line.Offset), document.CreateAnchor(line.EndOffset)));
            return GetTextByScopes(document, textScopes);
        }

        /// <summary>
        /// Selects the first valid match from the search position, scrolls to it and builds a
        /// result with display-free offsets. When nothing matches, it returns false, leaves result
        /// null and posts a not-found message; a found match clears the status message.
        /// </summary>
        public virtual bool FindNext(IFindReplaceTextParams search, bool searchForward, out IFindReplaceResult result, bool wrapAround = true)
        {
            result = null;
            int pos = -1;
            IFindReplaceResult match = null;
            // Set before GetSearchPos runs as an argument below, so with no selection the search
            // resumes from the caret; it also keeps the selection made by the handler from ending
            // search activation.
            _runningSearch = search;
            _FindAll(
                GetSearchPos(search, searchForward),
                search,
                searchForward,
                new MatchHandlerDelegate(
                    (MatchText m, IFindReplaceTextParams s) =>
                    {
                        pos = m.EditorMatchOffset;
                        Select(m.EditorMatchOffset, m.EditorMatchLength);
                        this.EnsurePositionVisible(base.TextArea.Caret.Line, base.TextArea.Caret.Column);

                        match = CreateFindReplaceResult(
                            Document.GetText(m.Line), Document.Lines.IndexOf(m.Line as DocumentLine),
                            ToDocumentOffset(m.Line.Offset), ToDocumentOffset(m.EditorMatchOffset), m.DocumentMatchLength,
                            search);
                        match?.AttemptTarget(GetDocumentControl());
                        // Returning -1 stops _FindAll after this first match.
                        return -1;
                    }), wrapAround);
            _runningSearch = null;
            if (pos < 0)
            {
                PropagateStatusMessage(this, Localizable.MsgSearchStringNotFound);
            }
            else
            {
                result = match;
                PropagateStatusMessage(this, null);
            }

            return pos >= 0;
        }

        /// <summary>
        /// If the current selection is exactly one match, replaces it, then finds and selects the
        /// next match without replacing it. Returns whether a replacement was made, not whether a
        /// next match exists. Both steps share one BeginChange/EndChange group, so a single undo
        /// reverts them.
        /// </summary>
        public virtual bool ReplaceNext(IFindReplaceTextParams search, bool searchForward, out IFindReplaceResult result, bool wrapAround = true)
        {
            result = null;
            if (string.IsNullOrEmpty(search.SearchString))
                return false;
            bool wasReplace = false;
            IFindReplaceResult match = null;
            _runningSearch = search;
            this.BeginChange();
            try
            {
                // IsSelectedAMatch checks the selection against the pattern, so an unrelated
                // selection is never replaced.
                if (IsSelectedAMatch(search, searchForward))
                {
                    Document.Replace(this.TextArea.Selection.SurroundingSegment, search.ReplaceString);
                    wasReplace = true;
                }

                bool found = false;
                _FindAll(
                    GetSearchPos(search, searchForward),
                    search,
                    searchForward,
                    new MatchHandlerDelegate(
                        (MatchText m, IFindReplaceTextParams s) =>
                    {
                        found = true;
                        // Clearing the length first applies the new start to an empty selection,
                        // so the old length is never combined with the new start.
                        SelectionLength = 0;
                        SelectionStart = m.EditorMatchOffset;
                        SelectionLength = m.EditorMatchLength;

                        this.EnsurePositionVisible(base.TextArea.Caret.Line, base.TextArea.Caret.Column);
                        match = CreateFindReplaceResult(
                            GetLineTextWithoutRuntimeValues(Document, m.Line), Document.Lines.IndexOf(m.Line as DocumentLine),
                            ToDocumentOffset(m.Line.Offset), ToDocumentOffset(m.EditorMatchOffset), m.DocumentMatchLength,
                            search);
                        match.AttemptTarget(GetDocumentControl());
                        return -1;
                    }), wrapAround);
                if (found)
                    result = match;
                else
                {
                    // The not-found message is posted only when nothing was replaced either.
                    if (!wasReplace)
                        PropagateStatusMessage(this, Localizable.MsgSearchStringNotFound);
                }
            }
            finally
            {
                this.EndChange();
            }
            _runningSearch = null;
            return wasReplace;
        }

        /// <summary>
        /// Replaces every valid match in the work scope, scanning forward from the scope start, and
        /// adds a result with status Replaced for each one. All replacements form a single undo
        /// group. Returns the number of replacements.
        /// </summary>
        public virtual int ReplaceAll(IFindReplaceTextParams search, List<IFindReplaceResult> results)
        {
            int count = 0;
            _runningSearch = search;
            this.BeginChange();
            try
            {
                var surroundingScope = GetEditorWorkScope(search);
                var startPos = surroundingScope.SurroundingOffset;
                _FindAll(
                    startPos,
                    search,
                    true,
                    new MatchHandlerDelegate(
                        (MatchText m, IFindReplaceTextParams s) =>
                    {
                        // The result is built before the replacement, so its line text and offsets
                        // describe the text as it was matched.
                        var result = CreateFindReplaceResult(
                            GetLineTextWithoutRuntimeValues(Document, m.Line), Document.Lines.IndexOf(m.Line as DocumentLine),
                            ToDocumentOffset(m.Line.Offset), ToDocumentOffset(m.EditorMatchOffset), m.DocumentMatchLength,
                            search);
                        result.AttemptTarget(GetDocumentControl());
                        results.Add(result);
                        count++;
                        Document.Replace(m.EditorMatchOffset, m.EditorMatchLength, s.ReplaceString);
                        result.Status = FindReplaceResultStatus.Replaced;
                        // Resuming after the inserted text keeps the replacement from being
                        // matched again. Example: a 3-character match at 40 replaced by "abcd"
                        // resumes at 44.
                        return m.EditorMatchOffset + s.ReplaceString.Length;
                    }), true);
                if (count == 0)
                    PropagateStatusMessage(this, Localizable.MsgSearchStringNotFound);
                else
                    PropagateStatusMessage(this, null);
            }
            finally
            {
                this.EndChange();
            }
            _runningSearch = null;
            return count;
        }

        /// <summary>
        /// Replace operations are offered only when the editor is not read-only.
        /// </summary>
        public bool CanReplace => !this.IsReadOnly;

        public bool CanSearchBackwards => true;

        /// <summary>
        /// Prepares the editor for a find/replace session and writes the chosen scope and the
        /// supported scopes into the search. On the first call of a session, a selection containing
        /// a line break becomes the work scope: it is stored, cleared from view and painted by the
        /// scope decorator, and the Selection scope is chosen. Otherwise the default scope is
        /// chosen. Later calls keep the requested scope when it is supported, else use the default.
        /// </summary>
        public void ActivateSearch(IFindReplaceTextParams search)
        {
            var autoScope = SupportedScopes.Scopes.Contains(search.Scope) ? search.Scope : SupportedScopes.DefaultScope;
            if (!_searchIsActivated)
            {
                _scopeDecorator.RemoveAllScopes();
                if (!string.IsNullOrEmpty(SelectedText) && SelectedText.Contains(NewLineSeparator))
                {
                    _selectionWorkScope = new TextEditorWorkScope(Document, TextArea.Selection.Segments);
                    TextArea.ClearSelection();
                    _scopeDecorator.AddScope(FindReplaceScopeId, _selectionWorkScope.Segments);
                    autoScope = EditorFindReplaceScopeEntry.Selection;
                }
                else
                {
                    _selectionWorkScope = null;
                    autoScope = SupportedScopes.DefaultScope;
                }
                // Removing before adding keeps exactly one subscription however many sessions
                // start.
                TextArea.Caret.PositionChanged -= Caret_PositionChanged;
                TextArea.Caret.PositionChanged += Caret_PositionChanged;
                _searchIsActivated = true;
            }
            search.Scope = autoScope;
            search.SupportedScopes = SupportedScopes;
            search.SupportedContentScopes = SupportedContentScopes;
        }

        /// <summary>
        /// A caret move that is not part of a running search ends the session: the scope highlight
        /// and the captured selection are dropped and the handler detaches, so the next
        /// ActivateSearch looks at the selection anew.
        /// </summary>
        private void Caret_PositionChanged(object sender, EventArgs e)
        {
            if (_runningSearch == null)
            {
                _scopeDecorator.RemoveAllScopes();
                _selectionWorkScope = null;
                _searchIsActivated = false;
                TextArea.Caret.PositionChanged -= Caret_PositionChanged;
            }
        }

        /// <summary>
        /// Puts the captured multi-line selection back as the editor selection, removes the scope
        /// highlight and ends the session.
        /// </summary>
        public void DeactivateSearch()
        {
            if (_selectionWorkScope != null)
            {
                TextArea.ClearSelection();
                TextArea.SetSelection(_selectionWorkScope.Segments);
            }
            _scopeDecorator.RemoveAllScopes();
            _searchIsActivated = false;
        }

        /// <summary>
        /// Returns the captured selection scope only when one exists and the search asks for
        /// Selection; otherwise a new scope spanning the whole document.
        /// </summary>
        private TextEditorWorkScope GetEditorWorkScope(IFindReplaceTextParams search)
        {
            return _selectionWorkScope != null && search.Scope != null && search.Scope.Scope == FindReplaceScope.Selection ? _selectionWorkScope : new TextEditorWorkScope(TextArea.Document);
        }

        /// <summary>
        /// Chooses the offset where a find or replace starts, clamped into the work scope. With a
        /// selection, the selected text is tested against the search string. When it is a shorter
        /// prefix (forward) or suffix (backward), the search starts at the selection's start
        /// (forward) or end (backward), so the longer match containing it is found; otherwise the
        /// search starts past the selection. Example, forward search "foobar": selected "foo" at 10
        /// to 13 starts at 10, selected "foobar" starts at 13. Without a selection, a running
        /// search uses the caret if it is in scope, else the scope start or end.
        /// </summary>
        private int GetSearchPos(IFindReplaceTextParams search, bool searchForward)
        {
            var selectedSegment = TextArea.Selection.SurroundingSegment;
            var surroundingScope = GetEditorWorkScope(search);
            // SurroundingSegment is null when nothing is selected.
            if (selectedSegment != null)
            {
                var selectedText = TextArea.Document.GetText(selectedSegment);
                // The clone is built from the selected text, so its pattern is tested against the
                // search string rather than the other way round.
                var evalSearch = search.Clone(selectedText);
                var pattern = evalSearch.ToRegexSearchString();
                var regExOptions = evalSearch.ToRegexOptions(searchForward);
                var match = Regex.Match(search.SearchString, pattern, regExOptions);
                if (searchForward)
                {
                    var endOffset = selectedSegment.EndOffset;
                    if (match.Success && match.Index == 0 && selectedText.Length < search.SearchString.Length)
                        endOffset = selectedSegment.Offset;
                    return Math.Min(Math.Max(endOffset, surroundingScope.SurroundingOffset), surroundingScope.SurroundingEndOffset);
                }
                else
                {
                    var endOffset = selectedSegment.Offset;
                    if (match.Success && (match.Index + match.Length) == search.SearchString.Length && selectedText.Length < search.SearchString.Length)
                        endOffset = selectedSegment.EndOffset;
                    return Math.Max(Math.Min(endOffset, surroundingScope.SurroundingEndOffset), surroundingScope.SurroundingOffset);
                }
            }
            else
            {
                var scopeStart = surroundingScope.SurroundingOffset;
                var scopeEnd = surroundingScope.SurroundingEndOffset;
                if (_runningSearch != null && TextArea.Caret != null
                    && (scopeStart <= TextArea.Caret.Offset) && (TextArea.Caret.Offset <= scopeEnd))
                {
                    return TextArea.Caret.Offset;
                }
                else if (searchForward)
                    return scopeStart;
                return scopeEnd;
            }
        }

        /// <summary>
        /// True when the selection is exactly one match of the search. Forward, the pattern runs
        /// from the selection start to the end of its line and must match at index 0. Backward, it
        /// runs from the line start to the selection end and must match at the selection's column.
        /// In both cases the match length must equal the selection length.
        /// </summary>
        private bool IsSelectedAMatch(IFindReplaceTextParams search, bool searchForward)
        {
            var selectedSegment = TextArea.Selection.SurroundingSegment;
            if (selectedSegment == null)
                return false;
            var pattern = search.ToRegexSearchString();
            var regExOptions = search.ToRegexOptions(searchForward);
            var document = this.Document;
            var line = document.GetLineByOffset(selectedSegment.Offset);
            if ((regExOptions & RegexOptions.RightToLeft) == 0)
            {
                var match = Regex.Match(document.GetText(selectedSegment.Offset, line.EndOffset - selectedSegment.Offset), pattern, regExOptions);
                return match.Success && match.Index == 0 && match.Length == selectedSegment.Length;
            }
            var matchR = Regex.Match(document.GetText(line.Offset, selectedSegment.EndOffset - line.Offset), pattern, regExOptions);
            return matchR.Success && matchR.Index == selectedSegment.Offset - line.Offset && matchR.Length == selectedSegment.Length;
        }

        /// <summary>
        /// Adds every valid match in the work scope to matches, scanning forward from the scope
        /// start. While a search is running, its scope settings are copied into this one. With an
        /// operation context, the UI is refreshed every 50 matches, and a cancel request stops the
        /// scan after the current match has been added.
        /// </summary>
        public void FindAll(IFindReplaceTextParams search, List<IFindReplaceResult> matches, ICommunicationsContext operationContext = null)
        {
            int startPos = 0;
            if (_runningSearch != null)
            {
                search.Scope = _runningSearch.Scope;
                search.SupportedScopes = _runningSearch.SupportedScopes;
            }
            var surroundingScope = GetEditorWorkScope(search);
            startPos = surroundingScope.SurroundingOffset;
            // Refresh interval, counted down per match and reset after each refresh.
            const int refreshOnNumMatches_c = 50;
            int refreshOnNumMatches = refreshOnNumMatches_c;
            using (var prog = new SimpleProgressHelper(CancelableOperation.Progress, true, true))
            {
                _FindAll(
                    startPos,
                    search,
                    true,
                    (MatchText m, IFindReplaceTextParams s) =>
                    {
                        var result = CreateFindReplaceResult(
                            GetLineTextWithoutRuntimeValues(Document, m.Line), Document.Lines.IndexOf(m.Line as DocumentLine),
                            ToDocumentOffset(m.Line.Offset), ToDocumentOffset(m.EditorMatchOffset), m.DocumentMatchLength,
                            search);
                        result.AttemptTarget(GetDocumentControl());
                        matches.Add(result);
                        if (operationContext?.Cancel == true)
                            return -1;
                        if (--refreshOnNumMatches == 0 && operationContext != null)
                        {
                            CancelableOperation.UpdateUI();
                            refreshOnNumMatches = refreshOnNumMatches_c;
                        }
                        // Resumes right after the match, so matches never overlap.
                        return m.EditorMatchOffset + m.EditorMatchLength;
                    });
            }
        }

        /// <summary>
        /// Raises PropertyChanged only when a different presenter is set.
        /// </summary>
        internal IEditorNavigationItemsPresenter ActiveFindReplaceResultPresenter
        {
            get
            {
                return _findReplaceResultsPresenter;
            }
            private set
            {
                if (_findReplaceResultsPresenter != value)
                {
                    _findReplaceResultsPresenter = value;
                    NotifyPropertyChanged(nameof(ActiveFindReplaceResultPresenter));
                }
            }
        }

        /// <summary>
        /// Makes the presenter receive the result nearest the caret whenever the caret moves, and
        /// posts one notification right away so it matches the current position.
        /// </summary>
        public void BeginNotificationOnActiveMatchChange(IEditorNavigationItemsPresenter presenter)
        {
            ActiveFindReplaceResultPresenter = presenter;
            TextArea.Caret.PositionChanged += TextAreaCaret_PositionChanged;
            NotifySearchResultPresenter();
        }

        /// <summary>
        /// Only the active presenter can stop notifications; calls for any other presenter are
        /// ignored.
        /// </summary>
        public void StopNotificationOnActiveMatchChange(IEditorNavigationItemsPresenter presenter)
        {
            if (ActiveFindReplaceResultPresenter == presenter)
            {
                ActiveFindReplaceResultPresenter = null;
                if (TextArea?.Caret != null)
                    TextArea.Caret.PositionChanged -= TextAreaCaret_PositionChanged;
            }
        }

        private void TextAreaCaret_PositionChanged(object sender, EventArgs e)
        {
            NotifySearchResultPresenter();
        }

        /// <summary>
        /// Defers the lookup to Background priority so it runs after pending caret and layout work.
        /// The presenter is checked again inside because it may have been cleared before the posted
        /// action runs.
        /// </summary>
        private void NotifySearchResultPresenter()
        {
            if (_findReplaceResultsPresenter != null)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (_findReplaceResultsPresenter != null)
                    {
                        var result = FindNearResultMatchToCurrentPosition(_findReplaceResultsPresenter);
                        if (result != null)
                            _findReplaceResultsPresenter.OnActiveNavigationItemChanged(result.Item1, result.Item2);
                    }
                }), DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// 48 device-independent units is half an inch on each side.
        /// </summary>
        public Thickness? DefaultMargins => new Thickness(48.0);
        public PageOrientation? DefaultOrientation => PageOrientation.Portrait;

        /// <summary>
        /// Builds the print document from the whole text or, when selectionOnly is set and
        /// something is selected, from the lines the selection touches. Those lines are copied into
        /// a separate TextDocument, which gets its own highlighter when printing in colour. Text
        /// before and after the selection on those lines is then blanked or trimmed so that columns
        /// stay aligned. Line numbers, when enabled, start from the first printed line.
        /// </summary>
        public FlowDocument CreateFlowDocumentToPrint(bool selectionOnly)
        {
            var highlighter = EditorSettings.Default.PrintInColor ? TextArea.GetService(typeof(IHighlighter)) as IHighlighter : null;
            IDocument document = this.Document;
            // Width of the largest line number, e.g. 1234 lines gives 4; every number is
            // right-aligned to it.
            var lineNumberMaxLen = this.Document.LineCount.ToString().Length;
            Block block = null;
            if (selectionOnly && TextArea.Selection != null && TextArea.Selection.Length > 0)
            {
                var doc = new TextDocument();
                var selection = TextArea.Selection.Segments.ToList();
                var first = selection.First();
                var firstLine = Document.GetLineByOffset(first.StartOffset);

                // A single segment prints whole lines, from the selection's first line to the line
                // holding its end.
                if (selection.Count == 1)
                {
                    var begin = firstLine.Offset;
                    var end = Document.GetLineByOffset(first.EndOffset).EndOffset;
                    doc.Text = Document.GetText(begin, end - begin);
                }
                else //multiselection
                {
                    // Several segments print from the first segment's line to the line where the
                    // last segment starts.
                    var last = selection.Last();
                    var lastLine = Document.GetLineByOffset(last.StartOffset);
                    doc.Text = Document.GetText(firstLine.Offset, lastLine.EndOffset - firstLine.Offset);
                }
                if (SyntaxHighlighting != null && EditorSettings.Default.PrintInColor)
                    highlighter = new DocumentHighlighter(doc, SyntaxHighlighting);

                block = DocumentPrinter.ConvertTextDocumentToBlock(doc, highlighter);

                // Trimming and numbering work on a Paragraph; any other block type is printed as
                // converted.
                if (block is Paragraph paragraph)
                {
                    if (selection.Count == 1)
                    {
                        // Characters before the selection on the first line become spaces run by
                        // run, which keeps the selected text in its column. Example: 5 leading
                        // characters spread over runs "ab" and "cdefg" give "  " and "   fg".
                        if (firstLine.Offset < first.StartOffset)
                        {
                            var symbolsNum = first.StartOffset - firstLine.Offset;
                            for (int ndxInline = 0; ndxInline < paragraph.Inlines.Count; ndxInline++)
                            {
                                var inLine = paragraph.Inlines.ElementAt(ndxInline);
                                if (inLine is Run runInLine)
                                {
                                    var text = runInLine.Text;
                                    if (text.Length <= symbolsNum)
                                    {
                                        text = new string(' ', text.Length);
                                        symbolsNum -= text.Length;
                                    }
                                    else
                                    {
                                        text = new string(' ', symbolsNum) + text.Substring(symbolsNum);
                                        symbolsNum = 0;
                                    }
                                    runInLine.Text = text;
                                }
                                else if (inLine is LineBreak)
                                {
                                    // Only the first line is blanked, so the walk ends at its line
                                    // break.
                                    break;
                                }

                                if (symbolsNum <= 0)
                                    break;
                            }
                        }
                        // Characters after the selection end are removed from the last runs
                        // backwards, dropping whole runs or cutting the last partly covered one.
                        // Example: 4 trailing characters over runs "hello" and "xyz" remove "xyz"
                        // and leave "hell". The walk stops at the first inline that is not a Run.
                        var lastLine = Document.GetLineByOffset(first.EndOffset);
                        if (first.EndOffset < lastLine.EndOffset)
                        {
                            var symbolsNum = lastLine.EndOffset - first.EndOffset;
                            for (int ndxInline = paragraph.Inlines.Count - 1; 0 <= ndxInline; ndxInline--)
                            {
                                var inLine = paragraph.Inlines.ElementAt(ndxInline);
                                if (inLine is Run runInLine)
                                {
                                    var text = runInLine.Text;
                                    if (text.Length <= symbolsNum)
                                    {
                                        symbolsNum -= text.Length;
                                        paragraph.Inlines.Remove(inLine);
                                    }
                                    else
                                    {
                                        text = text.Substring(0, text.Length - symbolsNum);
                                        symbolsNum = 0;
                                    }
                                    runInLine.Text = text;
                                }
                                else
                                {
                                    break;
                                }

                                if (symbolsNum <= 0)
                                    break;
                            }

                        }
                    }
                    else
                    {//need relocate running text
                        // With several segments, each one is applied to its own printed line in
                        // order: the first inline of the line is passed in, then the walk moves
                        // past the next line break.
                        var firstInline = paragraph.Inlines.First();
                        foreach (var seg in selection)
                        {
                            RemoveNotSelectedText(firstInline, paragraph.Inlines, seg, Document);
                            firstInline = FindEndOfLine(firstInline);
                            if (firstInline != null)
                                firstInline = firstInline.NextInline;
                            if (firstInline == null)
                                break;
                        }
                    }

                    // DocToEditorLineNumber lets derived editors number printed lines differently
                    // from the document.
                    if (EditorSettings.Default.PrintLineNumbers)
                        AddLineNumbers(paragraph, DocToEditorLineNumber(firstLine.LineNumber), lineNumberMaxLen);
                }
            }
            else
            {
                block = DocumentPrinter.ConvertTextDocumentToBlock(document, highlighter);
                if (EditorSettings.Default.PrintLineNumbers)
                {
                    if (block is Paragraph paragraph)
                        AddLineNumbers(paragraph, DocToEditorLineNumber(1), lineNumberMaxLen);
                }
            }

            // The editor's font family and size are carried over so the printout matches the
            // screen.
            return new FlowDocument(block)
            {
                FontFamily = FontFamily,
                FontSize = FontSize,
            };
        }

        /// <summary>
        /// Applies one segment to the printed line that starts at startInlineElement. Characters
        /// before the segment become spaces. Characters after its end are removed, working
        /// backwards from the inline before the line's break, or from the last inline when the line
        /// has no break. Both walks stop at the first inline that is not a Run.
        /// </summary>
        private static void RemoveNotSelectedText(Inline startInlineElement, InlineCollection inlines, ISegment segment, IDocument document)
        {
            var firstLine = document.GetLineByOffset(segment.Offset);
            var charsPos = segment.Offset - firstLine.Offset;

            var inLine = startInlineElement;
            while ((inLine != null) && (charsPos > 0))
            {
                var runInLine = inLine as Run;
                if (runInLine == null)
                    break;
                var text = runInLine.Text;
                if (text.Length <= charsPos)
                {
                    text = new string(' ', text.Length);
                    charsPos -= text.Length;
                }
                else
                {
                    text = new string(' ', charsPos) + text.Substring(charsPos);
                    charsPos = 0;
                }
                runInLine.Text = text;
                inLine = inLine.NextInline;
            }

            // Only a line where the segment ends early needs trimming.
            if (segment.EndOffset < firstLine.EndOffset)
            {
                inLine = FindEndOfLine(startInlineElement);
                if (inLine == null)
                    inLine = inlines.LastInline;
                else
                    inLine = inLine.PreviousInline;

                charsPos = firstLine.EndOffset - segment.EndOffset;

                if (inLine != null)
                {
                    while ((charsPos > 0) && (inLine != null))
                    {
                        var runInLine = inLine as Run;
                        if (runInLine == null)
                            break;
                        var text = runInLine.Text;
                        if (text.Length <= charsPos)
                        {
                            charsPos -= text.Length;
                            var prev = inLine.PreviousInline;
                            inlines.Remove(inLine);
                            inLine = prev;
                        }
                        else
                        {
                            text = text.Substring(0, text.Length - charsPos);
                            charsPos = 0;
                            runInLine.Text = text;
                            inLine = inLine.PreviousInline;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Inserts a padded number run at the start of the paragraph and after each line break. The
        /// breaks are collected first so the insertions do not disturb the enumeration. A paragraph
        /// with n breaks gets n+1 numbers.
        /// </summary>
        private static void AddLineNumbers(Paragraph paragraph, int startNumber, int lineNumberMaxLen)
        {
            int curLineNumber = startNumber;
            var lineBreaks = paragraph.Inlines
                .Where(item => item is LineBreak).ToList();
            if (paragraph.Inlines.Any())
                paragraph.Inlines.InsertBefore(paragraph.Inlines.First(), new Run(FormatLineNumber(curLineNumber, lineNumberMaxLen)));
            else
                paragraph.Inlines.Add(new Run(FormatLineNumber(curLineNumber, lineNumberMaxLen)));
            curLineNumber++;
            foreach (var lb in lineBreaks)
            {
                paragraph.Inlines.InsertAfter(lb, new Run(FormatLineNumber(curLineNumber, lineNumberMaxLen)));
                curLineNumber++;
            }
        }

        /// <summary>
        /// Returns the first LineBreak at or after inline, or null when the paragraph ends first.
        /// </summary>
        private static Inline FindEndOfLine(Inline inline)
        {
            var inLine = inline;
            while ((inLine != null) && (!(inLine is LineBreak)))
                inLine = inLine.NextInline;
            return inLine;
        }

        /// <summary>
        /// Right-aligns the number to maxLen and adds the separator spaces; e.g. 42 with width 3
        /// gives " 42" followed by four spaces.
        /// </summary>
        private static string FormatLineNumber(int lineNuber, int maxLen)
        {
            return lineNuber.ToString().PadLeft(maxLen) + new string(' ', MARGIN_AFTER_LINENUMBER);
        }

        /// <summary>
        /// Printing the selection is offered only when the selection is non-empty.
        /// </summary>
        public virtual bool SupportPrintSelection
        {
            get
            {
                return TextArea.Selection != null && TextArea.Selection.Length > 0;
            }
        }

        /// <summary>
        /// Wraps the paginator so pages get the given size, margins, font, page ranges and
        /// PrintTitle.
        /// </summary>
        public DocumentPaginator CreateDocumentPaginator(DocumentPaginator paginator, Size pageSize, Thickness margins, params PageRange[] pageRanges)
        {
            return new DocumentPaginatorWrapper(paginator, pageSize, margins, this.FontFamily, pageRanges)
            {
                Title = PrintTitle,
            };
        }

        /// <summary>
        /// No title by default; derived editors override this.
        /// </summary>
        public virtual string PrintTitle => string.Empty;

        /// <summary>
        /// Identity mapping; derived editors override it when their displayed numbering differs
        /// from the document's.
        /// </summary>
        protected virtual int DocToEditorLineNumber(int docLineNumber)
        {
            return docLineNumber;
        }

        /// <summary>
        /// Sets the left margin order and captures the framework default font before overriding the
        /// FontFamily metadata for this type. After the override, every font assigned to these
        /// editors passes through CoerceFontFamily.
        /// </summary>
        static TextEditorBase()
        {
            s_LeftMarginsOrder = new Type[] {
                typeof(LineModMargin),
                typeof(LineNumberMargin),
                typeof(Line),
                typeof(LineFeatureMargin),
                typeof(Line),
                typeof(FoldingMargin),
            };
            if (FontFamilyProperty.DefaultMetadata != null)
                s_DefaultFontFamily = FontFamilyProperty.DefaultMetadata.DefaultValue;
            FontFamilyProperty.OverrideMetadata(typeof(TextEditorBase), new FrameworkPropertyMetadata((PropertyChangedCallback)null, CoerceFontFamily));
        }

        /// <summary>
        /// Keeps CaretPosition in step with the caret, fills it once immediately, and watches the
        /// left margins so that additions get reordered.
        /// </summary>
        private void BaseInit()
        {
            TextArea.Caret.PositionChanged += CaretPositionChangedHandler;
            CaretPositionChangedHandler(null, null);
            TextArea.LeftMargins.CollectionChanged += OnLeftTextMargins_CollectionChanged;
        }

        /// <summary>
        /// Runs only BaseInit; the TextArea constructor is the only one that sets up _lineFeatures,
        /// LineModBar, Annotations and the decorators, so code relying on them needs an editor
        /// built that way.
        /// </summary>
        protected TextEditorBase()
        {
            BaseInit();
        }

        /// <summary>
        /// Order matters here. The line feature container must exist before LineModMargin, which
        /// shows its data. LineModBar is added before BaseInit subscribes to margin changes, so
        /// this first addition schedules no reorder. Edit tracking is on from the start.
        /// </summary>
        protected TextEditorBase(TextArea textArea) : base(textArea)
        {
            _lineFeatures = new LineFeatureContainer(this.Document);
            // Redraws the visual line whose decoration changed.
            _lineFeatures.DecorationChanged += new LineFeatureContainer.DecorationChangedDelegate(RedrawLine);

            LineModBar = new LineModMargin(_lineFeatures) { Width = 4 };
            base.TextArea.LeftMargins.Add(LineModBar);
            BaseInit();

            TrackEditChanges = true;
            this.Annotations = new AnnotationLayer(this.TextArea);

            MouseHover += OnProgramEditorMouseHover;

            _textMatchDecorator = new TextMatchBackgroundDecorator(this);
            TextArea.TextView.BackgroundRenderers.Add(_textMatchDecorator);

            _textMarkerDecorator = new TextMarkerBackgroundDecorator(this);
            TextArea.TextView.BackgroundRenderers.Add(_textMarkerDecorator);
            TextArea.TextView.LineTransformers.Add(new TextEditorLineColorizer(this));

            AddFindReplaceRenderers();

            // Subscribed last, after all renderers exist; from here on, edits mark lines as
            // modified through OnDocumentModified.
            TextArea.Document.Changed += OnDocumentModified;
            BuildDocumentFeatures();
        }


        /// <summary>
        /// DocumentFeatures refers to the same list that AddDocumentFeature appends to, so later
        /// additions appear without reassigning the property.
        /// </summary>
        private void BuildDocumentFeatures()
        {
            DocumentFeatures = _documentMargins;
            AddDocumentFeature(new DocumentModMargin(this, _lineFeatures));
            AddDocumentFeature(new DocumentFindReplaceMargin(this));
        }

        /// <summary>
        /// Raises DocumentFeaturesVisibility because that value depends on whether the list is
        /// empty.
        /// </summary>
        protected void AddDocumentFeature(DocumentMarginBase documentMargin)
        {
            _documentMargins.Add(documentMargin);
            this.NotifyPropertyChanged("DocumentFeaturesVisibility");
        }

        protected void AddFindReplaceRenderers()
        {
            TextArea.TextView.BackgroundRenderers.Add(_scopeDecorator);
        }

        /// <summary>
        /// Collapses the document feature area when no features exist, even if the base value is
        /// Visible.
        /// </summary>
        public override Visibility DocumentFeaturesVisibility
        {
            get
            {
                var visibility = base.DocumentFeaturesVisibility;
                if (visibility == Visibility.Visible)
                    visibility = (DocumentFeatures?.Any() == true) ? Visibility.Visible : Visibility.Collapsed;
                return visibility;
            }
        }


        /// <summary>
        /// Partial stable reorder: for each type in s_LeftMarginsOrder, the first margin of exactly
        /// that type at or after the already placed prefix moves to the next slot. Types with no
        /// margin are skipped without using a slot, and margins of unlisted types end up after the
        /// placed ones. Example: [FoldingMargin, LineNumberMargin, LineModMargin] becomes
        /// [LineModMargin, FoldingMargin, LineNumberMargin], then [LineModMargin, LineNumberMargin,
        /// FoldingMargin].
        /// </summary>
        private void CorrectLeftMarginsOrder()
        {
            int continuousSuccesses = 0;
            foreach (var type in s_LeftMarginsOrder)
            {
                for (int k = continuousSuccesses; k < TextArea.LeftMargins.Count; k++)
                {
                    if (TextArea.LeftMargins[k].GetType() == type)
                    {
                        if (k != continuousSuccesses)
                            TextArea.LeftMargins.Move(k, continuousSuccesses);
                        ++continuousSuccesses;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Only additions can break the order. The reorder is posted to the dispatcher instead of
        /// run here, because moving items during the collection's own change notification would
        /// re-enter it. Several additions in one pass share a single posted reorder.
        /// </summary>
        private void OnLeftTextMargins_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add && _scheduledLeftTExtMarginsOrderFix == null)
            {
                _scheduledLeftTExtMarginsOrderFix = Dispatcher.BeginInvoke(new Action(() =>
                {
                    _scheduledLeftTExtMarginsOrderFix = null;
                    CorrectLeftMarginsOrder();
                })
                );
            }
        }

        /// <summary>
        /// Propagate the info message from the editor
        /// </summary>
        public event StatusMessageEventHandler StatusMessage;

        /// <summary>
        /// A null message clears the status; successful searches pass null.
        /// </summary>
        internal void PropagateStatusMessage(object sender, string msg)
        {
            StatusMessage?.Invoke(sender, msg);
        }

        /// <summary>
        /// Resolves the requested family by name through EnumSystemFonts.FontFamilyOrDefault,
        /// passing an empty name for null. When that yields null, the default captured in the
        /// static constructor is used.
        /// </summary>
        private static object CoerceFontFamily(DependencyObject d, object newValue)
        {
            newValue = EnumSystemFonts.FontFamilyOrDefault(newValue != null ? newValue.ToString() : string.Empty, newValue);

            return newValue != null ? newValue : s_DefaultFontFamily;
        }

        public CaretPos CaretPosition
        {
            get { return _caretXY; }
        }

        /// <summary>
        /// Also called with null arguments from BaseInit; the arguments are not used.
        /// </summary>
        private void CaretPositionChangedHandler(object sender, EventArgs args)
        {
            _caretXY.Column = TextArea.Caret.Column;
            _caretXY.Line = TextArea.Caret.Line;
            NotifyPropertyChanged(nameof(CaretPosition));
        }

        public string GetLineAtCaret(out int lineStartPos, out int caretPos)
        {
            DocumentLine dl = null;
            return GetLineAtCaret(out lineStartPos, out caretPos, out dl);
        }

        /// <summary>
        /// caretPos is the zero-based column, because the caret column is one-based. The returned
        /// text is the caret line without its delimiter, and lineStartPos is that line's document
        /// offset.
        /// </summary>
        public string GetLineAtCaret(out int lineStartPos, out int caretPos, out DocumentLine dl)
        {
            var Caret = TextArea.Caret;
            caretPos = Caret.Column - 1;
            dl = Document.GetLineByNumber(Caret.Line);
            lineStartPos = dl.Offset;
            return Document.GetText(dl);
        }

        protected void NotifyPropertyChanged([CallerMemberName]string propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every dependency property change is also raised through INotifyPropertyChanged under the
        /// property's name, so PropertyChanged listeners see changes such as FontSize.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            NotifyPropertyChanged(e.Property.Name);
        }

        /// <summary>
        /// lineNumber is zero-based; a number past the last line throws ArgumentException.
        /// </summary>
        public virtual string GetTextLine(int lineNumber)
        {
            if (lineNumber >= Document.Lines.Count)
                throw new System.ArgumentException("lineNumber");
            return Document.GetText(Document.Lines[lineNumber]);
        }

        /// <summary>
        /// Replaces the content of a zero-based line and leaves its delimiter. With onlyIfDiffer
        /// set and equal text, no edit is made and the line is only redrawn, using the one-based
        /// number that GetVisualLine expects. Returns whether the text was replaced.
        /// </summary>
        public virtual bool SetTextLine(int lineNumber, string text, bool onlyIfDiffer)
        {
            if (lineNumber >= Document.Lines.Count)
                throw new System.ArgumentException("lineNumber");
            bool differ = true;
            if (onlyIfDiffer)
            {
                differ = string.CompareOrdinal(GetTextLine(lineNumber), text) != 0;
            }
            if (differ)
                Document.Replace(Document.Lines[lineNumber], text);
            else
            {
                VisualLine vl = TextArea.TextView.GetVisualLine(lineNumber + 1);
                if (vl != null)
                    TextArea.TextView.Redraw(vl);
            }
            return differ;
        }

        public virtual int GetLineCount()
        {
            return Document.Lines.Count;
        }

        public virtual ILineIterator CreateLineIterator()
        {
            return new DocumentLineIterator(Document);
        }

        public bool ShowLineFeatures
        {
            get { return (bool)GetValue(ShowLineFeaturesProperty); }
            set { SetValue(ShowLineFeaturesProperty, value.Box()); }
        }

        public static readonly DependencyProperty ShowLineFeaturesProperty =
          DependencyProperty.Register("ShowLineFeatures", typeof(bool), typeof(TextEditorBase),
            new FrameworkPropertyMetadata(BoxedBool._false, OnShowLineFeaturesChanged));

        /// <summary>
        /// Turning line features on adds a LineFeatureMargin wired to the click handlers, plus a
        /// dotted separator whose stroke follows LineNumbersForeground; these additions trigger the
        /// margin reorder. Turning them off removes the first LineFeatureMargin and, if present,
        /// the dotted separator right after it.
        /// </summary>
        static void OnShowLineFeaturesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var editor = (TextEditorBase)d;
            var leftMargins = editor.TextArea.LeftMargins;
            if ((bool)e.NewValue)
            {
                var lbm = new LineFeatureMargin(editor._lineFeatures);
                lbm.PreviewMouseLeftButtonDown += editor.LineFeatureMargin_MouseLeftButtonDown;
                lbm.PreviewMouseLeftButtonUp += editor.LineFeatureMargin_MouseLeftButtonUp;
                leftMargins.Add(lbm);
                lbm.Focusable = false;
                var dmb = DottedLineMargin.Create() as Line;
                var brush_binding = new Binding("LineNumbersForeground") { Source = editor };
                dmb.SetBinding(Shape.StrokeProperty, brush_binding);
                leftMargins.Add(dmb);

                // The context menu resource is looked up at Loaded priority, once the editor can
                // resolve resources from its tree; the menu's DataContext becomes the margin.
                editor.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, new Action(() =>
                    {
                        var cm_lfbm = editor.TryFindResource("LineFeatureBarContextMenu");
                        if (cm_lfbm != null && cm_lfbm is ContextMenu)
                        {
                            ContextMenu menu = cm_lfbm as ContextMenu;
                            menu.DataContext = lbm;
                            lbm.ContextMenu = menu;
                        }
                    }));
            }
            else
            {
                // After RemoveAt(i), index i holds the element that followed the margin, which is
                // where the separator sits.
                for (int i = 0; i < leftMargins.Count; ++i)
                {
                    if (leftMargins[i] is LineFeatureMargin)
                    {
                        leftMargins.RemoveAt(i);
                        if (i < leftMargins.Count && DottedLineMargin.IsDottedLineMargin(leftMargins[i]))
                            leftMargins.RemoveAt(i);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Maps the pointer's vertical position plus the vertical scroll to a document line, puts
        /// the caret at its start and records the press time. The event is always marked handled,
        /// so the text area starts no selection from the margin.
        /// </summary>
        private void LineFeatureMargin_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var pos = e.GetPosition(this);
            var line = TextArea.TextView.GetDocumentLineByVisualTop(pos.Y + VerticalOffset);
            if (line != null)
            {
                _timeLButtonDown = Environment.TickCount;
                TextArea.Caret.Line = line.LineNumber;
                TextArea.Caret.Column = 1;
            }
            e.Handled = true;
        }

        /// <summary>
        /// A press and release between 1 and 199 ms apart counts as a click and is passed to
        /// OnLineFeatureClick with the zero-based caret line; exceptions from that handler are
        /// logged as warnings. The press time is reset either way.
        /// </summary>
        private void LineFeatureMargin_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var delay = Environment.TickCount - _timeLButtonDown;
            if ((_timeLButtonDown != 0) && (delay > 0) && (delay < 200))
            {//it is mouse left button click
                try
                {
                    var fromWhere = TextArea.Caret.Line - 1;

                    this.OnLineFeatureClick(fromWhere);
                }
                catch (Exception exc)
                {
                    Logger.LogMessage(LogMessageType.Warning, exc.Message, exc);
                }
            }
            _timeLButtonDown = 0;
        }

        public LineModMargin LineModBar { get; private set; }

        /// <summary>
        /// Counts only '\n', so "\r\n" counts once and a lone '\r' is not counted.
        /// </summary>
        static int CountLines(string s)
        {
            int nRet = 0;
            for (int i = 0; i < s.Length; ++i)
                if (s[i] == '\n')
                    ++nRet;
            return nRet;
        }

        /// <summary>
        /// With TrackEditChanges on, a removal sets the Modified decoration on the zero-based line
        /// of the change and calls MergeSame on it. An insertion asynchronously marks the lines it
        /// spans, its newline count plus one; e.g. "a\nb\nc" inserted on line index 3 marks 3 lines
        /// from index 3. An insertion as long as the whole document, such as filling an empty one,
        /// is not marked.
        /// </summary>
        void OnDocumentModified(object sender, DocumentChangeEventArgs e)
        {
            if (TrackEditChanges)
            {
                int lineInd = _lineFeatures.Document.GetLineByOffset(e.Offset).LineNumber - 1;
                if (e.RemovalLength > 0)
                {//delete something
                    _lineFeatures.SetDecoration(lineInd, LineDecorationIndex.Modified, this, false);
                    _lineFeatures.MergeSame(lineInd);
                }
                if (e.InsertionLength > 0)
                {//insert some text
                    if (_lineFeatures.Document.Text?.Length != e.InsertedText.Text.Length &&
                        _lineFeatures.Document.Text != e.InsertedText.Text)
                        MarkTextAsModified(lineInd, CountLines(e.InsertedText.Text) + 1);
                }
            }
        }

        /// <summary>
        /// Queues the marking on the thread pool with the shared cancellation token. A count of -1
        /// means from startLine to the end of the document.
        /// </summary>
        private void MarkTextAsModified(int startLine, int count)
        {
            lock (_setDecorationLock)
            {
                _cancellationTokenSetDecorations = _cancellationTokenSetDecorations ?? new CancellationTokenSource();
                System.Threading.ThreadPool.QueueUserWorkItem(MarkTextAsModifiedInThread, new object[] { startLine, count, _cancellationTokenSetDecorations.Token });
            }
        }

        /// <summary>
        /// Worker loop that posts batches of at most MAX_DECORATIONS_PER_ITERATION lines to the
        /// dispatcher at ApplicationIdle priority and waits up to 30 seconds for each. A batch that
        /// does not complete is aborted and ends the loop, and cancellation ends it too. For a
        /// positive count, linesRemains drops by the batch size on each pass; e.g. 400 lines from
        /// index 10 give batches at 10, 160 and 310. For -1, linesRemains stays 1 until a batch on
        /// the UI thread finds startLine past the document end and sets it to -1.
        /// </summary>
        private void MarkTextAsModifiedInThread(object data)
        {
            object[] dataArray = data as object[];
            if (dataArray != null)
            {
                int startLine = (int)dataArray[0];
                int count = (int)dataArray[1];
                var cancellationToken = (CancellationToken)dataArray[2];
                int linesRemains = Math.Abs(count);
                while (linesRemains > 0)
                {
                    if (cancellationToken.IsCancellationRequested)
                        return;
                    var operation = Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // The editor may have been disposed while the batch was waiting.
                        if (_lineFeatures?.Document == null)
                            return;
                        int linesForProcess = 0;
                        if (count < 0)
                        {//whole file
                            linesForProcess = Math.Min(_lineFeatures.Document.LineCount - startLine + 1, MAX_DECORATIONS_PER_ITERATION);
                            if (linesForProcess <= 0)
                            {
                                linesRemains = -1;
                                return;
                            }
                        }
                        else
                        {
                            linesForProcess = Math.Min(linesRemains, MAX_DECORATIONS_PER_ITERATION);
                        }
                        // Batches are clipped to the current line count because the document may
                        // have changed since the work was queued.
                        if (startLine < _lineFeatures.Document.LineCount)
                        {
                            var linesi = Math.Min(linesForProcess, _lineFeatures.Document.LineCount - (startLine + 1));
                            _lineFeatures.SetDecorations(startLine, linesi, LineDecorationIndex.Modified, this, false);
                        }
                    }), DispatcherPriority.ApplicationIdle);
                    // linesRemains, written by the posted action, is read only after the wait
                    // returns Completed.
                    if (operation.Wait(TimeSpan.FromSeconds(30)) != DispatcherOperationStatus.Completed)
                    {
                        operation.Abort();
                        return;
                    }
                    if (count > 0)
                        linesRemains -= MAX_DECORATIONS_PER_ITERATION;
                    if (linesRemains > 0)
                        startLine += MAX_DECORATIONS_PER_ITERATION;
                }
            }
        }

        /// <summary>
        /// Marks all lines through the whole-document mode of MarkTextAsModified; an empty document
        /// is left alone.
        /// </summary>
        internal void SetEntireDocumentAsModified()
        {
            if (Document.Text?.Length > 0)
                MarkTextAsModified(0, -1);
        }

        public bool EnableFolding
        {
            get { return (bool)GetValue(EnableFoldingProperty); }
            set { SetValue(EnableFoldingProperty, value.Box()); }
        }

        public static readonly DependencyProperty EnableFoldingProperty =
          DependencyProperty.Register("EnableFolding", typeof(bool), typeof(TextEditorBase),
            new FrameworkPropertyMetadata(BoxedBool._true, OnEnableFoldingChanged));

        /// <summary>
        /// Asks the folding provider to recompute its sections when folding is switched; nothing
        /// happens when the derived editor has no provider.
        /// </summary>
        static void OnEnableFoldingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var fp = ((TextEditorBase)d).FoldingProvider;
            if (fp != null)
                fp.UpdateSections();
        }

        public bool CollapseByDefault
        {
            get { return (bool)GetValue(CollapseByDefaultProperty); }
            set { SetValue(CollapseByDefaultProperty, value.Box()); }
        }

        public static readonly DependencyProperty CollapseByDefaultProperty =
          DependencyProperty.Register("CollapseByDefault", typeof(bool), typeof(TextEditorBase));

        public int EnableSectionsFolding
        {
            get { return (int)GetValue(EnableSectionsFoldingProperty); }
            set { SetValue(EnableSectionsFoldingProperty, value); }
        }

        public static readonly DependencyProperty EnableSectionsFoldingProperty =
          DependencyProperty.Register("EnableSectionsFolding", typeof(int), typeof(TextEditorBase));

        public void GetSelectedLines(bool addCurrentIfNoSelection, out int startLine, out int lineCount)
        {
            if (SelectionLength > 0)
            {
                var selStartLoc = Document.GetLocation(SelectionStart);
                var selEndLoc = Document.GetLocation(SelectionStart + SelectionLength);
                lineCount = selEndLoc.Line - selStartLoc.Line + 1;
                if (selEndLoc.Column == 1)
                {
                    lineCount = selEndLoc.Line - selStartLoc.Line;
                }
                else
                {
                    lineCount = selEndLoc.Line - selStartLoc.Line + 1;
                }
                startLine = selStartLoc.Line - 1;
            }
            else
            {
                startLine = CaretPosition.Line - 1;
                lineCount = addCurrentIfNoSelection ? 1 : 0;
            }
        }

        /// <summary>
        /// Restores StaysOpen after the tooltip closes; OnProgramEditorMouseHover sets it to false
        /// after opening, so the tip closes by itself.
        /// </summary>
        void OnToolTipClosed(object sender, RoutedEventArgs e)
        {
            _toolTip.StaysOpen = true;
            e.Handled = true;
        }

        /// <summary>
        /// Shifts the point by the scroll offset into document space, finds the visual line at that
        /// height and returns the first element whose end column reaches the point's column, or
        /// null.
        /// </summary>
        protected VisualLineElement GetVisualLineElementFromPosition(Point visualPosition)
        {
            visualPosition += TextArea.TextView.ScrollOffset;
            VisualLine line = TextArea.TextView.GetVisualLineFromVisualTop(visualPosition.Y);
            if (line != null)
            {
                int visualColumn = line.GetVisualColumn(visualPosition);
                foreach (var element in line.Elements)
                {
                    if (element.VisualColumn + element.VisualLength >= visualColumn)
                    {
                        return element;
                    }
                }
            }
            return null;
        }

        protected int GetOffsetFromMousePosition(MouseEventArgs e, out int visualColumn)
        {
            return GetOffsetFromMousePosition(e.GetPosition(TextArea.TextView), out visualColumn);
        }

        /// <summary>
        /// Clamps the point vertically to the view, adds the scroll offset and keeps the result
        /// just above the document's bottom, so a point below the last line resolves to that line.
        /// Returns the document offset under the point and sets its visual column, or returns -1
        /// when no visual line is found.
        /// </summary>
        protected int GetOffsetFromMousePosition(Point positionRelativeToTextView, out int visualColumn)
        {
            visualColumn = 0;
            TextView textView = TextArea.TextView;
            var pos = positionRelativeToTextView;
            if (pos.Y < 0) pos.Y = 0;
            if (pos.Y > textView.ActualHeight) pos.Y = textView.ActualHeight;
            pos += textView.ScrollOffset;
            if (pos.Y > textView.DocumentHeight)
                pos.Y = textView.DocumentHeight - 0.00000001;
            VisualLine vl = textView.GetVisualLineFromVisualTop(pos.Y);
            if (vl != null)
            {
                visualColumn = vl.GetVisualColumn(pos);
                return vl.GetRelativeOffset(visualColumn) + vl.FirstDocumentLine.Offset;
            }
            return -1;
        }

        /// <summary>
        /// Over link text, shows a tooltip with the link target. The tooltip is created once and
        /// assigned to the editor. Closing and reopening it refreshes its content and position, and
        /// StaysOpen is set to false only after it opens.
        /// </summary>
        protected virtual void OnProgramEditorMouseHover(object sender, MouseEventArgs e)
        {
            var element = GetVisualLineElementFromPosition(e.GetPosition(this));
            if (element != null && element is VisualLineLinkText)
            {
                if (_toolTip == null)
                {
                    _toolTip = new ToolTip();
                    _toolTip.Closed += OnToolTipClosed;
                    _toolTip.Focusable = false;
                    _toolTip.FocusVisualStyle = null;
                    this.ToolTip = _toolTip;
                }
                _toolTip.StaysOpen = true;
                _toolTip.IsOpen = false;
                _toolTip.Content = String.Format(Localizable.Str_0_CtrlClickToFollowLink, ((VisualLineLinkText)element).NavigateUri.ToString());
                _toolTip.IsOpen = true;
                _toolTip.StaysOpen = false;
                Mouse.UpdateCursor();
            }
        }

        /// <summary>
        /// Skipped while the visual lines are invalid or none exist. line is zero-based while
        /// GetVisualLine takes a one-based number, and lines that are not currently built are not
        /// redrawn.
        /// </summary>
        private void RedrawLine(object sender, int line)
        {
            if (!TextArea.TextView.VisualLinesValid)
                return;
            if (TextArea.TextView.VisualLines.Count == 0)
                return;
            VisualLine vl = TextArea.TextView.GetVisualLine(line + 1);
            if (vl != null)
                TextArea.TextView.Redraw(vl);
        }

        /// <summary>
        /// Moves the caret to a zero-based line and column, clamping the line into the document and
        /// turning a negative column into column 0 of TextLocation. A line not yet built into a
        /// visual line is reached with ScrollTo; otherwise EnsurePositionVisible is used. With
        /// callingLine, JumpToPositionRequested is called afterwards. An empty document is left
        /// unchanged.
        /// </summary>
        public void GotoPosition(CaretPos line, CodeLocation callingLine = null)
        {
            if (Document.LineCount > 0)
            {
                int lineNum = line.Line;
                if (lineNum < 0)
                    lineNum = 0;
                if (lineNum >= Document.LineCount)
                    lineNum = Document.LineCount - 1;
                TextArea.Caret.Location = new TextLocation(lineNum + 1, line.Column >= 0 ? line.Column + 1 : 0);
                if (TextArea.TextView.GetVisualLine(lineNum + 1) == null)
                    ScrollTo(TextArea.Caret.Location.Line, TextArea.Caret.Location.Column);
                else
                    this.EnsurePositionVisible(TextArea.Caret.Location.Line, TextArea.Caret.Location.Column);
                if (callingLine != null)
                    JumpToPositionRequested(line, callingLine);
            }
        }

        /// <summary>
        /// Hook for derived editors; it does nothing here.
        /// </summary>
        protected virtual void JumpToPositionRequested(CaretPos targetLine, CodeLocation callerLine)
        {
        }

        /// <summary>
        /// Walks the logical parent chain, unlike GetDocumentControl, which uses the visual tree,
        /// and returns the container of the first IDocumentControl found, or null. The walk stops
        /// at a parent that is not a FrameworkElement.
        /// </summary>
        public IDocumentContainer FindParentContainer()
        {
            FrameworkElement parent = this.Parent as FrameworkElement;
            IDocumentControl docWindow = parent as IDocumentControl;
            while (parent != null && docWindow == null)
            {
                parent = parent.Parent as FrameworkElement;
                docWindow = parent as IDocumentControl;
            }
            if (docWindow != null) return docWindow.Container;
            return null;
        }

        public void MakeCurrent()
        {
            var window = FindParentContainer();
            if (window != null)
                window.Activate();
        }

        public void RemoveAllHighlighting()
        {
            _lineFeatures.RemoveAllDecorations(LineDecorationIndex.HighlightedCode);
        }

        protected void RemoveAllDecorations(LineDecorationIndex index)
        {
            _lineFeatures.RemoveAllDecorations(index);
        }

        protected void SetDecoration(int line, LineDecorationIndex dec, object owner, bool isStatic = false)
        {
            _lineFeatures.SetDecoration(line, dec, owner, isStatic);
        }

        /// <summary>
        /// The decoration owner is an anchor at the line start; it stays put when text is inserted
        /// at its offset and is deleted together with its text.
        /// </summary>
        public void HighlightLine(DocumentLine line)
        {
            var anchor = this.Document.CreateAnchor(line.Offset);
            anchor.MovementType = AnchorMovementType.BeforeInsertion;
            anchor.SurviveDeletion = false;
            _lineFeatures.SetDecoration(line.LineNumber - 1, LineDecorationIndex.HighlightedCode, anchor, false);
        }

        /// <summary>
        /// Derived editors can restrict non-ASCII input; the default allows it.
        /// </summary>
        protected virtual bool IsNonAsciiAllowedAtCurrentPos() => true;

        public IEnumerable<LineFeature> LineFeatures { get { return _lineFeatures.Features; } }

        public AnnotationLayer Annotations { get; private set; }

        public CodeLineElementCollection<QuickTextMatch> TextMatches
        {
            get { return _textMatches; }
        }

        public TextMarkerCollection TextMarkers
        {
            get { return _textMarkers; }
        }

        public bool TrackEditChanges { get; set; }

        /// <summary>
        /// Returns a scope that sets TrackEditChanges to false when disable is true and restores
        /// the previous value on disposal, so edits inside a using block are not marked as
        /// modified.
        /// </summary>
        public IDisposable DisableTrackEditChanges(bool disable = true)
        {
            return new TrackEditChangesState(this, disable);
        }

        /// <summary>
        /// Add Runtime Value
        /// </summary>
        /// <param name="offset">Offset in source code text</param>
        /// <param name="program"></param>
        /// <param name="runtimeValue"></param>
        /// <param name="offsetCorrection">correction in symbols for execution. Caused by addition of new symbols to be displayed.</param>
        /// <returns>TextMarker to be displayed</returns>
        public RuntimeValueDisplay AddRuntimeValue(int offset, IProjectItem program, IProcessVariable runtimeValue, out int offsetCorrection)
        {
            // The marker is inserted sorted by line. offsetCorrection is the length of
            // RuntimeValueDisplay.RESERVED_SPACE, the number of characters the display adds to the
            // text.
            var marker = new RuntimeValueDisplay(program, this, offset, runtimeValue);
            TextMarkers.InsertSorted(marker, (a, b) => { return a.Line.CompareTo(b.Line); });
            offsetCorrection = RuntimeValueDisplay.RESERVED_SPACE.Length;
            return marker;
        }

        /// <summary>
        /// Removes and disposes all runtime value displays with edit tracking off, saving and
        /// restoring the selection around the removal. The undo stack is then cleared entirely, so
        /// nothing before this point can be undone.
        /// </summary>
        public void ClearRuntimeValues()
        {
            using (DisableTrackEditChanges())
            {
                using (PushSelection(true))
                {
                    // Copied to a list because the loop removes items from TextMarkers.
                    var allRTV = this.TextMarkers.Where(t => t is RuntimeValueDisplay).Select(t => t as RuntimeValueDisplay).ToList();
                    foreach (var rtv in allRTV)
                    {
                        this.TextMarkers.Remove(rtv);
                        rtv.Dispose();
                    }
                }
                Document.UndoStack.ClearAll();
            }
        }

        /// <summary>
        /// Displays whose start or end offset lies in the scope, as judged by
        /// TextEditorWorkScope.IsInScope; a display reaching into the scope from either side is
        /// included.
        /// </summary>
        private List<RuntimeValueDisplay> GetRuntimeValuesInScope(ISegment scope)
        {
            return
                this.TextMarkers.Where(t => t is RuntimeValueDisplay).Select(t => t as RuntimeValueDisplay)
                    .Where(rtv => TextEditorWorkScope.IsInScope(scope, rtv.Segment.Offset) || TextEditorWorkScope.IsInScope(scope, rtv.Segment.EndOffset)).ToList();
        }

        /// <summary>
        /// Converts an editor offset to a document offset by subtracting the lengths of the
        /// displays found between 0 and offset. Example: displays of length 5 at 10 and of length 8
        /// at 30 turn editor offset 50 into 37.
        /// </summary>
        public int ToDocumentOffset(int offset)
        {
            var rtvInScope = GetRuntimeValuesInScope(new SimpleSegment(0, offset));
            return offset - rtvInScope.Sum(r => r.Length);
        }

        public int ToEditorOffset(int offset)
        {
            int editorOffset = 0;

            var markers = this.TextMarkers.Where(t => t is RuntimeValueDisplay).Select(t => t as RuntimeValueDisplay).OrderBy(r => r.Offset);
            int prevOffset = 0;
            var offsetRest = offset;
            foreach (var m in markers)
            {
                int length = m.Offset - prevOffset;
                if (offsetRest > length)
                {
                    offsetRest -= length;
                    editorOffset += length + m.Length;
                }
                else
                {
                    editorOffset += offsetRest;
                    offsetRest = 0;
                    break;
                }
                prevOffset = m.Offset + m.Length;
            }
            editorOffset += offsetRest;
            if (editorOffset > this.Document.TextLength)
                editorOffset = -1;
            return editorOffset;
        }

        /// <summary>
        /// Converts a zero-based column on a one-based line into a column without display text. A
        /// display ending at or before the position subtracts its length, and a display covering
        /// the position subtracts the part before it. Example: line at 100, display at 104 of
        /// length 6: column 12 becomes 6 and column 7 becomes 4.
        /// </summary>
        public int ToDocumentColumn(int lineNumber, int column)
        {
            var line = this.Document.GetLineByNumber(lineNumber);
            var rtv = GetRuntimeValuesInScope(line);
            if (rtv.Count > 0)
            {
                var docColumn = line.Offset + column;
                foreach (var r in rtv.Where((item) => item.Offset < docColumn))
                {
                    if (r.Offset + r.Length <= docColumn)
                        column -= r.Length;
                    else if ((r.Offset < docColumn) && (docColumn < r.Offset + r.Length))
                        column -= (docColumn - r.Offset);
                }
            }
            return column;
        }

        /// <summary>
        /// Same purpose as the private overload but takes a one-based line number: copies
        /// characters and jumps over a display wherever one starts at the current character.
        /// </summary>
        public string GetLineTextWithoutRuntimeValues(int lineNumber)
        {
            var line = this.Document.GetLineByNumber(lineNumber);
            string text = Document.GetText(line);
            var rtv = GetRuntimeValuesInScope(line);
            if (rtv.Count > 0)
            {
                var sbText = new StringBuilder();
                int pos = 0;
                while (pos < text.Length)
                {
                    int charDocOffset = line.Offset + pos;
                    var charRuntmeValue = rtv.Find((RuntimeValueDisplay item) => item.Offset == charDocOffset);
                    if (charRuntmeValue != null)
                        pos += charRuntmeValue.Length;
                    else
                    {
                        sbText.Append(text[pos]);
                        ++pos;
                    }
                }
                text = sbText.ToString();
            }
            return text;
        }

        /// <summary>
        /// Saves the selection as an anchored segment, so it follows later edits, optionally clears
        /// it, and restores it when the returned object is disposed.
        /// </summary>
        public IDisposable PushSelection(bool clear)
        {
            var selState = new SelectionState(this);
            if (clear)
                this.SelectionLength = 0;
            return selState;
        }

        /// <summary>
        /// Selects the first match of search on a zero-based line, leaving runtime value displays
        /// out of the matched text. Matching starts at editorMatchPos, or at the line start when
        /// that offset lies outside the line. An ArgumentOutOfRangeException, such as from a line
        /// number past the end, yields false.
        /// </summary>
        public bool SelectText(int editorMatchPos, int lineNumber, IFindReplaceTextParams search)
        {
            bool selected = false;
            try
            {
                var line = Document.GetLineByNumber(lineNumber + 1);
                if (editorMatchPos < line.Offset || line.EndOffset < editorMatchPos)
                    editorMatchPos = line.Offset;
                var beginAnchor = Document.CreateAnchor(editorMatchPos);
                var segments = GetTextSegmentsWithoutRuntimeValues(Document, new TextEditorWorkScope.ScopeSegment(beginAnchor, Document.CreateAnchor(line.EndOffset)));
                var match = MatchText.Match(new SegmentText(segments, line, Document), true, search);
                if (match.Success)
                {
                    Select(match.EditorMatchOffset, match.EditorMatchLength);
                    this.EnsurePositionVisible(Document.Lines.IndexOf(line) + 1, match.EditorMatchOffset);
                    selected = true;
                }
            }
            catch (ArgumentOutOfRangeException)
            {
            }
            return selected;
        }

        public void InsertSnippet(int x, int y, SnippetSource snippet)
        {
            // AvalonEdit's GetOffset takes the line first and then the column, so y is the line
            // and x the column, both one-based.
            var offset = this.Document.GetOffset(y, x);
            InsertSnippet(offset, snippet);
        }

        /// <summary>
        /// Inserts the snippet's code and selects its marked range. When no newline comes before
        /// the selection start, the range is selected at its direct offset. Otherwise the line
        /// holding the selection start is found by counting newlines from the insertion line, and
        /// that line's text is searched case-insensitively for the selected text; nothing is
        /// selected when it is not found. Example: a selection on "body" after two newlines is
        /// looked up two lines below the insertion line.
        /// </summary>
        public void InsertSnippet(int position, SnippetSource snippet)
        {
            this.Document.Insert(position, snippet.Code);

            if (snippet.SelectionLength > 0)
            {
                var firstPart = snippet.Code.Substring(0, snippet.SelectionStart);

                if (firstPart.IndexOf('\n') == -1)
                {
                    this.Select(position + snippet.SelectionStart, snippet.SelectionLength);
                }
                else
                {
                    var line = this.Document.GetLineByOffset(position);
                    foreach (char symbol in firstPart)
                        if (symbol == '\n')
                            line = line.NextLine;
                    var firstPartOfSelectionedText = snippet.Code.Substring(snippet.SelectionStart, snippet.SelectionLength);
                    var selectionInLineOffset = this.Document.GetText(line).IndexOf(firstPartOfSelectionedText, StringComparison.InvariantCultureIgnoreCase);
                    if (selectionInLineOffset >= 0)
                        this.Select(line.Offset + selectionInLineOffset, snippet.SelectionLength);
                }
            }
        }

        /// <summary>
        /// Pushes an undo step whose Undo restores the Modified decorations, caret and folding
        /// state captured now; its Redo does nothing.
        /// </summary>
        internal void PushStateToUndoStack()
        {
            this.Document?.UndoStack.Push(new RestoreStateOperation(new StateHolder(this)));
        }

        /// <summary>
        /// Returns a snapshot that restores this state when disposed through IDisposable, as in a
        /// using block.
        /// </summary>
        public IDisposable KeepState()
        {
            return new StateHolder(this);
        }

        /// <summary>
        /// Detaches from the active results presenter, cancels pending modified-line marking,
        /// disposes the margins, annotations and line features, and clears the text area's margins,
        /// renderers and line transformers. After this the editor has no decorations or margins.
        /// </summary>
        public virtual void Dispose()
        {
            // Passing the current presenter makes StopNotificationOnActiveMatchChange always match
            // it.
            StopNotificationOnActiveMatchChange(_findReplaceResultsPresenter);
            _cancellationTokenSetDecorations?.Cancel();
            if (LineModBar != null)
            {
                LineModBar.Dispose();
                LineModBar = null;
            }
            if (Annotations != null)
            {
                Annotations.Dispose();
                Annotations = null;
            }
            MouseHover -= OnProgramEditorMouseHover;
            _textMarkerDecorator = null;
            _textMatchDecorator = null;
            if (_lineFeatures != null)
            {
                // A new delegate instance can unsubscribe because delegate equality compares
                // target and method.
                _lineFeatures.DecorationChanged -= new LineFeatureContainer.DecorationChangedDelegate(RedrawLine);
                _lineFeatures.RemoveAllDecorations();
                _lineFeatures.Dispose();
                _lineFeatures = null;
            }
            if (_documentMargins?.Any() == true)
            {
                _documentMargins.ForEach(item => item.Dispose());
                _documentMargins.Clear();
            }
            if (TextArea != null)
            {
                TextArea.Caret.PositionChanged -= CaretPositionChangedHandler;
                TextArea.LeftMargins.CollectionChanged -= OnLeftTextMargins_CollectionChanged;
                TextArea.LeftMargins.Clear();
                TextArea.TextView.BackgroundRenderers.Clear();
                TextArea.TextView.LineTransformers.Clear();
                TextArea.Document.Changed -= OnDocumentModified;
            }
        }

        /// <summary>
        /// Exposes the base editor's SelectedText to the find/replace interface.
        /// </summary>
        string IFindReplaceTextProvider.SelectedText => SelectedText;

        /// <summary>
        /// Snapshot of a non-empty selection as an AnchorSegment, which follows edits, restored on
        /// Dispose. If the selection was empty at construction, Dispose does nothing.
        /// </summary>
        class SelectionState : IDisposable
        {
            public SelectionState(TextEditor editor)
            {
                if (editor.SelectionLength > 0)
                {
                    _segment = new AnchorSegment(editor.Document, editor.SelectionStart, editor.SelectionLength);
                }
                _editor = editor;
            }

            public void Dispose()
            {
                if (_segment != null)
                {
                    // Clearing the length first keeps the old length from being combined with the
                    // restored start.
                    _editor.SelectionLength = 0;
                    _editor.SelectionStart = _segment.Offset;
                    _editor.SelectionLength = _segment.Length;
                    // Nulling the segment makes later Dispose calls do nothing.
                    _segment = null;
                    _editor = null;
                }
            }

            AnchorSegment _segment;
            TextEditor _editor;
        }

        /// <summary>
        /// Restores the saved value rather than true, so nested scopes unwind correctly: an outer
        /// scope saving true and an inner one saving false end with true.
        /// </summary>
        class TrackEditChangesState : IDisposable
        {
            private TextEditorBase _editor;
            private bool _oldState;

            public TrackEditChangesState(TextEditorBase editor, bool disable)
            {
                _editor = editor;
                _oldState = _editor.TrackEditChanges;
                if (disable)
                    _editor.TrackEditChanges = false;
            }

            public void Dispose()
            {
                _editor.TrackEditChanges = _oldState;
            }
        }

        /// <summary>
        /// Shows a centred annotation describing a pending Run, Step or Stop command only if that
        /// command has not completed within 200 ms. ShowDelayed restarts the delay with the new
        /// command, and Hide stops the timer and removes the message. The timer stops itself on its
        /// tick, so each delay fires once.
        /// </summary>
        protected class AwaitingCompletionMessage : IDisposable
        {
            System.Windows.Threading.DispatcherTimer _timerAwaitingCompletionMsg;
            const int awaitingCompletionDelay = 200; //ms
            private TextEditorBase _editor;
            private WaitOperationMessage _msg;

            public AwaitingCompletionMessage(TextEditorBase editor)
            {
                _editor = editor;
                _timerAwaitingCompletionMsg = new System.Windows.Threading.DispatcherTimer(TimeSpan.FromMilliseconds(awaitingCompletionDelay),
                    System.Windows.Threading.DispatcherPriority.Background,
                    new EventHandler((object s, EventArgs e) =>
                    {
                        _timerAwaitingCompletionMsg.Stop();
                        // The message control is created and measured on the first tick and reused
                        // afterwards.
                        if (_msg == null)
                        {
                            _msg = new WaitOperationMessage();
                            _msg.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                        }
                        switch (_cmd)
                        {
                            case DebugProgramCommandID.Run:
                                _msg.SetText(Localizable.StrRunning___);
                                break;
                            case DebugProgramCommandID.Step:
                                // For a step, the trimmed text of the zero-based line is shown
                                // when that line exists; otherwise a generic stepping text is
                                // shown.
                                _msg.SetText((_line >= 0) && (_line < _editor.Document.LineCount)
                                    ? string.Format(Localizable.StrExecuting0, _editor.GetTextLine(_line).Trim())
                                    : Localizable.StrStepping___);
                                break;
                            case DebugProgramCommandID.Stop:
                                _msg.SetText(Localizable.StrStopping___);
                                break;
                        }
                        _editor.Annotations.AddCenteredMessage(_msg);
                    }), _editor.Dispatcher);
            }


            public void ShowDelayed(DebugProgramCommandID cmd, int line)
            {
                _timerAwaitingCompletionMsg.Stop();
                _cmd = cmd;
                _line = line;
                _timerAwaitingCompletionMsg.Start();
            }

            public void Hide()
            {
                _timerAwaitingCompletionMsg.Stop();
                _editor?.Annotations?.RemoveCenteredMessage();
            }

            /// <summary>
            /// Stops the timer through Hide on the first call only; later calls find no editor and
            /// do nothing.
            /// </summary>
            public void Dispose()
            {
                var ed = _editor;
                _editor = null;
                if (ed != null)
                    Hide();
            }

            private DebugProgramCommandID _cmd;
            private int _line;
        }

        /// <summary>
        /// Undo step that carries a StateHolder: Undo restores the snapshot and Redo does nothing.
        /// Dispose calls the holder's public Dispose, which releases it without restoring.
        /// </summary>
        private class RestoreStateOperation : IUndoableOperation, IDisposable
        {
            internal RestoreStateOperation(StateHolder stateHolder)
            {
                _stateHolder = stateHolder;
            }

            public void Redo()
            {
            }

            public void Undo()
            {
                _stateHolder.RestoreState();
            }

            public void Dispose()
            {
                _stateHolder?.Dispose();
            }

            private StateHolder _stateHolder;
        }

        /// <summary>
        /// Snapshot of the Modified line decorations, the caret position and the folding provider
        /// state. Disposing it as IDisposable restores and releases it; calling the public Dispose
        /// only releases it.
        /// </summary>
        private class StateHolder : IDisposable
        {
            /// <summary>
            /// One decoration: its one-based line, its owner and whether it is static.
            /// </summary>
            private struct DecorationInfo
            {
                internal int Line { get; }
                internal object Owner { get; }
                internal bool IsStatic { get; }

                public DecorationInfo(int line, object owner, bool isStatic)
                {
                    Line = line;
                    Owner = owner;
                    IsStatic = isStatic;
                }
            }
            internal StateHolder(TextEditorBase editor)
            {
                _editor = editor;
                // just the decoration type we need to restore now
                LineDecorationIndex[] indexes = new LineDecorationIndex[] { LineDecorationIndex.Modified };
                var lineDecorations = new Dictionary<LineDecorationIndex, IList<DecorationInfo>>();
                var currentFeatures = _editor.LineFeatures;
                foreach (var index in indexes)
                {
                    var lineInfos = new List<DecorationInfo>();
                    foreach (var feature in currentFeatures)
                    {
                        var owner = feature.GetOwner(index);
                        if (owner != null)
                            lineInfos.Add(new DecorationInfo(feature.Line, owner, feature.Anchor == null));
                    }
                    lineDecorations[index] = lineInfos;
                }
                _position = _editor.TextArea.Caret.Position;

                _lineDecorations = lineDecorations;
                _foldingProviderState = _editor?.FoldingProvider?.KeepState();
            }

            /// <summary>
            /// Restores at most once, because the editor reference is cleared first. Each saved
            /// decoration type is removed and reapplied on the lines that still exist. Decoration
            /// and caret restoration are guarded separately, so a failure in one is logged and the
            /// other still runs.
            /// </summary>
            internal void RestoreState()
            {
                _foldingProviderState?.Dispose();
                var e = _editor;
                _editor = null;
                if (e == null)
                    return;

                try
                {
                    foreach (var kvp in _lineDecorations)
                    {
                        e.RemoveAllDecorations(kvp.Key);
                        var numLines = e.LineCount;
                        foreach (var item in kvp.Value)
                        {
                            // Saved lines are one-based; lines past the current end are skipped.
                            if (item.Line <= numLines)
                                e.SetDecoration(item.Line - 1, kvp.Key, item.Owner, item.IsStatic);
                        }
                    }
                }
                catch (Exception exc)
                {
                    Logger.LogMessage(LogMessageType.Error, exc.Message, exc);
                }
                try
                {
                    e.TextArea.Caret.Position = _position;
                    e.TextArea.Caret.BringCaretToView();
                }
                catch (Exception exc)
                {
                    Logger.LogMessage(LogMessageType.Error, exc.Message, exc);
                }
            }

            /// <summary>
            /// Releases references without restoring; used when an undo step is discarded.
            /// </summary>
            public void Dispose()
            {
                _editor = null;
                _foldingProviderState = null;
            }

            /// <summary>
            /// Called by using blocks: restores the snapshot, then releases it.
            /// </summary>
            void IDisposable.Dispose()
            {
                RestoreState();
                Dispose();
            }

            private TextEditorBase _editor;
            private readonly TextViewPosition _position;
            private readonly IDictionary<LineDecorationIndex, IList<DecorationInfo>> _lineDecorations;
            private IDisposable _foldingProviderState;
        }
    }
}
