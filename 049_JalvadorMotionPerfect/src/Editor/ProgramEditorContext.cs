/*
 * Provides the shared base for a program editor's language context. It holds the editor, the
 * completion lists and the flag for showing live values, and leaves parsing, formatting,
 * navigation and help to derived classes. Its built-in feature writes runtime values from a
 * running process into the program text. EnableShowValuesInText scans the whole text through
 * DoInsertRuntimeValue, whose TokenEnumerator callback turns variables, indexed variables, system
 * variables and IF/ELSEIF/WHILE/UNTIL conditions into process variables kept in offset order, and
 * then inserts them left to right. DisableShowValuesInText, which Dispose also calls, stops the
 * updates and clears the values. Static helpers load skin-specific highlighting definitions and
 * wrap lines that are too long.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.TextEditing;

namespace Jalvador.MotionPerfect.Editor
{
    public abstract class ProgramEditorContext : IProgramEditorContext, IDisposable, IProcessVariableFactory
    {
        /// <summary>
        /// Prefix that GetUriEditorXSHD joins with a highlighting file name to form a relative
        /// resource URI.
        /// </summary>
        private const string EditorPath = "/MotionPerfect;component/Editor/";

        /// <summary>
        /// The editor this context serves; the constructor rejects null, so members here use it
        /// without null checks.
        /// </summary>
        protected global::Jalvador.SharedLibrary.TextEditing.ProgramEditor _editor;
        /// <summary>
        /// True while values are shown in the text; it makes repeated Enable or Disable calls do
        /// nothing, and it is cleared again when enabling fails.
        /// </summary>
        protected bool _isEnabledShowValuesInText;

        /// <summary>
        /// Language-specific work (parsing, symbol lookup, formatting, commenting, navigation,
        /// help) is left to derived classes; the members implemented here use none of these
        /// abstract members.
        /// </summary>
        public abstract void ParseLine(DocumentLine dl);
        public abstract void ParseDocument(bool checkForUnexpectedSymbols);
        public abstract void CheckLineForUnexpectedSymbols(DocumentLine dl);
        public abstract bool WillGenerateCode(string lineText);
        public abstract ILineSplitter LineSplitter { get; }
        public abstract string VariableFromSelection(out int lineNumber, out bool isLocal, out bool isArray,
                                                     out int nameLength);
        public abstract bool CanExtractLabels { get; }
        public abstract CodeLabel SymbolAtLocation(bool selectionOnly, ref CodeLocation location, out string symbol);
        public abstract string InternalID { get; }
        public abstract void FormatProgramText(int startLine, int lineCount);
        public abstract void CommentProgramText(int startLine, int lineCount, bool addComment);
        public abstract IProgramSectionEditHelper CreateProgramSectionEditHelper();
        public abstract void JumpToScopeKeyword();
        public abstract string ShowHelp();
        public abstract void HandleApplyEditsError(Exception ex, IController c);
        public abstract string GetWordAtLocation(bool allowTextInComment, ref TextLocation location);
        public abstract void JumpToPositionRequested(CaretPos targetLine, CodeLocation callerLine);
        public abstract IHibernationManager AlternateEditor { get; }
        public abstract bool IsInComment(int pos);

        public global::Jalvador.SharedLibrary.TextEditing.ProgramEditor Editor
        {
            get { return _editor; }
        }

        /// <summary>
        /// Completion entries; TokenEnumerator searches them case-insensitively for a
        /// ControllerTokenCompletionData, which tells whether a system name is a system variable or
        /// a modifier and which modifiers it accepts.
        /// </summary>
        protected List<ICompletionData> _completionItems = new List<ICompletionData>();
        protected List<ICompletionData> _snippetsCompletionItems = new List<ICompletionData>();

        /// <summary>
        /// Rejects a null editor at once, so every later use of _editor can assume it is set.
        /// </summary>
        public ProgramEditorContext(global::Jalvador.SharedLibrary.TextEditing.ProgramEditor editor)
        {
            if (editor == null) throw new ArgumentNullException("editor");
            _editor = editor;
        }

        /// <summary>
        /// Turns off inline runtime values so that updates stop and inserted values are cleared
        /// before the context goes away.
        /// </summary>
        public virtual void Dispose()
        {           
            DisableShowValuesInText();
        }
                       
        /// <summary>
        /// Example: file "x.xshd" gives the relative URI "/MotionPerfect;component/Editor/x.xshd".
        /// </summary>
        public static Uri GetUriEditorXSHD(string file)
        {
            return new Uri(EditorPath + file, UriKind.RelativeOrAbsolute);
        }

        /// <summary>
        /// Loads an editor's highlighting (resource name from the skin id) for the active skin. On an
        /// IOException it retries once with the default skin; if the default skin also fails, the
        /// exception is rethrown.
        /// </summary>
        internal static IHighlightingDefinition LoadSkinHighlighting(Func<string, string> resourceNameOfSkin)
        {
            String skin = Jalvador.Themes.SkinService.Instance.SkinId;
            // The loop runs at most twice, once for the active skin and once more for the default
            // skin after an IOException; each pass ends in a return or a throw.
            for (; ; )
            {
                String resourceName = resourceNameOfSkin(skin);
                try
                {
                    // The resource name is rebuilt on each pass from the current skin id, so the
                    // retry reads the default skin's file.
                    using (Stream stream = System.Windows.Application.GetResourceStream(GetUriEditorXSHD(resourceName)).Stream)
                    {
                        if (stream == null)
                        {
                            throw new InvalidOperationException(String.Format(Jalvador.SharedLibrary.Properties.Localizable.ErrFileXNotFound, resourceName));
                        }
                        using (XmlTextReader reader = new XmlTextReader(stream))
                        {
                            return HighlightingLoader.Load(reader, null);
                        }
                    }
                }
                catch (IOException)
                {
                    // When the default skin was already in use there is nothing to fall back to,
                    // and the IOException propagates.
                    if (skin != Jalvador.Themes.SkinService.DefaultID)
                    {
                        skin = Jalvador.Themes.SkinService.DefaultID;
                        continue;
                    }
                    throw;
                }
            }
        }

        /// <summary>
        /// Wraps every line of the text that is longer than maxCharsPerLine by inserting "\r\n"
        /// breaks. lineCount starts at 1 and grows by one for each '\n' in the input and for each
        /// inserted break. An empty string loops zero times and comes back unchanged with lineCount
        /// 1. Example: "abcdefg" with a limit of 3 yields "abc\r\ndef\r\ng" and lineCount 3.
        /// </summary>
        public static string SplitLongLines(string line, int maxCharsPerLine, out int lineCount)
        {
            lineCount = 1;
            StringBuilder result = null;
            int next = 0;
            int lastPos = 0;
            int len = line.Length;
            while (lastPos < len)
            {
                // A last line without '\n' is treated as ending at the string's end, which adds
                // nothing to lineCount.
                next = line.IndexOf('\n', lastPos);
                if (next < 0)
                {
                    next = len;
                }
                else
                {
                    lineCount++;
                }

                int crlf = next;
                // Measures the line without its trailing carriage returns, so the '\r' of a CRLF
                // ending does not count toward the limit.
                while (crlf > 1 && line[crlf - 1] == '\r')
                    --crlf;

                int size = crlf - lastPos;
                if (size <= maxCharsPerLine)
                {
                    // No builder exists until the first split, so lines that fit are not copied
                    // before then. Once the builder exists, each fitting line is copied with its
                    // '\n'. The length is clamped for a last line that has no '\n'.
                    if (result != null)
                    {
                        int length = next - lastPos + 1;
                        if (lastPos + length > line.Length)
                        {
                            length = line.Length - lastPos;
                        }
                        result.Append(line, lastPos, length);
                    }
                    lastPos = next + 1;
                    continue;
                }

                // Cuts the long line into pieces of at most maxCharsPerLine characters. A break
                // goes only between pieces, never after the last one, so no empty line is added.
                do
                {
                    int cur = size > maxCharsPerLine ? maxCharsPerLine : size;
                    if (result == null)
                    {
                        // The builder is seeded with all text before this point plus the first
                        // piece; its capacity allows about four extra characters per limit-sized
                        // block on top of the original length.
                        result = new StringBuilder(line, 0, lastPos + cur, line.Length + (line.Length / maxCharsPerLine + 1) * 4);
                    }
                    else
                    {
                        result.Append(line, lastPos, cur);
                    }
                    size -= cur;
                    if (size > 0)
                    {
                        result.Append("\r\n");
                        lineCount++;
                    }
                    lastPos += cur;
                }
                while (size > 0);

                // Copies the split line's own ending (any '\r' and the '\n') and skips past the '\n'.
                result.Append(line, lastPos, Math.Min(next + 1, len) - lastPos);
                lastPos = next + 1;
            }

            // Returns the original string instance when no line had to be split.
            return result != null ? result.ToString() : line;

        }

        /// <summary>
        /// By default non-ASCII input is accepted at any position.
        /// </summary>
        public virtual bool IsNonAsciiAllowedAtCurrentPos()
        {
            return true;
        }

        /// <summary>
        /// No folding is offered unless a derived context supplies a provider.
        /// </summary>
        public virtual FoldingProvider FoldingProvider
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// By default code elements are not filtered by location.
        /// </summary>
        public virtual ICodeElementFilter CreateCodeElementFilter(CodeLocation location)
        {
            return new CodeElementFilter_NoFiltering();
        }

        /// <summary>
        /// Acts only when values are currently shown, so calling it twice, or from Dispose after a
        /// failed enable, is harmless.
        /// </summary>
        public virtual void DisableShowValuesInText()
        {
            if (!_isEnabledShowValuesInText) return;
            _isEnabledShowValuesInText = false;
            _editor.StopRuntimeValueUpdate();
            _editor.ClearRuntimeValues();
        }

        /// <summary>
        /// Inserts the current value of each recognized variable and condition from the editor's
        /// running process into the text, then starts live updating. A second call while enabled
        /// does nothing.
        /// </summary>
        public virtual void EnableShowValuesInText()
        {
            if (_isEnabledShowValuesInText) return;
            _isEnabledShowValuesInText = true;

            // Without a running process nothing is inserted, yet the flag stays set, so a later
            // Disable still stops and clears updates.
            var process = _editor.RunningProcess;
            if (process != null)
            {
                try
                {                    
                    // Edit-change tracking is disabled while the values are inserted.
                    using (_editor.DisableTrackEditChanges(true))
                    {
                        bool canceled = false;
                        // A single index-provider builder is shared by the whole scan and its
                        // recursive calls.
                        var arrayBuilder = new ArrayIndexProviderBuilder(this, process, _editor.Program.Project);
                        // Runs the scan as a cancelable operation. Its oc.Cancel flag is the one
                        // cancel signal, checked by the token enumerator and by the insertion
                        // loop.
                        CancelableOperation.ExecuteInUIContext(oc =>
                                                                   {
                                                                       // Sets the cancel flag as soon as the process
                                                                       // reports that it has died, so the scan stops early.
                                                                       PropertyChangedEventHandler processPropChanged =
                                                                           (s, args) =>
                                                                           {
                                                                               if (args.PropertyName == "IsDead" &&
                                                                                   process.IsDead)
                                                                               {
                                                                                   oc.Cancel = true;
                                                                               }
                                                                           };

                                                                      
                                                                       try
                                                                       {
                                                                           process.PropertyChanged += processPropChanged;
                                                                           CancelableOperation.Progress.LogMessage(
                                                                               string.Format(
                                                                                   StringTable.StrCreatingDebugVariableEntriesFor_0_,
                                                                                   _editor.Program.ItemName));
                                                                           // Checked after subscribing, so a death that
                                                                           // happened before the handler was attached is still
                                                                           // noticed.
                                                                           if (process.IsDead) return;
                                                                           using (_editor.PushSelection(true))
                                                                           {
                                                                               // The text is read once, and every collected offset
                                                                               // refers to this unmodified copy.
                                                                               var text = _editor.Text;
                                                                               List<RuntimeValueInfo> listRuntimeInfo = new List<RuntimeValueInfo>();

                                                                               // Create Offset List
                                                                               DoInsertRuntimeValue(text, 0, text.Length - 1, process, arrayBuilder, listRuntimeInfo, oc);

                                                                               // Each insertion makes the text itemLenght
                                                                               // characters longer, so every later original offset
                                                                               // is shifted by the running total. Example: values
                                                                               // at 10 and 20, with a first insertion of 5
                                                                               // characters, put the second at 25. This only works
                                                                               // because AddSorted keeps the list in ascending
                                                                               // order.
                                                                               int offeset = 0;
                                                                               int itemLenght = 0;
                                                                               foreach (var item in listRuntimeInfo)
                                                                               {
                                                                                   if (oc.Cancel) return;
                                                                                   // Entries without a process variable are skipped and
                                                                                   // shift nothing.
                                                                                   if (item.value != null)
                                                                                   {
                                                                                       _editor.AddRuntimeValue(offeset + item.offset, _editor.Program, item.value, out itemLenght);
                                                                                       offeset += itemLenght;
                                                                                   }
                                                                               }
                                                                           }
                                                                       }
                                                                       finally
                                                                       {
                                                                           // Unsubscribed in finally so the process does not
                                                                           // keep the handler after a failure or an early
                                                                           // return.
                                                                           process.PropertyChanged -= processPropChanged;
                                                                           // Copied out so the code after the operation can
                                                                           // tell a canceled scan from a finished one.
                                                                           canceled = oc.Cancel;
                                                                       }
                                                                   }, 500);
                        // Live updating starts only after a complete scan on a process that is
                        // still alive; if the process died, any partial values are removed.
                        if (!canceled && !process.IsDead)
                        {
                            _editor.StartRuntimeValueUpdate();
                        }
                        if (process.IsDead)
                        {
                            _editor.ClearRuntimeValues();
                        }

                    }
                }
                catch (Exception ex)
                {
                    // Any failure removes the values already inserted and reports the error unless
                    // it is a cancellation. The flag is cleared so enabling can be tried again.
                    _editor.ClearRuntimeValues();
                    if (!ex.IsCancel())
                        MPErrorReport.ReportError(_editor, StringTable.StrCannotEnableShowValuesInText_, ex);

                    _isEnabledShowValuesInText = false;
                }
            }
        }

        /// <summary>
        /// Enumerates the tokens of text from startAt to endAt with a fresh TokenEnumerator that
        /// adds to the shared infos list. The enumerator calls this method again for text inside
        /// parentheses, so arguments and indices get their own values. Each nesting level has its
        /// own IF/THEN stack and its own pending system variable.
        /// </summary>
        private void DoInsertRuntimeValue(string text, int startAt, int endAt, IRunningProcess process, ArrayIndexProviderBuilder arrayBuilder, List<RuntimeValueInfo> infos, ICommunicationsContext oc)
        {
            var enumerator = new TokenEnumerator(text, _editor, this, arrayBuilder, process, infos, oc);
            Parser_BAS.EnumTokens(text, startAt, endAt, enumerator.OnTokenEnumerated);
        }

        /// <summary>
        /// Pairs an offset in the unmodified text, where a value is to be shown, with the process
        /// variable that supplies it. The value may be null and is then skipped.
        /// </summary>
        private class RuntimeValueInfo
        {
            public int offset;
            public IProcessVariable value;

            public RuntimeValueInfo(int offset, IProcessVariable value)
            {
                this.offset = offset;
                this.value = value;
            }
        }

        /// <summary>
        /// Callback target for the token parser. It turns tokens into RuntimeValueInfo entries,
        /// tracks open IF/ELSEIF conditions until their THEN, and holds a system variable back for
        /// one token in case a PROC or AXIS modifier follows.
        /// </summary>
        private class TokenEnumerator
        {
            /// <summary>
            /// An opened condition keyword: StartOffset is the position right after the keyword,
            /// where the condition begins, and TokenClose is the keyword that ends it.
            /// </summary>
            private class ExpressionInfo
            {
                public readonly string TokenOpen;
                public readonly string TokenClose;
                public readonly int StartOffset;
                public ExpressionInfo(string tokenOpen, string tokenClose, int startOffset)
                {
                    this.TokenOpen = tokenOpen;
                    this.TokenClose = tokenClose;
                    StartOffset = startOffset;
                }

                /// <summary>
                /// Case-insensitive test of whether token, from offset, begins with the closing
                /// keyword.
                /// </summary>
                public bool IsMatch(string token, int offset)
                {
                   return string.Compare(token, offset, TokenClose, 0, TokenClose.Length, StringComparison.InvariantCultureIgnoreCase) == 0;
                }


                /// <summary>
                /// An empty closing keyword means the condition runs to the end of the logical
                /// line. IF and ELSEIF conditions end at THEN.
                /// </summary>
                private static readonly Tuple<string, string>[] ExpressionPairs = 
                {
                    new Tuple<string, string>("WHILE", string.Empty),
                    new Tuple<string, string>("UNTIL", string.Empty),
                    new Tuple<string, string>("IF", "THEN"),
                    new Tuple<string, string>("ELSEIF", "THEN"),

                };

                /// <summary>
                /// Returns an ExpressionInfo for the first pair whose opening keyword begins the
                /// token, case-insensitively, or null. Example: token "IF" at pos 40 gives
                /// StartOffset 42 and TokenClose "THEN".
                /// </summary>
                public static ExpressionInfo IsExpression(string token, int offset, int tokenPos)
                {
                    foreach (var item in ExpressionPairs)
                    {
                        if (string.Compare(token, offset, item.Item1, 0, item.Item1.Length, StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            return new ExpressionInfo(item.Item1, item.Item2, tokenPos + item.Item1.Length);
                        }
                    }
                    return null;
                }
            }

            /// <summary>
            /// A system variable that accepts a PROC or AXIS modifier, kept while the enumerator
            /// waits to see whether the next token supplies one.
            /// </summary>
            private class SysVarRuntimeValueInfo
            {
                internal readonly string Expression;
                internal readonly int Pos;
                internal readonly string SystemVariableName;
                internal readonly IEnumerable<string> VariablesInExpression;

                internal SysVarRuntimeValueInfo(string expression, int pos, string systemVariableName, IEnumerable<string> variablesInExpression)
                {
                    Expression = expression;
                    Pos = pos;
                    SystemVariableName = systemVariableName;
                    VariablesInExpression = variablesInExpression;
                }
            }

            private string _text;
            /// <summary>
            /// Open IF or ELSEIF conditions waiting for their THEN; the innermost is on top.
            /// </summary>
            private Stack<ExpressionInfo> _expressionStack = new Stack<ExpressionInfo>();
            private List<RuntimeValueInfo> _infos;
            private ICommunicationsContext _oc;
            private global::Jalvador.SharedLibrary.TextEditing.ProgramEditor _editor;
            private ProgramEditorContext _editorContext;
            private IRunningProcess _process;
            private ArrayIndexProviderBuilder _arrayBuilder;
            /// <summary>
            /// The pending system variable, at most one at a time. It is added without a modifier
            /// when any other token follows or parsing ends.
            /// </summary>
            private SysVarRuntimeValueInfo _lastSystemVariableWithProcessModifier;

            public TokenEnumerator(string text, global::Jalvador.SharedLibrary.TextEditing.ProgramEditor editor, ProgramEditorContext editorContext, ArrayIndexProviderBuilder arrayBuilder, IRunningProcess process, List<RuntimeValueInfo> infos, ICommunicationsContext oc)
            {
                _text = text;
                _editor = editor;
                _editorContext = editorContext;
                _process = process;
                _infos = infos;
                _arrayBuilder = arrayBuilder;
                _oc = oc;
            }

            /// <summary>
            /// Keeps _infos in ascending offset order. Appending is the fast path; otherwise it
            /// scans back past entries with a larger offset, so equal offsets keep their arrival
            /// order. Example: [5, 12, 20] plus 12 becomes [5, 12, 12, 20].
            /// </summary>
            private void AddSorted(RuntimeValueInfo info)
            {
                if (_infos.Any())
                {
                    if (info.offset >= _infos.Last().offset)
                    {
                        _infos.Add(info);
                    }
                    else
                    {
                        int index = _infos.Count - 1;
                        while (index >= 0 && _infos[index].offset > info.offset)
                            index--;
                        _infos.Insert(index + 1, info);
                    }
                }
                else
                {
                    _infos.Add(info);
                }
            }

            /// <summary>
            /// Adds the value of a condition that starts at start and ends before end, shown at
            /// start, right after the opening keyword.
            /// </summary>
            private void ProcessExpression(int start, int end)
            {
                var docLine = _editor.Document.GetLineByOffset(start);
                var line = docLine.LineNumber;
                // A negative end means there is no closing keyword. The end is then found on the
                // logical line, following continuation lines, stopping at a single-quote comment
                // and skipping string literals so quotes inside them do not end the scan.
                if (end < start)
                {
                    end = start + 1;
                    int lineEnd = docLine.EndOffset;
                    while (docLine != null && Parser_BAS.IsLineSplitted(_editor.Document.GetText(docLine)))
                    {
                        docLine = docLine.NextLine;
                        if (docLine != null)
                            lineEnd = docLine.EndOffset;
                    }

                    while (end < lineEnd)
                    {
                        if (_text[end] == '\'')
                            break;
                        if (_text[end] == '\"')
                            end = Parser_BAS.SkipQuotedString(_text, end, _text.Length - 1);
                        else
                            end++;
                    }
                }
                try
                {
                    // A condition that cannot be built, or that throws, simply gets no value.
                    IProcessVariable ptr = BooleanExpressionRuntimeValueProviderBuilder.BuildSimpleExpression(_text, line, start, end - start, _arrayBuilder);
                    if (ptr != null)
                        AddSorted(new RuntimeValueInfo(start, ptr));
                }
                catch (Exception)
                {
                }

            }

            /// <summary>
            /// Called for each token of the scanned range. It returns false on cancellation and at
            /// the end-of-parse call, which has a negative pos, and true otherwise. Ordinary tokens
            /// and the VR, IN and TABLE system names are handled as variables; other system tokens
            /// are handled as conditions, system variables or modifiers.
            /// </summary>
            public bool OnTokenEnumerated(string variable, bool isSystem, int pos, int scopeStart, int scopeEnd, int tokenEnd)
            {
                if (_oc.Cancel) return false;
                // End of parsing: a system variable still pending is added without a modifier.
                if (pos < 0)
                {
                    // We reched the end of parsing
                    if (_lastSystemVariableWithProcessModifier != null)
                    {
                        AddSysVar(_process, _lastSystemVariableWithProcessModifier.Expression, _lastSystemVariableWithProcessModifier.Pos, _lastSystemVariableWithProcessModifier.SystemVariableName, _lastSystemVariableWithProcessModifier.VariablesInExpression);
                        _lastSystemVariableWithProcessModifier = null;
                    }
                    return false;
                }
                // Cleared only when this token becomes the pending system variable, so the finally
                // block does not flush it at once. In every other case a variable pending from the
                // previous token is flushed, which means a modifier must be the very next token.
                bool wasSystemVariableAdded = true;
                try
                {
                    if (!isSystem ||
                        (variable == "VR" || variable == "IN" || variable == "TABLE"))
                    {
                        // Variable Case
                        if (scopeStart == -1)
                        {
                            if (_editor.Program.CodeLabels.FirstOrDefault(lb => string.Compare(lb.Name, variable, true) == 0) == null)
                            {
                                int lineIndex = _editor.Document.GetLineByOffset(pos).LineNumber;
                                IProcessVariable ptrVar = null;   
                                if (OperatorRuntimeValueProviderBuilder.HasExpresion(variable))
                                {
                                    ptrVar = OperatorRuntimeValueProviderBuilder.BuildOperatoExpresion(variable, varName =>
                                    {
                                       return _editorContext.CreateVariableFor(lineIndex, varName, null, _process);
                                    });
                                }
                                else
                                {
                                    ptrVar = _editorContext.CreateVariableFor(lineIndex, variable, null, _process);
                                }
                                
                                AddSorted(new RuntimeValueInfo(pos + variable.Length, ptrVar));
                            }
                        }
                        else
                        {
                            // A call to a project library item gets values only for its arguments,
                            // not for the call itself.
                            if (variable != "VR" && variable != "IN" && variable != "TABLE" &&
                                Jalvador.SharedLibrary.LibraryManager.GetItems(_editor.Program.Project).FirstOrDefault(f => string.Compare(f.Name, variable, true) == 0) != null)
                            {
                                _editorContext.DoInsertRuntimeValue(_text, scopeStart + 1, scopeEnd - 1, _process, _arrayBuilder, _infos, _oc);
                                return true;
                            }
                            // Maybe this is an array index
                            _editorContext.DoInsertRuntimeValue(_text, scopeStart + 1, scopeEnd - 1, _process, _arrayBuilder, _infos, _oc);
                           

                            // Splits the text between the parentheses at commas; the recursive
                            // scan just above has already added values for the index expressions
                            // themselves.
                            var commaList = new List<Span>();
                            Parser_BAS.ExtractParameters(_text, ',', scopeStart + 1, scopeEnd - 1, commaList);
                           

                            if ((variable == "TABLE" && commaList.Count == 1) //TABLE(by file index)
                                || (variable != "TABLE" && commaList.Count > 0)) // var component (by indexes)
                            {
                                IEnumerable<ArrayIndexProvider> arrayIndices = null;
                                try
                                {
                                    arrayIndices = _arrayBuilder.CreateArrayIndexProviders(commaList, _text,
                                                                                           _editor.Document
                                                                                                  .GetLineByOffset(
                                                                                                      scopeStart + 1)
                                                                                                  .LineNumber);
                                }
                                catch (Exception)
                                {
                                    // Indices that cannot become providers leave this token
                                    // without a value, but enumeration goes on.
                                    return true;
                                }

                                // The indexed variable is resolved with the index providers, so
                                // its shown value follows the current index values.
                                var lineIndex = _editor.Document.GetLineByOffset(pos).LineNumber;
                                var runtimeVariableInfo = _editorContext.CreateVariableFor(lineIndex, variable, arrayIndices, _process);
                                // When the token runs past the closing parenthesis, the trailing
                                // text may apply an operator to the element. The value shown is
                                // then that of the whole expression, with the element as its
                                // operand.
                                if (scopeEnd != tokenEnd)
                                {
                                    var rest = _editor.Document.Text.Substring(scopeEnd + 1, tokenEnd - scopeEnd);
                                    if (OperatorRuntimeValueProviderBuilder.HasExpresion(rest))
                                    {
                                        runtimeVariableInfo = OperatorRuntimeValueProviderBuilder.BuildOperatoExpresion(rest, _ => runtimeVariableInfo);
                                    }

                                }
                                if (runtimeVariableInfo != null)
                                    AddSorted(new RuntimeValueInfo(tokenEnd + 1, runtimeVariableInfo));
                            }
                            else
                            {
                                return true; // continue with another token
                            }
                        }
                    }
                    else
                    {
                        #region System VAriable 

                        ExpressionInfo exp = null;
                        // A THEN that closes the innermost open IF or ELSEIF evaluates the text
                        // between them; the keywords themselves get no value.
                        if (_expressionStack.Any() && _expressionStack.Peek().IsMatch(variable, 0))
                        {
                            exp = _expressionStack.Pop();
                            ProcessExpression(exp.StartOffset, pos);
                            return true;
                        }
                        else
                        {
                            exp = ExpressionInfo.IsExpression(variable, 0, pos);
                            if (exp != null)
                            {
                                // WHILE and UNTIL have no closing keyword and are evaluated at
                                // once, up to the end of the line.
                                if (!string.IsNullOrEmpty(exp.TokenClose))
                                {
                                    _expressionStack.Push(exp);
                                }
                                else
                                {
                                    ProcessExpression(exp.StartOffset, -1);
                                }
                                return true;
                            }
                        }
                        // For a token that is an expression, its first variable name is looked up;
                        // a plain token is looked up as it is.
                        var varNames = OperatorRuntimeValueProviderBuilder.GetVariablesFromExpression(variable);
                        var systemVariableName = varNames.FirstOrDefault() ?? variable;
                        var controllerWord = _editorContext._completionItems.FirstOrDefault(t => 
                                                                                              string.Compare(t.Text, systemVariableName, true) == 0) as ControllerTokenCompletionData;

                        if (controllerWord != null)
                        {
                            if (controllerWord.Token._type == TOKENTABLE.TokenType_t.SystemVariable)
                            {
                                var sysVar = controllerWord.Token as TOKENTABLE.TokenSystemVariable_t;
                                if (sysVar != null)
                                {
                                    // Modifier bits for PROC and AXIS from the controller's token
                                    // table, ORed together.
                                    uint mask = _editor.Program.Controller.TokenTable.GetModifierMask("PROC") | _editor.Program.Controller.TokenTable.GetModifierMask("AXIS");
                                    // A scalar system variable accepting one of these modifiers
                                    // becomes pending, after any earlier pending one is added,
                                    // because the next token may supply the modifier.
                                    if (sysVar._arrayDimensions == null &&
                                        (sysVar._modifierSet & mask) > 0)
                                    {
                                        if (_lastSystemVariableWithProcessModifier != null)
                                        {
                                            AddSysVar(_process, _lastSystemVariableWithProcessModifier.Expression, _lastSystemVariableWithProcessModifier.Pos, _lastSystemVariableWithProcessModifier.SystemVariableName, _lastSystemVariableWithProcessModifier.VariablesInExpression);
                                        }
                                        //Check the next token if it is 'modifier'
                                        _lastSystemVariableWithProcessModifier = new SysVarRuntimeValueInfo(variable, pos, systemVariableName, varNames);
                                        wasSystemVariableAdded = false;
                                    }
                                    // Added right away when it takes no PROC or AXIS modifier, or
                                    // when the token is an expression with variables. An array
                                    // system variable in a plain token gets no value here.
                                    if ((sysVar._arrayDimensions == null && (sysVar._modifierSet == 0 ||
                                                                             (sysVar._modifierSet & mask) == 0))
                                        || varNames.Any())
                                    {
                                        AddSysVar(_process, variable, pos, systemVariableName, varNames);
                                    }

                                }

                            }
                            else if (controllerWord.Token._type == TOKENTABLE.TokenType_t.TokenModifier)
                            {
                                // A PROC or AXIS modifier right after a pending system variable
                                // binds to it; the first index in its parentheses becomes the
                                // modifier value read at runtime.
                                uint mask = _editor.Program.Controller.TokenTable.GetModifierMask("PROC") |
                                            _editor.Program.Controller.TokenTable.GetModifierMask("AXIS");

                                var modifier = controllerWord.Token as TOKENTABLE.TokenModifier_t;
                                if (modifier != null && (modifier._modifierSet & mask) > 0 && _lastSystemVariableWithProcessModifier != null)
                                {
                                    // Check if modifier is donbe on variable
                                    var buffer = _editor.Document.GetText(scopeStart, scopeEnd - scopeStart + 1);
                                    // The buffer includes both parentheses, so parameters are read
                                    // from index 1 to length minus 2.
                                    var indices = new List<Span>();
                                    Parser_BAS.ExtractParameters(buffer, ',', 1, buffer.Length - 2, indices);
                                    if (indices.Count > 0)
                                    {
                                        // These index providers come from a new builder tied to
                                        // the editor's running process, not from the shared one.
                                        var processBuilder = new ArrayIndexProviderBuilder(_editorContext,
                                            _editor.RunningProcess,
                                            _editor.Program.Project);
                                        var docStart = _editor.Document.GetLineByOffset(scopeStart);
                                        var arrayIndices =
                                            processBuilder.CreateArrayIndexProviders(indices, buffer,
                                                                                   docStart.LineNumber);
                                        if (arrayIndices.Any())
                                        {

                                            // Values for the modifier's own index expressions are
                                            // added before the system variable that the modifier
                                            // applies to.
                                            _editorContext.DoInsertRuntimeValue(_text, scopeStart + 1, scopeEnd - 1, _process, _arrayBuilder, _infos, _oc);
                                            var indexProvider = arrayIndices.First();
                                            AddSysVar(_process, _lastSystemVariableWithProcessModifier.Expression,
                                                   _lastSystemVariableWithProcessModifier.Pos,
                                                   _lastSystemVariableWithProcessModifier.SystemVariableName,
                                                  _lastSystemVariableWithProcessModifier.VariablesInExpression,
                                                   icc =>
                                                   {
                                                       // Each read refreshes the first index value, read as
                                                       // a double, and truncates it to int.
                                                       indexProvider.UpdateRuntimeValue(icc, true);
                                                       return (int)(indexProvider.ProvideValue().Value as double?).Value;
                                                   });
                                            _lastSystemVariableWithProcessModifier = null;
                                        }
                                    }
                                }
                            }
                        }
                        #endregion
                    }

                    return true;
                }
                finally
                {
                    // Runs on every exit from the try, including early returns, so a variable
                    // pending from an earlier token never waits past one more token.
                    if (wasSystemVariableAdded && _lastSystemVariableWithProcessModifier != null)
                    {
                        AddSysVar(_process, _lastSystemVariableWithProcessModifier.Expression, _lastSystemVariableWithProcessModifier.Pos, _lastSystemVariableWithProcessModifier.SystemVariableName, _lastSystemVariableWithProcessModifier.VariablesInExpression);
                        _lastSystemVariableWithProcessModifier = null;
                    }
                }
            }


            /// <summary>
            /// Builds the system variable through the modifier-aware CreateVariableFor overload. It
            /// wraps the variable in the token's operator expression when the token names
            /// variables, and records it right after the token text. Example: a six-character
            /// expression at pos 100 is shown at 106.
            /// </summary>
            private void AddSysVar(IRunningProcess process, string expression, int pos, string systemVariableName, IEnumerable<string> variablesInExpression,
                                   Func<ICommunicationsContext, int> activeModifier = null)
            {
                int lineIndex = _editor.Document.GetLineByOffset(pos).LineNumber;
                var runtimeVariableInfo = _editorContext.CreateVariableFor(lineIndex, systemVariableName, process, activeModifier);
               
                if (variablesInExpression.Any())
                {
                     runtimeVariableInfo = OperatorRuntimeValueProviderBuilder.BuildOperatoExpresion(expression, 
                         _ => runtimeVariableInfo);
                }
                AddSorted(new RuntimeValueInfo(pos + expression.Length, runtimeVariableInfo));
            }


        }
        /// <summary>
        /// Resolves a program variable, indexed when arrayIndices is given, with no validity check
        /// and no step-mode-only updating. The base version ignores lineIndex.
        /// </summary>
        public virtual IProcessVariable CreateVariableFor(int lineIndex, string variable, IEnumerable<ArrayIndexProvider> arrayIndices, IRunningProcess process)
        {
            return GetProcessVariable(process, variable, arrayIndices, false, false);
        }

        /// <summary>
        /// Resolves a system variable scoped to this program, with no indices. activeModifier, when
        /// given, supplies the modifier value on each read.
        /// </summary>
        public virtual IProcessVariable CreateVariableFor(int lineIndex, string variable, IRunningProcess process, Func<ICommunicationsContext, int> activeModifier)
        {
            return process.GetVariable(_editor.Program.ItemName, string.Empty, variable, null, false, false, activeModifier);
        }
        /// <summary>
        /// Central lookup, scoped by the program's item name, that derived contexts can override to
        /// change how variables are resolved.
        /// </summary>
        protected virtual IProcessVariable GetProcessVariable(IRunningProcess process, string variable, IEnumerable<ArrayIndexProvider> arrayIndices, bool checkIfValid, bool updateOnlyInStepMode, Func<ICommunicationsContext, int> activeModifier = null)
        {
            return process.GetVariable(_editor.Program.ItemName, string.Empty, variable, arrayIndices, checkIfValid, updateOnlyInStepMode, activeModifier);
        }

        /// <summary>
        /// Drag-over is not handled by default.
        /// </summary>
        public virtual void OnTextViewPreviewDragOver(object sender, DragEventArgs e)
        {

        }

        /// <summary>
        /// Dropping onto the text is not handled by default.
        /// </summary>
        public virtual void OnTextViewPreviewDrop(object sender, DragEventArgs e)
        {

        }

        /// <summary>
        /// No snippets are offered unless a derived context supplies them.
        /// </summary>
        public virtual Snippets Snippets
        {
            get
            {
                return null;
            }
        }                
    }
}
