namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Super Interface for the basic values of an settings and configuration element
    /// </summary>
    public interface IFunctionalitySettings
    {
        /// <summary>
        /// Key is the identity; Name and Description are for display. IsAccessible controls whether
        /// the element is shown.
        /// </summary>
        string Key { get; }
        string Name { get; }
        string Description { get; }
        bool IsAccessible { get; set; }
    }
}
