/*
 * Callback receiving the controller that sent an event and its message text.
 */
namespace Jalvador.SharedLibrary
{
    public delegate void AsyncControllerEventMessageHandler(IController sender, string eventMsg);
}
