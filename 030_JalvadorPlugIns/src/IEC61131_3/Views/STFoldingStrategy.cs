/*
 * Builds AvalonEdit fold regions for Structured Text by walking the document with STTraverser,
 * which calls back into the ITraverseCode methods here. Three kinds of fold are collected into one
 * list: keyword blocks matched through a stack of open scopes, comment sections bounded by
 * comments beginning with Start and Stop, and runs of consecutive whole-line comments. Each kind
 * is added only when its flag is set in the editor's EnableSectionsFolding mask. All traversal
 * state lives in fields, so CreateNewFoldings resets it before each walk and sorts the collected
 * folds afterwards.
 */
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Folding;
using System;
using System.Collections.Generic;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    internal class STFoldingStrategy : AbstractFoldingStrategy
        , ITraverseCode<IDocument>
    {
        #region Fields
        /// <summary>
        /// Supplies the document used for offsets and line text, and the folding flag mask.
        /// </summary>
        private STEditor _editor;
        /// <summary>
        /// Open keyword scopes; each closing tag pairs with the most recently opened one.
        /// </summary>
        private Stack<STFoldStart> _stack = new Stack<STFoldStart>();
        private List<NewFolding> _foldMarkers = new List<NewFolding>();
        /// <summary>
        /// Line where the pending comment run last ended, or -1 when no run is pending; it is set
        /// and cleared together with _currentCommentScope.
        /// </summary>
        private int _lastCommentLine = -1;
        /// <summary>
        /// Open Start comment sections waiting for a Stop comment; they may nest.
        /// </summary>
        private Stack<STFoldStart> _commentStack = new Stack<STFoldStart>();
        /// <summary>
        /// Run of consecutive comment lines still being extended; it becomes a fold only when
        /// flushed.
        /// </summary>
        private STFoldStart _currentCommentScope;

        private const string SECTION_IN_COMMENT_START_TAG = "Start";
        private const string SECTION_IN_COMMENT_STOP_TAG = "Stop";

        private sealed class STFoldStart : NewFolding
        {
            /// <summary>
            /// 1-based line of the opener, used to drop scopes that close on the same line.
            /// </summary>
            internal int StartLine;
            /// <summary>
            /// Keyword that opened the scope, needed so an ELSE can be recognised as ending a CASE.
            /// </summary>
            internal string OpeningTag;
        }
        #endregion

        #region Constructors
        public STFoldingStrategy(STEditor editor)
        {
            _editor = editor;
        }

        private STFoldingStrategy()
        {
        }
        #endregion

        #region Methods
        /// <summary>
        /// Create <see cref="NewFolding"/>s for the specified document.
        /// </summary>
        public override IEnumerable<NewFolding> CreateNewFoldings(TextDocument document, out int firstErrorOffset)
        {
            firstErrorOffset = -1;
            _stack.Clear();
            _commentStack.Clear();
            _foldMarkers.Clear();
            _currentCommentScope = null;
            _lastCommentLine = -1;
            STTraverser.TraverseCode(document, 1, 0, document.LineCount, 1, this);

            // Sorts by start offset and, for equal starts, puts the longer fold first, so an
            // enclosing fold precedes the folds nested in it; the stacks finish inner scopes
            // first, so the list is not in this order beforehand.
            _foldMarkers.Sort((a, b) =>
            {
                var r = a.StartOffset.CompareTo(b.StartOffset);
                if (r != 0)
                {
                    return r;
                }

                return b.EndOffset.CompareTo(a.EndOffset);
            });

            return _foldMarkers;
        }

        #region ITraverseCode<IDocument> Members
        public bool OnScopeOpen(int line, string text, int indent, string openingTag, int offset, int tabWidth, bool isLabel)
        {
            // Parentheses and brackets are matched by the traverser but never folded.
            if (openingTag != "(" && openingTag != "[")
            {
                var currentScope = new STFoldStart
                {
                    StartLine = line,
                    OpeningTag = openingTag
                };
                // A fold starts at column 1 of the opener's line and uses that whole line as its
                // title.
                currentScope.StartOffset = _editor.Document.GetOffset(currentScope.StartLine, 1);
                currentScope.Name = _editor.Document.GetText(_editor.Document.GetLineByNumber(line));
                _stack.Push(currentScope);
            }
            return true;
        }

        public bool OnScopeClosed(int line, int indent, string closingTag)
        {
            // A closer with no open scope is ignored.
            if (closingTag != ")" && closingTag != "]" && _stack.Count > 0)
            {
                var scope = _stack.Pop();
                var currEndline = -1;
                var currEndCol = -1;

                // Only scopes spanning at least two lines get an end offset; single-line scopes
                // are dropped.
                if (CalculateClosingTagPosition(scope.StartLine, scope.OpeningTag, line, closingTag, out currEndline, out currEndCol))
                {
                    scope.EndOffset = _editor.Document.GetOffset(currEndline, currEndCol);

                    if (CheckEnableFoldingSection(closingTag, scope))
                    {
                        _foldMarkers.Add(scope);
                    }
                }
            }
            return true;
        }

        private bool CheckEnableFoldingSection(string word, STFoldStart lastFoldStart)
        {
            if (word == "ELSE" && lastFoldStart.OpeningTag == "CASE")
            {
                //in this case is a custom closing tag (not ELSE). Set CASE.
                word = "CASE";
            }

            // A tag that is not itself a flag name is mapped to its opening keyword before the
            // flag lookup; a null result means no fold.
            if (!Enum.TryParse(word.ToUpper(), out EnableFoldingFlags parsedTag))
            {
                word = STTraverser.IdentScopeFactory.GetOpener(word);
            }

            if (word != null)
            {
                Enum.TryParse(word.ToUpper(), out parsedTag);
                // A fold is allowed only when every bit of the tag's flag is also set in the
                // editor's mask.
                if ((parsedTag & (EnableFoldingFlags)_editor.EnableSectionsFolding) == parsedTag)
                {
                    return true;
                }
            }

            return false;
        }

        private bool CalculateClosingTagPosition(int startLine, string openingTag, int line, string closingTag,
            out int endLine, out int endCol)
        {
            endLine = -1;
            endCol = -1;
            endLine = line;

            // A scope closed on its opening line yields no fold.
            if (endLine > startLine)
            {
                if (string.Equals(closingTag, "ELSE", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(closingTag, "ELSIF", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(closingTag, "#else", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(closingTag, "UNTIL", StringComparison.OrdinalIgnoreCase))
                {
                    //in this case closingTag refers the next section then the line must be decremented
                    endLine -= 1;
                }

                endCol = _editor.Document.GetLineByNumber(endLine).Length + 1;
                return true;
            }

            return false;
        }

        public bool OnLineTraversed(IDocument dp, int startLine, int currLine, int indent, int leadingSpaces, int tabWidth, bool currentScopeAffectsIndent, int maxLineLength)
        {
            // Each line the traverser reports ends any pending comment run.
            if (_currentCommentScope is not null)
            {
                FlushCurrentCommentScope();
            }

            return true;
        }

        public bool OnCommentTraversed(IDocument dp, int currLine, int startOffset, int endOffset)
        {
            var line = dp.GetLineByOffset(startOffset);
            var endLine = dp.GetLineByOffset(endOffset);
            var text = dp.GetText(line);
            var len = endOffset - startOffset;
            var commentText = dp.GetText(startOffset, len);
            var leadingSpaces = STParser.CountLeadingSpaces(text);
            // Only comments that begin their line after indentation count; a comment after code on
            // the same line ends any pending run instead.
            if (leadingSpaces == startOffset - line.Offset)
            {
                // A gap of more than one line since the last comment ends the previous run before
                // this comment is handled.
                if (_currentCommentScope is not null && endLine.LineNumber - _lastCommentLine > 1)
                {
                    FlushCurrentCommentScope();
                }

                // The tag must follow the two-character comment opener directly, so "(*Start Init"
                // matches while "(* Start" does not.
                if (commentText.IndexOf(SECTION_IN_COMMENT_START_TAG, 2, StringComparison.InvariantCultureIgnoreCase) == 2)
                {
                    if (_currentCommentScope is not null)
                    {
                        FlushCurrentCommentScope();
                    }

                    var currentScope = new STFoldStart
                    {
                        StartLine = currLine,
                        StartOffset = startOffset
                    };

                    // Example: the line "  (*Start Init *)" gives filtered "Start Init *)" and the
                    // name "Init *)".
                    var filtered = text.Substring(leadingSpaces + "(*".Length);
                    if (filtered.Length < SECTION_IN_COMMENT_START_TAG.Length)
                    {
                        currentScope.Name = filtered;
                    }
                    else
                    {
                        currentScope.Name = filtered.Substring(SECTION_IN_COMMENT_START_TAG.Length).Trim();
                    }
                    _commentStack.Push(currentScope);
                    // A Start comment never joins a comment run.
                    return true;
                }
                else if (commentText.IndexOf(SECTION_IN_COMMENT_STOP_TAG, 2, StringComparison.InvariantCultureIgnoreCase) == 2
                    && _commentStack.Count > 0)
                {
                    if (_currentCommentScope is not null)
                    {
                        FlushCurrentCommentScope();
                    }

                    var scope = _commentStack.Pop();
                    var currEndline = -1;
                    var currEndCol = -1;
                    // Stop is not in the list of tags that end a line early, so the section ends
                    // at the end of the Stop line; a Stop on the Start line fails here and falls
                    // through to the run handling below.
                    if (CalculateClosingTagPosition(scope.StartLine, scope.OpeningTag, currLine, SECTION_IN_COMMENT_STOP_TAG, out currEndline, out currEndCol))
                    {
                        scope.EndOffset = _editor.Document.GetOffset(currEndline, currEndCol);
                        if ((_editor.EnableSectionsFolding & (int)EnableFoldingFlags.COMMENT) == (int)EnableFoldingFlags.COMMENT)
                        {
                            _foldMarkers.Add(scope);
                        }
                        return true;
                    }
                }

                // A new run starts at the first plain comment; later comments only extend it
                // through _lastCommentLine.
                if (_currentCommentScope is null)
                {
                    _currentCommentScope = new STFoldStart
                    {
                        StartLine = currLine,
                        StartOffset = startOffset,
                        Name = text.Substring(leadingSpaces)
                    };
                }
                _lastCommentLine = endLine.LineNumber;
            }
            else
            {
                FlushCurrentCommentScope();
            }

            return true;
        }

        private void FlushCurrentCommentScope()
        {
            if (_lastCommentLine >= 0
                    && _lastCommentLine - _currentCommentScope.StartLine >= 1)
            {
                var currEndCol = -1;
                var currEndline = -1;
                if (CalculateClosingTagPosition(_currentCommentScope.StartLine, string.Empty, _lastCommentLine, string.Empty, out currEndline, out currEndCol))
                {
                    _currentCommentScope.EndOffset = _editor.Document.GetOffset(currEndline, currEndCol);
                    if ((_editor.EnableSectionsFolding & (int)EnableFoldingFlags.SINGLELINECOMMENT) == (int)EnableFoldingFlags.SINGLELINECOMMENT)
                    {
                        _foldMarkers.Add(_currentCommentScope);
                    }
                }
            }
            // The run is discarded whether or not a fold was added.
            _currentCommentScope = null;
            _lastCommentLine = -1;
        }
        #endregion //ITraverseCode<IDocument> Members

        #endregion //Methods
    }
}
