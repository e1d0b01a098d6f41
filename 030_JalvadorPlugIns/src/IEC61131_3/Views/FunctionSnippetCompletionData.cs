using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Rendering;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.SharedLibrary.TextEditing;
using static Jalvador.SharedLibrary.TextEditing.Snippets;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
   /// <summary>
   /// A completion item for a function block. The call text is generated each time the item is
   /// completed, not when it is created.
   /// </summary>
   internal class FunctionSnippetCompletionData : SnippetCompletionData
   {
      private readonly FunctionBlockInfo _block;

      /// <summary>
      /// The snippet starts with empty code and a priority of 25, above the 10 used for plain
      /// snippets.
      /// </summary>
      public FunctionSnippetCompletionData(FunctionBlockInfo blockInfo) : base(ToSnippetSource(blockInfo), 25) {
         _block = blockInfo;
      }

      public override void Complete(TextArea textArea, ISegment completionSegment, System.EventArgs insertionRequestEventArgs) {

         string text = textArea.Document.Text;
         bool mustUseVariable = false;

         // Walks back from the start of the word being completed to the first newline or character
         // that is not whitespace. The loop stops before index 0, so that character is never checked.
         for(int i = completionSegment.Offset - 1; i > 0; i--) {
            var ch = text[i];
            // A ';' or a newline means the call starts a statement of its own. Any other
            // character that is not whitespace means it is part of an expression, so the call is
            // generated in its other form.
            if(ch == ';' || ch == '\n') { break; }
            if(!char.IsWhiteSpace(ch)) {
               mustUseVariable = true;
               break;
            }
         }


         // The code is rebuilt on every completion because the form of the call depends on where
         // the cursor is.
         this.SnipetSpurce.Code = _block.GenerateCall(_block.DisplayName, !mustUseVariable);

         this.SnipetSpurce.SelectionStart = 0;
         this.SnipetSpurce.SelectionStart = 0;
         if(!mustUseVariable) {
            this.SnipetSpurce.SelectionStart = 0;
            // Statement form: the selection covers the text in front of ":=" only when the snippet
            // Id comes after it.
            var index = this.SnipetSpurce.Code.IndexOf(":=");
            if(index > 0 && this.SnipetSpurce.Code.IndexOf(this.SnipetSpurce.Id) > index)
               this.SnipetSpurce.SelectionLength = index;
         }
         else {
            var index = this.SnipetSpurce.Code.IndexOf(":=");
            // Expression form: selects the bracketed argument list that follows ":=", including
            // both brackets. For example, '(' at 10 and ')' at 20 give a SelectionStart of 10 and
            // a length of 11.
            if(index > 0) {
               var introductionCharIndex = this.SnipetSpurce.Code.IndexOf('(', index + 2);
               if(introductionCharIndex > 0) {
                  var closingCharIndex = STParser.MatchOpeningBracket(this.SnipetSpurce.Code, introductionCharIndex, this.SnipetSpurce.Code.Length - 1, false, '(', ')');
                  if(closingCharIndex > 0) {
                     this.SnipetSpurce.SelectionStart = introductionCharIndex;
                     this.SnipetSpurce.SelectionLength = closingCharIndex - introductionCharIndex + 1;
                  }
               }
            }
         }

         // The selection must be set on the source before the base class inserts the snippet.
         base.Complete(textArea, completionSegment, insertionRequestEventArgs);
      }

      private static SnippetSource ToSnippetSource(FunctionBlockInfo blockInfo) {
         return new SnippetSource() {
            Id = blockInfo.DisplayName,
            Code = string.Empty,
            Shortcut = blockInfo.DisplayName,
            Description = string.Format(SharedLibrary.Properties.Localizable.StrCodeSnippetIsAvailable, blockInfo.DisplayName, blockInfo.DetailedInfo),
            HelpWord = blockInfo.DisplayName,
            Title = blockInfo.DisplayName,
            SelectionStart = 0,
            SelectionLength = 0
         };
      }
   }

}
