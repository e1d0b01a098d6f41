/*
 * Declares a target that runs a quick find with given search parameters.
 */
namespace Jalvador.SharedLibrary
{
    public interface IQuickFindTarget
    {
        void QuickFind(Jalvador.SharedLibrary.IFindReplaceTextParams p);
    }
}
