namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Indicates a document editor that supports debugging capabilities.
    /// </summary>
    public interface IRunnableDocumentEditor : IDocumentEditor
    {
        /// <summary>
        /// Controller process the editor runs in.
        /// </summary>
        int Process
        {
            get;
        }

        /// <summary>
        /// Prepare the editor for its execution. This operation can fail.
        /// The method should normally be called by the item model.
        /// </summary>
        /// <param name="messageOnError">Indicates whether the method should display any message.</param>
        /// <returns>Returns true if the editor was successfully prepared. Otherwise, false.</returns>
        bool PrepareForRun(bool messageOnError);
    }
}
