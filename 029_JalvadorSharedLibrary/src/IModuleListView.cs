namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// A view that lists the devices of a module.
    /// </summary>
    public interface IModuleListView : IView
    {
    }
}
