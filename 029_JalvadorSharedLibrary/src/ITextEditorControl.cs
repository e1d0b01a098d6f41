namespace Jalvador.SharedLibrary
{
    using Jalvador.SharedLibrary.TextEditing;


    /// <summary>
    /// Indicates a control with text editing capabilities.
    /// </summary>
    public interface ITextEditorControl
    {
        /// <summary>
        /// Returns the text editor associated with this control.
        /// </summary>
        TextProjectItemEditorBase TextEditor
        {
            get;
        }

    }
}
