/*
 * Supplies the editing behaviour behind the variable declaration editor: syntax highlighting,
 * background parsing, auto-indent and code completion. On initialization it subscribes to the
 * container's property changes, installs the ST indentation strategy and attaches a highlighting
 * definition cached on the project. Typed characters and Ctrl+Space both look at the token before
 * the caret to pick which completion categories to offer, such as types after ":", values after
 * ":=", or block keywords after END_VAR. Indentation is applied when ';' is typed and to a line
 * the caret leaves. The group is always read from the editor's DataContext, so a null group falls
 * back to global or plain VAR rules.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Indentation;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    class VariablesTextEditorContext : STEditorContext
    {
        /// <summary>
        /// Prefix of the key under which a highlighting definition is stored on the project; the
        /// container's hash code is appended to it.
        /// </summary>
        const string _keyVariablesEditHighlighting = "iecVariablesEditHighlighting";

        public override void Initialize(JalvadorViewST view)
        {
            base.Initialize(view);

            IECObjectGroup group = view.__Editor.DataContext as IECObjectGroup;
            if (group != null)
            {
                // Removing the handler before adding it keeps a repeated Initialize on the same
                // container from subscribing twice.
                group.Container.PropertyChanged -= new PropertyChangedEventHandler(OnProjectPropertyChanged);
                group.Container.PropertyChanged += new PropertyChangedEventHandler(OnProjectPropertyChanged);
            }

            view.__Editor.TextArea.IndentationStrategy = new IndentationStrategy_ST(view.__Editor);
            if (group != null)
            {
                SetSyntaxHighlighting(group.Container, forceNew: false);
            }
        }

        /// <summary>
        /// Parses the declarations only to fill the warnings list; the container and project may be
        /// null when no group is bound.
        /// </summary>
        protected override void BkgroundParseCore(string text, List<ParserException> warnings, List<ParserException> exceptions)
        {
            IECObjectGroup group = __View.__Editor.DataContext as IECObjectGroup;

            STParser.ParseVariables(text, group?.Container?.Project, group, warnings);
        }

        public IECObjectGroup Group
        {
            get
            {
                return __View.__Editor.DataContext as IECObjectGroup;
            }
        }

        /// <summary>
        /// Chooses which block open keywords may be offered. No group or a global group allows only
        /// VAR_GLOBAL; sub-programs and UDFBs allow VAR, VAR_INPUT, VAR_OUTPUT and VAR_IN_OUT;
        /// structures and unions get their own keyword; other groups get VAR.
        /// </summary>
        CompletionItems GetAllowedOpenTags()
        {
            if (Group == null || Group.IsGlobal)
            {
                return CompletionItems.VarGlobal;
            }
            else if (Group.IsSubProgGroup || Group.IsUDFBGroup)
            {
                return CompletionItems.VarBlock | CompletionItems.VarIn | CompletionItems.VarOut | CompletionItems.VarInOut;
            }
            else if (Group.IsStructure)
            {
                return CompletionItems.Struct;
            }
            else if (Group.IsUnion)
            {
                return CompletionItems.Union;
            }
            else
            {
                return CompletionItems.Var;
            }
        }

        /// <summary>
        /// Structures close with END_STRUCT, unions with END_UNION, and any other group, a null
        /// group included, with END_VAR.
        /// </summary>
        CompletionItems GetAllowedCloseTags()
        {
            if (Group != null && Group.IsStructure)
            {
                return CompletionItems.EndStruct;
            }
            else if (Group != null && Group.IsUnion)
            {
                return CompletionItems.EndUnion;
            }
            else
            {
                return CompletionItems.EndVar;
            }
        }

        /// <summary>
        /// A typed ';' only indents the caret's line and opens no completion.
        /// </summary>
        protected override void OnTextEntered(string e)
        {
            if (__View.__Editor.IsReadOnly)
            {
                return;
            }

            // auto-indent on entering ';'
            if (e[e.Length - 1] == ';')
            {
                __View.__Editor.ApplyIndent(_lastCaretY);
                return;
            }

            try
            {
                // completion window pops up only if it is not already open
                if (_completionWindow == null && e.Length == 1)
                {
                    int caret;
                    int pos;
                    ICSharpCode.AvalonEdit.Document.DocumentLine line;
                    char lastChar = e[0];

                    // Letters, '_' and ']' can start or continue a keyword; whitespace can follow
                    // ':' or ':='.
                    bool isKeyChar = (char.IsLetter(lastChar) || lastChar == '_' || lastChar == ']');
                    bool isSpace = char.IsWhiteSpace(lastChar);

                    if (isKeyChar || isSpace)
                    {
                        // caret is the line's start offset and pos the caret's column offset, so
                        // caret + pos - 1 is the character just typed.
                        __View.__Editor.GetLineAtCaret(out caret, out pos, out line);
                        if (STParser.IsInComment(caret + pos - 1, __View.__Editor.Text) || STParser.IsInQuotes(caret + pos - 1, __View.__Editor.Text))
                        {
                            return;
                        }

                        CompletionItems typeFlags = CompletionItems.None;
                        int countBack = -1;
                        string word = string.Empty;
                        string varType = string.Empty;

                        // After ']' closes array bounds, OF is offered right at the caret.
                        if (lastChar == ']')
                        {
                            countBack = caret + pos;
                            typeFlags |= CompletionItems.Of;
                        }
                        else
                        {
                            int shiftPos = -1;
                            // word is the partly typed identifier, and countBack is where it
                            // begins; the completion list filters on that word from that offset.
                            word = STParser.GetWordAt(caret + pos - 1, __View.__Editor.Text, out countBack,
                                                      new Func<string, int, int, int>(STParser.IsCommentOrSeparatorToken));

                            // need to check this first since a space gives us this match
                            if (!isSpace && !string.IsNullOrEmpty(word))
                            {
                                // The checks run in order and the first match wins. Example:
                                // typing "x : B" finds ":" before "B" and offers types and ARRAY
                                // filtered by "B".
                                if (STParser.IsAfter(countBack, __View.__Editor.Text, "OF", true, out shiftPos))
                                {
                                    typeFlags |= CompletionItems.Types;
                                }
                                else if (STParser.IsAfter(countBack, __View.__Editor.Text, ":", false, out shiftPos))
                                {
                                    typeFlags |= CompletionItems.Types;
                                    typeFlags |= CompletionItems.Array;
                                }
                                else if (STParser.IsAfter(countBack, __View.__Editor.Text, ":=", false, out shiftPos))
                                {
                                    // Values are offered only outside global groups, and only when
                                    // the variable's type can be read back from before ":=".
                                    if (Group != null && !Group.IsGlobal)
                                    {
                                        if (STParser.ParseTypeLookback(shiftPos - 1, __View.__Editor.Text, out varType))
                                        {
                                            typeFlags |= CompletionItems.Values;
                                        }
                                    }
                                }
                                else if (STParser.IsAfter(countBack, __View.__Editor.Text, "END_VAR", true, out shiftPos))
                                {
                                    typeFlags |= GetAllowedOpenTags();
                                }
                                else if (STParser.IsAfter(countBack, __View.__Editor.Text, "END_STRUCT", true, out shiftPos))
                                {
                                    typeFlags |= CompletionItems.Struct;
                                }
                                else if (string.IsNullOrWhiteSpace(__View.__Editor.Text.Substring(0, countBack)))
                                {   // no text before this match => must be the first definition
                                    typeFlags |= GetAllowedOpenTags();
                                }
                                else if (string.IsNullOrWhiteSpace(__View.__Editor.Text.Substring(caret, countBack - caret)))
                                {   // there is a line break before this match => maybe a new type definition?
                                    if (Group != null && Group.IsRetain)
                                    {
                                        typeFlags |= CompletionItems.Retain;
                                    }
                                    typeFlags |= CompletionItems.Constant;
                                    typeFlags |= GetAllowedCloseTags();
                                }
                            }
                            else if (isSpace)
                            {
                                // With a space typed, the look-back starts at the space itself to
                                // find a preceding ":" or ":=".
                                countBack = caret + pos - 1;
                                if (STParser.IsAfter(countBack, __View.__Editor.Text, ":", false, out shiftPos))
                                {
                                    typeFlags |= CompletionItems.Types;
                                    typeFlags |= CompletionItems.Array;
                                }
                                else if (STParser.IsAfter(countBack, __View.__Editor.Text, ":=", false, out shiftPos))
                                {
                                    if (Group != null && !Group.IsGlobal)
                                    {
                                        if (STParser.ParseTypeLookback(shiftPos - 1, __View.__Editor.Text, out varType))
                                        {
                                            typeFlags |= CompletionItems.Values;
                                        }
                                    }
                                }
                            }
                        }

                        if (typeFlags != CompletionItems.None)
                        {
                            OpenCompletionWindow(referenceStr: word, pos: countBack, data: GetCompletionList(typeFlags, varType));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception during completion is logged and swallowed so typing is never
                // interrupted.
                Logger.LogMessage(LogMessageType.Error, ex.Message, ex, LogMessageSystemInfo.EntireApplication);
            }
        }

        /// <summary>
        /// The base handler and then EditValue may consume the key first; completion on Ctrl+Space
        /// runs only when neither did and the editor is writable.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Handled)
            {
                return;
            }
            if (EditValue(e.Key))
            {
                return;
            }

            if (__View.__Editor.IsReadOnly)
            {
                return;
            }
            // type completion list
            if (e.Key == Key.Space && Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
            {
                try
                {
                    // Marking the key handled keeps the space from being typed into the text.
                    e.Handled = true;
                    int caret;
                    int pos;

                    __View.__Editor.GetLineAtCaret(out caret, out pos);
                    if (STParser.IsInComment(caret + pos - 1, __View.__Editor.Text) || STParser.IsInQuotes(caret + pos - 1, __View.__Editor.Text))
                    {
                        return;
                    }

                    int countBack = -1;
                    CompletionItems typeFlags = CompletionItems.None;
                    string varType = string.Empty;

                    int shiftPos = -1;
                    string word = STParser.GetWordAt(caret + pos - 1, __View.__Editor.Text, out countBack,
                                                     new Func<string, int, int, int>(STParser.IsCommentOrSeparatorToken));
                    if (!string.IsNullOrEmpty(word))
                    {
                        if (STParser.IsAfter(countBack, __View.__Editor.Text, "OF", true, out shiftPos))
                        {
                            typeFlags |= CompletionItems.Types;
                        }
                        else if (STParser.IsAfter(countBack, __View.__Editor.Text, ":", false, out shiftPos))
                        {
                            typeFlags |= CompletionItems.Types | CompletionItems.Array;
                        }
                        else if (STParser.IsAfter(countBack, __View.__Editor.Text, ":=", false, out shiftPos))
                        {
                            if (!Group.IsGlobal)
                            {
                                if (STParser.ParseTypeLookback(shiftPos - 1, __View.__Editor.Text, out varType))
                                {
                                    typeFlags |= CompletionItems.Values;
                                }
                            }
                        }
                        // Unlike the checks above, this runs on its own, so a word after ';' also
                        // gets the closing keyword, even combined with an earlier match.
                        if (STParser.IsAfter(countBack, __View.__Editor.Text, ";", false, out shiftPos))
                        {
                            typeFlags |= GetAllowedCloseTags();
                        }
                    }
                    else
                    {
                        // With no word at the caret, the look-back starts at the character before
                        // the caret.
                        countBack = caret + pos - 1;
                        if (STParser.IsAfter(countBack, __View.__Editor.Text, ":", false, out shiftPos))
                        {
                            typeFlags |= CompletionItems.Types;
                            // ARRAY is offered after ":" only outside global groups.
                            if (!Group.IsGlobal)
                            {
                                typeFlags |= CompletionItems.Array;
                            }
                        }
                        else if (STParser.IsAfter(countBack, __View.__Editor.Text, ":=", false, out shiftPos))
                        {
                            if (!Group.IsGlobal)
                            {
                                if (STParser.ParseTypeLookback(shiftPos - 1, __View.__Editor.Text, out varType))
                                {
                                    typeFlags |= CompletionItems.Values;
                                }
                            }
                        }
                    }
                    if (typeFlags != CompletionItems.None)
                    {
                        // rebuildData is set so an explicit request always builds a fresh list.
                        OpenCompletionWindow(referenceStr: word, pos: countBack, data: GetCompletionList(typeFlags, varType), rebuildData: true);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogMessage(LogMessageType.Error, ex.Message, ex, LogMessageSystemInfo.EntireApplication);
                }
            }
        }

        /// <summary>
        /// One definition per container is kept on the project under a key made from the
        /// container's hash code. forceNew skips the cached one and replaces it with a new
        /// definition.
        /// </summary>
        public override void SetSyntaxHighlighting(IECContainer project, bool forceNew)
        {
            if (__View == null || __View.__Editor == null)
            {
                return;
            }

            string key = _keyVariablesEditHighlighting + project.GetHashCode().ToString();
            IHighlightingDefinition def = null;
            if (!forceNew)
            {
                def = project.Project.GetAttachedObject(key) as IHighlightingDefinition;
            }

            if (def == null)
            {
                def = new HighlightingDefinition_VariablesTextEditor(project);
                project.Project.SetAttachedObject(key, def);
            }

            __View.__Editor.SyntaxHighlighting = def;
        }

        /// <summary>
        /// Remembers the caret position; when the caret moves to another line, the line it left is
        /// indented.
        /// </summary>
        protected override void OnCaretPositionChanged()
        {
            base.OnCaretPositionChanged();

            if (__View != null)
            {
                int newCaretY = __View.__Editor.TextArea.Caret.Line;
                int newCaretX = __View.__Editor.TextArea.Caret.Column;

                // Events that do not change line or column are ignored.
                if (newCaretY == _lastCaretY && newCaretX == _lastCaretX)
                {
                    return;
                }

                int oldCaretY = _lastCaretY;
                bool lineChanged = (_lastCaretY != newCaretY);

                // The stored position is updated before the update check, so moves made during a
                // document update still count as the last position.
                _lastCaretX = newCaretX;
                _lastCaretY = newCaretY;

                if (__View.__Editor.Document.IsInUpdate)
                {   // ignore while text is being sent to the editor during parsing
                    return;
                }

                // auto-indent the line the caret has left
                if (!__View.__Editor.IsReadOnly)
                {
                    // Indentation runs only when the line really changed and the undo stack is
                    // accepting changes.
                    if (lineChanged && __View.__Editor.Document.UndoStack.AcceptChanges)
                    {
                        __View.__Editor.ApplyIndent(oldCaretY);
                    }
                }
            }
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// Find and replace results from this editor are marked as variable targets.
        /// </summary>
        public override FindReplaceResult CreateFindReplaceResult(string lineText, int lineNumber, int posLineStart, int posMatch, int matchLength, IFindReplaceTextParams search)
        {
            FindReplaceResult result = base.CreateFindReplaceResult(lineText, lineNumber, posLineStart, posMatch, matchLength, search);
            result.ElementTarget = CodeElement.Target.Variable;
            return result;
        }
    }
}
