using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Static access to the running application and, through it, to its main window, controller
    /// and command queue. The host sets App once it has created the application; until then all
    /// of them are null.
    /// </summary>
    public static class MPSingletons
    {
        public static IApplication App { get; set; }

        public static IMainWindow MainWindow
        {
            get { return App?.MainWindow; }
        }

        public static IController Controller
        {
            get { return App?.Controller; }
        }

        public static CommandQueue CommandQueue
        {
            get { return Controller?.CommandQueue; }
        }
    }
}
