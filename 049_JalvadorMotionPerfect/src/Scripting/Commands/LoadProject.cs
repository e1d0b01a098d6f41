/*
 * Script command that loads the project file named by the first argument, with quotes trimmed,
 * through the main window's project manager on the UI context, and returns that trimmed file name.
 */
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect.Scripting.Commands
{
    class LoadProject : CommandBase
    {
        protected override string Execute(string[] arguments, Jalvador.CommunicationsLibrary.ICommunicationsContext context)
        {
            var mw = MPSingletons.MainWindow;
            var filename = TrimQuotes(arguments[0]);

            CancelableOperation.ExecuteInUIContext(oc =>
            {
                mw.ProjectManager.LoadProject(filename, mw);
            }, 0);

            return filename;
        }
    }
}
