/*
 * Derives from the unsupported-type exception, passing the item name and type straight through.
 */
namespace Jalvador.SharedLibrary
{
    public class ProjectItemUnknownTypeException : ProjectItemUnsupportedTypeException
    {
        public ProjectItemUnknownTypeException(string itemName, string itemType) : base(itemName, itemType) { }
    }
}
