/*
 * Exposes a modification count and a SetModified call.
 */
namespace Jalvador.SharedLibrary
{
    public interface IModifiable
    {
        int ModificationCount { get; }
        void SetModified();
    }
}
