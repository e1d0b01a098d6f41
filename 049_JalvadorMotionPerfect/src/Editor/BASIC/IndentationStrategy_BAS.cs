/*
 * Supplies the BASIC editor's indentation strategy, adding GOTO/GOSUB label navigation and
 * settings-based format options. FindScopeMatch first defers to the base class and only handles
 * jump keywords when the base finds no scope partner. It then takes the label after the keyword
 * and resolves it through the program's code labels, moving the caller's position to the label's
 * line. The label and keyword rules are read from the editor's current highlighting definition, so
 * they are null when that definition is of another type.
 */
using System;
using System.Text.RegularExpressions;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Indentation;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.TextEditing;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.MotionPerfect.Editor.BASIC
{
    /// <summary>
    /// IndentationStrategy_BAS
    /// </summary>
    public class IndentationStrategy_BAS : IndentationStrategy_BAS_base
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="editor"></param>
        /// <param name="settings"></param>
        public IndentationStrategy_BAS(ProgramEditor editor, IIndentationStrategySettings settings)
            :
            base(editor, settings)
        {
        }

#region FindScopeMatch

        /// <summary>
        /// FindScopeMatch 
        /// </summary>
        /// <param name="matchLineIndex"></param>
        /// <param name="matchWordPos"></param>
        /// <returns></returns>
        public override bool FindScopeMatch(ref int matchLineIndex, ref int matchWordPos)
        {
            // A scope match found by the base strategy wins; label navigation is only the
            // fallback.
            if (base.FindScopeMatch(ref matchLineIndex, ref matchWordPos))
            {
                return true;
            }

            TextDocument doc = Editor.Document;
            DocumentLine line = doc.Lines[matchLineIndex];
            string lineText = doc.GetText(line);
            // A keyword inside a comment or quoted string is not code, so it never navigates.
            if (Parser_BAS.IsInCommentOrQuotedString(lineText, matchWordPos) != Parser_BAS.InQuoteOrComment.Outside)
            {
                return false;
            }
            Int32 word_startPos, word_len;
            // Takes the bracket or word under the caret; with neither there is nothing to match.
            if (!Parser_BAS.GetBracketOrWordAtPos(lineText, matchWordPos, out word_startPos, out word_len))
            {
                return false;
            }
            string word = lineText.Substring(word_startPos, word_len);
            // Only the GOTO and GOSUB keywords lead to a label lookup; every other word ends with
            // false.
            if (StringsEqual(word, "GOTO") || StringsEqual(word, "GOSUB"))
            {
                HighlightDefinitionWithLabels hdwl = Editor.SyntaxHighlighting as HighlightDefinitionWithLabels;
                if (hdwl != null && hdwl.RuleCurrentLabels != null)
                {
                    // Searches the current-labels pattern from the character just after the
                    // keyword, so the label may follow spaces.
                    Match m = hdwl.RuleCurrentLabels.Regex.Match(lineText, word_startPos + word_len);
                    if (m.Success)
                    {
                        ProgramEditor pe = Editor as ProgramEditor;
                        if (pe != null)
                        {
                            String labelName = m.Value;
                            // The lookup is filtered by a code location built from the keyword's
                            // own line and column, so which label is found can depend on where the
                            // jump is written.
                            var foundLabel = pe.Program.CodeLabels.FindLabel(labelName, pe.Context.CreateCodeElementFilter(new CodeLocation(pe.Program) { Line = matchLineIndex, Column = matchWordPos }).FilterElement);
                            if (foundLabel != null)
                            {
                                // Both ref arguments are changed only on success; on every false
                                // return they keep the values passed in.
                                matchLineIndex = foundLabel.Line;
                                // The column is the start of the match's second group, measured in
                                // the jump line's text.
                                matchWordPos = m.Groups[2].Index;
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

#endregion

        public override FormatProgramOptions CreateFormatOptions(bool enableIndentation, bool formatWhiteSpaces)
        {
            // Whitespace rules come from one integer in the shared settings, unpacked by
            // CreateFromInteger.
            return new FormatProgramOptions(enableIndentation, formatWhiteSpaces, FormatWhiteSpaceOptions.CreateFromInteger(SharedLib_SettingsProxy.Default.WhiteSpaceFormatOptions));
        }

        /// <summary>
        /// Null when the active highlighting is not a HighlightDefinitionWithLabels.
        /// </summary>
        public override HighlightingRule LabelRule => (Editor.SyntaxHighlighting as HighlightDefinitionWithLabels)?.RuleLabelDeclaration;

        /// <summary>
        /// Null unless the active highlighting is the BASIC definition.
        /// </summary>
        public override HighlightingRule KeywordRule => (Editor.SyntaxHighlighting as HighlightDefinition_BAS)?.RuleControllerCommands;
    }
}
