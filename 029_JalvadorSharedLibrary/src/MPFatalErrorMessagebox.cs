/*
 * Static helpers that show a modal TaskDialog built by MPMessageBox and return the result the user
 * picked. Each convenience overload fills in defaults and funnels into _Show, which wraps all
 * settings into one initializer delegate. The initializer overload then creates the box, shows its
 * window with ShowDialog and reads Result after the window closes.
 */
using Pelrorix.Windows.Controls;
using System.Windows;
namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Code-free shortcut to fast create simple <see cref="TaskDialog"/> messages without any buttons with specific function.
    /// Note: If any function is required from a button, you'll have to reimplement this class.
    /// </summary>
    public class MPFatalErrorMessageBox
    {
        /// <summary>
        /// Header and content only, with custom button captions. Detail and footer are null and the
        /// footer icon is None.
        /// </summary>
        public static TaskDialogResult Show(MPMessageBox.Outlook outlook, object header, object content, string[] userButtons, TaskDialogResult defaultResult, bool closeOnDisconnect = true)
        {
            return Show(outlook, header, content, null, null, TaskDialogIcon.None,
                userButtons, defaultResult, closeOnDisconnect);
        }

        public static TaskDialogResult Show(MPMessageBox.Outlook outlook, object header, object content, TaskDialogButton button, TaskDialogResult defaultResult, bool closeOnDisconnect = true)
        {
            return Show(outlook, header, content, null, null, TaskDialogIcon.None,
                button, defaultResult, closeOnDisconnect);
        }

        public static TaskDialogResult Show(MPMessageBox.Outlook outlook, object header, object content, 
            object detail, object footer, TaskDialogIcon footerIcon, TaskDialogButton button, TaskDialogResult defaultResult, bool closeOnDisconnect = true)
        {
            return _Show(outlook, header, content, detail, footer, footerIcon, button, defaultResult, closeOnDisconnect);
        }

        public static TaskDialogResult Show(MPMessageBox.Outlook outlook, object header, object content,
            object detail, object footer, TaskDialogIcon footerIcon, string[] customButtons, TaskDialogResult defaultResult, bool closeOnDisconnect = true)
        {
            return _Show(outlook, header, content, detail, footer, footerIcon, customButtons, defaultResult, closeOnDisconnect);
        }

        /// <summary>
        /// button is typed object so that both a TaskDialogButton value and a string array of
        /// captions travel the same path into the initializer.
        /// </summary>
        private static TaskDialogResult _Show(MPMessageBox.Outlook outlook, object header, object content,
            object detail, object footer, TaskDialogIcon footerIcon, object button, TaskDialogResult defaultResult, bool closeOnDisconnect)
        {
            return Show(d =>
                {
                    d.outlook = outlook;
                    d.header = header;
                    d.content = content;
                    d.detail = detail;
                    d.footer = footer;
                    d.footerIcon = footerIcon;
                    d.button = button;
                    d.defaultResult = defaultResult;
                    d.closeOnDisconnect = closeOnDisconnect;
                });
        }

        /// <summary>
        /// Simplest form: a single OK button, with OK also as the default result.
        /// </summary>
        public static TaskDialogResult Show(MPMessageBox.Outlook outlook, object header, object content, bool closeOnDisconnect = true)
        {
            return Show(outlook, header, content, null, null, TaskDialogIcon.None, TaskDialogButton.OK, TaskDialogResult.OK, closeOnDisconnect);
        }

        public static TaskDialogResult Show(MPMessageBox.MP3MessageBoxInitializationHandler initializer)
        {
            var mb = MPMessageBox.CreateAndInitialize(null, initializer);
            var dlg = mb.dlg;
            // ShowDialog blocks until the window closes, so Result read on the next line holds the
            // final choice.
            dlg.TaskDialogWindow.ShowDialog();
            return dlg.Result;
        }
    }
}
