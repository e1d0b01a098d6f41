using System;
using ICSharpCode.AvalonEdit.Highlighting;
using static Jalvador.CommunicationsLibrary.TOKENTABLE;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.TextEditing;

namespace Jalvador.MotionPerfect.Editor.BASIC
{
    /// <summary>
    /// Context class of the BASIC program editor: BASIC highlighting with labels and controller
    /// words, indentation, folding, snippets and the controller words as completion items.
    /// </summary>
    internal class ProgramEditorContext_BAS : ProgramEditorContext_BAS_base
    {
        /// <summary>
        /// The highlighting base is loaded once per process for the skin that is active when the
        /// type is first used.
        /// </summary>
        private static IHighlightingDefinition s_textHighlightingBase;

        static string Get_XSD_Schema(string skin)
        {
            return string.Format("BASIC/MinoLin_BAS.{0}.xshd", skin);
        }

        static ProgramEditorContext_BAS()
        {
            s_textHighlightingBase = LoadSkinHighlighting(Get_XSD_Schema);
        }

        /// <summary>
        /// Returned as InternalID; must stay the same as the file type ID used to pick this
        /// context.
        /// </summary>
        public static readonly string ID = "bas";

        private FoldingProvider _foldingProvider;

        public ProgramEditorContext_BAS(ProgramEditor editor, ITipPresenter tipPresenter)
            : base(editor, tipPresenter)
        {
            _editor.TextArea.IndentationStrategy = new IndentationStrategy_BAS(_editor,
                new IndentationStrategySettings(_editor.MaxCharsPerLine));

            IController controller = _editor.Program?.Controller;
            HighlightDefinition_BAS textHighlightingWithLabels = new HighlightDefinition_BAS(s_textHighlightingBase, _editor.Program?.CodeLabels, controller);
            if (controller != null && controller.TokenTable != null)
            {
                // The controller words, coloured like their rule; the runtime value display finds
                // system variables among them.
                foreach (TokenBase_t token in controller.TokenTable.FilterTokens<TokenBase_t>())
                {
                    ControllerTokenCompletionData data = new ControllerTokenCompletionData(token);
                    var rule = (token._type == TokenType_t.SystemVariable || token._type == TokenType_t.Constant)
                        ? textHighlightingWithLabels.RuleControllerVariables : textHighlightingWithLabels.RuleControllerCommands;
                    data.Color = rule?.Color;
                    _completionItems.Add(data);
                }
                _completionItems.Sort((x, y) => ControllerTokenCompletionData.Compare(x, y));
            }

            _editor.SyntaxHighlighting = textHighlightingWithLabels;
            _textHighlightingWithLabels = textHighlightingWithLabels;
            _foldingProvider = new FoldingProvider(_editor, new BASICFoldingStrategy(_editor));
        }

        public override void Dispose()
        {
            _foldingProvider.Dispose();
            base.Dispose();
        }

        protected override string SnippetsFilePathName => "Jalvador.MotionPerfect.Editor.BAS.SnippetsDefinitions_BAS.xml";

        public override FoldingProvider FoldingProvider => _foldingProvider;

        public override string InternalID => ID;
    }
}
