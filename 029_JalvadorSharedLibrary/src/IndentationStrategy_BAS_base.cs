/*
 * Re-indents and re-spaces lines of BASIC-like source held in an AvalonEdit TextEditor, and finds
 * the keyword or bracket paired with a given one. A singleton factory keeps one prototype
 * IndentScope per block kind: FOR/NEXT, IF/ELSE/ENDIF, WHILE/WEND, REPEAT/UNTIL,
 * SELECT_CASE/CASE/END_CASE, FUNCTION/ENDFUNC and brackets. The walkers clone a prototype before
 * changing its state. FormatProgram wraps the document in a DocumentProxy and widens the range
 * back to the opener when the first line starts with a closing or reopening keyword. For each
 * range, _FindLineToStartFrom walks backwards to seed an indent, and TraverseCode walks forwards,
 * where the ProgramIndentator callback rewrites indentation and operator spacing before
 * ApplyChanges writes the proxy back.
 */
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Indentation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Indentation strategy the editor calls on Enter through IndentLine and for line ranges
    /// through IndentLines; both act only when tab-on-Enter or white-space formatting is switched
    /// on in the settings. Derived classes can supply LabelRule and KeywordRule; with both null
    /// here, label lines get no special treatment anywhere in the walks.
    /// </summary>
    public class IndentationStrategy_BAS_base : DefaultIndentationStrategy
    {
        /// <summary>
        /// Column given to a RETURN line whose backward search reaches its label before any pending
        /// block; it is still raised to CodeStartColumn at the end of _FindLineToStartFrom.
        /// </summary>
        private const int LABEL_AND_RETURN_POS = 0;

        /// <summary>
        /// Set once by the constructor and never null afterwards; FormatProgram, FindScopeMatch and
        /// JumpToScopeKeyword take the document and caret from it, not from the document argument
        /// the editor passes to IndentLine or IndentLines.
        /// </summary>
        private TextEditor _editor = null;
        /// <summary>
        /// Supplies tab width, code start column, line length limit and the auto-format switches;
        /// the strategy only reads it, on every property access.
        /// </summary>
        private readonly IIndentationStrategySettings _settings;

        /// <summary>
        /// Case-insensitive, culture-invariant comparison used for keyword tests, so 'endif' and
        /// 'ENDIF' match; two nulls compare equal.
        /// </summary>
        public static bool StringsEqual(string first, string second)
        {
            return (String.Equals(first, second, StringComparison.InvariantCultureIgnoreCase));
        }

        public TextEditor Editor
        {
            get { return (_editor); }
        }

        /// <summary>
        /// Raised at the end of every FormatProgram call that gets past its early return, after the
        /// proxy's edits are applied and the caret has been moved.
        /// </summary>
        public event System.EventHandler IndentationCompleted;

        #region IndentScopeFactory_BAS singleton

        /// <summary>
        /// Holds the prototype scopes and answers whether a word opens, reopens or closes a block.
        /// The query methods hand back the shared prototype itself, so callers clone it before
        /// setting State or parsing words into it.
        /// </summary>
        protected class IndentScopeFactory_BAS : Jalvador.BaseLib.Singleton<IndentScopeFactory_BAS>, IIndentScopeFactory
        {
            #region Helper Indent scopes

            /// <summary>
            /// FOR counts as an opener only at the start of a statement.
            /// </summary>
            private class IndentScope_FOR_NEXT : IndentScope
            {
                public IndentScope_FOR_NEXT() : base() { }
                public IndentScope_FOR_NEXT(IndentScope src, int lineOpened, int indentOpened) : base(src, lineOpened, indentOpened) { }
                /// <summary>
                /// Clones keep the subclass, so its parsing rules carry over to the copy.
                /// </summary>
                public override IndentScope Clone(int lineOpened, int indentOpened)
                {
                    return (new IndentScope_FOR_NEXT(this, lineOpened, indentOpened));
                }
                /// <summary>
                /// Example: in 'PRINT 1: FOR I=1 TO 3' the scan back from FOR meets ':' and returns
                /// true; in 'X FOR' it meets 'X' and returns false; a line with only whitespace
                /// before FOR also returns true.
                /// </summary>
                public override bool CanOpen(string word, string text, int pos)
                {
                    if (!base.CanOpen(word, text, pos)) return (false);
                    if (pos == 0) return (true);

                    // Search for : before current word on the same line
                    while (--pos >= 0)
                    {
                        if (!Char.IsWhiteSpace(text[pos]))
                        {
                            return( text[pos] == ':');
                        }
                    }
                    return (true);
                }
            }
            /// <summary>
            /// IF scope that tells block IFs from one-line IFs. Going forward it opens on IF,
            /// reopens on THEN, ELSE, ELSEIF or a GOTO right after IF, and closes on ENDIF or,
            /// through OnNextLine, at the end of a line where more words followed the last
            /// recognized keyword. Going backwards it uses a nested clone to consume a one-line
            /// IF...THEN, so that such an IF is not taken for the opener of an outer block.
            /// </summary>
            private class IndentScope_IF_THEN_ELSE : IndentScope
            {
                /// <summary>
                /// Words given to ParseWord since the last recognized keyword; a value above zero
                /// at line end marks the IF as a one-line statement.
                /// </summary>
                private int _nonRecognizedWords = 0;
                /// <summary>
                /// True only between IF and the next recognized keyword, so that 'IF X GOTO 100' is
                /// treated like a THEN.
                /// </summary>
                private bool _checkGOTO = false;
                /// <summary>
                /// Reverse parsing only: an inner IF whose THEN was seen on this line; it receives
                /// the words until it reaches its own IF.
                /// </summary>
                private IndentScope_IF_THEN_ELSE _oneLineEmbedded = null;
                /// <summary>
                /// Reverse parsing only: allows one embedded check per line; OnNextLine re-enables
                /// it.
                /// </summary>
                private bool _checkForEmbeded = true;

                public IndentScope_IF_THEN_ELSE() : base() { }
                public IndentScope_IF_THEN_ELSE(IndentScope src, int lineOpened, int indentOpened)
                    : base(src, lineOpened, indentOpened) { }
                public override IndentScope Clone(int lineOpened, int indentOpened)
                {
                    return (new IndentScope_IF_THEN_ELSE(this, lineOpened, indentOpened));
                }
                /// <summary>
                /// Returns true when the word changed or confirmed this scope's state, false when
                /// it is ordinary text or was consumed by the embedded scope.
                /// </summary>
                public override bool ParseWord(int wordStartPos, string word, int wordIndex, string line, int lineIndex)
                {
                    // While an embedded one-line IF is pending, every word goes to it; once it
                    // reaches Opened at its own IF it is dropped, and the outer scope never sees
                    // those words.
                    if (!ParseForward && _oneLineEmbedded != null)
                    {
                        if (_oneLineEmbedded.ParseWord(wordStartPos, word, wordIndex, line, lineIndex))
                        {
                            if (_oneLineEmbedded.State == ScopeState.Opened) _oneLineEmbedded = null;
                        }
                        return (false);
                    }

                    // IF restarts the scope on this line: the word count is reset and a GOTO right
                    // after it is accepted in place of THEN.
                    if (CanOpen(word, line, wordStartPos))
                    {
                        State = ScopeState.Opened;
                        LastLineRecognized = lineIndex;

                        _nonRecognizedWords = 0;
                        _checkGOTO = true;
                        return (true);
                    }

                    // THEN and the reopeners share this branch; a non-negative MatchReopener
                    // result is taken as an ELSE or ELSEIF.
                    if (StringsEqual("THEN", word) || MatchReopener(word) >= 0)
                    {
                        if (ParseForward)
                        {
                            State = ScopeState.ReOpened;
                            LastLineRecognized = lineIndex;

                            _nonRecognizedWords = 0;
                            _checkGOTO = false;
                        }
                        else // reverse parsing - check for one-line IF ... THEN ... ELSE
                        {
                            // A THEN or ELSE that is not the first keyword on its line may belong
                            // to a one-line IF nested on that line; only a THEN preceded by other
                            // text qualifies, only once per line, and not on the line where this
                            // scope was last recognized.
                            if (wordIndex != 0)
                            {
                                if (_checkForEmbeded && LastLineRecognized != lineIndex && IsOneLineEmbeded(word, wordStartPos, line))
                                {
                                    // The embedded clone starts ReOpened and reversed, so its own
                                    // IF, met later in the backward walk, sets it to Opened and
                                    // releases it.
                                    _oneLineEmbedded = new IndentScope_IF_THEN_ELSE(this, lineIndex, 0);
                                    _oneLineEmbedded.State = ScopeState.ReOpened;
                                    _oneLineEmbedded.ParseForward = ParseForward;
                                    _checkForEmbeded = false;
                                    return false;
                                }
                            }
                            else
                            {
                                // A reopener that begins the line belongs to this block, so the
                                // scope is marked ReOpened.
                                if (!ParseForward)
                                    State = ScopeState.ReOpened;
                                _checkForEmbeded = false;
                            }
                        }
                        // A non-first THEN that is not a one-line IF leaves State unchanged but is
                        // still reported as recognized.
                        return true;
                    }

                    // ENDIF is only honoured going forward.
                    if (ParseForward && CanClose(word, line, wordStartPos))
                    {
                        State = ScopeState.Closed;
                        _checkGOTO = false;
                        return (true);
                    }

                    // Example: 'IF A GOTO 100' opens on IF, and GOTO sets ReOpened with a count of
                    // 1, so OnNextLine closes the scope at the end of the line even though no word
                    // followed GOTO.
                    if (_checkGOTO && StringsEqual("GOTO", word))
                    {
                        State = ScopeState.ReOpened;
                        _nonRecognizedWords = 1; // ELSE just before GOTO is meaningless an shouldn't open the next indent level
                        _checkGOTO = false;
                        return (true);
                    }
                    _nonRecognizedWords++;
                    return (false);
                }
                /// <summary>
                /// True for a THEN with non-whitespace text before it on the line, so the condition
                /// shares its line: 'IF A THEN' gives true, while 'THEN' alone or after only spaces
                /// gives false.
                /// </summary>
                private static bool IsOneLineEmbeded(string word, int wordStartPos, string line)
                {
                    if (wordStartPos == 0 || !StringsEqual("THEN", word)) return (false);

                    // Check for some non-whitespace test before the THEN word
                    int pos = 0;
                    do
                    {
                        if (!Char.IsWhiteSpace(line[pos])) return (true);
                        ++pos;
                    }
                    while (pos < wordStartPos);

                    return (false);
                }
                /// <summary>
                /// Called at each line change. Forward, it closes a ReOpened IF whose last
                /// recognized keyword was followed by other words, unless the line continues: 'IF A
                /// THEN PRINT 1' closes here, while 'IF A THEN' alone stays open for ELSE or ENDIF.
                /// It returns true only when it closed the scope. Backward, it only re-arms the
                /// embedded check.
                /// </summary>
                public override bool OnNextLine(bool isLineSplit)
                {
                    if (ParseForward)
                    {
                        _checkGOTO = false;
                        if (State == ScopeState.ReOpened && _nonRecognizedWords > 0 && !isLineSplit) // do not expect ELSE or ELSEIF on next lines - scope closed
                        {
                            State = ScopeState.Closed;
                            return (true);
                        }
                    }
                    else
                    {
                        _checkForEmbeded = true;
                    }
                    return (false);
                }
            }
            /// <summary>
            /// UNTIL closes REPEAT only at the start of a statement, using the same backward scan
            /// to ':' that FOR uses for opening.
            /// </summary>
            private class IndentScope_REPEAT_UNTIL : IndentScope
            {
                public IndentScope_REPEAT_UNTIL() : base() { }
                public IndentScope_REPEAT_UNTIL(IndentScope src, int lineOpened, int indentOpened) : base(src, lineOpened, indentOpened) { }
                public override IndentScope Clone(int lineOpened, int indentOpened)
                {
                    return (new IndentScope_REPEAT_UNTIL(this, lineOpened, indentOpened));
                }
                public override bool CanClose(string word, string text, int pos)
                {
                    if (!base.CanClose(word, text, pos)) return (false);
                    if (pos == 0) return (true);

                    // Search for : before current word on the same line
                    while (--pos >= 0)
                    {
                        if (!Char.IsWhiteSpace(text[pos]))
                        {
                            return (text[pos] == ':');
                        }
                    }
                    return (true);
                }
            }
            /// <summary>
            /// Adds no logic; SELECT_CASE behaviour comes from the IndentReopener and
            /// OpenExtraFoldingScope flags set in s_scopes.
            /// </summary>
            private class IndentScope_SELECT_CASE : IndentScope
            {
                public IndentScope_SELECT_CASE() : base() { }
                public IndentScope_SELECT_CASE(IndentScope src, int lineOpened, int indentOpened) : base(src, lineOpened, indentOpened) { }
                public override IndentScope Clone(int lineOpened, int indentOpened)
                {
                    return (new IndentScope_SELECT_CASE(this, lineOpened, indentOpened));
                }
            }

            #endregion Helper Indent scopes


            /// <summary>
            /// Returns the first prototype, in s_scopes order, whose CanOpen accepts the word, or
            /// null.
            /// </summary>
            public IndentScope IsOpening(string word, string text, int pos)
            {
                for (int i = 0; i < s_scopes.Length; ++i)
                {
                    IndentScope ind = s_scopes[i];
                    if (ind.CanOpen(word, text, pos))
                        return (ind);
                }
                return (null);
            }
            /// <summary>
            /// Maps a closing word or a reopener back to its block's opening word, e.g. 'NEXT' to
            /// 'FOR' and 'else' to 'IF'. The close word is compared case-sensitively and the
            /// reopeners case-insensitively; the result is null when nothing matches.
            /// </summary>
            public string GetOpener(string reopener)
            {
                for (int i = 0; i < s_scopes.Length; ++i)
                {
                    IndentScope ind = s_scopes[i];
                    if (reopener == ind.CloseWord) return (ind.OpenWord);
                    if (ind.Reopeners != null)
                    {
                        for (int j = 0; j < ind.Reopeners.Length; ++j)
                        {
                            if (ind.Reopeners[j].Equals(reopener, StringComparison.InvariantCultureIgnoreCase))
                                return (ind.OpenWord);
                        }
                    }
                }
                return (null);
            }
            /// <summary>
            /// Returns the first prototype whose CanClose accepts the word, or null; the bracket
            /// prototype has AffectsIndents false, so callers test that flag before changing
            /// indentation.
            /// </summary>
            public IndentScope IsClosing(string word, string text, int pos)
            {
                for (int i = 0; i < s_scopes.Length; ++i)
                {
                    IndentScope ind = s_scopes[i];
                    if (ind.CanClose(word, text, pos))
                        return (ind);
                }
                return (null);
            }
            /// <summary>
            /// Unlike the other queries this collects every matching prototype; the callers here
            /// use only Any or FirstOrDefault.
            /// </summary>
            public IEnumerable<IndentScope> IsReOpening(string word, string text, int pos)
            {
                List<IndentScope> opens = new List<IndentScope>();
                for (int i = 0; i < s_scopes.Length; ++i)
                {
                    IndentScope ind = s_scopes[i];
                    if (ind.CanReopen(word, text, pos))
                        opens.Add(ind);
                }
                return (opens);
            }

            /// <summary>
            /// Order matters because the queries return the first match. Every prototype starts
            /// Closed. The bracket pair is still recognized by the queries, but AffectsIndents
            /// false keeps it out of indentation. SELECT_CASE places its CASE lines one level
            /// inside the block and reports opens and closes twice to the traversal callbacks.
            /// </summary>
            private IndentScope[] s_scopes = new IndentScope[]{
                new IndentScope_FOR_NEXT() { OpenWord = "FOR", CloseWord = "NEXT", State = IndentScope.ScopeState.Closed },
                new IndentScope_IF_THEN_ELSE() { OpenWord = "IF", Reopeners = new string[]{"ELSE", "ELSEIF"}, CloseWord = "ENDIF", State = IndentScope.ScopeState.Closed },
                new IndentScope() { OpenWord = "WHILE", CloseWord = "WEND", State = IndentScope.ScopeState.Closed },
                new IndentScope_REPEAT_UNTIL() { OpenWord = "REPEAT", CloseWord = "UNTIL", State = IndentScope.ScopeState.Closed },
                new IndentScope_SELECT_CASE() { OpenWord = "SELECT_CASE", CloseWord = "END_CASE", Reopeners = new string[]{"CASE"}, IndentReopener = true, OpenExtraFoldingScope = true, State = IndentScope.ScopeState.Closed },
                new IndentScope() { OpenWord = "FUNCTION", CloseWord = "ENDFUNC", State = IndentScope.ScopeState.Closed },
                new IndentScope() { OpenWord = "(", CloseWord = ")", State = IndentScope.ScopeState.Closed, AffectsIndents = false }
            };
        }

        #endregion IndentScopeFactory_BAS singleton

        /// <summary>
        /// Every strategy instance shares this one factory, so its prototypes are shared state that
        /// callers clone rather than change.
        /// </summary>
        public static IIndentScopeFactory IdentScopeFactory
        {
            get { return (Jalvador.BaseLib.Singleton<IndentScopeFactory_BAS>.Instance); }
        }

        private void RaiseIndentationCompleted()
        {
            IndentationCompleted?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Uses a default BAS settings object.
        /// </summary>
        public IndentationStrategy_BAS_base(TextEditor editor)
            : this(editor, new IndentationStrategySettings_BAS_base())
        {
        }

        /// <summary>
        /// A null editor is rejected; settings are stored as given.
        /// </summary>
        public IndentationStrategy_BAS_base(TextEditor editor, IIndentationStrategySettings settings)
        {
            if (editor == null)
                throw new ArgumentNullException("editor");
            _editor = editor;
            _settings = settings;
        }

        /// <summary>
        /// The document argument is not used; FormatProgram formats one line of the editor's
        /// document from lineNumber, still widening the range back when that line starts with a
        /// closing keyword.
        /// </summary>
        public void IndentLookBack(TextDocument document, int lineNumber, FormatProgramOptions options)
        {
            FormatProgram(lineNumber, 1, options); // first try to indent only one line
        }

        /// <summary>
        /// Keyword classes named after their keyword: Word is the type name of T, so RETURN.Word is
        /// 'RETURN', matched case-insensitively.
        /// </summary>
        public class KeyWord<T>
        {
            private static Type _type = typeof(T);
            public static string Word
            {
                get { return ( _type.Name ); }
            }
            public static bool IsMatch(string word)
            {
                return (StringsEqual(Word, word));
            }
        }

        public class RETURN : KeyWord<RETURN> { }
        public class STOP : KeyWord<STOP>
        {
            /// <summary>
            /// True only when the line, after Parser_BAS.StripText and trimming, is exactly STOP;
            /// so 'STOP' is treated like RETURN, but 'STOP 1' is not.
            /// </summary>
            public static bool IsNoArguments(string fullLineText)
            {
                string strippedText = Parser_BAS.StripText(fullLineText, false).Trim();
                return (STOP.IsMatch(strippedText));
            }
        }

        /// <summary>
        /// The options this strategy formats with as the user set it up (tab on Enter, white space).
        /// </summary>
        public FormatProgramOptions CreateFormatOptions()
        {
            return CreateFormatOptions(AutoTabOnEnter, AutoFormatWhiteSpaces);
        }

        /// <summary>
        /// Virtual so that derived strategies can build their own options; the base uses the
        /// default white-space rules of FormatWhiteSpaceOptions.
        /// </summary>
        public virtual FormatProgramOptions CreateFormatOptions(bool enableIndentation, bool formatWhiteSpaces)
        {
            return (new FormatProgramOptions(enableIndentation, formatWhiteSpaces));
        }

        /// <summary>
        /// Values are fixed at construction for outside code; the parameterless constructor
        /// switches on both indentation and white-space formatting.
        /// </summary>
        public class FormatProgramOptions
        {
            public bool Indent { get; protected set; }
            public bool FormatWhiteSpaces { get; protected set; }
            public FormatWhiteSpaceOptions FormatWhiteSpaceOptions { get; protected set; }

            public FormatProgramOptions() : this(true, true) { }
            public FormatProgramOptions(bool indent, bool format) : this(indent, format, new FormatWhiteSpaceOptions()) { }
            public FormatProgramOptions(bool indent, bool format, FormatWhiteSpaceOptions options)
            {
                Indent = indent;
                FormatWhiteSpaces = format;
                FormatWhiteSpaceOptions = options;
            }
        }

        /// <summary>
        /// Bit flags behind bindable properties; ToInteger and FromInteger let the whole set be
        /// stored as one int.
        /// </summary>
        public class FormatWhiteSpaceOptions : Jalvador.BaseLib.NotifyPropertyChangedBase
        {
            public enum Options : uint
            {
                None = 0,
                WhiteSpaceBeforeArithmeticalOperators = 1,
                WhiteSpaceAfterArithmeticalOperators = 2,
                WhiteSpaceBeforeAssignmentOperator = 4,
                WhiteSpaceAfterAssignmentOperator = 8,
                WhiteSpaceBeforeComparisonOperators = 16,
                WhiteSpaceAfterComparisonOperators = 32,
                WhiteSpaceAfterSeparators = 64,
                WhiteSpaceBeforeClosingBracket = 128,
                WhiteSpaceAfterOpenBracket = 256,
            }

            private Options _options;

            /// <summary>
            /// Defaults put spaces around arithmetic, assignment and comparison operators and after
            /// separators, but none inside brackets; _options starts at None, so each true setter
            /// raises a change notification.
            /// </summary>
            public FormatWhiteSpaceOptions()
            {
                WhiteSpaceBeforeArithmeticalOperators = WhiteSpaceBeforeAssignmentOperator = WhiteSpaceBeforeComparisonOperators = true;
                WhiteSpaceAfterArithmeticalOperators = WhiteSpaceAfterAssignmentOperator = WhiteSpaceAfterComparisonOperators = WhiteSpaceAfterSeparators = true;
                WhiteSpaceAfterOpenBracket = WhiteSpaceBeforeClosingBracket = false;
            }

            private bool HasOption(Options option)
            {
                return (_options.HasFlag(option));
            }
            /// <summary>
            /// Updates one bit and raises PropertyChanged only when the value actually changes;
            /// setting a flag that is already set does nothing.
            /// </summary>
            private void SetOption(Options option, bool value, string propertyName)
            {
                if (value == HasOption(option)) return;
                if (value)
                    _options |= option;
                else
                    _options &= ~option;
                NotifyPropertyChanged(propertyName);
            }

            public bool WhiteSpaceBeforeArithmeticalOperators
            {
                get { return (HasOption(Options.WhiteSpaceBeforeArithmeticalOperators)); }
                set { SetOption(Options.WhiteSpaceBeforeArithmeticalOperators, value, "WhiteSpaceBeforeArithmeticalOperators"); }
            }
            public bool WhiteSpaceAfterArithmeticalOperators
            {
                get { return (HasOption(Options.WhiteSpaceAfterArithmeticalOperators)); }
                set { SetOption(Options.WhiteSpaceAfterArithmeticalOperators, value, "WhiteSpaceAfterArithmeticalOperators"); }
            }
            public bool WhiteSpaceBeforeAssignmentOperator
            {
                get { return (HasOption(Options.WhiteSpaceBeforeAssignmentOperator)); }
                set { SetOption(Options.WhiteSpaceBeforeAssignmentOperator, value, "WhiteSpaceBeforeAssignmentOperator"); }
            }
            public bool WhiteSpaceAfterAssignmentOperator
            {
                get { return (HasOption(Options.WhiteSpaceAfterAssignmentOperator)); }
                set { SetOption(Options.WhiteSpaceAfterAssignmentOperator, value, "WhiteSpaceAfterAssignmentOperator"); }
            }
            public bool WhiteSpaceBeforeComparisonOperators
            {
                get { return (HasOption(Options.WhiteSpaceBeforeComparisonOperators)); }
                set { SetOption(Options.WhiteSpaceBeforeComparisonOperators, value, "WhiteSpaceBeforeComparisonOperators"); }
            }
            public bool WhiteSpaceAfterComparisonOperators
            {
                get { return (HasOption(Options.WhiteSpaceAfterComparisonOperators)); }
                set { SetOption(Options.WhiteSpaceAfterComparisonOperators, value, "WhiteSpaceAfterComparisonOperators"); }
            }
            public bool WhiteSpaceAfterSeparators
            {
                get { return (HasOption(Options.WhiteSpaceAfterSeparators)); }
                set { SetOption(Options.WhiteSpaceAfterSeparators, value, "WhiteSpaceAfterSeparators"); }
            }
            public bool WhiteSpaceBeforeClosingBracket
            {
                get { return (HasOption(Options.WhiteSpaceBeforeClosingBracket)); }
                set { SetOption(Options.WhiteSpaceBeforeClosingBracket, value, "WhiteSpaceBeforeClosingBracket"); }
            }
            public bool WhiteSpaceAfterOpenBracket
            {
                get { return (HasOption(Options.WhiteSpaceAfterOpenBracket)); }
                set { SetOption(Options.WhiteSpaceAfterOpenBracket, value, "WhiteSpaceAfterOpenBracket"); }
            }

            /// <summary>
            /// Tests run in the order arithmetic, comparison, '=', so an operator matched by an
            /// earlier test takes that test's option. Any other operator gets a space only if it is
            /// a logical operator.
            /// </summary>
            public bool SpaceBeforeOperator(string op)
            {
                if (Parser_BAS.PosArithmeticalOperator(op) >= 0)
                    return (WhiteSpaceBeforeArithmeticalOperators);
                if (Parser_BAS.RegexComparisonOperator.Match(op).Success)
                    return (WhiteSpaceBeforeComparisonOperators);
                if (op == "=")
                    return (WhiteSpaceBeforeAssignmentOperator);
                return (Parser_BAS.RegexLogicalOperator.Match(op).Success);
            }
            public bool SpaceAfterOperator(string op)
            {
                if (Parser_BAS.PosArithmeticalOperator(op) >= 0)
                    return (WhiteSpaceAfterArithmeticalOperators);
                if (Parser_BAS.RegexComparisonOperator.Match(op).Success)
                    return (WhiteSpaceAfterComparisonOperators);
                if (op == "=")
                    return (WhiteSpaceAfterAssignmentOperator);
                return (Parser_BAS.RegexLogicalOperator.Match(op).Success);
            }

            /// <summary>
            /// Reinterprets the flag bits as a signed int. With the nine flags in use the value
            /// stays between 0 and 511; the defaults give 1+2+4+8+16+32+64 = 127.
            /// </summary>
            public int ToInteger()
            {
                return (unchecked((int)(uint)_options));
            }
            /// <summary>
            /// Replaces all flags at once and notifies every property, since any of them may have
            /// changed; bits outside the enum are kept, but no property exposes them.
            /// </summary>
            public void FromInteger(int options)
            {
                _options = (Options)unchecked((uint)options);
                NotifyPropertyChanged("WhiteSpaceBeforeArithmeticalOperators");
                NotifyPropertyChanged("WhiteSpaceAfterArithmeticalOperators");
                NotifyPropertyChanged("WhiteSpaceBeforeAssignmentOperator");
                NotifyPropertyChanged("WhiteSpaceAfterAssignmentOperator");
                NotifyPropertyChanged("WhiteSpaceBeforeComparisonOperators");
                NotifyPropertyChanged("WhiteSpaceAfterComparisonOperators");
                NotifyPropertyChanged("WhiteSpaceAfterSeparators");
                NotifyPropertyChanged("WhiteSpaceBeforeClosingBracket");
                NotifyPropertyChanged("WhiteSpaceAfterOpenBracket");
            }
            /// <summary>
            /// The constructor's defaults are fully overwritten by FromInteger.
            /// </summary>
            public static FormatWhiteSpaceOptions CreateFromInteger(int options)
            {
                FormatWhiteSpaceOptions result = new FormatWhiteSpaceOptions();
                result.FromInteger(options);
                return (result);
            }
        }

        /// <summary>
        /// Traversal callback that acts only per line; the scope-open, scope-close and comment
        /// callbacks just return true, so TraverseCode keeps going.
        /// </summary>
        private class ProgramIndentator : ITraverseCode<DocumentProxy>
        {
            HighlightingRule _ruleKeyword;
            FormatProgramOptions _options;

            public ProgramIndentator(HighlightingRule ruleKeyword, FormatProgramOptions options)
            {
                _ruleKeyword = ruleKeyword;
                _options = options;
            }

            #region ITraverseCode members

            public bool OnScopeOpen(int line, string text, int indent, string openingTag, int offset, int tabWidth, bool isLabel)
            {
                return (true);
            }
            public bool OnScopeClosed(int line, int indent, string closingTag)
            {
                return (true);
            }
            /// <summary>
            /// Lines before startLine are walked only to build up scope state and are left
            /// untouched. Indentation is rewritten only when the computed indent differs from the
            /// line's leading spaces; white-space formatting runs on every line from startLine on.
            /// </summary>
            public bool OnLineTraversed(DocumentProxy dp, int startLine, int currLine, int indent, int leadingSpaces, int tabWidth,
                bool currentScopeAffectsIndent, int maxLineLength)
            {
                // Indent current line only if currLine >= startLine
                if (_options.Indent && indent != leadingSpaces && currLine >= startLine)
                {
                    _IndentLine(dp, currLine, indent, maxLineLength);
                }
                if (_options.FormatWhiteSpaces && currLine >= startLine)
                {
                    _FormatWhiteSpaces(dp, currLine, maxLineLength, _ruleKeyword, _options.FormatWhiteSpaceOptions);
                }
                return (true);
            }
            public bool OnCommentTraversed(DocumentProxy dp, int line, int startOffset, int endOffset)
            {
                return (true);
            }

            #endregion ITraverseCode members
        }

        #region IIndentationStrategy members

        /// <summary>
        /// These read-only properties read the settings on every access, so a change to the
        /// settings object takes effect on the next format call.
        /// </summary>
        public bool AutoTabOnEnter
        {
            get { return (_settings.AutoTabOnEnter); }
        }
        public bool AutoFormatWhiteSpaces
        {
            get { return (_settings.AutoFormatWhiteSpaces); }
        }
        public bool AutoIndentWholeScope
        {
            get { return (_settings.AutoIndentWholeScope); }
        }
        public int MaxCharsPerLine
        {
            get { return (_settings.MaxCharsPerLine); }
        }
        public int TabWidth
        {
            get { return (_settings.TabWidth); }
        }
        public int CodeStartColumn
        {
            get { return (_settings.CodeStartColumn); }
        }

        /// <summary>
        /// Null in the base class, which turns off label handling in the start-line search, in the
        /// traversal and in single-line formatting; derived classes return the rule that recognizes
        /// labels.
        /// </summary>
        public virtual HighlightingRule LabelRule
        {
            get { return (null); }
        }
        /// <summary>
        /// Passed to ProgramIndentator and to _FormatWhiteSpaces; null in the base class.
        /// </summary>
        public virtual HighlightingRule KeywordRule
        {
            get { return (null); }
        }

        public override void IndentLine(TextDocument document, DocumentLine line)
        {
            if (AutoTabOnEnter || AutoFormatWhiteSpaces)
            {
                int linesToAnalyze = 1;
                int lineToStart = line.LineNumber - 1;
                if (lineToStart > 0 && AutoIndentWholeScope) // checking for multi-line indentation option
                {
                    int prevLine = lineToStart - 1, scopePos = 0;
                    if (FindScopeMatch(ref prevLine, ref scopePos))
                    {
                        // Found opening/closing scope on a previous line
                        if (prevLine < lineToStart) // correct going for the opening scope line
                        {
                            linesToAnalyze = lineToStart - prevLine;
                            lineToStart = prevLine;
                        }
                    }
                }
                FormatProgram(lineToStart, linesToAnalyze, CreateFormatOptions(AutoTabOnEnter, AutoFormatWhiteSpaces));
            }
        }
        /// <summary>
        /// beginLine, and endLine - beginLine as the count, go to FormatProgram unchanged.
        /// </summary>
        public override void IndentLines(TextDocument document, int beginLine, int endLine)
        {
            if (AutoTabOnEnter || AutoFormatWhiteSpaces)
                FormatProgram(beginLine, endLine - beginLine, CreateFormatOptions(AutoTabOnEnter, AutoFormatWhiteSpaces));
        }

        #endregion IIndentationStrategy members

        #region Indentation core methods

        /// <summary>
        /// startLine is a 0-based line index, and lineCount may not exceed the document's line
        /// count. An empty document or a zero count does nothing; out-of-range values throw
        /// ArgumentException.
        /// </summary>
        public void FormatProgram(int startLine, int lineCount, FormatProgramOptions options)
        {
            TextDocument document = _editor.Document;

            int docLinesCount = document.LineCount;
            if (docLinesCount <= 0 || lineCount <= 0) return;

            if (startLine >= docLinesCount || startLine < 0)
                throw new ArgumentException("startLine"); // should not occur
            if (lineCount > docLinesCount || lineCount < 0)
                throw new ArgumentException("lineCount"); // should not occur

            // Lines are read and written through this proxy; the document itself is updated by
            // ApplyChanges below.
            DocumentProxy dp = new DocumentProxy(_editor.Document, startLine, lineCount);

            //
            // Check if in the startLine there is a closing scope keyword - if so
            // then we have to modify indentation configuration for some previous lines
            //
            int prevNeedToFormatLine = startLine, pos = -1;
            // If the first line starts with a closer or reopener such as ENDIF or ELSE, the lines
            // from its opener down to just before startLine are formatted first, so the block's
            // body is re-indented to match the closer's new column.
            if (NeedToFormatPreviousLines(dp, ref prevNeedToFormatLine, ref pos))
            {
                _FormatLines(dp, prevNeedToFormatLine, startLine - prevNeedToFormatLine, MaxCharsPerLine, options);
            }

            //
            // Format lines from current to indent
            //
            _FormatLines(dp, startLine, lineCount, MaxCharsPerLine, options);

            // The caret's shift is measured against the still-unformatted document line before the
            // proxy writes back, then added to the caret column, so the caret keeps its place in
            // the text. caretLine is 1-based, hence idx.
            int colChange = 0;
            int caretLine = _editor.TextArea.Caret.Line;
            if (caretLine <= docLinesCount)
            {
                int idx = caretLine - 1;
                string theLine = document.GetText(document.GetLineByNumber(caretLine));
                colChange = dp.GetLineIndentChange(idx, theLine);
            }
            dp.ApplyChanges(MaxCharsPerLine);
            if (colChange != 0)
            {
                _editor.TextArea.Caret.Column += colChange;
            }

            RaiseIndentationCompleted();
        }

        /// <summary>
        /// Looks for the first keyword on startLine that closes an indenting block or reopens any
        /// block; if one exists, FindScopeMatch moves startLine and matchWordPos to its partner.
        /// startLine is left unchanged whenever the result is false, because FindScopeMatch
        /// overwrites it only on success.
        /// </summary>
        private bool NeedToFormatPreviousLines(DocumentProxy dp, ref int startLine, ref int matchWordPos)
        {
            bool needToFormat = false;
            int keywordInLine = 0;

            string strippedText = Parser_BAS.StripText(dp.GetLine(startLine), true);

            // Word positions come from the stripped text but are passed to FindScopeMatch, which
            // reads the editor's own line text.
            for (Match match = Parser_BAS.RegexKeyword.Match(strippedText); match.Success; match = match.NextMatch(), ++keywordInLine)
            {
                string word = match.Groups[2].Value;
                int wordPos = match.Groups[2].Index;

                matchWordPos = wordPos;

                // Bracket closers do not count because they do not affect indents, but any
                // reopener does.
                needToFormat = ( IdentScopeFactory.IsClosing(word, strippedText, wordPos)?.AffectsIndents ?? false)
                    || IdentScopeFactory.IsReOpening(word, strippedText, wordPos).Any();

                if (needToFormat) break;
            }

            return (needToFormat && FindScopeMatch(ref startLine, ref matchWordPos));
        }
        bool NeedToFormatNextLines(DocumentProxy dp, int line, out int lineCount)
        {
            lineCount = -1;
            bool needToFormat = false;
            int keywordInLine = 0;

            string strippedText = Parser_BAS.StripText(dp.GetLine(line), true);

            for (Match match = Parser_BAS.RegexKeyword.Match(strippedText); match.Success; match = match.NextMatch(), ++keywordInLine)
            {
                string word = match.Groups[2].Value;
                int wordPos = match.Groups[2].Index;

                needToFormat = (IdentScopeFactory.IsOpening(word, strippedText, wordPos)?.AffectsIndents ?? false)
                    || IdentScopeFactory.IsReOpening(word, strippedText, wordPos).Any();

                if (needToFormat) break;
            }

            if (needToFormat)
            {
                needToFormat = false;

                // Needed to reformat the complete scope - search for closing end
                for (int i = line + 1; i < dp.LineCount; i++)
                {
                    strippedText = Parser_BAS.StripText(dp.GetLine(i), true);

                    for (Match match = Parser_BAS.RegexKeyword.Match(strippedText); match.Success; match = match.NextMatch(), ++keywordInLine)
                    {
                        string word = match.Groups[2].Value;
                        int wordPos = match.Groups[2].Index;

                        needToFormat = (IdentScopeFactory.IsClosing(word, strippedText, wordPos)?.AffectsIndents ?? false);
                        if (needToFormat)
                        {
                            lineCount = i - line + 1;
                            return (needToFormat);
                        }
                    }
                }

                if (!needToFormat) // couldn't find scope closing tag - format to the end
                {
                    needToFormat = true;
                    lineCount = dp.LineCount - line + 1;
                }
            }

            return (needToFormat);
        }

        /// <summary>
        /// Feeds the keywords at and after wordPos on the opener's own line into a forward clone.
        /// It returns true if the scope closes on that line, either by a closing word or because
        /// OnNextLine ends a one-line form at the line end. Keywords before wordPos do not advance
        /// wordIndex.
        /// </summary>
        private static bool _IsSingleLineScope(IndentScope scope, string text, int wordPos, int wordIndex, int lineIndex)
        {
            int incWordIndex = 0;
            for (Match matchWord = Parser_BAS.RegexKeyword.Match(text); matchWord.Success; matchWord = matchWord.NextMatch(), wordIndex += incWordIndex)
            {
                string word = matchWord.Groups[2].Value;
                if (matchWord.Groups[2].Index >= wordPos)
                {
                    incWordIndex = 1;
                    Parser_BAS.InQuoteOrComment state = Parser_BAS.IsInCommentOrQuotedString(text, wordPos);
                    if (state == Parser_BAS.InQuoteOrComment.InComment) break; // skip detected keyword in comment
                    if (state != Parser_BAS.InQuoteOrComment.InQuotes
                        && scope.ParseWord(wordPos, word, wordIndex, text, lineIndex)
                        && scope.State == IndentScope.ScopeState.Closed && scope.AffectsIndents)
                    {
                        return (true);
                    }
                }
            }

            return (scope.OnNextLine(Parser_BAS.IsLineSplitted(text)) && scope.State == IndentScope.ScopeState.Closed);
        }
        /// <summary>
        /// Returns the stripped text of the nearest non-blank line above, or an empty string when
        /// there is none; callers use it to tell whether the statement was continued onto the
        /// current line.
        /// </summary>
        private static string _PreviousNonEmptyLine(DocumentProxy dp, int line)
        {
            int pLine = line - 1;
            while (pLine >= 0)
            {
                string text = Parser_BAS.StripText(dp.GetLine(pLine), false);
                if (String.IsNullOrWhiteSpace(text))
                    pLine--;
                else
                    return (text);
            }
            return (String.Empty);
        }
        /// <summary>
        /// True when the line above does not continue onto this one, so this line begins a
        /// statement, possibly a continued one.
        /// </summary>
        private static bool _IsFirstSplitLine(DocumentProxy dp, int line)
        {
            string prevText = _PreviousNonEmptyLine(dp, line);
            return (String.IsNullOrEmpty(prevText) || !Parser_BAS.IsLineSplitted(prevText)); // first splitted line
        }
        /// <summary>
        /// True when this line ends a continued statement: it is not continued itself, but the line
        /// above is.
        /// </summary>
        private static bool _IsLastSplitLine(DocumentProxy dp, int line)
        {
            string curText = Parser_BAS.StripText(dp.GetLine(line), false);
            string prevText = _PreviousNonEmptyLine(dp, line);
            return (!Parser_BAS.IsLineSplitted(curText) && Parser_BAS.IsLineSplitted(prevText)); // last splitted line
        }
        /// <summary>
        /// Walks back from startLine to find a line whose indentation can seed TraverseCode and
        /// returns its index, or -1 when the walk runs off the top. indent receives the column for
        /// the walk to resume with, and startIndent that line's own leading spaces; both end up at
        /// least CodeStartColumn.
        /// </summary>
        private int _FindLineToStartFrom(DocumentProxy dp, int startLine, int maxLineLength, out int indent, out int startIndent)
        {
            int tabWidth = TabWidth;

            // Both outputs start at CodeStartColumn, the values that remain if no anchor line is
            // found.
            indent = startIndent = CodeStartColumn;

            bool isReturnLine = false, isSplittedLine = false;

            // Find previous non-empty line != RETURN satement
            int analysisLine = startLine;
            string curText = String.Empty, lineText = String.Empty;
            // Skips blank lines forward from startLine to the line being formatted and classifies
            // it. A RETURN or bare STOP line must find its label or enclosing block; any other
            // line only needs the previous statement's indent.
            do
            {
                analysisLine = startLine;

                lineText = dp.GetLine(analysisLine);
                curText = Parser_BAS.StripText(lineText, false);

                if (!String.IsNullOrWhiteSpace(curText))
                {
                    // Determine if line starts with a label or if it is a RETURN line
                    Match m = Parser_BAS.RegexKeyword.Match(curText);
                    if (m.Success)
                    {
                        string word = m.Groups[2].Value;
                        if (IndentationStrategy_BAS_base.RETURN.IsMatch(word)
                            || (IndentationStrategy_BAS_base.STOP.IsMatch(word) && IndentationStrategy_BAS_base.STOP.IsNoArguments(lineText)))
                        {
                            isReturnLine = true;
                        }
                    }
                    if (!isReturnLine)
                    {
                        // A line that continues or ends a statement split across lines needs the
                        // indent of that statement's first line.
                        isSplittedLine = Parser_BAS.IsLineSplitted(curText) || _IsLastSplitLine(dp, analysisLine);
                    }
                }
                else
                {
                    ++startLine;
                }
            } while (String.IsNullOrWhiteSpace(curText) && startLine < dp.LineCount);

            Stack<IndentScope> stackScopes = new Stack<IndentScope>();
            IndentScope scope = null;
            bool prevLineIsSplitted = false;
            // scope is the innermost block seen while walking up, and stackScopes holds the blocks
            // closed or reopened lower down that still wait for their opener.
            for (analysisLine = startLine - 1; analysisLine >= 0; analysisLine--)
            {
                if (scope != null) scope.OnNextLine(prevLineIsSplitted);

                curText = Parser_BAS.StripText(dp.GetLine(analysisLine), false);
                if (String.IsNullOrEmpty(curText)) continue;

                // Leading spaces of each visited line; when the walk stops, this value is the
                // anchor's column.
                startIndent = Parser_BAS.CountLeadingSpaces(curText, maxLineLength);
                if (startIndent == curText.Length) continue; // empty line

                // Possible scope close handling
                if (LabelRule != null)
                {
                    Match matchLabel = LabelRule.Regex.Match(curText);
                    if (matchLabel.Success && matchLabel.Index == startIndent)
                    {
                        if (isReturnLine && scope == null) // label - need to exit the cycle
                        {
                            startIndent = LABEL_AND_RETURN_POS; // Make lable and return position
                            break;
                        }
                        continue;
                    }
                }
                {
                    // RETURN and bare STOP lines are never used as anchors.
                    Match m = Parser_BAS.RegexKeyword.Match(curText);
                    if (m.Success)
                    {
                        string word = m.Groups[2].Value;
                        if (IndentationStrategy_BAS_base.RETURN.IsMatch(word)
                            || (IndentationStrategy_BAS_base.STOP.IsMatch(word) && IndentationStrategy_BAS_base.STOP.IsNoArguments(curText)))
                        {
                            continue;
                        }
                    }
                }

                // Ordinary lines stop at the nearest previous statement. If the line above is the
                // last part of a continued statement, the walk goes on up past the other continued
                // parts to the statement's first line and takes that line's column as indent.
                if (!isReturnLine)
                {
                    if (!isSplittedLine) // current line is not splitted
                    {
                        if (_IsLastSplitLine(dp, analysisLine))
                        {
                            startIndent -= tabWidth;
                            isSplittedLine = true;
                            indent = startIndent; // for case: Exit For, the analysisLine can have scope end statement like NEXT
                            continue; // continue analysis - search for previous line indentation
                        }
                        else
                        {
                            indent = startIndent; // take current previous non-empty, non-splitted line for detection of indent position
                            break;
                        }
                    }
                    else // current line is splitted
                    {
                        if (!_IsFirstSplitLine(dp, analysisLine))
                        {
                            continue; // continue analysis - search for previous split line
                        }
                        else
                        {
                            indent = startIndent; // take current previous non-empty, first splitted line for detection of indent position
                            break;
                        }
                    }
                }

                // Only RETURN-like lines get here. Keywords are read with the reverse regex so
                // that blocks closed further down are paired with their openers before an unpaired
                // opener or reopener is taken as the enclosing block.
                int keywordInLine = 0;
                bool scopeFound = false;
                for (Match keywordForward, keywordReverse = Parser_BAS.RegexKeywordReverse.Match(curText);
                     keywordReverse.Success;
                     keywordReverse = keywordForward, ++keywordInLine)
                {
                    keywordForward = keywordReverse.NextMatch();

                    string word = keywordReverse.Groups[2].Value;
                    int wordPos = keywordReverse.Groups[2].Index;

                    Parser_BAS.InQuoteOrComment state = Parser_BAS.IsInCommentOrQuotedString(curText, wordPos);
                    if (state == Parser_BAS.InQuoteOrComment.InComment) break; // skip detected keyword in comment
                    if (state == Parser_BAS.InQuoteOrComment.InQuotes) continue; // skip detected keyword in quotes

                    // A pending closed or reopened block consumes its own opener; reaching Opened
                    // pops it and exposes the next pending block, or none.
                    if (scope != null
                        && scope.AffectsIndents
                        && scope.ParseWord(wordPos, word, keywordInLine, curText, analysisLine))
                    {
                        if (scope.State == IndentScope.ScopeState.Opened)
                        {
                            stackScopes.Pop();
                            scope = stackScopes.Count > 0 ? stackScopes.Peek() : null;
                        }
                        continue;
                    }

                    // Check for single-line scope
                    IndentScope nextScope;
                    // An opener whose block also ends on the same line, such as a one-line IF or
                    // the FOR example below, encloses nothing and is skipped. For RETURN lines an
                    // opener indented past column 0 is passed over, so the walk continues to one
                    // at column 0.
                    if ((nextScope = IdentScopeFactory.IsOpening(word, curText, wordPos)) != null && nextScope.AffectsIndents)
                    {
                        // FOR 10 TO 100 STEP 50 : PRINT EXTENDED "Some text" : PRINT 10; : PRINT EXTENDED "Level 1" : RETURN
                        IndentScope cloneScope = nextScope.Clone(analysisLine, startIndent);
                        cloneScope.ParseForward = true;
                        if (_IsSingleLineScope(cloneScope, curText, wordPos, keywordInLine, analysisLine))
                            continue;
                        scope = cloneScope;
                        if (isReturnLine && scope.IndentOpened > 0)
                        {
                            scope = stackScopes.Count > 0 ? stackScopes.Peek() : null;
                            continue;
                        }
                        scopeFound = true;
                        break;
                    }
                    // An unpaired reopener such as ELSE ends the walk as the enclosing block. A
                    // reopener met while a deeper block is pending is pushed as a reverse ReOpened
                    // clone, so that its IF is consumed later.
                    if ((nextScope = IdentScopeFactory.IsReOpening(word, curText, wordPos).FirstOrDefault()) != null)
                    {
                        if (nextScope.AffectsIndents)
                        {
                            if (scope == null)
                            {
                                if (isReturnLine && nextScope.IndentOpened > 0)
                                {
                                    continue;
                                }
                                scopeFound = true;
                                break;
                            }

                            scope = nextScope.Clone(analysisLine, startIndent);
                            scope.ParseForward = false;
                            scope.State = IndentScope.ScopeState.ReOpened;
                            stackScopes.Push(scope);
                        }
                    }
                    else if ((nextScope = IdentScopeFactory.IsClosing(word, curText, wordPos)) != null)
                    {
                        if (nextScope.AffectsIndents)
                        {
                            scope = nextScope.Clone(analysisLine, startIndent);
                            scope.ParseForward = false;
                            scope.State = IndentScope.ScopeState.Closed;
                            stackScopes.Push(scope);
                        }
                    }
                }
                if (scopeFound)
                {
                    indent = startIndent;
                    break;
                }

                // Passed to OnNextLine at the top of the next iteration, which visits the line
                // above.
                prevLineIsSplitted = Parser_BAS.IsLineSplitted(curText);
            }

            #region Check indent for labels and returns

            // Both outputs are raised to CodeStartColumn, including the 0 set for a RETURN under a
            // label.
            if (indent < CodeStartColumn)
                indent = CodeStartColumn;
            if (startIndent < CodeStartColumn)
                startIndent = CodeStartColumn;

            #endregion

            return (analysisLine);
        }

        /// <summary>
        /// Forward pass from startAnalysisLine up to startLine + lineCount, clamped to the
        /// document. indent is the column of the current line and indentNextLine the column the
        /// next line will get; keywords move one or both by tabWidth, and each line is reported to
        /// traverseCode with the indent it should have. Any callback that returns false stops the
        /// walk at once.
        /// </summary>
        public static void TraverseCode(DocumentProxy dp, int startLine, int startAnalysisLine, int indent, int startIndent, int lineCount, int maxLineLength, int tabWidth,
            HighlightingRule ruleLabel, ITraverseCode<DocumentProxy> traverseCode)
        {
            string curText = String.Empty;

            Stack<IndentScope> stackScopes = new Stack<IndentScope>();
            IndentScope scope = null;
            int indentNextLine = indent;

            int totalLinesToProcess = startLine + lineCount;
            if (totalLinesToProcess > dp.LineCount) totalLinesToProcess = dp.LineCount;

            bool prevLineIsSplitted = false;
            int curScopePos = 0;

            for (int i = startAnalysisLine; i < totalLinesToProcess; ++i)
            {
                // A continued line belongs to the statement of the line above, so the scope's last
                // recognized line moves along with it, and the end-of-line check below is put off
                // until the statement ends.
                if (prevLineIsSplitted)
                {
                    if (scope?.LastLineRecognized == i - 1)
                    {
                        scope.LastLineRecognized = i;
                    }
                }
                // The end of a statement can close a one-line scope, and the indent then returns
                // to the scope's opening column. Example with tab 4: 'IF A THEN PRINT 1' at column
                // 4 made indentNextLine 8; on the next line indent 8 drops by 8 - 4 to 4.
                if (scope != null && scope.LastLineRecognized == (i - 1)
                    && scope.OnNextLine(prevLineIsSplitted) && scope.State == IndentScope.ScopeState.Closed)
                {
                    // Scope closed
                    if (!traverseCode.OnScopeClosed(i, scope.IndentOpened, scope.CloseWord)) return;
                    indentNextLine -= (indent - scope.IndentOpened);
                    indent = scope.IndentOpened;
                    stackScopes.Pop();
                    scope = stackScopes.Count > 0 ? stackScopes.Peek() : null;
                }

                int keywordInLine = 0;
                string text = dp.GetLine(i);
                curText = Parser_BAS.StripText(text, true);

                // Leading spaces of the stripped line; the callback compares them with the
                // computed indent to skip lines already at the right column.
                int leadingSpaces = Parser_BAS.CountLeadingSpaces(curText, maxLineLength);
                int lineOffset = dp.GetLineOffset(i);

                for (Match matchWord = Parser_BAS.RegexKeyword.Match(curText); matchWord.Success; matchWord = matchWord.NextMatch(), keywordInLine++)
                {
                    //
                    //       1               2             3               4            5L             6               7               8                9
                    // FUNCTION | ENDFUNC | IF | THEN | ELSE | ELSEIF | ENDIF | SELECT | CASE | END_CASE | FOR | NEXT | WHILE | WEND | REPEAT | UNTIL
                    //

                    bool isFirstWordInLine = (keywordInLine == 0);
                    string word = matchWord.Groups[2].Value;
                    int wordPos = matchWord.Groups[2].Index;
                    // Absolute document offset of the keyword, handed to the scope callbacks.
                    curScopePos = wordPos + leadingSpaces + lineOffset;

                    // Check if scope is starting with current found keyword
                    IndentScope nextScope;
                    // An opener starts a clone at the current column and deepens only the
                    // following lines; the opener's own line keeps its indent. With
                    // OpenExtraFoldingScope the open is reported a second time, balanced by a
                    // second close below.
                    if ((nextScope = IdentScopeFactory.IsOpening(word, curText, wordPos)) != null)
                    {
                        if (nextScope.AffectsIndents)
                            indentNextLine += tabWidth;
                        scope = nextScope.Clone(i, indent);
                        scope.State = IndentScope.ScopeState.Opened;
                        stackScopes.Push(scope);
                        if (!traverseCode.OnScopeOpen(i, text, scope.IndentOpened, word, curScopePos, tabWidth, false)) return;
                        if (scope.OpenExtraFoldingScope && !traverseCode.OnScopeOpen(i, text, scope.IndentOpened, word, curScopePos, tabWidth, false)) return;
                    }
                    else if (scope != null && scope.ParseWord(wordPos, word, keywordInLine, curText, i))
                    {
                        // A recognized word at the start of a line, such as ELSE, NEXT or ENDIF,
                        // pulls that line back one level.
                        if (isFirstWordInLine && scope.AffectsIndents)
                        {
                            // Check condition: empty scope - close it
                            indent -= tabWidth;
                            if (indent < 0) indent = 0;
                        }
                        // A reopener ends and restarts the block for the callbacks; THEN is
                        // excluded.
                        if (scope.State == IndentScope.ScopeState.ReOpened)
                        {
                            // Case statement goes here
                            if (!StringsEqual(word, "THEN")) // these are not opener, parser should ignore it
                            {
                                if (!traverseCode.OnScopeClosed(i, scope.IndentOpened, word)) return;
                                if (!traverseCode.OnScopeOpen(i, text, scope.IndentOpened, word, curScopePos, tabWidth, false)) return;
                            }

                            // When the scope was last recognized on an earlier line, the
                            // reopener's line is placed relative to the opening column.
                            // IndentReopener adds one level, so with tab 4 and SELECT_CASE at 0 a
                            // CASE line goes to 4 and its body to 8; without it, the reopener sits
                            // at the opener's column.
                            if (i != scope.LastLineRecognized && scope.AffectsIndents)
                            {
                                indent = scope.IndentOpened + (scope.IndentReopener ? tabWidth : 0);
                                indentNextLine = indent + tabWidth;
                            }
                        }
                        else if (scope.State == IndentScope.ScopeState.Closed)
                        {
                            // A closed block puts this line and the next back at the opening
                            // column; with OpenExtraFoldingScope the close is reported twice to
                            // balance the double open.
                            if (scope.OpenExtraFoldingScope && !traverseCode.OnScopeClosed(i, scope.IndentOpened, word)) return;

                            // Case statement goes here
                            if (!traverseCode.OnScopeClosed(i, scope.IndentOpened, word)) return;
                            if (scope.AffectsIndents)
                            {
                                indent = indentNextLine = scope.IndentOpened;
                            }
                            stackScopes.Pop();
                            scope = stackScopes.Count > 0 ? stackScopes.Peek() : null;
                        }
                    }
                    else if (scope == null && (nextScope = IdentScopeFactory.IsReOpening(word, curText, wordPos).FirstOrDefault()) != null)
                    {
                        // A reopener with no open block belongs to a block that began above
                        // startAnalysisLine. On the buffer line above startLine its column comes
                        // from startIndent; otherwise it moves back one level. A clone built from
                        // the word and tab width is still pushed, so later keywords pair with it.
                        if (isFirstWordInLine && nextScope.AffectsIndents)
                        {
                            if (i == startAnalysisLine && i < startLine) // Case: the first line in the block, above the block start line
                            {
                                indent = startIndent;
                            }
                            else
                            {
                                indent -= tabWidth;
                            }
                            if (indent < 0) indent = 0;

                            indentNextLine = indent + tabWidth;
                        }
                        scope = nextScope.Clone(i, word, indent, tabWidth);
                        stackScopes.Push(scope);
                        if (!traverseCode.OnScopeOpen(i, text, nextScope.IndentOpened, word, curScopePos, tabWidth, false)) return;
                    }
                    else if (scope == null && (nextScope = IdentScopeFactory.IsClosing(word, curText, wordPos)) != null)
                    {
                        // A closer with no open block ends a block opened above the analysis
                        // start. It moves back one level, or two for IndentReopener blocks, since
                        // END_CASE follows a CASE body two levels deep; both columns are clamped
                        // at 0.
                        if (nextScope.AffectsIndents)
                        {
                            indent -= nextScope.IndentReopener ? 2*tabWidth : tabWidth;
                            indentNextLine = indent;
                            if (indent < 0) indent = 0;
                            if (indentNextLine < 0) indentNextLine = 0;
                        }
                        if (nextScope.OpenExtraFoldingScope && !traverseCode.OnScopeClosed(i, nextScope.IndentOpened, word)) return;
                        if (!traverseCode.OnScopeClosed(i, nextScope.IndentOpened, word)) return;
                    }
                    else // WHILE, UNTIL, LOOP, RETURN, ... can be used without previous scope opening keyword
                    {
                        // Labels go to column 0 and are reported to the callback as label scopes.
                        // RETURN or bare STOP outside any block also goes to 0, except on the
                        // buffer line above startLine when its indent is not already 0.
                        if (isFirstWordInLine)
                        {
                            if (ruleLabel != null && ruleLabel.Regex.Match(curText).Success) // label statement - set indent to first line position
                            {
                                indent = 0;
                                if (!traverseCode.OnScopeOpen(i, text, indent, word, curScopePos, tabWidth, true)) return;
                            }
                            else if (RETURN.IsMatch(word) || (STOP.IsMatch(word) && STOP.IsNoArguments(text)))
                            {
                                if (scope == null && (!(i == startAnalysisLine && i < startLine) || indent == 0))
                                {
                                    indent = 0;
                                    if (!traverseCode.OnScopeClosed(i, indent, word)) return;
                                }
                            }
                        }
                    }
                }
                // The first line of a continued statement pushes the following lines one level
                // deeper, and the line that ends the statement takes them back; blank lines leave
                // the continuation state unchanged.
                if (Parser_BAS.IsLineSplitted(curText))
                {
                    if (_IsFirstSplitLine(dp, i))
                    {
                        indentNextLine += tabWidth;
                    }
                    prevLineIsSplitted = true;
                }
                else if (!String.IsNullOrWhiteSpace(dp.GetLine(i)))
                {
                    if (prevLineIsSplitted && _IsLastSplitLine(dp, i))
                    {
                        indentNextLine -= tabWidth;
                    }
                    prevLineIsSplitted = false;
                }

                // Negative columns are reported as 0.
                indent = indent >= 0 ? indent : 0;
                if (!traverseCode.OnLineTraversed(dp, startLine, i, indent, leadingSpaces, tabWidth, true, maxLineLength))
                    return;

                // Detect comment and mark comment for line coloring
                if (!String.IsNullOrWhiteSpace(text) && leadingSpaces < text.Length && text[leadingSpaces] == '\'')
                {
                    if (!traverseCode.OnCommentTraversed(dp, i, leadingSpaces, text.Length - 1)) return;
                }

                // Check for buffer line start - it could require correction because it is above the scope where inserted
                if( i == startAnalysisLine && i < startLine)
                {
                    // Rebases the next line from this line's computed indent onto startIndent, the
                    // column this line actually has. Example: indent 8, startIndent 4 and
                    // indentNextLine 12 give 12 - 8 + 4 = 8.
                    indentNextLine = indentNextLine - indent + startIndent;
                }

                indent = indentNextLine;
            }
        }

        /// <summary>
        /// Finds the start point with _FindLineToStartFrom and replays TraverseCode from there;
        /// ProgramIndentator rewrites the lines from startLine on.
        /// </summary>
        private void _FormatLines(DocumentProxy dp, int startLine, int lineCount, int maxLineLength, FormatProgramOptions options)
        {
            int tabWidth = TabWidth;

            // Find last scope match
            int indent, startIndent;
            int analysisLine = _FindLineToStartFrom(dp, startLine, maxLineLength, out indent, out startIndent);
            if (analysisLine < 0)
            {
                // No anchor was found above, so the replay starts at the top of the document. A
                // single line is indented directly instead: to 0 for a label or a RETURN or bare
                // STOP line, otherwise to the indent _FindLineToStartFrom produced.
                analysisLine = 0;
                if (lineCount == 1) // Check if we need indent only one line
                {
                    string text = dp.GetLine(startLine);
                    // Determine if line starts with a label or if it is a RETURN line
                    string curText = Parser_BAS.StripText(text, true);
                    if (LabelRule != null && LabelRule.Regex.Match(curText).Success)
                    {
                        indent = 0;
                    }
                    else
                    {
                        Match m = Parser_BAS.RegexKeyword.Match(curText);
                        if (m.Success)
                        {
                            string word = m.Groups[2].Value;
                            if (IndentationStrategy_BAS_base.RETURN.IsMatch(word)
                                || (IndentationStrategy_BAS_base.STOP.IsMatch(word) && IndentationStrategy_BAS_base.STOP.IsNoArguments(text)))
                            {
                                indent = 0;
                            }
                        }
                    }

                    if (options.Indent)
                        _IndentLine(dp, startLine, indent, maxLineLength);
                    if (options.FormatWhiteSpaces)
                        _FormatWhiteSpaces(dp, startLine, maxLineLength, KeywordRule, options.FormatWhiteSpaceOptions);
                    return;
                }
            }


            // ProgramIndentator receives KeywordRule and the options; lines from analysisLine up
            // to startLine only build scope state.
            TraverseCode(dp, startLine, analysisLine, indent, startIndent, lineCount, maxLineLength, tabWidth, LabelRule, new ProgramIndentator(KeywordRule, options));
        }

        #region Line formatting: whitespace management

        /// <summary>
        /// Rebuilds the line token by token from Parser_BAS.RegexOperatorOrSeparator matches: the
        /// text up to each operator, separator or bracket is copied, and the whitespace around the
        /// token is replaced by the configured spacing. Tokens inside quotes stay in place and are
        /// copied later; a token inside a comment ends the scan. The new line is written only if
        /// something was rebuilt, it differs from the original, and it fits the character limit.
        /// </summary>
        private static void _FormatWhiteSpaces(DocumentProxy dp, int lineNumber, int maxLength, HighlightingRule ruleKeyword, FormatWhiteSpaceOptions options)
        {
            string text_orig = dp.GetLine(lineNumber);

            string lineText = text_orig;

            // Character limit derived from the byte limit, so the line still fits maxLength bytes
            // in UTF-8 after spaces are added.
            int totalUtf8Chars = GetMaxCharsPerLine(lineText.ToCharArray(), 0, lineText.Length, maxLength, Encoding.UTF8);

            StringBuilder text = new StringBuilder(totalUtf8Chars);
            int posNext = lineText.Length;

            // indent here is the position in lineText already copied to the output, not an
            // indentation width.
            int indent = 0;
            bool changed = false;
            try
            {
                Match matchWord = null;
                // matchWord holds the previous token, which is used below to tell a unary minus
                // from a binary one.
                Match matchOpr = Parser_BAS.RegexOperatorOrSeparator.Match(lineText);
                while (matchOpr.Success)
                {
                    if (matchOpr.Groups["operator"].Success)
                    {
                        Group groupOpr = matchOpr.Groups["operator"];
                        string op = groupOpr.Value;
                        int pos = groupOpr.Index;

                        Parser_BAS.InQuoteOrComment state = Parser_BAS.IsInCommentOrQuotedString(lineText, indent, pos);
                        if (state == Parser_BAS.InQuoteOrComment.InComment) break;
                        if (state != Parser_BAS.InQuoteOrComment.InQuotes)
                        {
                            changed = true;

                            // Move back not-whitespace
                            --pos;
                            while (pos >= indent && Char.IsWhiteSpace(lineText[pos])) --pos;
                            // Copies from the cursor up to the last non-space before the operator,
                            // dropping the spaces before it.
                            text.Append(lineText.Substring(indent, pos + 1 - indent));

                            bool spaceAfter = options.SpaceAfterOperator(matchOpr.Groups["operator"].Value);
                            bool space = false;
                            Match matchWordUse = null;
                            int matchWordIndex = -1;
                            string matchWordText = null;
                            // pos is negative only when nothing but whitespace precedes the
                            // operator from the line start; then the original leading whitespace
                            // is kept and no space goes before the operator.
                            if (pos >= 0)
                            {
                                // we have preceeding text
                                if (op != ":=") // do not format = in := operator
                                    space = options.SpaceBeforeOperator(matchOpr.Groups["operator"].Value);

                                // determine last keyword match -> matchWord
                                matchWordUse = matchWord;
                                matchWordIndex = matchOpr.Index;
                                matchWordText = lineText;
                            }
                            else
                            {
                                text.Append(lineText.Substring(0, groupOpr.Index));
                                // A leading '-' on a line that follows a continuation line ending
                                // in '_' is checked against the last token of that line, so a
                                // minus continuing an expression after an operator stays unary.
                                if (op == "-" && lineNumber > 0)
                                {
                                    int imLine = lineNumber - 1;
                                    string lastImmLineText = dp.GetLine(imLine);
                                    lastImmLineText = lastImmLineText.Trim();
                                    int imLen = lastImmLineText.Length;
                                    if (imLen > 1 && lastImmLineText[imLen - 1] == '_') // found a splitted line, "-" operator is lalling - because row starts with -
                                    {
                                        matchWordUse = Parser_BAS.RegexOperatorOrSeparatorReverse.Match(lastImmLineText, imLen - 1);
                                        matchWordIndex = imLen - 1;
                                        matchWordText = lastImmLineText;
                                    }
                                }
                            }
                            // Applies only when the previous token is adjacent, with only
                            // whitespace between. With default options 'A=-1' becomes 'A = -1':
                            // the '-' follows the operator '=', so it gets no space after it and
                            // none before it. After an open bracket, '(-1' stays tight on both
                            // sides. A close bracket before an operator suppresses the space
                            // before it, because the bracket branch already added one, so '(A)+B'
                            // becomes '(A) + B'.
                            if (matchWordUse != null && String.IsNullOrWhiteSpace(matchWordText.Substring(matchWordUse.Index + matchWordUse.Length, matchWordIndex - matchWordUse.Index - matchWordUse.Length)))
                            {
                                // we have last keyword
                                if (op == "-")
                                {
                                    if (matchWordUse.Groups["separator"].Success || matchWordUse.Groups["operator"].Success)
                                    {
                                        spaceAfter = false;
                                    }
                                    else if (matchWordUse.Groups["open_bracket"].Success)
                                    {
                                        spaceAfter = false;
                                        space = false;
                                    }
                                }
                                if (matchWordUse.Groups["operator"].Success
                                    || matchWordUse.Groups["separator"].Success
                                    || matchWordUse.Groups["close_bracket"].Success)
                                {
                                    space = false;
                                }
                            }
                            if (space)
                                text.Append(" ");
                            text.Append(op);
                            if (spaceAfter)
                                text.Append(" ");
                            pos = groupOpr.Index + groupOpr.Length;
                            while (pos < posNext && Char.IsWhiteSpace(lineText[pos])) pos++;
                            indent = pos;
                        }
                    }
                    else if (matchOpr.Groups["separator"].Success)
                    {
                        // Separators keep the text before them and get WhiteSpaceAfterSeparators
                        // after them; a ':' directly followed by a word starting with '=' gets no
                        // space, so the pair stays together.
                        int pos = matchOpr.Groups["separator"].Index;
                        Parser_BAS.InQuoteOrComment state = Parser_BAS.IsInCommentOrQuotedString(lineText, indent, pos);
                        if (state == Parser_BAS.InQuoteOrComment.InComment) break;
                        if (state != Parser_BAS.InQuoteOrComment.InQuotes)
                        {
                            changed = true;

                            // Move back not-whitespace
                            int posOrig = pos;
                            while (pos > indent && Char.IsWhiteSpace(lineText[pos])) --pos;
                            if (indent == 0 && pos == 0) pos = posOrig;
                            text.Append(lineText.Substring(indent, pos - indent));

                            text.Append(matchOpr.Groups["separator"].Value);
                            bool spaceAfter = options.WhiteSpaceAfterSeparators;
                            pos = matchOpr.Groups["separator"].Index;
                            pos += matchOpr.Groups["separator"].Value.Length;
                            while (pos < posNext && Char.IsWhiteSpace(lineText[pos])) pos++;

                            if (matchOpr.Groups["separator"].Value == ":") // statements separator - check for := operator followup
                            {
                                if (pos < posNext)
                                {
                                    int len = 1, pos0 = pos;
                                    while (pos0 + len < posNext && !Char.IsWhiteSpace(lineText[pos0 + len])) ++len;
                                    string lookAhead = lineText.Substring(pos0, len);
                                    if (lookAhead[0] == '=')
                                    {
                                        spaceAfter = false;
                                    }
                                }
                            }

                            if (spaceAfter)
                                text.Append(" ");
                            indent = pos;
                        }
                    }
                    else if (matchOpr.Groups["open_bracket"].Success)
                    {
                        // Spaces before an open bracket are dropped, so 'F (X)' becomes 'F(X)',
                        // except after IF, ELSEIF, WHILE, UNTIL, TO or STEP, which keep one space:
                        // 'IF(A)' becomes 'IF (A)'.
                        int pos = matchOpr.Groups["open_bracket"].Index;
                        Parser_BAS.InQuoteOrComment state = Parser_BAS.IsInCommentOrQuotedString(lineText, indent, pos);
                        if (state == Parser_BAS.InQuoteOrComment.InComment) break;
                        if (state != Parser_BAS.InQuoteOrComment.InQuotes)
                        {
                            changed = true;

                            // Move back not-whitespace
                            --pos;
                            while (pos > indent && Char.IsWhiteSpace(lineText[pos])) pos--;

                            // Determine if open_bracket is located after IF, ELSEIF, WHILE, UNTIL, TO, STEP keywords
                            int posWord, posWordLen;
                            bool separateOpeningBracket = false;
                            if (Parser_BAS.GetWordAtPos(lineText, pos, out posWord, out posWordLen))
                            {
                                string word = lineText.Substring(posWord, posWordLen).ToUpper();
                                if (word == "IF" || word == "ELSEIF" || word == "WHILE" || word == "UNTIL" || word == "TO" || word == "STEP")
                                {
                                    separateOpeningBracket = true;
                                }
                            }

                            text.Append(lineText.Substring(indent, pos + 1 - indent));
                            if (separateOpeningBracket)
                            {
                                text.Append(" ");
                            }
                            text.Append(matchOpr.Groups["open_bracket"].Value);
                            if (options.WhiteSpaceAfterOpenBracket)
                                text.Append(" ");
                            pos = matchOpr.Groups["open_bracket"].Index;
                            pos += matchOpr.Groups["open_bracket"].Value.Length;
                            while (pos < posNext && Char.IsWhiteSpace(lineText[pos])) pos++;
                            indent = pos;
                        }
                    }
                    else if (matchOpr.Groups["close_bracket"].Success)
                    {
                        // Spaces before a close bracket are dropped unless
                        // WhiteSpaceBeforeClosingBracket is set. After it, one space goes before
                        // following code, but none before '.', another close bracket or a
                        // separator; before a comment a space is kept only if there was whitespace
                        // already.
                        int pos = matchOpr.Groups["close_bracket"].Index;
                        Parser_BAS.InQuoteOrComment state = Parser_BAS.IsInCommentOrQuotedString(lineText, indent, pos);
                        if (state == Parser_BAS.InQuoteOrComment.InComment) break;
                        if (state != Parser_BAS.InQuoteOrComment.InQuotes)
                        {
                            changed = true;

                            // Move back not-whitespace
                            --pos;
                            while (pos > indent && Char.IsWhiteSpace(lineText[pos])) pos--;
                            text.Append(lineText.Substring(indent, pos + 1 - indent));

                            if (options.WhiteSpaceBeforeClosingBracket)
                                text.Append(" ");
                            text.Append(matchOpr.Groups["close_bracket"].Value);
                            pos = matchOpr.Groups["close_bracket"].Index;
                            pos += matchOpr.Groups["close_bracket"].Value.Length;
                            bool whiteSpaceFound = false;
                            while (pos < posNext && Char.IsWhiteSpace(lineText[pos]))
                            {
                                pos++;
                                whiteSpaceFound = true;
                            }

                            if (pos < posNext)
                            {
                                // Check for comment
                                int len = 1, pos0 = pos;
                                while (pos0 + len < posNext && !Char.IsWhiteSpace(lineText[pos0 + len])) ++len;
                                string lookAhead = lineText.Substring(pos0, len);
                                if (Parser_BAS.IsInComment(lookAhead, 0, 0))
                                {
                                    if (whiteSpaceFound)
                                    {
                                        text.Append(" ");
                                    }
                                }
                                else if (lookAhead[0] == '.') // we do not need one whitespace when the operator "." is following
                                {
                                }
                                else
                                {
                                    Match matchClsVarFunAccessor = Parser_BAS.RegexOperatorOrSeparator.Match(lookAhead);
                                    if (!matchClsVarFunAccessor.Success || (!matchClsVarFunAccessor.Groups["close_bracket"].Success && !matchClsVarFunAccessor.Groups["separator"].Success))
                                        text.Append(" ");
                                }
                            }
                            indent = pos;
                        }
                    }
                    // The current token becomes the previous one even when it was inside quotes.
                    matchWord = matchOpr;
                    matchOpr = matchOpr.NextMatch();
                }

                if (changed)
                {
                    // Text after the last rebuilt token, including anything after a comment break,
                    // is copied unchanged.
                    if (indent < posNext) text.Append(lineText.Substring(indent)); // remaining portion of the line
                }

                if (changed)
                {
                    string result = text.ToString();
                    // A rebuilt line longer than the limit is discarded, and the original stays.
                    if (result.Length <= totalUtf8Chars && String.Compare(result, text_orig) != 0)
                        dp.SetLine(lineNumber, result);
                }
            }
            catch (Exception ex)
            {
                // Any failure in the rebuild is logged as a warning, and the line keeps its
                // original text.
                Logger.LogMessage(LogMessageType.Warning, ex.Message, ex, LogMessageSystemInfo.None);
            }
        }
        #endregion // whitespace

        #region Indentation

        /// <summary>
        /// Sets the line's leading whitespace to indent columns; lines whose start
        /// Parser_BAS.IsInComment reports as comment keep theirs. Extra indent is cut from the
        /// front, and missing indent is padded with spaces, capped by the character limit. Example:
        /// 'X=1' with indent 4 becomes '    X=1', 7 chars; with a limit of 5 it gets only 2 spaces.
        /// </summary>
        private static void _IndentLine(DocumentProxy dp, int lineNumber, int indent, int maxLength)
        {
            string lineText = dp.GetLine(lineNumber);

            int totalUtf8Chars = GetMaxCharsPerLine(lineText.ToCharArray(), 0, lineText.Length, maxLength, Encoding.UTF8);

            int indentCurr = Parser_BAS.CountLeadingSpaces(lineText, maxLength);
            if (indentCurr != indent)
            {
                int textLength = lineText.Length;
                if (textLength > 0 && Parser_BAS.IsInComment(lineText, 0, 1))
                    return; // is the whole comment line
                if (indentCurr > indent)
                {
                    dp.SetLine(lineNumber, lineText.Substring(indentCurr - indent));
                }
                else // indentCurr < indent
                {
                    int newLen = (indent - indentCurr) + textLength;
                    if (newLen > totalUtf8Chars) // adjust new length so the line doesn't exceed the max line length
                        newLen = totalUtf8Chars;
                    if (newLen != textLength)
                    {
                        string val = lineText.PadLeft(newLen, ' ');
                        dp.SetLine(lineNumber, val);
                    }
                }
            }
        }

        #endregion // indentation

        /// <summary>
        /// Number of characters a line may hold so that its encoded bytes stay within
        /// maxBytesPerLine. With no encoding, or when every character is one byte, it is
        /// maxBytesPerLine itself. Otherwise the first prefix that exceeds the limit decides, and
        /// one char fewer fits. If the whole line fits, the unused bytes are added as further
        /// one-byte chars. Example for UTF-8 with max 10: 'aé' is 3 bytes in 2 chars, so the result
        /// is 2 + (10 - 3) = 9.
        /// </summary>
        public static int GetMaxCharsPerLine(char[] line, int start, int lineLength, int maxBytesPerLine, Encoding encoding)
        {
            if (encoding == null)
            {
                return (maxBytesPerLine);
            }

            int bytes = encoding.GetByteCount(line, start, lineLength);
            if (bytes == lineLength)
            {
                return (maxBytesPerLine);
            }

            int chars = 0;

            do
            {
                bytes = encoding.GetByteCount(line, start, chars);
                if (bytes > maxBytesPerLine)
                {
                    return (chars - 1);
                }

                chars++;
            }
            while (chars <= line.Length - start);

            return (chars - 1 + maxBytesPerLine - bytes);
        }

        #endregion // Indentation

        /// <summary>
        /// Moves the caret to the keyword or bracket paired with the one under it; the caret's
        /// 1-based line and column become the 0-based values FindScopeMatch expects, and are
        /// converted back afterwards.
        /// </summary>
        public void JumpToScopeKeyword()
        {
            int matchLineIndex = _editor.TextArea.Caret.Line - 1;
            int matchWordPos = _editor.TextArea.Caret.Column - 1;

            if (FindScopeMatch(ref matchLineIndex, ref matchWordPos))
            {
                _editor.TextArea.Caret.Line = matchLineIndex + 1;
                _editor.TextArea.Caret.Column = matchWordPos + 1;
                ICSharpCode.AvalonEdit.TextEditorExtensions.EnsurePositionVisible(_editor, _editor.TextArea.Caret.Line, _editor.TextArea.Caret.Column);
            }
        }

        /// <summary>
        /// Pairs the block keyword or bracket at a 0-based line index and column with its partner,
        /// and only on success overwrites both with the partner's position. Openers and reopeners
        /// search forward to the block's next reopener or its closer, skipping nested blocks with a
        /// stack; closers search backwards to their opener. A position inside a comment or quotes,
        /// or on a word that is not a block keyword, returns false.
        /// </summary>
        public virtual bool FindScopeMatch(ref int matchLineIndex, ref int matchWordPos)
        {
            TextDocument doc = _editor.Document;
            // doc.Lines is indexed from 0, which is why the index is used rather than a line
            // number.
            DocumentLine startLine = doc.Lines[matchLineIndex];
            DocumentLine curLine = startLine;
            string text = doc.GetText(curLine);

            if (Parser_BAS.IsInCommentOrQuotedString(text, matchWordPos) != Parser_BAS.InQuoteOrComment.No)
            {
                return (false);
            }

            int posWord, posWordLen;
            if (!Parser_BAS.GetBracketOrWordAtPos(text, matchWordPos, out posWord, out posWordLen))
                return (false);

            // get lexem
            int linePos = matchLineIndex;
            string lexem = text.Substring(posWord, posWordLen);

            IndentScope scope;

            if ((scope = IdentScopeFactory.IsOpening(lexem, text, posWord)) != null)
            {
                scope = scope.Clone(linePos, 0);
                scope.State = IndentScope.ScopeState.Opened;
            }
            else if ((scope = IdentScopeFactory.IsReOpening(lexem, text, posWord).FirstOrDefault()) != null)
            {
                scope = scope.Clone(linePos, 0);
                scope.State = IndentScope.ScopeState.ReOpened;
            }
            else if ((scope = IdentScopeFactory.IsClosing(lexem, text, posWord)) != null)
            {
                scope = scope.Clone(linePos, 0);
                scope.State = IndentScope.ScopeState.Closed;
            }
            else
            {
                return (false);
            }

            // Unmodified copy used to restart the search backwards from the start word.
            IndentScope scopeOrig = scope.Clone(linePos, 0);

            if (scope.State == IndentScope.ScopeState.Opened || scope.State == IndentScope.ScopeState.ReOpened)
            {
                bool match = false, prevLineIsSplitted = false;

                Stack<IndentScope> stackScopes = new Stack<IndentScope>();
                stackScopes.Push(scope);

                // Search forward
                for (Match matchWord = Parser_BAS.RegexKeyword.Match(text, posWord + posWordLen); curLine != null;
                    curLine = curLine.NextLine, linePos++, matchWord = curLine != null ? Parser_BAS.RegexKeyword.Match(text = doc.GetText(curLine)) : null)
                {
                    int keywordInLine = 0;
                    // A one-line scope that ended at the previous line's end is popped; if that
                    // empties the stack and the start word was a reopener, the search turns
                    // backwards to find the opener.
                    if (scope.LastLineRecognized == (linePos - 1) && scope.OnNextLine(prevLineIsSplitted))
                    {
                        // Scope closed
                        if (scope.State == IndentScope.ScopeState.Closed)
                        {
                            stackScopes.Pop();
                            scope = stackScopes.Count > 0 ? stackScopes.Peek() : null;
                            if (scope == null)
                            {
                                if (scopeOrig.State != IndentScope.ScopeState.Opened)
                                {
                                    curLine = startLine; matchWord = Parser_BAS.RegexKeyword.Match(text = doc.GetText(curLine));
                                    scope = scopeOrig; break; // back
                                }
                                return (false);
                            }
                        }
                    }
                    for (; matchWord.Success; matchWord = matchWord.NextMatch(), keywordInLine++)
                    {
                        int wordPos = matchWord.Groups[2].Index;
                        Parser_BAS.InQuoteOrComment state = Parser_BAS.IsInCommentOrQuotedString(text, wordPos);
                        if (state == Parser_BAS.InQuoteOrComment.InComment) break; // skip detected keyword in comment
                        if (state == Parser_BAS.InQuoteOrComment.InQuotes) continue; // skip detected keyword in quotes

                        lexem = matchWord.Groups[2].Value;
                        IndentScope nextScope;
                        if ((nextScope = IdentScopeFactory.IsOpening(lexem, text, wordPos)) != null)
                        {
                            scope = nextScope.Clone(linePos, 0);
                            scope.State = IndentScope.ScopeState.Opened;
                            stackScopes.Push(scope);
                        }
                        else if (scope != null && scope.ParseWord(wordPos, lexem, keywordInLine, text, linePos))
                        {
                            if (scope.State == IndentScope.ScopeState.ReOpened)
                            {
                                // A reopener of the start block, such as the next ELSE after an IF
                                // or ELSE, is a match only when no nested block is open.
                                if (scope.MatchReopener(lexem) >= 0 && stackScopes.Count == 1) // only for first scope statement on the stack
                                {
                                    match = true;
                                    break;
                                }
                            }
                            else if (scope.State == IndentScope.ScopeState.Closed)
                            {
                                // Only a closing word that empties the stack is a match; a block
                                // ended by anything else fails.
                                bool closeMatched = StringsEqual(lexem, scope.CloseWord);

                                stackScopes.Pop();
                                scope = stackScopes.Count > 0 ? stackScopes.Peek() : null;
                                if (scope == null)
                                {
                                    match = closeMatched;
                                    break;
                                }
                            }
                        }
                    }
                    if (match)
                    {
                        // LineNumber is 1-based, and the result is returned as a 0-based index.
                        matchLineIndex = curLine.LineNumber - 1;
                        matchWordPos = matchWord.Groups[2].Index;
                        return (true);
                    }
                    if (scope == null) return (false); // Failed

                    prevLineIsSplitted = Parser_BAS.IsLineSplitted(text);
                }
            }

            // Closers, and reopeners whose forward search turned back, search backwards: matches
            // are taken from just before the start word on its own line, then over whole earlier
            // lines.
            if (scope.State != IndentScope.ScopeState.Opened)
            {
                curLine = startLine;
                text = doc.GetText(curLine);

                bool match = false;
                Stack<IndentScope> stackScopes = new Stack<IndentScope>();
                scope = scopeOrig.Clone(linePos, 0);
                scope.State = IndentScope.ScopeState.Closed;
                scope.ParseForward = false;
                stackScopes.Push(scope);

                const int start = 0;
                int length = posWord;
                bool prevLineIsSplitted = false;

                // Search backwards
                for (Match matchWord = Parser_BAS.RegexKeywordReverse.Match(text, start, length); curLine != null;
                     curLine = curLine.PreviousLine, linePos--, matchWord = curLine != null ? Parser_BAS.RegexKeywordReverse.Match(text = doc.GetText(curLine)) : null)
                {
                    int keywordInLine = 0;
                    if (scope != null)
                        scope.OnNextLine(prevLineIsSplitted);

                    // Each step searches again only up to the previous match's start, walking the
                    // line from right to left.
                    for (; matchWord.Success; matchWord = Parser_BAS.RegexKeywordReverse.Match(text, start, matchWord.Groups[2].Index), keywordInLine++)
                    {
                        int wordPos = matchWord.Groups[2].Index;
                        Parser_BAS.InQuoteOrComment state = Parser_BAS.IsInCommentOrQuotedString(text, wordPos);
                        if (state == Parser_BAS.InQuoteOrComment.InComment) break; // skip detected keyword in comment
                        if (state == Parser_BAS.InQuoteOrComment.InQuotes) continue; // skip detected keyword in quotes

                        lexem = matchWord.Groups[2].Value;
                        IndentScope nextScope;

                        if ((nextScope = IdentScopeFactory.IsClosing(lexem, text, wordPos)) != null)
                        {
                            scope = nextScope.Clone(linePos, 0);
                            scope.State = IndentScope.ScopeState.Closed;
                            scope.ParseForward = false;
                            stackScopes.Push(scope);
                        }
                        else if (scope != null && scope.ParseWord(wordPos, lexem, keywordInLine, text, linePos)
                            && scope.State == IndentScope.ScopeState.Opened)
                        {
                            // A pending block that reaches Opened consumes its opener; emptying
                            // the stack is a match only if the word is the block's open word.
                            bool openMatched = StringsEqual(lexem, scope.OpenWord);

                            stackScopes.Pop();
                            scope = stackScopes.Count > 0 ? stackScopes.Peek() : null;
                            if (scope == null)
                            {
                                match = openMatched;
                                break;
                            }
                        }
                    }
                    if (match)
                    {
                        matchLineIndex = curLine.LineNumber - 1;
                        matchWordPos = matchWord.Groups[2].Index;
                        return (true);
                    }
                    if (scope == null) return (false); // Failed

                    prevLineIsSplitted = Parser_BAS.IsLineSplitted(text);
                }
            }
            // No partner was found; the ref arguments keep their original values.
            return (false);
        }
    }
}
