using System.Windows;
using Jalvador.SharedLibrary;
using Jalvador.Themes;

namespace Jalvador.PlugIns.ComboDrive.Views.DriversInstallWizard
{
    /// <summary>
    /// The plug-in's form of the main window's child dialogs, which names whether the dialog
    /// blocks its parent (modal) or is shown beside it.
    /// </summary>
    internal static class MainWindowDialogExtensions
    {
        public static bool? ShowChildDialog(this IMainWindow mainWindow, FrameworkElement sender, Window dlg, bool showDialogBlocksParentDialog, WindowLocation location)
        {
            return mainWindow.ShowChildDialog(sender, dlg, location, isDialog: showDialogBlocksParentDialog);
        }
    }
}
