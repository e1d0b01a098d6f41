/*
 * Keeps a Structured Text command-template popup in step with the editor caret. On each caret move
 * it reparses the text from the template's start offset up to the caret, which rebuilds the shared
 * parameter list and finds the active parameter index. It then filters the command list by these,
 * or closes the popup once the command is complete.
 */
using ICSharpCode.AvalonEdit.Editing;
using System;
using System.Windows;
using System.Windows.Controls;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    public class CommandTemplateWindow_ST : CommandTemplateWindow
    {
        //-----------------------Static Constructors------------------
        static CommandTemplateWindow_ST() { Application.Current.Resources.MergedDictionaries.Add((ResourceDictionary)Application.LoadComponent(new Uri("/IECProjectProvider.MPPlugIn;component/Views/ProgramEditors/CommandTemplateWindow_ST.xaml", UriKind.RelativeOrAbsolute))); }

        //--Constructors
        public CommandTemplateWindow_ST(TextArea textArea) : base(textArea)
        {
        }

        protected override void OnCaretPositionChanged()
        {
            int caretOffset = TextArea.Caret.Offset;
            var doc = TextArea.Document;
            if (doc != null)
            {
                // CountParameters adds to this list, so entries from the previous caret position
                // must go first.
                _parameters.Clear();

                // Offsets handed to the parser are relative to this snippet, so the caret sits at
                // its end.
                string sFullText = doc.GetText(StartOffset, caretOffset - StartOffset);
                bool bCountFinished;
                int paramIndex = -1;
                int offsetToCaret = caretOffset - StartOffset;

                try
                {
                    STParser.CountParameters(sFullText, _commandList.CommandData.ParamDelimiter, OpenBracketSymbol, CloseBracketSymbol, 0, sFullText.Length, offsetToCaret, out bCountFinished, out paramIndex, _parameters);

                    // Closing needs all three conditions: the caret is outside any bracket pair,
                    // counting finished, and automatic closing is on.
                    if (!STParser.IsInBrackets(sFullText, 0, offsetToCaret, OpenBracketSymbol, CloseBracketSymbol)) //check whether caret is between the brackets of a subfunction etc..
                        if (bCountFinished)
                            if (CloseAutomatically)
                            {
                                //Close command-list-window because command lines is finished
                                PopStateOrClose();
                                // Returning here skips filtering a list that is being closed.
                                return;
                            }

                    _commandList.SelectItemFiltering(_parameters, sFullText, paramIndex);
                }
                catch (Exception ex)
                {
                    // Parse errors are logged and swallowed, so the list keeps its last filter
                    // while _parameters stays cleared.
                    Logger.LogMessage(LogMessageType.Error, ex.Message, ex, LogMessageSystemInfo.ApplicationUnknown);
                }

            }
        }
    }
}
