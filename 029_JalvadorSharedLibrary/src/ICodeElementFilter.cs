/*
 * Predicate over CodeLineElement values; FilterElement returns the decision as a bool.
 */
namespace Jalvador.SharedLibrary
{
    public interface ICodeElementFilter
    {
        bool FilterElement(CodeLineElement element);
    }
}
