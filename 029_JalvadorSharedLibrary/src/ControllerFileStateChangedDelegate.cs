/*
 * Handler reporting a controller file state change, sent by an IController.
 */
namespace Jalvador.SharedLibrary
{
    public delegate void ControllerFileStateChangedDelegate(IController sender, ControllerFileStateEventArgs args);
}
