using System;
using System.Linq;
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
        public static bool RunTryCatchBlock(this IMainWindow mainWindow, Action action, string title, Func<Exception, bool> isSilent = null)
        {
            return RunTryCatchBlock(mainWindow, action, title, isSilent, true);
        }

        /// <summary>
        /// As above, with the general error title.
        /// </summary>
        public static bool RunTryCatchBlock(this IMainWindow mainWindow, Action action, Func<Exception, bool> isSilent)
        {
            return RunTryCatchBlock(mainWindow, action, Properties.Localizable.StrError, isSilent, true);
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

        /// <summary>
        /// Shows a child dialog with no sender element, as IMainWindow.ShowChildDialog does.
        /// </summary>
        public static bool? ShowChildDialog(this IMainWindow mainWindow, Window dlg, bool closeOnDisconnect)
        {
            return mainWindow.ShowChildDialog(null, dlg, closeOnDisconnect);
        }

        /// <summary>
        /// Shows a child dialog as IMainWindow.ShowChildDialog does; with useAnimation its content
        /// fades in as it opens.
        /// </summary>
        public static bool? ShowChildDialog(this IMainWindow mainWindow, FrameworkElement sender, Window dlg, bool useAnimation, WindowLocation location)
        {
            if (useAnimation && dlg.Content is UIElement content)
            {
                content.Opacity = 0;
                dlg.Loaded += delegate {
                    content.BeginAnimation(UIElement.OpacityProperty, new System.Windows.Media.Animation.DoubleAnimation(0, 1, new Duration(TimeSpan.FromMilliseconds(250))));
                };
            }
            return mainWindow.ShowChildDialog(sender, dlg, true, location);
        }

        /// <summary>
        /// Shows a child window at windowLocation: as IMainWindow.ShowChildDialog does when isDialog
        /// is set, else without waiting for it (owned by the main window; the result is then null).
        /// </summary>
        public static bool? ShowChildDialog(this IMainWindow mainWindow, FrameworkElement sender, Window dlg, WindowLocation windowLocation, bool isDialog)
        {
            if (isDialog)
                return mainWindow.ShowChildDialog(sender, dlg, true, windowLocation);
            dlg.Owner = mainWindow.Window;
            dlg.Show();
            return null;
        }

        /// <summary>
        /// Asks before programs that already exist are changed; true when none exists or the user
        /// agrees to overwrite them.
        /// </summary>
        public static bool ConfirmProgramOverwite(this Window parent, params IProgramSectionEditHelper[] programs)
        {
            var existing = programs.Where(p => p.ProgramExists).Select(p => p.ProgramName).ToArray();
            if (existing.Length == 0)
                return true;
            return MPMessageBox.Show(MPMessageBox.Outlook.Question, parent, Properties.Localizable.StrOverwriteExisting,
                string.Join(Environment.NewLine, existing), Pelrorix.Windows.Controls.TaskDialogButton.YesNo,
                Pelrorix.Windows.Controls.TaskDialogResult.No) == Pelrorix.Windows.Controls.TaskDialogResult.Yes;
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

        /// <summary>
        /// Runs the action later on the main window's dispatcher, reporting a failure as
        /// RunTryCatchBlock does.
        /// </summary>
        public static void BeginRunTryCatchBlock(this IMainWindow mainWindow, Action action)
        {
            var dispatcher = mainWindow?.Window?.Dispatcher ?? System.Windows.Threading.Dispatcher.CurrentDispatcher;
            dispatcher.BeginInvoke(new Action(() => RunTryCatchBlock(mainWindow, action)));
        }

        /// <summary>
        /// Tells that a file was written and offers to open its folder with the file selected.
        /// </summary>
        public static void OpenFolderSelectFile(this Window window, string fileName, string header, string content)
        {
            var result = MPMessageBox.Show(MPMessageBox.Outlook.Information, window, header, content, null, null,
                Pelrorix.Windows.Controls.TaskDialogIcon.None,
                new[] { Properties.Localizable.StrOpenFolderLocation, Properties.Localizable.StrClose },
                Pelrorix.Windows.Controls.TaskDialogResult.Button2);
            if (result == Pelrorix.Windows.Controls.TaskDialogResult.Button1)
                System.Diagnostics.Process.Start("explorer.exe", "/select,\"" + fileName + "\"");
        }
    }
}
