/*
 * Computes AvalonEdit fold regions for BASIC source by running
 * IndentationStrategy_BAS_base.TraverseCode with this object as the callback target. Code scopes
 * are pushed on a stack when they open and become folds when they close. Comment lines give two
 * more kinds of fold: runs of consecutive comment lines, and named 'Start/'Stop sections. Each
 * fold is kept only if its flag is set in the editor's section-folding mask. All traversal state
 * lives in shared fields, so every traversal runs under _executionLock. CreateNewFoldings works on
 * the calling thread, while BeginUpdateFoldings works on the thread pool, cancels earlier requests
 * and delivers results on the caller's dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Jalvador.SharedLibrary;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Folding;
using System.Threading;
using Jalvador.SharedLibrary.TextEditing;
using ICSharpCode.AvalonEdit.Highlighting;
using System.Windows.Threading;

namespace Jalvador.MotionPerfect.Editor.BASIC
{
    /// <summary>
    /// Implements support for AvalonEdit folding, for the BASIC IDE editor.
    /// </summary>
    class BASICFoldingStrategy : AbstractFoldingStrategy, ITraverseCode<DocumentProxy>, IFoldingStrategyAsync
    {
        public BASICFoldingStrategy(ProgramEditor editor)
        {
            _editor = editor;
        }

        private BASICFoldingStrategy()
        {
        }

        ProgramEditor _editor;

        #region IFoldingStrategy

        /// <summary>
        /// A fold under construction. StartLine is the traversal's line index plus one, and
        /// OpeningTag is the keyword that opened a code scope; it is left null for comment folds.
        /// IsLabel marks scopes opened at a label, which become folds only when RETURN closes them.
        /// </summary>
        private sealed class BASICFoldStart : NewFolding
        {
            internal int StartLine;
            internal string OpeningTag;
            internal bool IsLabel;
        }

        /// <summary>
        /// Open code scopes, innermost on top; OnScopeOpen pushes and OnScopeClosed pops.
        /// </summary>
        private Stack<BASICFoldStart> _stack = new Stack<BASICFoldStart>();
        /// <summary>
        /// Folds gathered by one traversal; the next traversal clears and refills it, so it is read
        /// only while _executionLock is held.
        /// </summary>
        private List<NewFolding> _foldMarkers = new List<NewFolding>();

        int _firstErrorOffset = -1;
        /// <summary>
        /// Traversal line index plus one of the latest line in the current comment run, or -1 when
        /// no run is open.
        /// </summary>
        int _lastCommentLine = -1;
        /// <summary>
        /// Fold for the run of consecutive comment lines now being tracked; null between runs.
        /// </summary>
        BASICFoldStart _currentCommentScope;
        /// <summary>
        /// Open 'Start comment sections, so each 'Stop closes the nearest unclosed 'Start.
        /// </summary>
        Stack<BASICFoldStart> _commentStack = new Stack<BASICFoldStart>();

        DocumentProxy _dp;
        /// <summary>
        /// Bitmask of EnableFoldingFlags copied from the editor for the current traversal.
        /// </summary>
        int _enableSectionsFolding;

        const string SECTION_IN_COMMENT_START_TAG = "Start";
        const string SECTION_IN_COMMENT_STOP_TAG = "Stop";
        /// <summary>
        /// Prefix cut from a 'Start comment to get the section name; its 7 characters are what is
        /// removed.
        /// </summary>
        const string _startTag = "'Start ";

        /// <summary>
        /// Token of the traversal now running. The callbacks return false once it is cancelled;
        /// null means the run cannot be cancelled.
        /// </summary>
        CancellationTokenSource _createNewFoldingsCancellationToken;

        /// <summary>
        /// The most recent background request, cancelled when a newer request arrives.
        /// </summary>
        CancellationTokenSource _pendingFoldingsCancellation;


        /// <summary>
        /// Runs one traversal synchronously over the whole document. Any pending background request
        /// is cancelled first, so it either stops early or drops its result instead of overwriting
        /// this one.
        /// </summary>
        public override IEnumerable<NewFolding> CreateNewFoldings(TextDocument document, out int firstErrorOffset)
        {
            var dp = new DocumentProxy(document, 0, document.LineCount);

            HighlightingRule ruleLabelDeclaration = null;
            var hlDef = _editor.SyntaxHighlighting as HighlightDefinitionWithLabels;
            if (hlDef != null)
                ruleLabelDeclaration = hlDef.RuleLabelDeclaration;

            var pending = _pendingFoldingsCancellation;
            if (pending != null)
                pending.Cancel();

            lock (_executionLock)
            {
                // With the token cleared, no callback sees a cancelled token, so this synchronous
                // run is never cut short.
                _createNewFoldingsCancellationToken = null;
                FillNewFoldings(dp, _editor.EnableSectionsFolding, _editor.MaxCharsPerLine, ruleLabelDeclaration);

                firstErrorOffset = _firstErrorOffset;
                // The returned list is a copy of the shared field, which the next fill clears and refills.
                return _foldMarkers.ToList();
            }
        }

        /// <summary>
        /// Executes the traverse code, returns folding markers and the first errored offset.
        /// </summary>
        void FillNewFoldings(DocumentProxy dp, int enableSectionsFolding, int maxCharsPerLine,HighlightingRule ruleLabelDeclaration)
        {
            // The lock is reentrant on the same thread, so callers already holding _executionLock
            // can call this; it keeps two traversals from mixing their state in the shared fields.
            lock (_executionLock)
            {
                _dp = dp;
                _firstErrorOffset = -1;

                // Resets all traversal state so nothing from an earlier or cancelled run leaks
                // into this one.
                _stack.Clear();
                _commentStack.Clear();
                _foldMarkers.Clear();

                _currentCommentScope = null;
                _lastCommentLine = -1;

                _enableSectionsFolding = enableSectionsFolding;

                // Passing this as the callback target lets the traversal feed OnScopeOpen,
                // OnScopeClosed and OnLineTraversed, which fill _foldMarkers.
                IndentationStrategy_BAS_base.TraverseCode(_dp, 0, 0, 0, 0, _dp.LineCount, maxCharsPerLine, SharedLib_SettingsProxy.Default.TabWidth, ruleLabelDeclaration, this);

                // Folds are added when scopes close, so inner folds come first. Sorting by start
                // offset, with larger end offsets first on ties, puts outer folds before inner
                // ones. For example, (10,30) and (10,50) sort as (10,50), then (10,30), which is
                // the start-offset order AvalonEdit's FoldingManager expects.
                _foldMarkers.Sort((a, b) =>
                {
                    var c = a.StartOffset.CompareTo(b.StartOffset);
                    if (c == 0)
                        return b.EndOffset.CompareTo(a.EndOffset);
                    return c;
                });

                _createNewFoldingsCancellationToken = null;
            }
        }
        #endregion

        #region Processing Asynch

        readonly object _updateFoldingsLock = new object();
        readonly object _executionLock = new object();
        /// <summary>
        /// Starts a traversal on a thread-pool thread. Unless a newer request cancels it first, it
        /// applies the folds to manager on the calling thread's dispatcher and then calls
        /// updateCompleteHandler. Everything the traversal needs from the document and editor is
        /// copied here, before queuing.
        /// </summary>
        public void BeginUpdateFoldings(FoldingManager manager, IDocument document, Action<FoldingManager> updateCompleteHandler)
        {
            DocumentProxy dp;
            int enableSectionsFoldings;
            int maxCharsPerLine;
            HighlightingRule ruleLabelDeclaration;
            int maxOffset;
            Dispatcher currentDispather;
            lock (_updateFoldingsLock)
            {
                // Each request cancels the one before it, so only the latest one delivers its
                // folds.
                if (_pendingFoldingsCancellation != null)
                    _pendingFoldingsCancellation.Cancel();

                var cts = new CancellationTokenSource();
                _pendingFoldingsCancellation = cts;

                dp = new DocumentProxy(document, 0, document.LineCount);
                // Text length at request time; folds ending beyond it are dropped before they
                // reach the manager.
                maxOffset = document.TextLength;
                ruleLabelDeclaration = null;
                var hlDef = _editor.SyntaxHighlighting as HighlightDefinitionWithLabels;
                if (hlDef != null)
                    ruleLabelDeclaration = hlDef.RuleLabelDeclaration;

                // Captured now because the manager must be updated on this thread's dispatcher,
                // not on the pool thread.
                currentDispather = Dispatcher.CurrentDispatcher;
                enableSectionsFoldings = _editor.EnableSectionsFolding;
                maxCharsPerLine = _editor.MaxCharsPerLine;
                ThreadPool.QueueUserWorkItem((args) =>
                {
                    try
                    {
                        List<NewFolding> folderMarkers;
                        int firstErrorOffset;
                        lock (_executionLock)
                        {
                            // Publishes this request's token so the callbacks stop once a newer
                            // request cancels it.
                            _createNewFoldingsCancellationToken = cts;
                            FillNewFoldings(dp, enableSectionsFoldings, maxCharsPerLine, ruleLabelDeclaration);
                            // Copies the folds while still holding the lock, because the next
                            // traversal clears the shared list.
                            folderMarkers = _foldMarkers.Where(item => item.EndOffset <= maxOffset).ToList();
                            firstErrorOffset = _firstErrorOffset;
                        }

                        // A request cancelled during or just after its traversal discards its
                        // result.
                        if (cts.IsCancellationRequested)
                            return;

                        // Failures while applying folds or in the handler are logged on the
                        // dispatcher thread, not rethrown.
                        currentDispather.BeginInvoke(new System.Action(() => {
                            try
                            {
                                manager.UpdateFoldings(folderMarkers, firstErrorOffset);
                                updateCompleteHandler(manager);
                            }
                            catch (Exception ex)
                            {
                                Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                            }
                        }));
                    }
                    catch (Exception ex)
                    {
                        Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                    }
                });
            }
        }

        #endregion

        #region ITraverseCode
        /// <summary>
        /// ITraverseCode method.
        /// </summary>
        public bool OnScopeOpen(int line, string text, int indent, string openingTag, int offset, int tabWidth, bool isLabel)
        {
            // Returning false reports cancellation back to the traversal.
            if (_createNewFoldingsCancellationToken != null && _createNewFoldingsCancellationToken.IsCancellationRequested)
                return false;

            // Parenthesis scopes are never folded; they are not pushed here, and OnScopeClosed
            // ignores ')'.
            if (openingTag != "(")
            {
                var fold = new BASICFoldStart();
                fold.StartLine = line + 1;
                fold.OpeningTag = openingTag;
                fold.StartOffset = _dp.GetOffset(line, 1);
                fold.IsLabel = isLabel;
				fold.Name = text;
                _stack.Push(fold);
            }

            return true;
        }

        public bool OnScopeClosed(int line, int indent, string closingTag)
        {
            if (_createNewFoldingsCancellationToken != null && _createNewFoldingsCancellationToken.IsCancellationRequested)
                return false;

            // A closing tag with nothing open is ignored.
            if (closingTag != ")" && _stack.Count > 0)
            {
                BASICFoldStart start = null;

                bool isReturn = false;
                bool isStop = false;
                // RETURN and STOP close label scopes; any other closing tag closes the innermost
                // code scope.
                if (IndentationStrategy_BAS_base.KeyWord<IndentationStrategy_BAS_base.RETURN>.IsMatch(closingTag))
                {
                    isReturn = true;
                }
                else
                {
                    isStop = IndentationStrategy_BAS_base.KeyWord<IndentationStrategy_BAS_base.STOP>.IsMatch(closingTag);
                }

                bool trackingLabels = isReturn || isStop;

                // Pops past non-label entries until it reaches a run of labels, pops that run, and
                // stops at the first non-label beneath it. start ends as the lowest label of the
                // run. For example, with the stack (top first) W1, A, B, W2, where A and B are
                // labels, the loop pops W1, A and B, leaves W2, and sets start to B. With no label
                // at all, the stack empties and start stays null.
                if (trackingLabels)
                {
                    BASICFoldStart last = null;
                    while (_stack.Count > 0)
                    {
                        last = _stack.Peek();
                        if (last.IsLabel == true)
                        {
                            // We need to save this but keep searching
                            start = last;
                        }
                        else if (start != null)
                        {
                            break;
                        }
                        _stack.Pop();
                    }
                }
                else
                {
                    // Pops at least once and keeps popping past labels, so labels left open above
                    // the scope are discarded. If the stack empties, start may itself be a label.
                    do
                    {
                        start = _stack.Pop();
                    } while (_stack.Count > 0 && start.IsLabel == true);
                }

                // A fold is made only when the entry kind matches the tag: a label for RETURN, a
                // code scope for other tags. STOP closes labels without producing a fold.
                if (start != null && start.IsLabel == trackingLabels && !isStop)
                {
                    int endCol = -1;
                    int endLine = -1;
                    
                    if (_createNewFoldingsCancellationToken != null && _createNewFoldingsCancellationToken.IsCancellationRequested)
                        return false;
                    
                    // A scope that closes too soon after it opens yields no position and so no
                    // fold.
                    if (CalculateClosingTagPosition(start.StartLine, start.OpeningTag, line, closingTag, out endLine, out endCol))
                    {
                        if (_createNewFoldingsCancellationToken != null && _createNewFoldingsCancellationToken.IsCancellationRequested)
                            return false;
                        
                        start.EndOffset = _dp.GetOffset(endLine, endCol);
                        if (CheckEnableFoldingSection(closingTag))
                            _foldMarkers.Add(start);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Maps a closing tag to an EnableFoldingFlags value. RETURN counts as FUNCTION. A tag that
        /// does not parse as a flag, or parses as SELECT_CASE, is replaced by its opener from
        /// IdentScopeFactory and parsed again. The fold is allowed only if the flag is not None and
        /// all its bits are set in the mask.
        /// </summary>
        bool CheckEnableFoldingSection(string word)
        {
            EnableFoldingFlags flag = EnableFoldingFlags.None;
            if (word != "RETURN")
            {
                if(!Enum.TryParse<EnableFoldingFlags>(word.ToUpper(), out flag) || flag == EnableFoldingFlags.SELECT_CASE)
                    word = IndentationStrategy_BAS_base.IdentScopeFactory.GetOpener(word);                    
                if (word != null)
                    Enum.TryParse<EnableFoldingFlags>(word.ToUpper(), out flag);
            }
            else
                flag = EnableFoldingFlags.FUNCTION;

            // For example, a flag of 4 against a mask of 6 passes, since 4 & 6 == 4; against a
            // mask of 3 it fails.
            if (flag != EnableFoldingFlags.None && (flag & (EnableFoldingFlags)_enableSectionsFolding) == flag)
                return true;

            return false;
        }

        /// <summary>
        /// Finds where a fold that opened at StartLine (index plus one) and closed on traversal
        /// index line ends. endLine starts at line + 1 and steps back once, landing on the closing
        /// line. It steps back once more for an empty tag, ELSE, ELSEIF, CASE, or END_CASE outside
        /// SELECT_CASE, which leaves that branch line outside the fold. endCol points one past the
        /// line's last character.
        /// </summary>
        bool CalculateClosingTagPosition(int startLine, string openingTag, int line, string closingTag, out int endLine, out int endCol)
        {
            endLine = endCol = -1;

            endLine = line + 1;

            if (endLine > startLine + 1)
            {
                if (string.IsNullOrEmpty(closingTag) || closingTag.Equals("ELSE", StringComparison.OrdinalIgnoreCase) || closingTag.Equals("ELSEIF", StringComparison.OrdinalIgnoreCase) || closingTag.Equals("CASE", StringComparison.OrdinalIgnoreCase) ||
                    (!string.Equals(openingTag, "SELECT_CASE", StringComparison.OrdinalIgnoreCase) && closingTag.Equals("END_CASE", StringComparison.OrdinalIgnoreCase)))
                    endLine--;
                endLine--;
                endCol = _dp.GetLine(endLine).Length + 1;

                return true;
            }

            return false;
        }


        #endregion

        #region ITraverseCodeWriteLines


        /// <summary>
        /// Comment ranges from the traversal are not used; comment folds are built in
        /// OnLineTraversed.
        /// </summary>
        public bool OnCommentTraversed(DocumentProxy dp, int line, int startOffset, int endOffset)
        {
            return true;
        }

        /// <summary>
        /// Handles one traversed line and builds both kinds of comment fold. A comment starting
        /// with Start or Stop right after the apostrophe opens or closes a named section. Other
        /// comments start or extend a run, which is closed by the next non-comment line or by the
        /// document's last line.
        /// </summary>
        public bool OnLineTraversed(DocumentProxy dp, int startLine, int currLine, int indent,
            int leadingSpaces, int tabWidth, bool currentScopeAffectsIndent, int maxLineLength)
        {

            if (_createNewFoldingsCancellationToken != null && _createNewFoldingsCancellationToken.IsCancellationRequested)
                return false;

            string line = dp.GetLine(currLine);
            // A line is a comment only when its first non-blank character, at leadingSpaces, is an
            // apostrophe.
            bool isComment = !string.IsNullOrWhiteSpace(line) && line[leadingSpaces] == '\'';

            if (isComment)
            {
                if (_createNewFoldingsCancellationToken != null && _createNewFoldingsCancellationToken.IsCancellationRequested)
                    return false;
                var match = Parser_BAS.RegexKeyword.Match(line);
                if (match.Success)
                {
                    if (_createNewFoldingsCancellationToken != null && _createNewFoldingsCancellationToken.IsCancellationRequested)
                        return false;
                    var keyword = match.Groups[2].Value;
                    // The keyword must follow the apostrophe directly, so "' Start" with a space
                    // is a plain comment.
                    if (match.Groups[2].Index == leadingSpaces + 1)
                    {
                        if (string.Equals(keyword, SECTION_IN_COMMENT_START_TAG, StringComparison.OrdinalIgnoreCase))
                        {

                            // A section marker ends any open comment run, so marker lines never
                            // join a run fold.
                            if (_currentCommentScope != null)
                            {
                                FlushCurrentCommentScope();
                            }

                            var fold = new BASICFoldStart();
                            fold.StartLine = currLine + 1;
                            fold.StartOffset = dp.GetOffset(currLine, leadingSpaces + 1);
                            // The name is the text after the prefix: "'Start Homing" gives
                            // "Homing", and a bare "'Start" keeps the whole text.
                            string name = line.Substring(leadingSpaces);
                            if (name.Length <= _startTag.Length)
                                fold.Name = name;
                            else
                                fold.Name = name.Substring(_startTag.Length).Trim();
                            _commentStack.Push(fold);
                            return true;
                        }
                        else if (string.Equals(keyword, SECTION_IN_COMMENT_STOP_TAG, StringComparison.OrdinalIgnoreCase) && _commentStack.Count > 0)
                        {
                            if (_currentCommentScope != null)
                            {
                                FlushCurrentCommentScope();
                            }

                            var fold = _commentStack.Pop();

                            int endLine;
                            int endCol;

                            // "Stop" causes no extra step back, so the fold includes the Stop line
                            // and needs Stop at least two lines below its Start.
                            if (CalculateClosingTagPosition(fold.StartLine, fold.OpeningTag, currLine, SECTION_IN_COMMENT_STOP_TAG, out endLine, out endCol))
                            {
                                fold.EndOffset = dp.GetOffset(endLine, endCol);
                                // Section folds share the Comment flag with comment-run folds.
                                if ((EnableFoldingFlags.Comment & (EnableFoldingFlags)_enableSectionsFolding) == EnableFoldingFlags.Comment)
                                    _foldMarkers.Add(fold);
                            }

                            return true;
                        }
                    }
                }
            }

            // Plain comments, non-comment lines, and a Stop with no open section all reach this
            // point.
            if (_currentCommentScope == null)
            {
                if (isComment)
                {
                    _currentCommentScope = new BASICFoldStart();
                    _lastCommentLine = _currentCommentScope.StartLine = currLine + 1;
                    _currentCommentScope.StartOffset = dp.GetOffset(currLine, leadingSpaces + 1);
                    _currentCommentScope.Name = line.Substring(leadingSpaces);
                }
            }
            else if (!isComment || dp.LineCount == currLine+1)
            {
                // On the document's last line a comment still belongs to the run, so the run end
                // moves to it before flushing.
                if (dp.LineCount == currLine + 1 && isComment)
                    _lastCommentLine = currLine + 1;
                FlushCurrentCommentScope();
            }
            else if (isComment)
            {
                _lastCommentLine = currLine + 1;
            }

            return true;
        }

        /// <summary>
        /// Turns the open comment run into a fold and then clears the run. Passing _lastCommentLine
        /// with an empty tag makes CalculateClosingTagPosition step back twice, so the fold ends on
        /// the last comment line. For example, a run over indices 2 to 5 has StartLine 3 and
        /// _lastCommentLine 6; endLine goes 7, 6, 5.
        /// </summary>
        void FlushCurrentCommentScope()
        {
            // A single comment line gives a difference of 0 and no fold.
            if(_lastCommentLine >= 0 && _lastCommentLine-_currentCommentScope.StartLine >= 1)
            {
                int endCol;
                int endLine;
                if (CalculateClosingTagPosition(_currentCommentScope.StartLine, string.Empty, _lastCommentLine, string.Empty, out endLine, out endCol))
                {
                    _currentCommentScope.EndOffset = _dp.GetOffset(endLine, endCol);
                    if ((EnableFoldingFlags.Comment & (EnableFoldingFlags)_enableSectionsFolding) == EnableFoldingFlags.Comment)
                        _foldMarkers.Add(_currentCommentScope);
                }
            }
            _currentCommentScope = null;
            _lastCommentLine = -1;
        }

        #endregion
    }
}
