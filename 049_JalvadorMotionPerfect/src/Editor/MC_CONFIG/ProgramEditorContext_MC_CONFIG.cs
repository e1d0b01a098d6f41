/*
 * Editor context for MC_CONFIG files, built on the BASIC context base. It uses BASIC indentation
 * but runs no parsing, scope jumps or label extraction. A static constructor loads the base
 * highlighting once per process from the current skin's XSHD resource, and falls back to the
 * default skin on an IOException. Each instance picks the controller's tokens that MC_CONFIG may
 * use, plus modifiers and a register keyword. It feeds them to both the highlighting definition
 * and the completion list. It also handles errors from applying edits: it either annotates the
 * offending line or drops the controller out of synchronised mode.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using System.Linq;
using System.Windows;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;
using Jalvador.MotionPerfect;
using Jalvador.MotionPerfect.Editor.BASIC;
using static Jalvador.CommunicationsLibrary.TOKENTABLE;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.TextEditing;

namespace Jalvador.MotionPerfect.Editor.MC_CONFIG
{
    /// <summary>
    /// Parsing hooks are empty and parsed data is disabled, so only formatting, commenting,
    /// highlighting and completion are active.
    /// </summary>
    internal class ProgramEditorContext_MC_CONFIG : ProgramEditorContext_BAS_base
    {
        /// <summary>
        /// Shared by all instances and by RegisterColorGroup; assigned only by the static
        /// constructor.
        /// </summary>
        private static IHighlightingDefinition s_textHighlightingBase;

        /// <summary>
        /// Resource path of the highlighting file for a given skin id.
        /// </summary>
        static string Get_XSD_Schema(string skin)
        {
            return string.Format("MC_CONFIG/MinoLin_MC_CONFIG.{0}.xshd", skin);
        }
        static ProgramEditorContext_MC_CONFIG()
        {
            String skin = Jalvador.Themes.SkinService.Instance.SkinId;
            // Runs at most twice: once for the current skin and, after an IOException, once for
            // the default skin.
            for (; ; )
            {
                String resourceName = Get_XSD_Schema(skin);
                try
                {
                    using (Stream stream = System.Windows.Application.GetResourceStream(ProgramEditorContext.
                        GetUriEditorXSHD(resourceName)).Stream)
                    {
                        // A null stream raises InvalidOperationException, which the IOException
                        // handler does not catch, so it escapes the static constructor.
                        if (stream == null)
                        {
                            throw new InvalidOperationException(String.Format(Jalvador.SharedLibrary.Properties.Localizable.ErrFileXNotFound, resourceName));
                        }
                        using (XmlTextReader reader = new XmlTextReader(stream))
                        {
                            s_textHighlightingBase = HighlightingLoader.Load(reader, null);
                        }
                    }
                    break;
                }
                catch (IOException)
                {
                    // The default skin gets one retry; an IOException while loading the default
                    // skin is rethrown.
                    if (skin != Jalvador.Themes.SkinService.DefaultID)
                    {
                        skin = Jalvador.Themes.SkinService.DefaultID;
                        continue;
                    }
                    throw;
                }
            }
        }
        public static readonly String ID = "bas_mc_config";

        public ProgramEditorContext_MC_CONFIG(Jalvador.SharedLibrary.TextEditing.ProgramEditor editor)
            : base(editor, null)
        {
            // Disables parsed data, matching the empty parse methods below.
            _parsedData.Disable();
            {
                // Gathers the modifier bits of all MC_CONFIG variables. For example, variables
                // with sets 0x1 and 0x4 give 0x5, which admits any modifier whose set shares a bit
                // with 0x5. Creating the List reads the whole variable filter before the modifier
                // filter below uses this value.
                UInt32 modificatorsAllowed = 0U;
                List<TokenBase_t> variables = new List<TokenBase_t>(
                    editor.Program.Controller.TokenTable.FilterTokens<TokenSystemVariable_t>(
                            delegate(TokenSystemVariable_t v)
                            {
                                if (v._isAvailableToMC_CONFIG)
                                {
                                    modificatorsAllowed |= v._modifierSet;
                                }
                                return v._isAvailableToMC_CONFIG;
                            }
                        )
                    .OfType<TokenBase_t>());
                    
                
                List<TokenBase_t> modifiers = new List<TokenBase_t>(
                    editor.Program.Controller.TokenTable.FilterTokens<TokenModifier_t>(
                            delegate(TokenModifier_t m)
                            {
                                return (m._modifierSet & modificatorsAllowed) != 0;
                            }
                        )
                    .OfType<TokenBase_t>());
                // Modifiers end up in both lists: in variables for completion and the variables
                // rule, and as the commands passed to the highlighting definition.
                variables.AddRange(modifiers);

                // The register keyword is looked up by exact name and added only if the token
                // table has it.
                TokenBase_t register = editor.Program.Controller.TokenTable.FindToken<TokenBase_t>(t => t._name == "REGISTER_KEYWORD");
                if (register != null)
                {
                    variables.Add(register);
                }

                _editor.TextArea.IndentationStrategy = new IndentationStrategy_BAS(_editor,
                    new IndentationStrategySettings(_editor.MaxCharsPerLine));

                // The definition's constructor sorts variables and modifiers in place, so the
                // completion items below are built in descending name order before their own sort.
                HighlightDefinition_MC_CONFIG textHighlightingWithLabels = new HighlightDefinition_MC_CONFIG(s_textHighlightingBase, variables, modifiers, editor.Program.Controller);

                if (_editor.Program != null && _editor.Program.Controller != null)
                {
                    foreach (TokenBase_t token in variables)
                    {
                        ControllerTokenCompletionData data = new ControllerTokenCompletionData(token);
                        // Every completion item takes the colour of the variables rule.
                        data.Color = textHighlightingWithLabels.RuleControllerVariables.Color;
                        _completionItems.Add(data);
                    }
                    // The completion order is set here, not by the order of the token lists.
                    _completionItems.Sort((x, y) => ControllerTokenCompletionData.Compare(x, y));
                }

                // The same definition is set on the editor and kept in the context's own field.
                _editor.SyntaxHighlighting = textHighlightingWithLabels;
                _textHighlightingWithLabels = textHighlightingWithLabels;
            }
        }
        public override void Dispose()
        {
            base.Dispose();
        }
        /// <summary>
        /// Left empty: MC_CONFIG text is not parsed line by line.
        /// </summary>
        public override void ParseLine(DocumentLine dl)
        {
        }
        public override void CheckLineForUnexpectedSymbols(DocumentLine dl)
        {
        }
        public override void ParseDocument(bool checkForUnexpectedSymbols)
        {
        }
        public override string InternalID { get { return ProgramEditorContext_MC_CONFIG.ID; } }

        /// <summary>
        /// Formatting only happens when the editor's strategy is a BASIC one, as installed in the
        /// constructor.
        /// </summary>
        public override void FormatProgramText(int startLine, int lineCount)
        {
            IndentationStrategy_BAS iss = _editor.TextArea.IndentationStrategy as IndentationStrategy_BAS;
            if (iss != null)
            {
                // If just 1 line to format, format just the lines from the beginning of the text/code block
                if (lineCount == 1)
                {
                    // With one line, formatting starts from that line using look-back, so the line
                    // is indented relative to the block above it.
                    iss.IndentLookBack(_editor.Document, startLine, 
                        iss.CreateFormatOptions(enableIndentation: true, formatWhiteSpaces: SharedLib_SettingsProxy.Default.FormatWhiteSpacesOnDemand));
                }
                // Format the entire document
                else
                {
                    // Otherwise the whole requested range is formatted. In both cases whitespace
                    // formatting follows the on-demand setting.
                    iss.FormatProgram(startLine, lineCount,
                        iss.CreateFormatOptions(enableIndentation: true, formatWhiteSpaces: SharedLib_SettingsProxy.Default.FormatWhiteSpacesOnDemand));
                }
            }
        }
        public override void CommentProgramText(int startLine, int lineCount, bool addComment)
        {
            CommentLines(_editor, startLine, lineCount, addComment);
        }

        public override void JumpToScopeKeyword()
        {
        }

        /// <summary>
        /// MC_CONFIG files have no labels to list.
        /// </summary>
        public override bool CanExtractLabels { get { return false; } }

        public override IHibernationManager AlternateEditor { get { return MC_CONFIGEditor.EditorHibernationManager; } }

        /// <summary>
        /// Touching this static member runs the static constructor first, so the base highlighting
        /// is loaded. The URI uses the current skin id even if loading fell back to the default
        /// skin.
        /// </summary>
        internal static void RegisterColorGroup()
        {
            String resourceName = Get_XSD_Schema(Jalvador.Themes.SkinService.Instance.SkinId);
            EditorColorScheme.Instance.AddGroup(LocalResources.StringTable.StrMinoLin, ID, s_textHighlightingBase.NamedHighlightingColors,
                ProgramEditorContext.GetUriEditorXSHD(resourceName));
        }

        /// <summary>
        /// Guards against re-entry: an error arriving while synchronisation is being switched off
        /// is ignored.
        /// </summary>
        private bool _isExitingSyncMode = false;

        /// <summary>
        /// Created on first use and reused for every later warning.
        /// </summary>
        private WrongTokenMessage _wrongTokenMessage;
        public override void HandleApplyEditsError(Exception ex, IController c)
        {
            if (!_isExitingSyncMode)
            {
                bool needToClearSyncMode = true;
                // Walks the inner-exception chain and stops at the first ApplyEditsException
                // found.
                for (Exception x = ex; x != null; x = x.InnerException)
                {
                    ApplyEditsException ex2 = x as ApplyEditsException;
                    if (ex2 != null)
                    {
                        // Error 149 is shown as a warning on the reported editor line, and
                        // synchronisation stays on. Any other error, or no ApplyEditsException at
                        // all, turns synchronisation off.
                        if (ex2.ErrorNumber == 149)
                        {
                            needToClearSyncMode = false;
                            ShowWrongTokenWarning(ex2.EditorLineNumber, 0);
                        }
                        break;
                    }
                }
                // Only a concrete Controller can be taken out of synchronised mode; other
                // IController types are left alone.
                if (needToClearSyncMode && c is Controller c2)
                {
                    try
                    {
                        _isExitingSyncMode = true;
                        c2.IsSynchronized = false;
                    }
                    finally
                    {
                        // The flag is cleared even if setting IsSynchronized throws.
                        _isExitingSyncMode = false;
                    }
                }
            }
        }
        private void ShowWrongTokenWarning(int lineNumber, int columnNumber)
        {
            if (_wrongTokenMessage == null)
            {
                _wrongTokenMessage = new WrongTokenMessage();
                _wrongTokenMessage.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            }
            // The annotation goes at column 0 of the line, using the same message control each
            // time.
            _editor.Annotations.AddAnnotation(lineNumber, columnNumber, _wrongTokenMessage, AnnotationLayer.AnnotationBehaviour.Default);
        }
    }
}
