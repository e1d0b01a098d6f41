using System;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// The handlers installed under "App.MainWindowOpen" (MainWindowOpenDelegate), told when the
    /// main window opens or closes.
    /// </summary>
    public static class RegistryMainWindowOpen
    {
        /// <summary>
        /// Calls every installed handler; a failing handler is logged and the rest are still called.
        /// </summary>
        public static void InvokeAll(IMainWindow mw, bool opened)
        {
            App app = App.Current;
            if (app == null)
                return;
            foreach (object component in app.FindInstalledComponents(AppTarget.MainWindowOpen))
            {
                MainWindowOpenDelegate handler = component as MainWindowOpenDelegate;
                if (handler == null)
                    continue;
                try
                {
                    handler(mw, opened);
                }
                catch (Exception ex)
                {
                    Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                }
            }
        }
    }
}
