/*
 * Parameterless callback for objects told that their docked state has changed.
 */
namespace Jalvador.SharedLibrary
{
    public interface IDockedStateChangedHandler
    {
        void OnDockedStateChanged();
    }
}
