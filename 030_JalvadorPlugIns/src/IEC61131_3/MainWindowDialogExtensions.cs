using System.Windows;
using System.Windows.Controls;
using Jalvador.SharedLibrary;
using Jalvador.Themes;

namespace Jalvador.PlugIns.IEC61131_3
{
    /// <summary>
    /// The plug-in's form of the main window's child dialogs, which names whether the user may
    /// switch to the dialog's parent window while it is open. The main window's child dialogs are
    /// owned by the parent window, which stays reachable, so the dialog is shown the same way.
    /// </summary>
    internal static class MainWindowDialogExtensions
    {
        public static bool? ShowChildDialog(this IMainWindow mainWindow, FrameworkElement sender, Window dialog, bool closeOnDisconnect = true,
                                            bool allowShowParentWindowSwitch = false, WindowLocation windowLocation = WindowLocation.CenterScreen)
        {
            return mainWindow.ShowChildDialog(sender, dialog, closeOnDisconnect, windowLocation);
        }

        public static bool? ShowTreeViewItemChildDialog(this IMainWindow mainWindow, TreeViewItem sender, Window dialog, bool closeOnDisconnect = true,
                                                        bool allowShowParentWindowSwitch = false)
        {
            return mainWindow.ShowTreeViewItemChildDialog(sender, dialog, closeOnDisconnect);
        }
    }
}
