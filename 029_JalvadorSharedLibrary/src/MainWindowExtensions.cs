using System;
using System.Windows;
using Jalvador.Themes;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Runs UI actions for the main window so that a failure is reported to the user instead of
    /// ending the program.
    /// </summary>
    public static class MainWindowExtensions
    {
        /// <summary>
        /// Returns false when the action threw; the error is shown unless messageOnError is false,
        /// and it is always logged.
        /// </summary>
        public static bool RunTryCatchBlock(this IMainWindow mainWindow, Action action, bool messageOnError = true)
        {
            return RunTryCatchBlock(mainWindow, action, Properties.Localizable.StrError, null, messageOnError);
        }

        /// <summary>
        /// Exceptions that isSilent accepts (a cancel, for example) end the action without a
        /// message.
        /// </summary>
        public static bool RunTryCatchBlock(this IMainWindow mainWindow, Action action, string title, Func<Exception, bool> isSilent)
        {
            return RunTryCatchBlock(mainWindow, action, title, isSilent, true);
        }

        /// <summary>
        /// Opens the item in its default editor and, when asked, brings that editor to front.
        /// </summary>
        public static IDocumentControl OpenDefaultEditor(this IMainWindow mainWindow, IItemBase item, bool activate = true)
        {
            var documentControl = mainWindow.OpenProgramEditor(item, new EditorOpenArgs(EditorOpenArgs.Purpose.Default));
            if (activate)
                documentControl?.Container?.Activate();
            return documentControl;
        }

        /// <summary>
        /// Shows a child dialog as IMainWindow.ShowChildDialog does; with isTopMost the dialog stays
        /// above all other windows while it is open.
        /// </summary>
        public static bool? ShowChildDialog(this IMainWindow mainWindow, FrameworkElement sender, Window dlg, bool isTopMost, WindowLocation location, bool closeOnDisconnect = true)
        {
            if (isTopMost)
                dlg.Topmost = true;
            return mainWindow.ShowChildDialog(sender, dlg, closeOnDisconnect, location);
        }

        private static bool RunTryCatchBlock(IMainWindow mainWindow, Action action, string title, Func<Exception, bool> isSilent, bool messageOnError)
        {
            try
            {
                action();
                return true;
            }
            catch (Exception ex)
            {
                if (isSilent != null && isSilent(ex))
                    return false;
                if (messageOnError)
                    MPErrorReport.ReportError((object)mainWindow?.Window, title, ex);
                else
                    Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                return false;
            }
        }
    }
}
