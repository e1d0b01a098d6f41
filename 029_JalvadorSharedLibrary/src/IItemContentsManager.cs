/*
 * Manages the stored content behind project items: renaming or deleting an item's content and
 * serializing or deserializing a document control.
 */
namespace Jalvador.SharedLibrary
{
    public interface IItemContentsManager
    {
        void RenameItemsContent(IItemBase item, string newName);
        void DeleteItemsContent(IItemBase item);
        void Serialize(IDocumentControl item);
        void Deserialize(IDocumentControl item);
    }
}
