using ICSharpCode.AvalonEdit.Editing;
using System.Windows.Input;

namespace Jalvador.SharedLibrary.TextEditing
{
    /// <summary>
    ///   Laid over the editor's input while the debug script UI is shown: typed text and the editing
    ///   keys go to <see cref="DbgEditorScript"/>, which writes them to the script being recorded.
    /// </summary>
    public class DebugScriptTextAreaInputHandler : TextAreaStackedInputHandler
    {
        public DebugScriptTextAreaInputHandler(TextArea textArea) : base(textArea)
        {
        }

        public override void Attach()
        {
            base.Attach();
            TextArea.PreviewTextInput += TextArea_PreviewTextInput;
            TextArea.PreviewKeyDown += TextArea_PreviewKeyDown;
        }

        public override void Detach()
        {
            TextArea.PreviewTextInput -= TextArea_PreviewTextInput;
            TextArea.PreviewKeyDown -= TextArea_PreviewKeyDown;
            base.Detach();
        }

        private void TextArea_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            DbgEditorScript.DumpTyped(TextArea, e.Text);
        }

        private void TextArea_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The keys that edit without text input are recorded as the text they stand for.
            switch (e.Key)
            {
                case Key.Return: DbgEditorScript.DumpTyped(TextArea, "\n"); break;
                case Key.Delete: DbgEditorScript.DumpTyped(TextArea, "\u007F"); break;
                case Key.Tab: DbgEditorScript.DumpTyped(TextArea, "\t"); break;
                case Key.Back: DbgEditorScript.DumpTyped(TextArea, "\b"); break;
            }
        }
    }
}
