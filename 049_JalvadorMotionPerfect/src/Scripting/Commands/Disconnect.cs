/*
 * Script command that, whatever its arguments, asks the main window to go to the Disconnected
 * state and returns an empty string.
 */
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect.Scripting.Commands
{
    class Disconnect : CommandBase
    {
        protected override string Execute(string[] arguments, Jalvador.CommunicationsLibrary.ICommunicationsContext context)
        {
            MPSingletons.MainWindow.SetConnectionState(ConnectionState.Disconnected);
            return string.Empty;
        }
    }
}
