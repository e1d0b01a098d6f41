/*
 * Declares a similarity test against another value of the same type.
 */
namespace Jalvador.SharedLibrary
{
    public interface ISimilar<T>
    {
        bool IsSimilar(T other);
    }
}
