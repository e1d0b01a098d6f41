namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// The serializer used to load an unload editor content to registry for project files
    /// </summary>
    public interface IDocumentContentSerializer
    {
        /// <summary>
        /// Loads the document content to xmlRegistry
        /// </summary>
        /// <param name="registry">Xml registry to serialize</param>
        /// <param name="document">Document control where to load the content</param>
        /// <param name="userSettings"><see langword="true"/> to load user editor settings; otherwise <see langword="false"/> to load project editor setings</param>
        void Serialize(XmlRegistry registry, IDocumentControl document, bool userSettings);

        /// <summary>
        /// Loads the document content from xmlRegistry
        /// </summary>
        /// <param name="registry">Xml registry to deserialize</param>
        /// <param name="document">Document control from where to load the content</param>
        /// <param name="userSettings"><see langword="true"/> to load user editor settings; otherwise <see langword="false"/> to load project editor setings</param>
        void Deserialize(XmlRegistry registry, IDocumentControl document, bool userSettings);

        /// <summary>
        /// Called every time when an item is about to be renamed.
        /// </summary>
        /// <param name="registry">Registry that holds document data/params.</param>
        /// <param name="item">Item being renamed.</param>
        /// <param name="newName">New name ot item.</param>
        void RenameItemsContent(XmlRegistry registry, IItemBase item, string newName);

        /// <summary>
        /// Called every time when an item's content is being deleted from the file
        /// </summary>
        /// <param name="registry">Registry that holds document data/params</param>
        /// <param name="item">Item being removed.</param>
        void DeleteItemsContent(XmlRegistry registry, IItemBase item);
    }
}
