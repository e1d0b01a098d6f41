namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Interface to support on hover datatypes
    /// </summary>
    public interface IHasTypeDefinition
    {
        /// <summary>
        /// Type shown when hovering over the symbol.
        /// </summary>
        TypeDefinition TypeDefinition { get; }
    }
}
