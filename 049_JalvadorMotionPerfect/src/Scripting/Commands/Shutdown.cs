/*
 * Script command that exits the application by calling Solution.Instance.ExitApp through the UI
 * context, then returns an empty string.
 */
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect.Scripting.Commands
{
    class Shutdown : CommandBase
    {
        protected override string Execute(string[] arguments, Jalvador.CommunicationsLibrary.ICommunicationsContext context)
        {
            CancelableOperation.ExecuteInUIContext(oc =>
            {
                Solution.Instance.ExitApp();
            }, 0);
            return string.Empty;
        }
    }
}
