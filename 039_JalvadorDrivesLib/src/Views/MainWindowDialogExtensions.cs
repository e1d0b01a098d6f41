using System;
using System.Windows;
using System.Windows.Threading;
using Jalvador.SharedLibrary;
using Jalvador.Themes;

namespace Jalvador.DrivesLib.Views
{
    /// <summary>
    /// The drives' form of the main window's child dialogs, which names whether the dialog waits
    /// for the application to be idle before it opens.
    /// </summary>
    internal static class MainWindowDialogExtensions
    {
        public static bool? ShowChildDialog(this IMainWindow mainWindow, FrameworkElement sender, Window dlg, bool waitForIdle, WindowLocation location)
        {
            if (waitForIdle)
                dlg.Dispatcher.Invoke(new Action(() => { }), DispatcherPriority.ApplicationIdle);
            return mainWindow.ShowChildDialog(sender, dlg, true, location);
        }
    }
}
