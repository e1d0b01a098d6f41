/*
 * Checks an item name within a project and returns the failure text through an out parameter.
 */
namespace Jalvador.SharedLibrary
{
    public interface INameValidator
    {
        bool ValidateItemName(IProject project, string name, out string failure);
    }
}
