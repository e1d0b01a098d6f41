namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// What a module control factory creates a module under.
    /// </summary>
    public interface IModuleParent
    {
    }
}
