/*
 * Read-only preview editor that shows a sample BASIC program with the current colour-scheme
 * customization. The nested PreviewProgram holds code from a string or an application resource.
 * Markers like {breakpoint} are removed from the shown text but kept in RawCode. For demo code,
 * the raw text is scanned again to place breakpoints, unapplied-change marks, execution and step
 * lines, errors, long-variable warnings and the selection at the matching positions in the
 * stripped text. ApplyHighlighting copies customized brushes into the decorators, colorizer and
 * folding margin. Folding colours are copies that are rebuilt whenever their source brushes
 * change. Each Load method follows the same order: build the program, LoadContent, wrap
 * SyntaxHighlighting, add extra rules, then apply the scheme.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Folding;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Rendering;

using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.Editor;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.TextEditing;

using static Jalvador.SharedLibrary.TextEditing.ProgramEditor;

namespace Jalvador.MotionPerfect
{
    class ProgramEditorPreview : ProgramEditor
    {
        /// <summary>
        /// In-memory BASIC program shown by the preview. It is created with the name "DEMO" and
        /// never writes its code anywhere.
        /// </summary>
        class PreviewProgram : Program_BASIC
        {
            /// <summary>Creates a project that offers just enough resources for basic operations.
            /// </summary>
            public static Project CreatePreviewProject(Controller controller)
            {
                // When controller is null, the Controller from MPSingletons is used (cast with as,
                // so a different type gives null).
                return new Project() { Controller = controller ?? MPSingletons.Controller as Controller };
            }

            private string _programCode = string.Empty;
            private string _rawProgramCode = string.Empty;
            public PreviewProgram(ProgramType_t programType, string sourceCode, bool loadDemoProgram, Uri programUri, Project project)
                : base(project ?? CreatePreviewProject(null), (FixedSuffixItemDescriptor)NativeProjectItemFactory._cidBAS, "DEMO")
            {
                // With loadDemoProgram, programUri overrides sourceCode. Without it, sourceCode is
                // used as given.
                if (loadDemoProgram)
                {
                    // Only BASIC programs have a built-in sample; for other types the program
                    // and its code stay empty.
                    if (programUri == null)
                    {
                        if (programType == ProgramType_t.basic)
                        {
                            programUri = new Uri("/MotionPerfect;component/ApplicationSettings/SampleProgram.bas", UriKind.RelativeOrAbsolute);
                        }
                        else
                        {
                            return;
                        }
                    }
                    // The resource is read to the end. ProgramCode receives the text with tags
                    // removed, RawCode receives it unchanged.
                    using (Stream uriStream = Application.GetResourceStream(programUri).Stream)
                    {
                        using (StreamReader textStream = new StreamReader(uriStream))
                        {
                            _rawProgramCode = textStream.ReadToEnd();
                            // For example, "PRINT 1{breakpoint}" becomes "PRINT 1" in the shown
                            // code.
                            _programCode = SpecialTags.Replace(_rawProgramCode, "");
                        }
                    }
                }
                else
                {
                    _rawProgramCode = sourceCode;
                    _programCode = SpecialTags.Replace(_rawProgramCode, "");
                }
            }

            public override string LoadSourceCode()
            {
                return _programCode;
            }

            /// <summary>
            /// Deliberately empty so that editing in the preview is never persisted.
            /// </summary>
            public override void SaveSourceCode(string code)
            { }

            /// <summary>
            /// Adds four extra rules to the main rule set, for BASIC programs only. A colour name
            /// missing from the definition gives a default HighlightingColor instead of null.
            /// </summary>
            public void AddOwnRules(IHighlightingDefinition highlighting)
            {
                if (Type == ProgramType_t.basic)
                {
                    HighlightingRule controllerCommandRule = new();
                    // The atomic group with \b boundaries matches only these whole words, in any
                    // letter case.
                    controllerCommandRule.Regex = new Regex(@"\b(?>FOR|TO|NEXT|GOTO|PRINT|VR)\b", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant | RegexOptions.ExplicitCapture);
                    controllerCommandRule.Color = highlighting.GetNamedColor("ControllerCommands") ?? new HighlightingColor();

                    highlighting.MainRuleSet.Rules.Add(controllerCommandRule);
                    
                    HighlightingRule controllerVariableRule = new();
                    controllerVariableRule.Regex = new Regex(@"\b(?>WDOG|VP_SPEED|VFF_GAIN)\b", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant | RegexOptions.ExplicitCapture);
                    controllerVariableRule.Color = highlighting.GetNamedColor("ControllerVariables") ?? new HighlightingColor();

                    highlighting.MainRuleSet.Rules.Add(controllerVariableRule);
                    
                    HighlightingRule controllerConstantRule = new();
                    controllerConstantRule.Regex = new Regex(@"\b(?>PLC_AR)\b", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant | RegexOptions.ExplicitCapture);
                    controllerConstantRule.Color = highlighting.GetNamedColor("ControllerConstants") ?? new HighlightingColor();

                    highlighting.MainRuleSet.Rules.Add(controllerConstantRule);

                    //the basic keyword '__loop', that needs to be in the preview editor to see if that colour is user defined
                    HighlightingRule loopKeywordRule = new();
                    loopKeywordRule.Regex = new Regex(@"\b(?>__loop)\b", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant | RegexOptions.ExplicitCapture);
                    loopKeywordRule.Color = highlighting.GetNamedColor("Label") ?? new HighlightingColor();

                    highlighting.MainRuleSet.Rules.Add(loopKeywordRule);
                }
            }
            /// <summary>
            /// Matches any word-character name in braces, such as "{currentline}" or
            /// "{selection_start}". Every such token is removed from the shown code, whether or not
            /// a handler for it exists.
            /// </summary>
            public static readonly Regex SpecialTags = new Regex(@"(?>\{\w+?\})", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant | RegexOptions.ExplicitCapture);

            public string ProgramCode => _programCode; //!< Exposes program code to binding
            public string RawCode => _rawProgramCode; //!< Exposes program code to binding
        }

        /// <summary>
        /// Set only by the URI overload of LoadBasicCode. When present, SetEditorContext uses it
        /// instead of the base context logic.
        /// </summary>
        private Func<ProgramEditorContext> _customContextFactory;
        private EditAccumulator _editAccumulator;
        private EditedLineColorizer _colorizer;
        /// <summary>
        /// Brushes whose Changed event is subscribed, kept so RemoveBrushChangeSubscriptions can
        /// detach every handler.
        /// </summary>
        private List<Brush> _brushes = new List<Brush>(4);
        /// <summary>
        /// The customization the folding colours came from; FoldingBrush_Changed rebuilds from it,
        /// and null means no rebuild.
        /// </summary>
        private EditorColorSchemeCustomization _activeColorSchemeCustomization = null;

        public ProgramEditorPreview()
            :base()
        {
            // Folding of sections is turned off in the preview.
            EnableSectionsFolding = (int)EnableFoldingFlags.None;
            _editAccumulator = new EditAccumulator();
            _colorizer = new EditedLineColorizer(_editAccumulator);
            // Puts the colorizer first among the line transformers, so lines recorded in
            // _editAccumulator are painted by it.
            TextArea.TextView.LineTransformers[0] = _colorizer;
        }

        private void SetDisplayElements(string programRawText)
        {
            // Tags hold no newline, so line index i in the raw text matches line i of the stripped
            // document. i is zero-based.
            string[] lines = programRawText.Split('\n');

            for (int i = 0; i < lines.Length; ++i)
            {
                for (var match = PreviewProgram.SpecialTags.Match(lines[i]); match.Success; match = match.NextMatch())
                {
                    switch (match.Value)
                    {
                        case "{breakpoint}":
                            Program.Breakpoints.Add(new ProgramBreakpoint(Program, i, true));
                            break;
                        case "{unapplied}":
                            _editAccumulator.Add(EditAccumulator.EditType.Change, i);
                            // Document line numbers are one-based, hence i + 1. The redraw makes
                            // the new unapplied mark visible at once.
                            TextArea.TextView.Redraw(Document.GetLineByNumber(i + 1), DispatcherPriority.Render);
                            break;
                        case "{currentline}":
                            SetStepRunCurrentLine(i);
                            break;
                        case "{executionline}":
                            SetExecutionLine(i);
                            break;
                        case "{error}":
                            // The error tip annotation is stacked, always visible, and shown on
                            // hover at column 0 of the same line.
                            SetCompilerError(new ProgramError(i, Jalvador.MotionPerfect.LocalResources.StringTable.StrCompileError, 22));
                            Annotations.AddAnnotation(i, 0, _programErrorTip, AnnotationLayer.AnnotationBehaviour.Visible | AnnotationLayer.AnnotationBehaviour.ShowTipOnHover | AnnotationLayer.AnnotationBehaviour.Stack, 0, 0);
                            break;
                        case "{modified}":
                            _lineFeatures.SetDecoration(i, LineDecorationIndex.Modified, this, false);
                            continue;
                    }
                }
            }
        }

        private void SetLongVariableNames(string programRawText)
        {
            string[] lines = programRawText.Split('\n');

            for (int i = 0; i < lines.Length; ++i)
            {
                int currentPosTag = -1;
                int endOfName = -1;
                int colorTagsMatched = 0;

                for (var match = PreviewProgram.SpecialTags.Match(lines[i]); match.Success; match = match.NextMatch())
                {
                    if (match.Value == "{long_variable_start}")
                    {
                        // Only the first start tag before an end tag fixes the column; later start
                        // tags only add to the tag length.
                        if (currentPosTag < 0)
                        {
                            currentPosTag = match.Index - colorTagsMatched;
                        }
                        colorTagsMatched += match.Value.Length;
                    }
                    else if (match.Value == "{long_variable_end}")
                    {
                        endOfName = match.Index - colorTagsMatched;

                        // The name is read from the raw line, ending where the end tag begins,
                        // with the length measured in stripped columns.
                        string foundName = lines[i].Substring(match.Index - (endOfName - currentPosTag), endOfName - currentPosTag);
                        AddLongVariableWarning(foundName, i + 1, currentPosTag, 32, endOfName - currentPosTag); // lines in the rendermargin start with 1.
                        colorTagsMatched += match.Value.Length;

                        // Reset so that another start/end pair on the same line can produce its
                        // own warning.
                        currentPosTag = endOfName = -1;
                    }
                    else
                    {
                        colorTagsMatched += match.Value.Length;
                    }
                }
            }
        }

        /// <summary>
        /// Finds the first {selection_start} and the following {selection_end} as offsets in the
        /// whole stripped document. offset adds each raw line plus its '\n'; matched counts tag
        /// characters across all lines. For "A{selection_start}BC{selection_end}": the start is 1,
        /// matched becomes 17, the end tag is at 20, so the end is 3. The result is selection start
        /// 1 with length 2, covering "BC".
        /// </summary>
        private void UpdateSelection(string programRawText)
        {
            int posSelStart = -1;
            int posSelEnd = -1;
            int offset = 0;
            int matched = 0;
            string[] lines = programRawText.Split('\n');

            for (int i = 0; i < lines.Length; ++i)
            {
                for (var match = PreviewProgram.SpecialTags.Match(lines[i]); match.Success; match = match.NextMatch())
                {
                    if (match.Value == "{selection_start}")
                    {
                        if (posSelStart < 0)
                            posSelStart = match.Index + offset - matched;

                        matched += match.Value.Length;
                    }
                    else if (match.Value == "{selection_end}")
                    {
                        posSelEnd = match.Index + offset - matched;
                        // The end tag is not added to matched because the scan stops here, in both
                        // the inner and outer loops.
                        break;
                    }
                    else
                        matched += match.Value.Length;
                }

                if (posSelEnd >= 0)
                    break;

                offset += lines[i].Length + 1;
            }

            // The selection is left unchanged unless both tags were found.
            if (posSelStart >= 0 && posSelEnd >= 0)
            {
                SelectionStart = posSelStart;
                SelectionLength = posSelEnd - posSelStart;
            }
        }

        /// <summary>
        /// A null customization changes nothing. For each named colour, the editor element is
        /// replaced only if the scheme has a brush for it; otherwise it keeps its current look.
        /// Text and background brushes are expected to be SolidColorHighlightingBrush.
        /// </summary>
        public void ApplyHighlighting(EditorColorSchemeCustomization colorSchemeCustomization)
        {
            if (colorSchemeCustomization != null)
            {
                CustomizableHighlightingBrush customBrush;

                customBrush = colorSchemeCustomization.GetBrush("Common", "Text");
                if (customBrush != null)
                    Foreground = (customBrush as SolidColorHighlightingBrush).Brush;

                customBrush = colorSchemeCustomization.GetBrush("Common", "Background");
                if (customBrush != null)
                    Background = (customBrush as SolidColorHighlightingBrush).Brush;

                customBrush = colorSchemeCustomization.GetBrush("Common", "Breakpoint");
                if (customBrush != null)
                {
                    _lineDecorator.BrushLineBreakpoint = new HighlightingColor();
                    _lineDecorator.BrushLineBreakpoint.Background = customBrush;
                }

                customBrush = colorSchemeCustomization.GetBrush("Common", "DebugStep");
                if (customBrush != null)
                {
                    _lineDecorator.BrushLineDebugStep = new HighlightingColor();
                    _lineDecorator.BrushLineDebugStep.Background = customBrush;
                }

                customBrush = colorSchemeCustomization.GetBrush("Common", "CompileErrorLine");
                if (customBrush != null)
                {
                    _lineDecorator.BrushLineCompileError = new HighlightingColor();
                    _lineDecorator.BrushLineCompileError.Background = customBrush;
                }

                customBrush = colorSchemeCustomization.GetBrush("Common", "RuntimeErrorLine");
                if (customBrush != null)
                {
                    LineBackgroundDecorator.BrushLineRuntimeError = new HighlightingColor();
                    LineBackgroundDecorator.BrushLineRuntimeError.Background = customBrush;
                }

                customBrush = colorSchemeCustomization.GetBrush("Common", "UnappliedChanges");
                if (customBrush != null)
                {
                    _colorizer.ColorTextBackground = new HighlightingColor();
                    _colorizer.ColorTextBackground.Background = customBrush;
                }

                customBrush = colorSchemeCustomization.GetBrush("Common", "TextMatch");
                if (customBrush != null)
                {
                    _textMatchDecorator.BrushTextMatch = new HighlightingColor();
                    _textMatchDecorator.BrushTextMatch.Background = customBrush;
                }

                customBrush = colorSchemeCustomization.GetBrush("Common", "HighlightedCode");
                if (customBrush != null)
                {
                    _lineDecorator.BrushHighlightedCode = new HighlightingColor();
                    _lineDecorator.BrushHighlightedCode.Background = customBrush;
                }

                customBrush = colorSchemeCustomization.GetBrush("Common", "CurrentExecutionLine");
                if (customBrush != null)
                {
                    _lineDecorator.BrushLineExecution = new HighlightingColor();
                    _lineDecorator.BrushLineExecution.Background = customBrush;
                }

                customBrush = colorSchemeCustomization.GetBrush("Common", EditorColorScheme.s_ColorID_ModifiedLine);
                if (customBrush != null)
                {
                    LineModBar.ModifiedStateColor = new HighlightingColor();
                    LineModBar.ModifiedStateColor.Background = customBrush;
                }

                // Folding colours are refreshed on every call, which also moves the brush-change
                // subscriptions to this customization.
                FillFoldingColors(colorSchemeCustomization);

                // Re-apply group custom highlighting by code group
                if (colorSchemeCustomization.Groups.Keys.Contains(_context.InternalID))
                {
                    foreach (var colorDef in colorSchemeCustomization.Groups[_context.InternalID].Colors.Values)
                    {
                        var hlColor = SyntaxHighlighting.GetNamedColor(colorDef.Owner.Name);
                        if (hlColor != null)
                        {
                            switch (colorDef.Component)
                            {
                                case CustomizableHighlightingBrush.HCComponent.Foreground:
                                    hlColor.Foreground = colorDef;
                                    break;
                                case CustomizableHighlightingBrush.HCComponent.Background:
                                    hlColor.Background = colorDef;
                                    break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Drops old subscriptions first, so repeated calls do not pile up handlers. The margin
        /// must be exactly of type FoldingMargin; without one, only the customization is stored.
        /// </summary>
        private void FillFoldingColors(EditorColorSchemeCustomization colorSchemeCustomization)
        {
            RemoveBrushChangeSubscriptions();
            _activeColorSchemeCustomization = colorSchemeCustomization;
            var foldingMarginType = typeof(FoldingMargin);

            if (TextArea.LeftMargins.FirstOrDefault(item => item.GetType() == foldingMarginType) is FoldingMargin foldingMargin)
            {
                foldingMargin.FoldingMarkerBrush = GetBrush(colorSchemeCustomization, "Common", "FoldingMarker");
                foldingMargin.FoldingMarkerBackgroundBrush = GetBrush(colorSchemeCustomization, "Common", "FoldingMarkerBackground");
                foldingMargin.SelectedFoldingMarkerBrush = GetBrush(colorSchemeCustomization, "Common", "SelectedFoldingMarker");
                foldingMargin.SelectedFoldingMarkerBackgroundBrush = GetBrush(colorSchemeCustomization, "Common", "SelectedFoldingMarkerBackground");
            }
        }
        private Brush GetBrush(EditorColorSchemeCustomization colorSchemeCustomization, string groupId, string colorId)
        {
            // GetBrush subscribes to the scheme brush's Changed event, records it for later
            // removal, and hands the margin a new SolidColorBrush with the same colour. Later
            // edits to the scheme brush therefore reach the margin only through
            // FoldingBrush_Changed.
            var brush = colorSchemeCustomization.GetBrush(groupId, colorId) as SolidColorHighlightingBrush; // To get failed if brush is changed to CustomizableHighlightingBrush.
            brush.Brush.Changed += FoldingBrush_Changed;
            _brushes.Add(brush.Brush);
            return new SolidColorBrush(brush.Color);
        }

        private void RemoveBrushChangeSubscriptions()
        {
            _brushes.ForEach(item => item.Changed -= FoldingBrush_Changed);
            _brushes.Clear();
            _activeColorSchemeCustomization = null;
        }

        private void FoldingBrush_Changed(object sender, EventArgs e)
        {
            // Deferred to the dispatcher. The null check skips the rebuild if subscriptions were
            // removed (as Dispose does) before it runs. Rebuilding re-subscribes and creates fresh
            // copies, then redraws.
            Dispatcher.BeginInvoke(() =>
            {
                if (_activeColorSchemeCustomization == null) return;
                FillFoldingColors(_activeColorSchemeCustomization);
                Redraw();
            });
        }
        /// <summary>
        /// Shows the given source with its tags stripped. Markers in it are not turned into
        /// breakpoints, selections or other elements.
        /// </summary>
        public void LoadBasicCode(string basicSourceCode, Func<EditorColorSchemeCustomization> colorSchemeCustomizationCreator)
        {
            var previewProgram = new PreviewProgram(ProgramType_t.basic, basicSourceCode, false, null, null);
            LoadContent(previewProgram);
            SyntaxHighlighting = new CustomizeableHighlightingDefinition(SyntaxHighlighting);

            previewProgram.AddOwnRules(SyntaxHighlighting);

            ApplyHighlighting(colorSchemeCustomizationCreator());
        }

        public void LoadBasicCode(Uri programUri, Func<ProgramEditorContext> contextFactory, EditorColorSchemeCustomization colorSchemeCustomization)
        {
            // Stored before loading so that SetEditorContext, when it runs, creates the context
            // from this factory.
            _customContextFactory = contextFactory;

            var previewProgram = new PreviewProgram(ProgramType_t.basic, string.Empty, true, programUri, null);
            LoadContent(previewProgram);
            SyntaxHighlighting = new CustomizeableHighlightingDefinition(SyntaxHighlighting);

            previewProgram.AddOwnRules(SyntaxHighlighting);

            ApplyHighlighting(colorSchemeCustomization);
        }

        /// <summary>
        /// Uses the built-in sample for BASIC, or an empty program for other types. It is the only
        /// load method that applies the markers, and it does so after the document and highlighting
        /// are in place.
        /// </summary>
        public void LoadDemoCode(ProgramType_t programType, Func<EditorColorSchemeCustomization> colorSchemeCustomizationCreator)
        {
            var previewProgram = new PreviewProgram(programType, string.Empty, true, null, null);
            LoadContent(previewProgram);
            SyntaxHighlighting = new CustomizeableHighlightingDefinition(SyntaxHighlighting);

            previewProgram.AddOwnRules(SyntaxHighlighting);

            ApplyHighlighting(colorSchemeCustomizationCreator());

            SetDisplayElements(previewProgram.RawCode);
            SetLongVariableNames(previewProgram.RawCode);
            UpdateSelection(previewProgram.RawCode);
        }

        internal void Redraw()
        {
            TextArea.TextView.Redraw();
        }

        /// <summary>
        /// With no context, formatting requests are ignored.
        /// </summary>
        public override void FormatProgramText(int startLine, int lineCount)
        {
            if (_context != null)
            {
                _context.FormatProgramText(startLine, lineCount);
            }
        }

        /// <summary>
        /// Any previous context is disposed first. A custom factory fully replaces the base context
        /// setup and raises a "Context" change notification.
        /// </summary>
        protected override void SetEditorContext(Program program)
        {
            if (_context != null)
            {
                ((IDisposable)_context).Dispose();
                _context = null;
            }
            if (_customContextFactory != null)
            {
                _context = _customContextFactory();
                NotifyPropertyChanged("Context");
            }
            else
            {
                base.SetEditorContext(program);
            }
        }

        /// <summary>
        /// The step-run line is cleared (-1), and the program is captured before base unloading.
        /// For preview programs, the program and the ProgramManager for its project are then
        /// disposed.
        /// </summary>
        protected override void OnUnloadContent()
        {
            SetStepRunCurrentLine(-1);
            var program = Program;
            base.OnUnloadContent();
            if (program is PreviewProgram)
            {
                var manager = ProgramManager.GetOrCreateManager(program.Project) as ProgramManager;
                if (program != null)
                {
                    program.Dispose();
                }
                manager?.Dispose();
            }
        }

        /// <summary>
        /// Detaches folding-brush handlers and clears the stored customization before the base
        /// disposal, so a queued FoldingBrush_Changed does nothing.
        /// </summary>
        public override void Dispose()
        {
            RemoveBrushChangeSubscriptions();
            base.Dispose();
        }

        public LineBackgroundDecorator LineDecorator
        { get => _lineDecorator; }
    }
}
