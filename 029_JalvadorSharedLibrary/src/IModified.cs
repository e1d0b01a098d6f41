/*
 * A settable flag recording whether something is modified.
 */
namespace Jalvador.SharedLibrary
{
    public interface IModified
    {
        bool IsModified { get; set; }
    }
}
