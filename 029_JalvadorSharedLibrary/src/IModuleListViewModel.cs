/*
 * View model for a module's list view, with a visibility flag.
 */
namespace Jalvador.SharedLibrary
{
    public interface IModuleListViewModel : IViewModel<IModuleListView>
    {
        IModuleControl Module { get; }
        bool IsVisible { get; }
    }
}
