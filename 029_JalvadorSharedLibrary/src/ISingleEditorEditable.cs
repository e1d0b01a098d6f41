using Jalvador.SharedLibrary;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// So that Documents can give access to last editor
    /// </summary>
    public interface ISingleEditorEditable
    {
        /// <summary>
        /// Last editor opened for the document; it can be null when no editor is open.
        /// </summary>
        IDocumentControl Editor
        {
            get;
            set;
        }
    }
}
