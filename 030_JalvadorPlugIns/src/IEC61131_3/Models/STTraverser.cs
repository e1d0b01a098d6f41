/*
 * Scans IEC 61131-3 Structured Text with regular expressions to drive indentation and folding and
 * to find the bracket pair around a caret. FirstToken returns the next comment, string, bracket or
 * block keyword, or, scanning backward, the previous one. TraverseCode walks those tokens over a
 * line range and asks the singleton IndentScopeFactory_ST whether each one opens, reopens or
 * closes a block. It keeps the open blocks on a stack and reports line indents, scope open and
 * close events and comments to an ITraverseCode callback. IsInFunctionScope runs FirstToken
 * backward and then forward to find the enclosing "(" or "[" and its closer.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Jalvador.SharedLibrary;
using Jalvador.PlugIns.IEC61131_3.Views;
using Jalvador.PlugIns.IEC61131_3.Services;
using ICSharpCode.AvalonEdit.Document;
using System.Text.RegularExpressions;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    public class STTraverser
    {
        /// <summary>
        /// Token grammar, tried in order at each position: a // comment through its line break or
        /// the end of input, a (* *) comment, a bracket, #IFDEF/#ELSE/#ENDIF or a block keyword
        /// bounded by word boundaries, or a single-quoted string whose closing quote is not
        /// preceded by $. Because the comment alternatives come first, "(*" is read as a comment
        /// opener rather than as an "(" tag.
        /// </summary>
        private const string regex_token = @"(?<comment_c>\/\/.*?\r?(\n|$))"
                                         + @"|(?<comment_st>\(\*.*?\*\))" // multi-line comment
                                + @"|(?<scope_tag>\(|\)|\[|\]|#IFDEF\b|#ELSE\b|#ENDIF\b"
                                +@"|\bIF\b|\bELSE\b|\bELSIF\b|\bEND_IF\b"
                                +@"|\bWHILE\b|\bEND_WHILE\b"
                                +@"|\bREPEAT\b|\bUNTIL\b|\bEND_REPEAT\b"
                                +@"|\bFOR\b|\bEND_FOR\b"
                                +@"|\bCASE\b|\bEND_CASE\b"
                                +@"|\bTYPE\b|\bEND_TYPE\b"
                                +@"|\bSTRUCT\b|\bEND_STRUCT\b"
                                + @"|\bVAR\b|\bEND_VAR\b"
                                + @"|\bVAR_GLOBAL\b"
                                +")"
                                +@"|(?<string>'.*?(?<!\$)')";  // STRING literal

        /// <summary>
        /// Same grammar wrapped in an atomic group, so once one alternative has matched at a
        /// position the engine does not backtrack into another alternative there.
        /// </summary>
        private const string regex_token_forward =  @"(?>(?<comment_c>\/\/.*?\r?(\n|$))"
                                                + @"|(?<comment_st>\(\*.*?\*\))" // multi-line comment
                                        + @"|(?<scope_tag>\(|\)|\[|\]|#IFDEF\b|#ELSE\b|#ENDIF\b"
                                        + @"|\bIF\b|\bELSE\b|\bELSIF\b|\bEND_IF\b"
                                        + @"|\bWHILE\b|\bEND_WHILE\b"
                                        + @"|\bREPEAT\b|\bUNTIL\b|\bEND_REPEAT\b"
                                        + @"|\bFOR\b|\bEND_FOR\b"
                                        + @"|\bCASE\b|\bEND_CASE\b"
                                        + @"|\bTYPE\b|\bEND_TYPE\b"
                                        + @"|\bSTRUCT\b|\bEND_STRUCT\b"
                                        + @"|\bVAR\b|\bEND_VAR\b"
                                        + @"|\bVAR_GLOBAL\b"
                                        + ")"
                                        + @"|(?<string>'.*?(?<!\$)'))";  // STRING literal

        /// <summary>
        /// Same text as the forward pattern; it is compiled with RightToLeft below, so the match
        /// nearest the end of the searched text is found first.
        /// </summary>
        private const string regex_token_reverse = @"(?>(?<comment_c>\/\/.*?\r?(\n|$))"
                                                + @"|(?<comment_st>\(\*.*?\*\))" // multi-line comment
                                        + @"|(?<scope_tag>\(|\)|\[|\]|#IFDEF\b|#ELSE\b|#ENDIF\b"
                                        + @"|\bIF\b|\bELSE\b|\bELSIF\b|\bEND_IF\b"
                                        + @"|\bWHILE\b|\bEND_WHILE\b"
                                        + @"|\bREPEAT\b|\bUNTIL\b|\bEND_REPEAT\b"
                                        + @"|\bFOR\b|\bEND_FOR\b"
                                        + @"|\bCASE\b|\bEND_CASE\b"
                                        + @"|\bTYPE\b|\bEND_TYPE\b"
                                        + @"|\bSTRUCT\b|\bEND_STRUCT\b"
                                        + @"|\bVAR\b|\bEND_VAR\b"
                                        + @"|\bVAR_GLOBAL\b"
                                        + ")"
                                        + @"|(?<string>'.*?(?<!\$)'))";  // STRING literal

        /// <summary>
        /// Singleline lets . cross line breaks, so (* *) comments and strings may span lines;
        /// IgnoreCase lets lower-case keywords such as if or end_if match as tokens.
        /// </summary>
        private static readonly Regex s_regexTokenForward = new Regex(regex_token_forward, RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnoreCase);
        /// <summary>
        /// Used by FirstToken when forward is false, as in the backward bracket search of
        /// IsInFunctionScope.
        /// </summary>
        private static readonly Regex s_regexTokenReverse = new Regex(regex_token_reverse, RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnoreCase | RegexOptions.RightToLeft);

        /// <summary>
        /// Holds the Structured Text block definitions as template IndentScope objects and answers
        /// which template opens, closes or reopens at a word and text position. Every lookup scans
        /// the templates in array order. TraverseCode reaches the instance through the Singleton
        /// base.
        /// </summary>
        public class IndentScopeFactory_ST : Jalvador.BaseLib.Singleton<IndentScopeFactory_ST>, Jalvador.SharedLibrary.IIndentScopeFactory
        {
            /// <summary>
            /// Each template starts Closed and names its opening word, its closing word and any
            /// reopeners. The "(" and #ifdef templates have AffectsIndents false, so they open and
            /// close scopes but do not shift indentation.
            /// </summary>
            private  Jalvador.SharedLibrary.IndentScope[] s_scopes = new Jalvador.SharedLibrary.IndentScope[]{
                new IndentScope_FOR() { OpenWord = "FOR", CloseWord = "END_FOR", State = SharedLibrary.IndentScope.ScopeState.Closed },
                new IndentScope_IF_THEN_ELSE() { OpenWord = "IF", Reopeners = new String[] { "ELSE", "ELSIF" }, CloseWord = "END_IF", State = SharedLibrary.IndentScope.ScopeState.Closed },
                new IndentScope_WHILE() { OpenWord = "WHILE", CloseWord = "END_WHILE", State = SharedLibrary.IndentScope.ScopeState.Closed },
                new IndentScope_REPEAT_UNTIL(){ OpenWord = "REPEAT", Reopeners = new String[]{"UNTIL"},  CloseWord = "END_REPEAT", State = SharedLibrary.IndentScope.ScopeState.Closed },
                new IndentScope_SELECT_CASE(){OpenWord = "CASE", CloseWord = "END_CASE", Reopeners = new string[]{ "ELSE"}, State = SharedLibrary.IndentScope.ScopeState.Closed  },
                new SharedLibrary.IndentScope(){ OpenWord = "(", CloseWord = ")", State = IndentScope.ScopeState.Closed, AffectsIndents = false},
                new SharedLibrary.IndentScope(){ OpenWord = "#ifdef", Reopeners = new string[]{ "#else"}, CloseWord = "#endif", State = IndentScope.ScopeState.Closed, AffectsIndents = false},
                new SharedLibrary.IndentScope(){ OpenWord = "STRUCT", CloseWord = "END_STRUCT", State = IndentScope.ScopeState.Closed},
                new SharedLibrary.IndentScope(){ OpenWord = "UNION", CloseWord = "END_UNION", State = IndentScope.ScopeState.Closed},
                new SharedLibrary.IndentScope(){ OpenWord = "VAR", CloseWord = "END_VAR", State = IndentScope.ScopeState.Closed},
                new SharedLibrary.IndentScope(){ OpenWord = "TYPE", CloseWord = "END_TYPE", State = IndentScope.ScopeState.Closed},
                new SharedLibrary.IndentScope(){ OpenWord = "VAR_GLOBAL", CloseWord="END_VAR", State = IndentScope.ScopeState.Closed},
                

            };
    
            /// <summary>
            /// Returns the first template whose CanOpen accepts the word at pos, or null when none
            /// does. The template itself is returned, and TraverseCode clones it before changing
            /// any state.
            /// </summary>
            public Jalvador.SharedLibrary.IndentScope IsOpening(String word, String text, int pos)
            {
                for (int i = 0; i < s_scopes.Length; i++)
                {
                    var scope = s_scopes[i];
                    if (scope.CanOpen(word, text, pos))
                        return scope;
                }
                return null;
            }

            /// <summary>
            /// Maps a closing word or a reopener back to its opening word, or returns null. Closing
            /// words are compared with ==, so case-sensitively, while reopeners are compared
            /// ignoring case. The first entry wins: "END_VAR" gives "VAR" rather than "VAR_GLOBAL",
            /// and "ELSE" gives "IF" rather than "CASE".
            /// </summary>
            public string GetOpener(string reopener)
            {
                for (int i = 0; i < s_scopes.Length; i++)
                {
                    var scope = s_scopes[i];
                    if (reopener == scope.CloseWord)
                        return scope.OpenWord;
                    else if (scope.Reopeners != null)
                    {
                        for (int j = 0; j < scope.Reopeners.Length; j++)
                        {
                            if (scope.Reopeners[j].Equals(reopener, StringComparison.InvariantCultureIgnoreCase))
                                return scope.OpenWord;
                        }
                    }
                }

                return null;

            }

            /// <summary>
            /// Returns the first template whose CanClose accepts the word, or null. TraverseCode
            /// only asks this when no scope is open on its stack.
            /// </summary>
            public Jalvador.SharedLibrary.IndentScope IsClosing(String word, String text, int pos)
            {
                for (int i = 0; i < s_scopes.Length; i++)
                {
                    var scope = s_scopes[i];
                    if (scope.CanClose(word, text, pos))
                        return scope;
                }
                return null;
            }

            /// <summary>
            /// Unlike IsOpening and IsClosing, this collects every matching template, because a
            /// reopener such as ELSE is listed by more than one scope. The list is empty, never
            /// null, when nothing matches.
            /// </summary>
            public IEnumerable<Jalvador.SharedLibrary.IndentScope> IsReOpening(String word, String text, int pos)
            {
                List<Jalvador.SharedLibrary.IndentScope> found = new List<SharedLibrary.IndentScope>();
                for (int i = 0; i < s_scopes.Length; i++)
                {
                    var scope = s_scopes[i];
                    if (scope.CanReopen(word, text, pos))
                    {
                        found.Add(scope);
                    }
                }
                return found;
            }

            /// <summary>
            /// Each subclass adds only a copy constructor and a Clone override that returns its own
            /// type, so a clone made by TraverseCode keeps the subclass instead of becoming a plain
            /// IndentScope.
            /// </summary>
            private class IndentScope_FOR : Jalvador.SharedLibrary.IndentScope
            {
                public IndentScope_FOR()
                    : base()
                { }

                public IndentScope_FOR(Jalvador.SharedLibrary.IndentScope src, int lineOpened, int indentOpened)
                    : base(src, lineOpened, indentOpened)
                { }

                public override Jalvador.SharedLibrary.IndentScope Clone(int lineOpened, int indentOpened)
                {
                    return new IndentScope_FOR(this, lineOpened, indentOpened);
                }

            }

            private class IndentScope_IF_THEN_ELSE : Jalvador.SharedLibrary.IndentScope
            {
                public IndentScope_IF_THEN_ELSE()
                    : base()
                { }

                public IndentScope_IF_THEN_ELSE(Jalvador.SharedLibrary.IndentScope src, int lineOpened, int indentOpened)
                    : base(src, lineOpened, indentOpened)
                { }

                public override Jalvador.SharedLibrary.IndentScope Clone(int lineOpened, int indentOpened)
                {
                    return new IndentScope_IF_THEN_ELSE(this, lineOpened, indentOpened);
                }

            }

            private class IndentScope_WHILE : Jalvador.SharedLibrary.IndentScope
            {
                public IndentScope_WHILE()
                    : base()
                { }

                public IndentScope_WHILE(Jalvador.SharedLibrary.IndentScope src, int lineOpened, int indentOpened)
                    : base(src, lineOpened, indentOpened)
                { }

                public override Jalvador.SharedLibrary.IndentScope Clone(int lineOpened, int indentOpened)
                {
                    return new IndentScope_WHILE(this, lineOpened, indentOpened);
                }

            }

            private class IndentScope_REPEAT_UNTIL : Jalvador.SharedLibrary.IndentScope
            {
                public IndentScope_REPEAT_UNTIL()
                    : base()
                { }

                public IndentScope_REPEAT_UNTIL(Jalvador.SharedLibrary.IndentScope src, int lineOpened, int indentOpened)
                    : base(src, lineOpened, indentOpened)
                { }

                public override Jalvador.SharedLibrary.IndentScope Clone(int lineOpened, int indentOpened)
                {
                    return new IndentScope_REPEAT_UNTIL(this, lineOpened, indentOpened);
                }

            }

            private class IndentScope_SELECT_CASE : Jalvador.SharedLibrary.IndentScope
            {
                public IndentScope_SELECT_CASE()
                    : base()
                { }

                public IndentScope_SELECT_CASE(Jalvador.SharedLibrary.IndentScope src, int lineOpened, int indentOpened)
                    : base(src, lineOpened, indentOpened)
                { }

                public override Jalvador.SharedLibrary.IndentScope Clone(int lineOpened, int indentOpened)
                {
                    return new IndentScope_SELECT_CASE(this, lineOpened, indentOpened);
                }

            }

        }

        /// <summary>
        /// TraverseCode reads the same Singleton accessor directly, so callers of this property and
        /// the traversal share one scope table.
        /// </summary>
        public static Jalvador.SharedLibrary.IIndentScopeFactory IdentScopeFactory
        {
            get
            {
                return Jalvador.BaseLib.Singleton<IndentScopeFactory_ST>.Instance;
            }
        }

        /// <summary>
        /// Finds one token and returns its text, setting wordStart and wordLength to its place in
        /// text and flagging comments and strings. When nothing matches it returns an empty string
        /// and wordStart stays -1. Forward mode scans remainingLength characters from
        /// currentOffset; backward mode scans the text ending at currentOffset.
        /// </summary>
        public static String FirstToken(String text, int currentOffset, int remainingLength, bool forward, out int wordStart, out int wordLength, out bool isComment, out bool isString)
        {
            wordStart = -1;
            wordLength = 0;
            isComment = false;
            isString = false;
            Int32 preCondMatchLenDiff = 0;
            
            Regex regEx = forward ? s_regexTokenForward : s_regexTokenReverse;
            // The backward prefix starts at index 0, so match indexes are already offsets in text.
            // For example, currentOffset 10 and remainingLength 11 search characters 0 to 10, and
            // the Min with text.Length keeps Substring in range.
            Match m = forward ? regEx.Match(text, currentOffset, remainingLength) : regEx.Match(text.Substring(0, Math.Min(text.Length, Math.Min(remainingLength, currentOffset + 1))));
            if (!m.Success)
                return String.Empty;

            Group wm = null;
            // The string and scope_tag groups are only taken when neither comment group matched.
            if (m.Groups["comment_st"].Success)
            {
                wm = m.Groups["comment_st"];
                isComment = true;
            }
            else if (m.Groups["comment_c"].Success)
            {
                wm = m.Groups["comment_c"];
                isComment = true;
                // The reported length leaves out the line terminator, while the returned text
                // keeps it. For "// x\r\n" the Value length is 6, and the \n and the \r each
                // subtract one, so wordLength is 4 and a forward caller resumes at the \r.
                String val = m.Value;
                if (val.EndsWith($"\n"))
                    preCondMatchLenDiff--;
                if (val[val.Length - 2] == '\r')
                    preCondMatchLenDiff--;
            }
            else if (m.Groups["string"].Success)
            {
                wm = m.Groups["string"];
                isString = true;
            }
            else if (m.Groups["scope_tag"].Success)
            {
                wm = m.Groups["scope_tag"];
            }
            else
                return String.Empty;


            String matchStr = wm.Value;

            wordStart = wm.Index;
            wordLength = wm.Length + preCondMatchLenDiff;
            return matchStr;
        }

        #region traverse properties

        private static int NotifyLinesTraversed(IDocument dp, int startLine, int currentLine, int lastTraversedLine, int currentIndent, int tabWidth, Boolean indent, ITraverseCode<IDocument> traverseCode)
        {
            IDocumentLine lineInfo = null;
            string lineText = string.Empty;

            bool triggeredOnLineRead = false;
            for (int l = lastTraversedLine + 1; l <= currentLine; l++)
            {
                triggeredOnLineRead = true;
                lineInfo = dp.GetLineByNumber(l);
                lineText = dp.GetText(lineInfo);
                traverseCode.OnLineTraversed(dp, startLine, l, currentIndent, STParser.CountLeadingSpaces(lineText), tabWidth, indent, lineText.Length);

            }

            if (!triggeredOnLineRead)
                return lastTraversedLine;
            else
                return currentLine;
        }

        /// <summary>
        /// Walks the tokens from the start of startLine to the end of line startLine + lineCount,
        /// tracking the indent from startIndent. Opening, closing and reopening words are resolved
        /// against a stack of open scope groups. Lines go out through NotifyLinesTraversed with the
        /// indent in force for them, and open and close events go to traverseCode as they are
        /// found.
        /// </summary>
        public static void TraverseCode(IDocument dp, int startLine, int startIndent, int lineCount, int tabWidth, ITraverseCode<IDocument> traverseCode)
        {
            string code = dp.Text;

            // Each stack entry is the group one token opened: a single clone for an opening word,
            // or one clone per matching template for a reopener found while nothing is open.
            // currentlyOpen mirrors the top entry, or is null when the stack is empty.
            Stack<IEnumerable<Jalvador.SharedLibrary.IndentScope>> scopeStack = new Stack<IEnumerable<Jalvador.SharedLibrary.IndentScope>>();
            IEnumerable<Jalvador.SharedLibrary.IndentScope> currentlyOpen = null, nowReopen = null;

            int currentIndent = startIndent;

            int iterateToLineStart = startLine + lineCount;
            int startAtPosition = dp.GetOffset(startLine, 0);
            int iterateToPosition = 0;
            if (iterateToLineStart > dp.LineCount)
                iterateToLineStart = dp.LineCount;

            // EndOffset is the end of the line's text, before its line break.
            iterateToPosition = dp.GetLineByNumber(iterateToLineStart).EndOffset;

            int searchStartPos = startAtPosition;
            // The count of characters still to scan; it shrinks by exactly the distance
            // searchStartPos moves on each step.
            int remainingLength = iterateToPosition - startAtPosition;
            int currentLineNo = startLine;
            // Lines up to this number count as reported; starting one below startLine makes the
            // first notification include startLine.
            int lastTraversedLineNo = currentLineNo - 1;


            int lastKnwnPosistion = searchStartPos;
            // True only for the first token on a line. It gates the per-line notifications below
            // and selects the nesting value passed to ParseWord.
            bool tokenIsNotNestedOrIsFirstNestedToken = true;
            IDocumentLine lineInfo = null;
            while (searchStartPos < iterateToPosition)
            {
                lastKnwnPosistion = -1;
                int wordLen = 0;
                bool isComment = false, isString = false;
                string word = FirstToken(code, searchStartPos, remainingLength, true, out lastKnwnPosistion, out wordLen, out isComment, out isString);
                // No token is left in the range, so jump to its end; the notification after the
                // loop then covers the remaining lines.
                if (string.IsNullOrEmpty(word))
                {
                    searchStartPos = iterateToPosition;
                    break;
                }

                // Continue right after the token. For example, searchStartPos 100, remainingLength
                // 50 and a two-character token at 110 give searchStartPos 112 and remainingLength
                // 38.
                int delta = searchStartPos;
                searchStartPos = lastKnwnPosistion + wordLen;
                remainingLength = remainingLength - (searchStartPos - delta);

                // The cached line is reused while tokens still fall within it, and it is fetched
                // again only once a token starts past its end.
                if (lineInfo == null || lineInfo.EndOffset < lastKnwnPosistion)
                    lineInfo = dp.GetLineByOffset(lastKnwnPosistion);

                // A new line sets the first-token flag, which the end of every iteration clears
                // again.
                if (lineInfo.LineNumber != currentLineNo)
                {
                    currentLineNo = lineInfo.LineNumber;
                    tokenIsNotNestedOrIsFirstNestedToken = true;
                }

                // Strings get no handling beyond being skipped, so keywords and brackets inside
                // them never change scope.
                if (!isComment && !isString)
                {
                    // Opening is checked before closing or reopening, so a word that any template
                    // can open always starts a new scope.
                    Jalvador.SharedLibrary.IndentScope newScope = Jalvador.BaseLib.Singleton<IndentScopeFactory_ST>.Instance.IsOpening(word, code, lastKnwnPosistion);
                    
                    if (newScope != null)
                    {
                        // we have found an opening tag that is applicable for the part of code we render at the moment

                        Jalvador.SharedLibrary.IndentScope clonedScope = newScope.Clone(currentLineNo, currentIndent);
                        // The clone carries this line and the indent before the opener, so the
                        // stack entry has its own state, and the shared template's State is left
                        // untouched.
                        clonedScope.State = SharedLibrary.IndentScope.ScopeState.Opened;
                        currentlyOpen = new Jalvador.SharedLibrary.IndentScope[] { clonedScope };
                        scopeStack.Push(currentlyOpen);
                        // Lines up to and including the opener's line are reported before the
                        // indent grows, so the opener keeps the outer indent. For example, FOR at
                        // indent 0 with tabWidth 4 stays at 0 and its body goes to 4.
                        lastTraversedLineNo = NotifyLinesTraversed(dp, startLine, currentLineNo, lastTraversedLineNo, currentIndent, tabWidth, newScope.AffectsIndents, traverseCode);
                        
                        if (newScope.AffectsIndents)
                            currentIndent += tabWidth;

                        traverseCode.OnScopeOpen(currentLineNo, code, clonedScope.IndentOpened, word, lastKnwnPosistion, tabWidth, false);
                        // With OpenExtraFoldingScope the callback gets the same open event twice,
                        // and both closing paths below send two close events to match.
                        if (clonedScope.OpenExtraFoldingScope)
                        {
                            traverseCode.OnScopeOpen(currentLineNo, code, clonedScope.IndentOpened, word, lastKnwnPosistion, tabWidth, false);
                        }
                    }
                    else if (currentlyOpen != null && currentlyOpen.Any())
                    {
                        // we don't have an opening scope match, and there are open scopes active
                        // we need to find the next scope that can handle the current word
                        // we may be dealing with a closing scope or a scope reopening token


                        List<Jalvador.SharedLibrary.IndentScope> affetedScopes = new List<SharedLibrary.IndentScope>();
                        // Each scope in the top group is offered the word, with nesting 0 for the
                        // first token on a line and 1 otherwise. The scan stops at the first scope
                        // the word closes.
                        foreach (var openScope in currentlyOpen)
                        {
                            if (openScope.ParseWord(lastKnwnPosistion, word, tokenIsNotNestedOrIsFirstNestedToken ? 0 : 1, code, currentLineNo))
                            {
                                affetedScopes.Add(openScope);
                                if (openScope.State == SharedLibrary.IndentScope.ScopeState.Closed)
                                {
                                    break;
                                }
                            }
                        }

                        // A close takes priority over a reopen when both occur in the same group.
                        var scopeThatShouldBeClosed = affetedScopes.FirstOrDefault(item => item.State == SharedLibrary.IndentScope.ScopeState.Closed);
                        if (scopeThatShouldBeClosed != null)
                        {
                            lastTraversedLineNo = NotifyLinesTraversed(dp, startLine, (scopeThatShouldBeClosed.AffectsIndents ? currentLineNo - 1 : currentLineNo), lastTraversedLineNo, currentIndent, tabWidth, scopeThatShouldBeClosed.AffectsIndents, traverseCode);
                            currentIndent = scopeThatShouldBeClosed.IndentOpened;
                            // The closer's own line is reported here, at the restored indent, only
                            // when the closer is the first token on it.
                            if (tokenIsNotNestedOrIsFirstNestedToken)
                            {
                                lastTraversedLineNo = NotifyLinesTraversed(dp, startLine, currentLineNo, lastTraversedLineNo, currentIndent, tabWidth, scopeThatShouldBeClosed.AffectsIndents, traverseCode);
                            }

                            if (scopeThatShouldBeClosed.OpenExtraFoldingScope)
                            {
                                traverseCode.OnScopeClosed(currentLineNo, scopeThatShouldBeClosed.IndentOpened, word);
                            }

                            traverseCode.OnScopeClosed(currentLineNo, scopeThatShouldBeClosed.IndentOpened, word);
                            // Pops the whole top group, even when it holds several reopened
                            // clones.
                            scopeStack.Pop();
                            currentlyOpen = scopeStack.Count > 0 ? scopeStack.Peek() : null;
                        }
                        else if (currentlyOpen != null && currentlyOpen.Any())
                        {
                            // we have an open scope and the next token found is a token indicating a reopening of the scope
                            scopeThatShouldBeClosed = affetedScopes.FirstOrDefault(item => item.State == SharedLibrary.IndentScope.ScopeState.ReOpened);
                            if (scopeThatShouldBeClosed != null)
                            {
                                // For a reopener such as ELSE, the preceding lines keep the inner
                                // indent, and its own line gets the scope's opening indent when it
                                // leads the line. The lines after it are indented one tab, or two
                                // with IndentReopener: IF at 0 with tabWidth 4 puts ELSE at 0 and
                                // its branch at 4.
                                lastTraversedLineNo = NotifyLinesTraversed(dp, startLine, currentLineNo - 1, lastTraversedLineNo, currentIndent, tabWidth, scopeThatShouldBeClosed.AffectsIndents, traverseCode);

                                if (tokenIsNotNestedOrIsFirstNestedToken)
                                {
                                    lastTraversedLineNo = NotifyLinesTraversed(dp, startLine, currentLineNo, lastTraversedLineNo, scopeThatShouldBeClosed.IndentOpened, tabWidth, scopeThatShouldBeClosed.AffectsIndents, traverseCode);
                                }
                                if (scopeThatShouldBeClosed.AffectsIndents)
                                    currentIndent = scopeThatShouldBeClosed.IndentOpened + (scopeThatShouldBeClosed.IndentReopener ? 2 : 1) * tabWidth;

                                // Closing and reopening on the same line ends one region and
                                // starts the next, while the group stays on the stack.
                                traverseCode.OnScopeClosed(currentLineNo, scopeThatShouldBeClosed.IndentOpened, word);
                                traverseCode.OnScopeOpen(currentLineNo, code, scopeThatShouldBeClosed.IndentOpened, word, lastKnwnPosistion, tabWidth, false);

                            }
                        }
                    }
                    else
                    {
                        // Nothing is open here, as when traversal starts inside a block, so a
                        // reopener or closer belongs to a block opened before this token.
                        nowReopen = Jalvador.BaseLib.Singleton<IndentScopeFactory_ST>.Instance.IsReOpening(word, code, lastKnwnPosistion);
                        if (nowReopen != null && nowReopen.Any())
                        {
                            foreach (var rescope in nowReopen)
                            {
                                // The matching templates themselves receive the current indent as
                                // their opening indent, and these shared objects keep that value
                                // after the call.
                                rescope.IndentOpened = currentIndent;
                            }
                            // Only the first match decides the line indent, the indent step and
                            // the open event.
                            newScope = nowReopen.First();
                            // Passing currentLineNo - 1 as the last reported line makes this call
                            // report exactly the reopener's line.
                            if (tokenIsNotNestedOrIsFirstNestedToken)
                            {
                                lastTraversedLineNo = NotifyLinesTraversed(dp, startLine, currentLineNo, currentLineNo - 1, newScope.IndentOpened, tabWidth, newScope.AffectsIndents, traverseCode);
                            }
                            // For example, at indent 8 with tabWidth 4, the ELSE line is reported
                            // at 8 and the lines after it continue at 12.
                            if (newScope.AffectsIndents)
                                currentIndent += (newScope.IndentReopener ? 2 : 1) * tabWidth;

                            traverseCode.OnScopeOpen(currentLineNo, code, newScope.IndentOpened, word, lastKnwnPosistion, tabWidth, false);

                            // The clones marked ReOpened are pushed as one group, so a later
                            // closer is offered to every one of them through ParseWord.
                            List<Jalvador.SharedLibrary.IndentScope> cloned = new List<SharedLibrary.IndentScope>();
                            foreach (var rescope in nowReopen)
                            {
                                var cscope = rescope.Clone(currentLineNo, rescope.IndentOpened);
                                cscope.State = SharedLibrary.IndentScope.ScopeState.ReOpened;
                                cloned.Add(cscope);
                            }
                            scopeStack.Push(cloned);
                            currentlyOpen = cloned;

                        }
                        else if ((newScope = Jalvador.BaseLib.Singleton<IndentScopeFactory_ST>.Instance.IsClosing(word, code, lastKnwnPosistion)) != null)
                        {
                            // A closer with nothing open gets an indent one tab below the current
                            // one, except on startLine, where the current indent is kept. For
                            // example, currentIndent 8 with tabWidth 4 and END_IF on a later line
                            // gives 4.
                            newScope.IndentOpened = currentIndent;
                            if (startLine != lineInfo.LineNumber)
                                newScope.IndentOpened = currentIndent - tabWidth;

                            if (tokenIsNotNestedOrIsFirstNestedToken)
                            {
                                lastTraversedLineNo = NotifyLinesTraversed(dp, startLine, currentLineNo, currentLineNo - 1, newScope.IndentOpened, tabWidth, newScope.AffectsIndents, traverseCode);
                            }
                            currentIndent = newScope.IndentOpened;

                            if (newScope.OpenExtraFoldingScope)
                            {
                                traverseCode.OnScopeClosed(currentLineNo, newScope.IndentOpened, word);
                            }

                            traverseCode.OnScopeClosed(currentLineNo, newScope.IndentOpened, word);

                        }

                    }
                }
                else if (isComment)
                {
                    int prevLineNo = currentLineNo;
                    // The line is re-read at the comment's end, so a (* *) comment spanning lines
                    // moves the current line to its last line and marks lines up to it as
                    // reported. Those lines are not passed to OnLineTraversed; the callback
                    // receives the comment's start line and offset range instead. A // comment
                    // ends before its line break, so it stays on its line.
                    lineInfo = dp.GetLineByOffset(searchStartPos);
                    if (lineInfo.LineNumber != currentLineNo)
                    {
                        currentLineNo = lastTraversedLineNo = lineInfo.LineNumber;
                    }

                    traverseCode.OnCommentTraversed(dp, prevLineNo, lastKnwnPosistion, searchStartPos);
                }
                // Every token, including comments and strings, clears the flag, so a keyword after
                // a comment on the same line is not treated as leading that line.
                tokenIsNotNestedOrIsFirstNestedToken = false;

            }

            // Reports the lines from the last reported one to where scanning stopped, at the final
            // indent; after the early break this reaches the range's last line. The call is
            // skipped when scanning stopped on the current line and that line was already
            // reported.
            lineInfo = dp.GetLineByOffset(searchStartPos > iterateToPosition ? iterateToPosition : searchStartPos);
            if (lineInfo.LineNumber != currentLineNo || lastTraversedLineNo != currentLineNo)
                NotifyLinesTraversed(dp, startLine, lineInfo.LineNumber, lastTraversedLineNo, currentIndent, tabWidth, true, traverseCode);
        }

        /// <summary>
        /// Decides whether pos in lineText lies inside a bracket pair. A backward search finds the
        /// nearest "(" or "[" at or before pos that is not closed before pos, and a forward search
        /// finds its matching closer. scope_start and scope_end receive the bracket offsets, and
        /// scope_open and scope_close receive their characters, with "(" and ")" as the defaults.
        /// </summary>
        public static bool IsInFunctionScope(string lineText, int pos, out int scope_start, out int scope_end, out string scope_open, out string scope_close)
        {
            Int32 current = pos;
            scope_start = -1;
            scope_end = -1;
            scope_open = "(";
            scope_close = ")";
            // Backward searches cover characters 0 to pos, hence pos + 1.
            int remainingLength = pos + 1;
            int closedLevel = 0;

            while (remainingLength > 0)
            {
                int wordStart = 0;
                int wordLength = 0;
                bool isComment = false;
                bool isString = false;
                string word = FirstToken(lineText, pos, remainingLength, false, out wordStart, out wordLength, out isComment, out isString);
                // Nothing is left to scan backward, so no opener encloses pos.
                if (string.IsNullOrEmpty(word))
                    return false;

                {
                    // Comment and string tokens match none of these tests and are stepped over, so
                    // brackets inside them do not count. An "(" directly followed by "*" starts an
                    // ST comment and is not taken as an opener.
                    if (word == ")" || word == "]")
                    {
                        // A closer at the cursor itself is left to the forward search, which
                        // counts a cursor on the closer as outside.
                        if (wordStart < current)
                            closedLevel++;
                    }
                    else if ((word == "(" && wordStart < (lineText.Length - 1) && lineText[wordStart + 1] != '*') || word == "[")
                    {
                        if (closedLevel > 0)
                        {
                            closedLevel--;
                        }
                        else
                        {
                            scope_start = wordStart;
                            scope_open = word;
                            break;
                        }
                    }
                }

                // The backward search counts nesting: each ")" or "]" passed on the way skips one
                // "(" or "[" further left, so the first unclosed opener is taken.
                pos = wordStart - 1;
                remainingLength = pos + 1;

            }

            // Every opener before pos was closed before it.
            if (scope_start < 0)
                return false;


            // The forward search starts right after the opener at level 1 and counts only brackets
            // of the opener's kind, so inside "[" the parentheses are ignored.
            scope_close = scope_open == "(" ? ")" : "]";
            pos = scope_start + 1;
            remainingLength = lineText.Length - pos;
            int scopeLevel = 1;

            while (remainingLength > 0)
            {
                int wordStart = 0;
                int wordLength = 0;
                bool isComment = false;
                bool isString = false;
                String word = FirstToken(lineText, pos, remainingLength, true, out wordStart, out wordLength, out isComment, out isString);
                // Tokens ran out before the closer, so the scope is left open, scope_end stays -1
                // and pos counts as inside.
                if (String.IsNullOrEmpty(word))
                    return true;

                {
                    if (word == scope_open)
                        scopeLevel++;
                    else if (word == scope_close)
                        scopeLevel--;
                }

                // Level 0 marks the matching closer. In "f(a[1])" with the opener at 1, the "["
                // and "]" are ignored and the ")" at 6 becomes scope_end.
                if (scopeLevel == 0)
                {
                    scope_end = wordStart;

                    break;
                }
                
                // Resume after the token; comments and strings are skipped whole, so brackets
                // inside them leave the level unchanged.
                pos = wordStart + wordLength;
                remainingLength = lineText.Length - pos;

            }

            // A pos on the closer itself counts as outside. In "f(a, b)", pos 4 gives true with
            // the scope from 1 to 6, while pos 6 finds the same scope but fails 6 < 6.
            return scope_end < 0 || (scope_end >= 0 && current < scope_end);

        }
        #endregion



    }
}
