/*
 * A text editor for the project's global type declarations, with its editor context and syntax
 * highlighting. JalvadorEditTypes loads its DataContext text into the AvalonEdit editor. On save
 * it writes the text back, reloads it, and turns ParserExceptions into error or warning markers.
 * TypesTextEditorContext reaches the project through the view's attached manipulator, rebuilds
 * highlighting when global data changes or resets, and background-parses the text with
 * STParser.ParseTypes. HighlightingDefinition_TypesTextEditor adds rules for TRUE/FALSE and the
 * project's type names to a cached embedded xshd definition. Until a manipulator is attached, the
 * view reports read-only and has no project context.
 */
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using System.Xml;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.PlugIns.IEC61131_3.Services;
using Jalvador.PlugIns.IEC61131_3.Views.Commands;
using Jalvador.SharedLibrary;
using static Jalvador.SharedLibrary.GlobalDataManager;
using Jalvador.SharedLibrary.Properties;
using Jalvador.Themes;
using Jalvador.SharedLibrary.TextEditing;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    #region JalvadorEditTypes class

    /// <summary>
    /// A view for type declarations. Its Target is always Type, and it is the default editor only
    /// for IECObjectType objects.
    /// </summary>
    internal class JalvadorEditTypes : JalvadorViewST
    {
        #region Fields

        /// <summary>
        /// Set by AttachManipulator and null until then. It is the only route to the project, used
        /// by GlobalDataContext and IsReadOnly, and it is told after each successful
        /// SaveContentsCore.
        /// </summary>
        private Models.JalvadorEditManipulator _manipulator;

        #endregion // Fields

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public JalvadorEditTypes()
            : base(null, new TypesTextEditorContext())
        {
            DataContextChanged += OnDataContextChanged;
        }

        #endregion // Constructors

        #region Methods

        /// <summary>
        /// DataContext has changed
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

        }

        #endregion // Methods

        #region JalvadorView overrides

        /// <summary>
        /// Global project data
        /// </summary>
        public IProjectItem GlobalDataContext
        {
            // Returns null if the manipulator or any link in the chain is missing.
            // TypesTextEditorContext uses this value as its project context.
            get => _manipulator?.MainWindow?.Project?.GlobalData?.GlobalDataItem;
        }

        /// <summary>
        /// Attach a manipulator
        /// </summary>
        public void AttachManipulator(Models.JalvadorEditManipulator manipulator)
        {
            _manipulator = manipulator;
        }

        public override Models.CodeElement.Target Target
        {
            get => Models.CodeElement.Target.Type;
        }

        public override bool IsReadOnly
        {
            get
            {
                // If there is no manipulator or project, the view is read-only. If a project
                // exists but has no GlobalData, the view is editable (false). Otherwise it follows
                // GlobalData.IsReadOnly.
                IProject project = _manipulator?.MainWindow?.Project;
                if (project != null)
                    return project.GlobalData?.IsReadOnly ?? false;
                return true;
            }
        }

        public override bool IsDefaultEditorFor(IECObject prog)
        {
            return prog is IECObjectType;
        }

        protected override void InitCommands()
        {
            base.InitCommands();
            // The commands are added after the base ones in this order. The two null entries sit
            // between Save, the clipboard/undo group and Select All.
            _editCommands.Add(new ControlCommand_Edit_Save(this));
            _editCommands.Add(null);
            _editCommands.Add(new ControlCommand_Edit_Cut(this));
            _editCommands.Add(new ControlCommand_Edit_Copy(this));
            _editCommands.Add(new ControlCommand_Edit_Paste(this));
            _editCommands.Add(new ControlCommand_Edit_Undo(this));
            _editCommands.Add(new ControlCommand_Edit_Redo(this));
            _editCommands.Add(null);
            _editCommands.Add(new ControlCommand_Edit_SelectAll(this));
        }

        protected override void InsertRuntimeValueDisplays()
        {

        }

        protected override void LoadContentsCore(bool resetUndoStack, bool force, bool redraw, bool isHidden = false)
        {
            // Loads when nothing is loaded yet or when forced. Both operands are plain bools, so
            // the non-short-circuit | gives the same result as ||.
            if (!_isContentLoaded | force)
            {
                _isLoadingContents = true;

                // Edit tracking is switched off while Text is replaced and then restored to its
                // prior value. EnableIndent is set back to true whatever it was before.
                __Editor.EnableIndent = false;
                bool updateEdit = __Editor.TrackEditChanges;
                // necessary to stop kicking off changed checks
                __Editor.TrackEditChanges = false;
                Text = DataContext?.ToString() ?? string.Empty;
                __Editor.TrackEditChanges = updateEdit;
                __Editor.EnableIndent = true;
                // The editor now matches DataContext, so the view starts out unmodified.
                IsModified = false;

                // The reload after a save passes false here, so undo history survives a save.
                if (resetUndoStack)
                    __Editor.Document.UndoStack.ClearAll();

                _isLoadingContents = false;
                // The read-only state is reapplied on every load, so a change in global data's
                // read-only flag takes effect on the next load.
                __Editor.IsReadOnly = IsReadOnly;

                _isContentLoaded = true;

                // A hidden load skips the highlighting refresh and the background parse. These run
                // on a later load that is not hidden.
                if (!isHidden)
                {
                    (__Editor.Context as TypesTextEditorContext).LoadContents();
                    __Editor.Context.BkgroundParse(redraw);
                }
            }
        }

        /// <summary>
        /// SaveContents has already raised Saving, so a cancel never gets here; the text is written
        /// to DataContext and the manipulator is told.
        /// </summary>
        protected override void SaveContentsCore(string text, List<ParserException> warnings)
        {
            DataContext = text;

            if (_manipulator != null)
                _manipulator.OnContentsSaved();
        }

        public override void SaveContents(CancelEventArgs args)
        {
            // Nothing happens, not even the Saving event, unless the text is modified and the view
            // is editable. If a Saving handler cancels, the text stays modified.
            if (IsModified && !IsReadOnly)
            {
                RaiseSaving(args);
                if (args != null && args.Cancel)
                    return;

                // Old markers are cleared first. The returned flag records whether any were
                // removed, so the view is redrawn even if the new save adds none.
                bool showErrorMarker = __Editor.ClearSyntaxErrorsAndWarnings();

                var warnings = new List<ParserException>();
                bool oldUpdateTextEvents = EnableUpdateText;
                // Update-text events are suppressed during the save and reload, and the finally
                // block restores them even when parsing throws.
                EnableUpdateText = false;
                bool successful = false;
                try
                {
                    using (__Editor.KeepState())
                    {
                        // SaveContentsCore can modify the text, e.g. body of POUs with no body, so we
                        // need to reload the text from the editor
                        SaveContentsCore(Text, warnings);
                        // This is a forced reload that keeps the undo stack and does not redraw,
                        // so the editor shows whatever DataContext holds after the save.
                        LoadContentsCore(false, true, false);
                    }
                    successful = true;
                }
                catch (ParserException pe)
                {
                    bool caretPositioned = false;
                    // Only a segment with a non-negative position and a positive length gets a
                    // marker. GetLocation yields 1-based line and column values, and the column is
                    // passed on one lower.
                    if(pe.Segment.SegmentPos >= 0 && pe.Segment.SegmentLength > 0)
                    {
                        // add syntax error
                        var loc = __Editor.Document.GetLocation(pe.Segment.SegmentPos);
                        __Editor.AddSyntaxError(
                            pe.Segment.Text.Substring(pe.Segment.SegmentPos, pe.Segment.SegmentLength),
                            loc.Line,
                            loc.Column - 1,
                            pe.Segment.SegmentLength,
                            pe.Message,
                            Model?.Container
                            );

                        if (!caretPositioned)
                        {
                            // set the caret pos to the syntax error
                            __Editor.ScrollTo(loc.Line, loc.Column);
                            __Editor.CaretOffset = pe.Segment.SegmentPos;
                        }
                        caretPositioned = true;
                        showErrorMarker = true;
                    }
                    // With null args the failure leaves only the marker. With args the save is
                    // cancelled, the container is activated and the error is shown to the user.
                    if (args != null)
                    {
                        Container?.Activate();
                        args.Cancel = true;
                        MPErrorReport.ReportError(Window.GetWindow(this), IEC61131_3.Properties.Localizable.StrError, pe);
                    }
                }
                catch (Exception ex)
                {
                    if (args != null)
                    {
                        Container?.Activate();
                        args.Cancel = true;
                        DispatchUpdateText();
                        MPErrorReport.ReportError(Window.GetWindow(this), IEC61131_3.Properties.Localizable.StrError, ex);
                    }
                }
                finally
                {
                    EnableUpdateText = oldUpdateTextEvents;
                }

                // Each collected warning gets a warning marker at its segment, using the same
                // position mapping as syntax errors.
                foreach (ParserException ex in warnings)
                {
                    var loc = __Editor.Document.GetLocation(ex.Segment.SegmentPos);
                    __Editor.AddWarning(
                        ex.Segment.Text.Substring(ex.Segment.SegmentPos, ex.Segment.SegmentLength),
                        loc.Line,
                        loc.Column - 1,
                        ex.Segment.SegmentLength,
                        ex.Message,
                        Model.Container
                        );
                    showErrorMarker = true;
                }
                if (showErrorMarker)
                    __Editor.TextArea.TextView.Redraw();

                // The text stays modified after any exception, so a later save retries it. For
                // example, a parse error leaves successful false and IsModified true.
                IsModified = !successful;
            }
        }

        public override void InsertSymbol(string symbol)
        {
        }

        /// <summary>
        /// Insert text that you know must be syntactically correct into the editor
        /// </summary>
        private void DirectTextInsert(string openTag, string closeTag, string symbol)
        {
            // A null or empty symbol is replaced by a fresh name from IECNameGenerator, based on
            // "NewVar".
            string varsText = string.IsNullOrEmpty(symbol) 
                            ? ServiceManager.GetService<IECNameGenerator>().GenerateNewVariableName("NewVar")
                            : symbol;
            string prolog = Text;
            // For example, symbol "Flag" gives the declaration "Flag : BOOL ;\r\n". The section
            // text is then openTag, a CRLF, that line and closeTag.
            string varDecl = string.Format("{0} : BOOL ;\r\n", varsText);
            string sectionText = string.Format("{0}\r\n", openTag) + varDecl + closeTag;

            __Editor.Context.ResetLastCaretPosition();

            // no text so enter out complete swag 
            if (string.IsNullOrWhiteSpace(prolog))
            {
                __Editor.Document.Text = sectionText;
            }
             // see if we already have target sections in the text
            else
            {
                // find any instance of target declaration
                int pos = 0;
                int posKeyword = -1;
                int declLen = 0;
                bool isComment = false;
                string lexeme = string.Empty;

                // Walks the text word by word with STParser.EatWord. It stops at an empty lexeme
                // or at the first word equal to openTag, ignoring case, and otherwise moves pos
                // past the word. If the scan runs off the end, posKeyword holds the -1 set on the
                // last pass.
                while (pos < prolog.Length)
                {
                    lexeme = STParser.EatWord(prolog, pos, prolog.Length - pos, out posKeyword, out declLen, out isComment, STParser.IsNonVarToken);
                    if (string.IsNullOrEmpty(lexeme) || string.Compare(lexeme, openTag, true) == 0)
                        break;

                    pos = posKeyword + declLen;
                    posKeyword = -1;
                    declLen = 0;
                }

                if (posKeyword < 0)
                {
                    // not found - inject what we want at the end 
                    __Editor.Document.Text = prolog + "\r\n" + sectionText;
                }
                else
                {
                    // The close tag is searched case-insensitively after the found open tag. The
                    // declaration is inserted just before it, becoming the last line of the first
                    // matching section.
                    var secEnd = prolog.IndexOf(closeTag, posKeyword + openTag.Length, StringComparison.InvariantCultureIgnoreCase);
                    if (secEnd < 0)
                        // a section without its close tag is kept - inject what we want at the end
                        __Editor.Document.Text = prolog + "\r\n" + sectionText;
                    else
                        __Editor.Document.Text = prolog.Insert(secEnd, varDecl);
                }
            }
        }

        public void QuickFind(IFindReplaceTextParams p)
        {
            // The current selection is always cleared. With parameters, the first match found is
            // selected; with null, nothing else happens.
            SelectNone();
            if(p != null) 
            {
                SharedLibrary.Interfaces.IFindReplaceResult res = null;
                FindNext(p, true, out res, true);
                if (res != null)
                    res.Select();
            }
        }
        #endregion // JalvadorView overrides
    }

    #endregion // JalvadorEditTypes class

    #region TypesTextEditorContext class

    /// <summary>
    /// The editor context for the types view. It ties highlighting and parsing to the project's
    /// global data and tags find results as Type targets.
    /// </summary>
    internal class TypesTextEditorContext : STEditorContext
    {
        /// <summary>
        /// Only valid once attached to a JalvadorEditTypes view; any other view type throws a null
        /// reference.
        /// </summary>
        public override IProjectItem ProvideProjectItemContext () => (__View as JalvadorEditTypes).GlobalDataContext;

        public override void Initialize(JalvadorViewST view)
        {
            base.Initialize(view);
            // The ST indentation strategy is installed before LoadContents, which sets
            // highlighting and subscribes to global data events.
            view.__Editor.TextArea.IndentationStrategy = new IndentationStrategy_ST(view.__Editor);
            LoadContents();
        }

        public void LoadContents()
        {
            // Passing no container and no forceNew reuses the project's cached definition,
            // building one only when none exists yet.
            SetSyntaxHighlighting(null);

            IProjectItem projContext = ProvideProjectItemContext();

            if (projContext != null && projContext.Project != null && projContext.Project.GlobalData != null)
            {
                // Unsubscribing before subscribing keeps a single handler pair, even though
                // LoadContents runs at Initialize and again on every visible content load.
                projContext.Project.GlobalData.GlobalDataChanged -= OnGlobalDataChanged;
                projContext.Project.GlobalData.GlobalDataReset -= OnGlobalDataReset;
                projContext.Project.GlobalData.GlobalDataChanged += OnGlobalDataChanged;
                projContext.Project.GlobalData.GlobalDataReset += OnGlobalDataReset;
            }
        }

        /// <summary>
        /// A reset forces a rebuilt definition, so type names in the new global data are
        /// highlighted.
        /// </summary>
        private void OnGlobalDataReset(object sender, EventArgs e)
        {
            SetSyntaxHighlighting(null, true);
        }

        /// <summary>
        /// A global data change forces a rebuild in the same way as a reset.
        /// </summary>
        private void OnGlobalDataChanged(object sender, DataSavedEventArgs e)
        {
            SetSyntaxHighlighting(null, true);
        }

        public override void BkgroundParse(bool allowRedraw, bool defineVars = false)
        {
            // No parse runs when the editor is missing, read-only or not visible.
            if (__View == null || __View.__Editor == null || __View.__Editor.IsReadOnly || !__View.IsVisible)
                return;

            // set the focus back in the editor if it had it
            // mostly fixes problem of time taken in parsing causing situation
            // where focus gets stolen from text editor window by background parsing
            bool keepFocus = __View.__Editor.IsKeyboardFocusWithin | __View.__Editor.IsFocused;

            // Clear warnings, keep syntax errors until we parsed the file
            bool showErrorMarker = __View.__Editor.ClearSyntaxErrorsAndWarnings();
            // Non-ASCII warnings are cleared and rechecked only when the line count differs from
            // the last parse. _lastLineCount is updated right after that check.
            if (__View.__Editor.LineCount != _lastLineCount)
                showErrorMarker |= __View.__Editor.ClearNotAsciiSymbolsWarnings();

            var warnings = new List<ParserException>();
            var exceptions = new List<ParserException>();
            try
            {
                if (__View.__Editor.LineCount != _lastLineCount)
                    showErrorMarker |= __View.CheckLineForNotAsciiWarning(__View.__Editor.Document.Text);

                _lastLineCount = __View.__Editor.LineCount;

                // Parsing is skipped while the model's container is building. With no model, it
                // always parses.
                if(Model == null || !Model.Container.IsBuilding)  // not involved in a build
                    BkgroundParseCore(__View.__Editor.Text, warnings, exceptions);
            }
            catch(ParserException pe)
            {
                // add syntax error
                if (pe.Segment.SegmentPos >= 0 && pe.Segment.SegmentLength > 0)
                {
                    var loc = __View.__Editor.Document.GetLocation(pe.Segment.SegmentPos);
                    __View.__Editor.AddSyntaxError(
                        pe.Segment.Text.Substring(pe.Segment.SegmentPos, pe.Segment.SegmentLength),
                        loc.Line,
                        loc.Column - 1,
                        pe.Segment.SegmentLength,
                        pe.Message,
                        ProvideProjectItemContext()
                        );
                    showErrorMarker = true;
                }
            }
            catch(Exception)
            {
            }

            // Parser warnings get warning markers, and ParserExceptions from ParseTypes get
            // warning-as-error markers rather than syntax errors.
            showErrorMarker |= FillWarnings(warnings, __View.__Editor.AddWarning);
            showErrorMarker |= FillWarnings(exceptions, __View.__Editor.AddWarningAsErrorMarker);

            // The view redraws only when allowed and something changed. Focus goes back to the
            // text area only if the editor held it before the parse.
            if (allowRedraw && showErrorMarker)
            {
                __View.__Editor.TextArea.TextView.Redraw();
                // this was necessary because of the way we currently use the bkgrnd process
                // we need to tell it update the warnings and re apply focus
                if(keepFocus)
                {
                    __View.__Editor.TextArea.Focus();
                    Keyboard.Focus(__View.__Editor.TextArea);
                }
            }
        }

        /// <summary>
        /// The fixed key under which each project caches the one definition that all type editors
        /// share.
        /// </summary>
        private const string _keyTypesEditHighlighting = "iecTypesEditHighlighting";
        protected override void BkgroundParseCore(string text, List<ParserException> warnings, List<ParserException> exceptions)
        {
            IProjectItem projContext = ProvideProjectItemContext();
            try
            {
                // A missing context passes a null project. Only ParserExceptions are collected,
                // and other exceptions are dropped.
                STParser.ParseTypes(text, projContext?.Project, warnings);
            }
            catch(Exception ex)
            {
                ParserException lex = ex as ParserException;
                if (lex != null)
                    exceptions.Add(lex);
            }
        }

        /// <summary>
        /// retrieve which tags are allowed to be sitting together
        /// depending on where hotkeys have been pressed.
        /// </summary>
        private CompletionItems GetAllowedOpenTags()
        {
            return CompletionItems.All;
        }

        private CompletionItems GetAllowedCloseTags()
        {
            return CompletionItems.All;
        }

        protected override void OnTextEntered(string e)
        {
            if (__View.__Editor.IsReadOnly)
                return;

            // When the typed text ends in ';', the line the caret was last on is re-indented.
            if (e[e.Length - 1] == ';')
                __View.__Editor.ApplyIndent(_lastCaretY);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Handled)
                return;

            if (__View.__Editor.IsReadOnly)
                return;
        }

        public override void SetSyntaxHighlighting(Models.IECContainer iec, bool forceNew = false)
        {
            if (__View == null || __View.__Editor == null)
                return;

            // Without a project context, for example before a manipulator is attached, the current
            // highlighting is left unchanged.
            if (ProvideProjectItemContext() is IProjectItem projContext)
            { 
                if(projContext.Project is IProject project)
                {
                    string key = _keyTypesEditHighlighting;
                    var h = project.GetAttachedObject(key) as HighlightingDefinition_TypesTextEditor;
                    // One definition is cached per project under a fixed key and shared by all
                    // type editors; forceNew disposes the old one and rebuilds it once: an editor
                    // that no longer shows the cached one takes the one another editor rebuilt.
                    if (h == null | (forceNew && h == __View.__Editor.SyntaxHighlighting))
                    {
                        if (h != null)
                            h.Dispose();
                        h = new HighlightingDefinition_TypesTextEditor(project);
                        project.SetAttachedObject(key, h);
                    }
                    __View.__Editor.SyntaxHighlighting = h;
                }
            }
        }

        protected override void OnCaretPositionChanged()
        {
            base.OnCaretPositionChanged();

            if (__View != null)
            {
                int newCaretY = __View.__Editor.TextArea.Caret.Line;
                int newCaretX = __View.__Editor.TextArea.Caret.Column;

                // no need to calculate anything - there hasn't been a change so bail out
                if (newCaretY == _lastCaretY && newCaretX == _lastCaretX)
                    return;

                // save some bits for the next time round
                int oldCaretY = _lastCaretY;
                bool lineHasChanged = !(_lastCaretY == newCaretY);
                _lastCaretX = newCaretX;
                _lastCaretY = newCaretY;

                if (__View.__Editor.Document.IsInUpdate)
                    return;

                // When the caret moves to another line, the line it left is re-indented. This does
                // not happen during a document update, when the editor is read-only, or while the
                // undo stack is not accepting changes.
                if (!__View.__Editor.IsReadOnly && lineHasChanged && __View.__Editor.Document.UndoStack.AcceptChanges)
                    __View.__Editor.ApplyIndent(oldCaretY);
                }
        }

        public override void Dispose()
        {
            // Mirrors LoadContents: the global data handlers are removed through the same project
            // lookup before the base cleanup.
            IProjectItem projContext = ProvideProjectItemContext();
            if (projContext != null && projContext.Project != null && projContext.Project.GlobalData != null)
            {
                projContext.Project.GlobalData.GlobalDataChanged -= OnGlobalDataChanged;
                projContext.Project.GlobalData.GlobalDataReset -= OnGlobalDataReset;
            }
            base.Dispose();
        }

        public override FindReplaceResult CreateFindReplaceResult(string lineText, int lineNumber, int posLineStart,
                                                                  int posMatch, int matchLength, IFindReplaceTextParams search)
        {
            var res = base.CreateFindReplaceResult(lineText, lineNumber, posLineStart, posMatch, matchLength, search);
            // The base result may be null. A non-null result is tagged as a Type element.
            if (res != null)
                res.ElementTarget = Models.CodeElement.Target.Type;
            return res;
        }
    }

    #endregion // TypesTextEditorContext class

    #region HighlightingDefinition_TypesTextEditor

    /// <summary>
    /// A highlighting definition that delegates to a shared static definition but has its own main
    /// rule set, to which rules for constants and type names are added.
    /// </summary>
    internal class HighlightingDefinition_TypesTextEditor : IHighlightingDefinition
    {
        #region Fields

        /// <summary>
        /// A static cache keyed by scheme path and shared by every instance. Each embedded file is
        /// loaded once per process.
        /// </summary>
        private static Dictionary<string, IHighlightingDefinition> _sources = new Dictionary<string, IHighlightingDefinition>();
        private IHighlightingDefinition _source;
        private HighlightingRuleSet _mainRuleSet;

        internal const string s_nameRuleTypes = "IEC61131.STEditor.Rule.Types";
        internal const string s_nameRuleConstants = "IEC61131.STEditor.Rule.Constants";

        public const string s_ColorID_Types = "Keywords";
        public const string s_ColorID_Constants = "Constants";

        #endregion // Fields

        #region Factory methods

        /// <summary>
        /// Load embedded definition file resource.
        /// Note that the file must be a resource and the file has an XML declared encoding that
        /// references our encoding.
        /// </summary>
        public static IHighlightingDefinition GetStaticDefinition(string xshdSchemeName)
        {
            IHighlightingDefinition res;
            if (!_sources.TryGetValue(xshdSchemeName, out res))
            {
                // The definition is read from an assembly resource through a pack-style URI. A
                // null stream throws InvalidOperationException with the file name.
                using (var s = Application.GetResourceStream(new Uri("/IECProjectProvider.MPPlugIn;component/" + xshdSchemeName, UriKind.RelativeOrAbsolute)).Stream)
                {
                    if (s == null)
                        throw new InvalidOperationException(string.Format(SharedLibrary.Properties.Localizable.ErrFileXNotFound, xshdSchemeName));
                    using (XmlReader reader = new XmlTextReader(s))
                    {
                        _sources[xshdSchemeName] = res = HighlightingLoader.Load(reader, null);
                    }

                }
                // Colors that have a user setting get a settings-based brush. This runs only when
                // a definition is first loaded, so it is applied once per cached scheme.
                foreach (var color in res.NamedHighlightingColors)
                {
                    if (HighlightingBrushFromSettings.HasSettingForColor(color.Name))
                        color.Foreground = new HighlightingBrushFromSettings(color.Name);
                }
            }
            return res;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public HighlightingDefinition_TypesTextEditor(IProject project)
        {
            // A null project throws NullReferenceException rather than ArgumentNullException.
            if (project == null)
                throw new NullReferenceException("project");

            // load the default definition from an embedded resource
            _source = GetStaticDefinition(string.Format("Themes/{0}/HighlightingSyntaxVariablesTextEditor.xshd", SkinService.Instance.SkinId));

            // retId a copy of the main rule set
            _mainRuleSet = _source.MainRuleSet.ShallowCopy();

            StringBuilder sb = new StringBuilder(1024);
            
            // Without a type completion list, no rules are added and the definition has only the
            // rules it starts with.
            var list = project?.GlobalData?.GetTypeCompletionList();
            if (list != null)
            {
                var items = new List<string>();
                items.AddRange(list.GetTypes(null));

                // Add boolean constants to the variables highlighting
                var constantNames = new List<string>();

                foreach (string item in new string[] { "TRUE", "FALSE" })
                {
                    // For example, "FALSE" gives FALSE[\w\.\+\-eE]*, so the rule also covers text
                    // running on from the constant, such as a trailing dot or exponent.
                    string expression = string.Format("{0}[\\w\\.\\+\\-eE]*", Regex.Escape(item)); // the .+- eE are used to recognize "float" constants
                    constantNames.Add(expression);
                }

                // Add named constants to the variables highlighting
                HighlightingNamedRule constantsRule = new HighlightingNamedRule(s_ColorID_Constants);
                // Group with word boundaries: a match must be a whole word, and a shorter name
                // that is a prefix of a longer one gives way to it.
                sb.Append(@"\b(?:");

                // order the constant names
                constantNames.Sort();

                // add them to a "|" list
                for (int i = 0; i < constantNames.Count; ++i)
                {
                    if (i > 0)
                        sb.Append('|');
                    sb.Append(constantNames[i]);
                }
                sb.Append(@")\b");

                // IgnoreCase makes "true" and "True" highlight like "TRUE". After sorting, the
                // pattern is \b(?:FALSE…|TRUE…)\b.
                constantsRule.Regex = new Regex(sb.ToString(), RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.CultureInvariant);
                // If the skin file lacks the named color, an empty HighlightingColor is used
                // instead.
                constantsRule.Color = GetNamedColor(s_ColorID_Constants) ?? new HighlightingColor();
                MainRuleSet.Rules.Add(constantsRule);

                sb.Clear();

                // order the variable names
                items.Sort();

                // highlighting named rule 
                HighlightingNamedRule typesRule = new HighlightingNamedRule(s_nameRuleTypes);
                sb.Append(@"\b(?:");

                // add the items into a "|" list
                for (int i = 0; i < items.Count; ++i)
                {
                    if (i > 0)
                        sb.Append('|');
                    // Each type name is escaped, so characters that are special in regexes match
                    // literally.
                    sb.Append(Regex.Escape(items[i]));
                }
                sb.Append(@")\b");

                typesRule.Regex = new Regex(sb.ToString(), RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.CultureInvariant);
                // The type rule uses the "Keywords" color from the source definition, with the
                // same empty-color fallback as the constants rule.
                typesRule.Color = GetNamedColor(s_ColorID_Types) ?? new HighlightingColor();
                MainRuleSet.Rules.Add(typesRule);

                sb.Clear();
            }
        }

        #endregion //Factory methods

        #region Methods

        /// <summary>
        /// Only drops references. Members that delegate to _source, such as Name or GetNamedColor,
        /// must not be used after Dispose.
        /// </summary>
        public void Dispose()
        {
            _mainRuleSet = null;
            _source = null;
        }

        #endregion // Methods

        #region IHighlightingDefinition overrides

        /// <summary>
        /// Names, named colors, named rule sets and properties all come from the shared cached
        /// source, so they are the same objects for every instance built from that scheme.
        /// </summary>
        public virtual string Name
            => _source.Name;

        public virtual HighlightingRuleSet MainRuleSet
            => _mainRuleSet;

        public virtual HighlightingRuleSet GetNamedRuleSet(string name)
            => _source.GetNamedRuleSet(name);

        public virtual HighlightingColor GetNamedColor(string name)
            => _source.GetNamedColor(name);

        public virtual IEnumerable<HighlightingColor> NamedHighlightingColors
            => _source.NamedHighlightingColors;

        public virtual IDictionary<string, string> Properties
            => _source.Properties;

        #endregion // IHighlightingDefinition overrides
    }

    #endregion // HighlightingDefinition_TypesTextEditor
}
