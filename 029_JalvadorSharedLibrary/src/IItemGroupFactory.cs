/*
 * Creates an item group from an ID, name, project and controller.
 */
namespace Jalvador.SharedLibrary
{
    public interface IItemGroupFactory
    {
        IItemGroup CreateGroup(string groupId, string groupName, IProject project, IController controller);
    }
}
