using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Editing;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// The direct editor's completion window: AvalonEdit's, closed with the Escape key like the
    /// editor popup it opens over.
    /// </summary>
    public class CompletionWindowEx : CompletionWindow
    {
        public CompletionWindowEx(TextArea textArea)
            : base(textArea)
        {
        }

        protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (!e.Handled && e.Key == System.Windows.Input.Key.Escape)
            {
                e.Handled = true;
                Close();
            }
        }
    }
}
