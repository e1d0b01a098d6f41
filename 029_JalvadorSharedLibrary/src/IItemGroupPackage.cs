/*
 * An item group that also carries a version string and author.
 */
namespace Jalvador.SharedLibrary
{
    public interface IItemGroupPackage : IItemGroup
    {
        string VersionString { get; }
        string Author { get; }
    }
}
