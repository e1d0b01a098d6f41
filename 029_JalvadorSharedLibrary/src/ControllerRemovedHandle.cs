/*
 * Callback receiving the IController that has been removed.
 */
namespace Jalvador.SharedLibrary
{
    public delegate void ControllerRemovedHandle(IController c);
}
