/*
 * Backs the global defines editor. During background parsing it checks that #ifdef, #else and
 * #endif directives pair up, and it reports any that don't. Initialize creates the folding
 * provider and installs an IndentationStrategy_ST, whose IndentationCompleted event schedules a
 * fold refresh; Dispose detaches that handler and disposes the provider. Highlighting definitions
 * are attached to the project under a key built from the container's hash code, so they are reused
 * unless a rebuild is forced. Completion lists for preprocessor keywords open while typing or on
 * Ctrl+Space.
 */
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Folding;
using ICSharpCode.AvalonEdit.Highlighting;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Input;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.TextEditing;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    [ExcludeFromCodeCoverage]
    class GlobalDefinesEditorContext : STEditorContext
    {
        /// <summary>
        /// Set in Initialize and nulled in Dispose; the FoldingProvider override returns it as is,
        /// null included.
        /// </summary>
        private FoldingProvider _foldingProvider;

        public override FoldingProvider FoldingProvider
        {
            get { return _foldingProvider; }
        }

        /// <summary>
        /// Tracks one #ifdef block during a single parse: where it opened, where its latest #else
        /// is, and whether an #endif has closed it. Instances live only on the stack inside
        /// BkgroundParseCore.
        /// </summary>
        internal class ActiveConditionalCompilingScope
        {
            string _directive;
            int _pos;
            /// <summary>
            /// -1 means no #else has been seen yet; each later #else overwrites it.
            /// </summary>
            int _lastReopenPos = -1;
            bool _isClosed;

            ActiveConditionalCompilingScope(string d, int pos)
            {
                _directive = d;
                _pos = pos;
            }

            internal static ActiveConditionalCompilingScope OpenNew(string directive, int pos)
            {
                return new ActiveConditionalCompilingScope(directive, pos);
            }

            /// <summary>
            /// Case-insensitive, so "#IFDEF" also opens a scope; the caller passes exactly the
            /// directive text, cut to the directive's length.
            /// </summary>
            internal static bool IsOpen(string text)
            {
                return string.Equals("#ifdef", text, StringComparison.OrdinalIgnoreCase);
            }

            internal bool IsClosed
            {
                get { return _isClosed; }
            }

            /// <summary>
            /// Accepts #else and #endif in any letter case and returns false for every other
            /// directive, which the caller turns into an error. #else may be registered more than
            /// once; only its last position is kept.
            /// </summary>
            internal bool RegisterDirective(string directive, int pos)
            {
                bool ok = false;

                directive = directive.ToLower();

                if (directive == "#else")
                {
                    _lastReopenPos = pos;
                    ok = true;
                }
                else if (directive == "#endif")
                {
                    _isClosed = true;
                    ok = true;
                }

                return ok;
            }

            /// <summary>
            /// Chooses which directive an unclosed scope is blamed on: the latest #else if there
            /// was one, otherwise the #ifdef. Example: #ifdef at 0 and #else at 20 returns 20 with
            /// len 5; with no #else it returns 0 with len 6.
            /// </summary>
            internal int GetLastDirective(out int len)
            {
                len = (_lastReopenPos >= 0 ? "#else" : "#ifdef").Length;

                return Math.Max(_pos, _lastReopenPos);
            }
        }

        /// <summary>
        /// Walks the text one character at a time, skipping comments, and keeps a stack of open
        /// scopes so nested #ifdef blocks are matched innermost first. Misplaced directives are
        /// added to exceptions as they are found; scopes still open at the end are reported
        /// afterwards. The warnings list is not touched.
        /// </summary>
        protected override void BkgroundParseCore(string text, List<ParserException> warnings,
            List<ParserException> exceptions)
        {
            // Empty or whitespace-only text produces no errors.
            if (string.IsNullOrWhiteSpace(text))
                return;

            var startPos = 0;
            var textStart = 0;
            var activeScopes = new Stack<ActiveConditionalCompilingScope>();

            for (; startPos < text.Length; startPos++)
            {
                int commentStart;
                int cond;

                // When the position falls inside a comment, the scan jumps to just past it, and
                // textStart follows so later comment checks begin there.
                if (STParser.IsInComment(startPos, textStart, text, out commentStart))
                {
                    var posTextEnd = text.Length - commentStart;
                    var comment = STParser.EatComment(text, commentStart, posTextEnd);
                    startPos = commentStart + comment.Length;
                    textStart = startPos;
                }

                // A positive result is taken as the length of a directive that starts at startPos.
                cond = STParser.IsConditionalCompilingDirectives(text, startPos, text.Length - startPos);

                if (cond > 0)
                {
                    int next = startPos + cond;
                    // The directive must be followed by whitespace or by the end of the text, so a
                    // match that runs straight on into more characters is ignored. startPos is not
                    // advanced past the directive; the scan continues character by character.
                    var white = (next < text.Length && char.IsWhiteSpace(text[next])) || (next == text.Length);

                    if ((cond > -1) & white && !STParser.IsInQuotes(startPos, text))
                    {
                        // Substring keeps the user's letter case, which is what the error messages
                        // show.
                        string preprocessorDirective = text.Substring(startPos, cond);

                        string errPattern = null;

                        if (ActiveConditionalCompilingScope.IsOpen(preprocessorDirective))
                        {
                            activeScopes.Push(ActiveConditionalCompilingScope.OpenNew(preprocessorDirective, startPos));
                        }
                        else if (activeScopes.Count > 0)
                        {
                            var topScope = activeScopes.Peek();
                            // Only the innermost open scope is consulted; an #endif pops it so the
                            // next directive pairs with the enclosing block.
                            if (topScope.RegisterDirective(preprocessorDirective, startPos))
                            {
                                if (topScope.IsClosed)
                                    activeScopes.Pop();
                            }
                            else
                            {
                                errPattern = Localizable.StrMissingOpenIfDef_;
                            }
                        }
                        else
                        {
                            // A directive other than #ifdef with no scope open, including a stray
                            // #else or #endif, gets the missing-#ifdef message.
                            errPattern = Localizable.StrMissingOpenIfDef_;
                        }

                        if (errPattern != null)
                        {
                            // The error spans exactly the directive's text at its position.
                            exceptions.Add(new ParserException(
                                string.Format(errPattern, preprocessorDirective),
                                text, startPos, preprocessorDirective.Length, null));
                        }
                    }
                }
            }

            // Every scope left on the stack lacked an #endif. They are reported innermost first,
            // each pointing at its last #ifdef or #else with the text as typed.
            while (activeScopes.Count > 0)
            {
                int pos;
                int len;

                pos = activeScopes.Pop().GetLastDirective(out len);

                exceptions.Add(new ParserException(
                    string.Format(Localizable.StrMissingEndIf_, text.Substring(pos, len)),
                    text, pos, len, null));
            }
        }

        /// <summary>
        /// Prefix of the key under which the highlighting definition is attached to the project.
        /// </summary>
        private const string _keyGlobalDefinesEditHighlighting = "iecGlobalDefinesEditHighlighting";

        /// <summary>
        /// The folding provider is created before base.Initialize, so the FoldingProvider override
        /// already has a value if the base reads it during setup.
        /// </summary>
        public override void Initialize(JalvadorViewST view)
        {
            _foldingProvider = new FoldingProvider(view.__Editor, new STFoldingStrategy(view.__Editor));

            base.Initialize(view);

            var indent = new IndentationStrategy_ST(view.__Editor);
            view.__Editor.TextArea.IndentationStrategy = indent;
            // Each finished indentation schedules a deferred rebuild of the fold sections.
            indent.IndentationCompleted += OnChangeUpdateFoldings;
            // forceNew is false, so a definition already attached to the project is reused.
            SetSyntaxHighlighting(Model.Container, false);
        }

        private void OnChangeUpdateFoldings(object sender, EventArgs e)
        {
            _foldingProvider.DeferredUpdateSections();
        }

        /// <summary>
        /// The handler is unhooked only if the editor still holds an IndentationStrategy_ST. The
        /// provider is nulled, so a second Dispose skips it.
        /// </summary>
        public override void Dispose()
        {
            if (__View != null)
            {
                var indent = __View.__Editor.TextArea.IndentationStrategy as IndentationStrategy_ST;
                if (indent != null)
                    indent.IndentationCompleted -= OnChangeUpdateFoldings;
            }

            if (_foldingProvider != null)
            {
                _foldingProvider.Dispose();
                _foldingProvider = null;
            }

            base.Dispose();
        }

        /// <summary>
        /// Does nothing until a view with an editor is attached.
        /// </summary>
        public override void SetSyntaxHighlighting(IECContainer project, bool forceNew)
        {
            if (__View == null || __View.__Editor == null)
                return;

            // The key combines the prefix with the container's hash code, so containers sharing
            // one Project keep separate definitions.
            var key = _keyGlobalDefinesEditHighlighting + project.GetHashCode().ToString();
            IHighlightingDefinition def = null;

            // forceNew skips the lookup, so a fresh definition is built from the current constants
            // and types and replaces the stored one.
            if (!forceNew)
            {
                def = project.Project.GetAttachedObject(key) as IHighlightingDefinition;
            }
            if (def == null)
            {
                def = new HighlightingDefinition_GlobalDefinesEditor(project);
                project.Project.SetAttachedObject(key, def);
            }

            __View.__Editor.SyntaxHighlighting = def;
        }

        /// <summary>
        /// Left empty: project property changes cause no reaction in this editor.
        /// </summary>
        protected override void OnProjectPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Opens completion only for a single typed character while no completion window is open.
        /// Letters, '_', ']' and '#' trigger it, and so does whitespace, so keyword follow-ups can
        /// appear after a space or new line. Nothing happens in a read-only editor, or when the
        /// character lies in a comment or string. Errors are logged, not thrown.
        /// </summary>
        protected override void OnTextEntered(string e)
        {
            if (__View.__Editor.IsReadOnly)
                return;

            try
            {
                if (_completionWindow == null)
                {
                    // Handle single characters

                    if (e.Length == 1)
                    {
                        char c = e[0];
                        bool trigger = char.IsLetter(c)
                            || (c == '_' || c == ']' || c == '#');
                        bool prepropDirective = char.IsWhiteSpace(c);

                        // Special case. If a new line is entered, then the suggestion completion list should appear too.

                        if (trigger || prepropDirective)
                        {
                            int posLineStart;
                            int posCaret;
                            DocumentLine caretLine;
                            var lineText = __View.__Editor.GetLineAtCaret(out posLineStart, out posCaret, out caretLine);

                            // posLineStart + posCaret - 1 is the offset one before the caret,
                            // which is the character just entered.
                            var isInComment = STParser.IsInComment(posLineStart + posCaret - 1, __View.__Editor.Text);
                            if (isInComment || STParser.IsInQuotes(posLineStart + posCaret - 1, __View.__Editor.Text))
                                return;

                            var completionItems = CompletionItems.None;
                            var posCompletionList = -1;
                            var word = string.Empty;
                            var eventName = string.Empty;

                            // After '#', preprocessor keywords are listed, anchored at the '#' so
                            // the chosen item replaces it.
                            if (c == '#')
                            {
                                completionItems = CompletionItems.Preprocessor;

                                posCompletionList = posLineStart + posCaret - 1;
                                word = "#";
                            }
                            else
                            {
                                word = STParser.GetWordAt(posLineStart + posCaret - 1, __View.__Editor.Text,
                                    out posCompletionList, STParser.IsCommentOrSeparatorToken);

                                // After whitespace, or with no word before the caret, the list is
                                // anchored at the caret so nothing already typed gets replaced.
                                if (prepropDirective || string.IsNullOrEmpty(word))
                                {
                                    posCompletionList = posLineStart + posCaret;
                                }

                                var preProcessorEventFound = false;

                                var preprocessorEventPos = -1;

                                // preprocessor event? #change

                                foreach (var kws in preprocessorCompletionEntries)
                                {
                                    // Looks for a preprocessor keyword just before the anchor; the
                                    // first match supplies the event name and its completion
                                    // items. If that keyword itself is in a comment or string, the
                                    // search stops and adds nothing.
                                    if (STParser.IsAfter(posCompletionList, __View.__Editor.Text, kws.Keyword, true,
                                        out preprocessorEventPos))
                                    {
                                        // if its in a comment or quoted then leave

                                        if (STParser.IsInComment(preprocessorEventPos, __View.__Editor.Text) 
                                            || STParser.IsInQuotes(preprocessorEventPos, __View.__Editor.Text))
                                        {
                                            break;
                                        }

                                        eventName = kws.EventName;
                                        completionItems |= kws.CompletionItems;
                                        preProcessorEventFound = true;
                                        break;
                                    }
                                }
                                if (!preProcessorEventFound && !string.IsNullOrWhiteSpace(word))
                                {
                                    // Preprocessor keywords are offered only when nothing but
                                    // whitespace precedes the typed character on its line, that
                                    // is, for the first letter typed on a line. posCaret < 1
                                    // short-circuits before Substring would receive a length of
                                    // -1.
                                    if (posCaret < 1
                                        || string.IsNullOrWhiteSpace(lineText.Substring(0, posCaret - 1)))
                                    {
                                        completionItems |= CompletionItems.Preprocessor;
                                    }
                                }
                            }

                            if (completionItems != CompletionItems.None)
                            {
                                OpenCompletionWindow(word, posCompletionList, GetCompletionList(completionItems, eventName), false);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
            }
        }

        /// <summary>
        /// Ctrl+Space opens completion on demand. The base handles the key first, and a key it has
        /// handled stops here. Unlike OnTextEntered, a keyword found inside a comment or string
        /// falls back to the preprocessor list instead of offering nothing.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            if (e.Handled)
                return;

            if (__View.__Editor.IsReadOnly)
                return;

            if (e.Key == Key.Space && Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
            {
                try
                {
                    // The key is marked handled before any early return, so Ctrl+Space is consumed
                    // even when no list opens.
                    e.Handled = true;
                    int posCaretLineStart;
                    int posCaret;
                    var lineText = __View.__Editor.GetLineAtCaret(out posCaretLineStart, out posCaret);

                    var isInComment = STParser.IsInComment(posCaretLineStart + posCaret - 1, __View.__Editor.Text);
                    if (isInComment || STParser.IsInQuotes(posCaretLineStart + posCaret - 1, __View.__Editor.Text))
                        return;


                    var posCompletionResults = -1;
                    var completionItems = CompletionItems.None;
                    var eventName = string.Empty;

                    var posWordStart = -1;
                    var word = STParser.GetWordAt(posCaretLineStart + posCaret - 1, __View.__Editor.Text,
                       out posWordStart, STParser.IsCommentOrSeparatorToken);

                    // With no word before the caret, the list is anchored at the caret itself.
                    if (string.IsNullOrEmpty(word))
                    {
                        posWordStart = posCaretLineStart + posCaret;
                    }

                    var preProcessorEventFound = false;

                    var preprocessorEventPos = -1;

                    // preprocessor event? #change

                    foreach (var kws in preprocessorCompletionEntries)
                    {
                        if (STParser.IsAfter(posWordStart, __View.__Editor.Text, kws.Keyword, true, out preprocessorEventPos))
                        {
                            // if its in a comment or quoted then leave

                            if (!STParser.IsInComment(preprocessorEventPos, __View.__Editor.Text)
                                && !STParser.IsInQuotes(preprocessorEventPos, __View.__Editor.Text))
                            {
                                eventName = kws.EventName;
                                completionItems |= kws.CompletionItems;
                                preProcessorEventFound = true;
                                break;
                            }
                            else
                            {
                                completionItems |= CompletionItems.Preprocessor;
                                break;
                            }
                        }
                    }
                    if (!preProcessorEventFound)
                    {
                        // Uses the same start-of-line test as OnTextEntered but doesn't require a
                        // word, so Ctrl+Space at the start of a blank line also lists preprocessor
                        // keywords.
                        if (posCaret < 1
                            || string.IsNullOrWhiteSpace(lineText.Substring(0, posCaret - 1)))
                        {
                            completionItems |= CompletionItems.Preprocessor;
                        }
                    }

                    if (completionItems != CompletionItems.None)
                    {
                        OpenCompletionWindow(word, posWordStart, GetCompletionList(completionItems, eventName), true);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// Tags each find/replace hit from this editor with the global-defines target.
        /// </summary>
        public override FindReplaceResult CreateFindReplaceResult(string lineText, int lineNumber, 
            int posLineStart, int posMatch, int matchLength, IFindReplaceTextParams search)
        {
            var r = base.CreateFindReplaceResult(lineText, lineNumber, posLineStart, posMatch, matchLength, search);
            r.ElementTarget = CodeElement.Target.GlobalDefines;
            return r;
        }
    }
}
