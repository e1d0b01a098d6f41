/*
 * Static helpers that optionally log an error or warning and then show it in a message box. The
 * overloads differ in whether the owner is a Window or any sender object, and whether the error
 * arrives as an Exception, which is converted via ExceptionInfo.FromException, or as an
 * ExceptionInfo. All of them funnel into four methods: two for errors and two for warnings. When
 * no content is given it defaults to the exception message, and when no flag is given logging
 * defaults to on. Error dialogs take their custom style from a shared resource dictionary.
 */
using System;
using System.Windows;
using Pelrorix.Windows.Controls;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary.UI;

namespace Jalvador.SharedLibrary
{
    public static class MPErrorReport
    {
        /// <summary>
        /// Chains through the ExceptionInfo overload to the one that passes logging on, so the
        /// exception is logged.
        /// </summary>
        public static void ReportError(Window parent, string title, Exception error) { ReportError(parent, title, ExceptionInfo.FromException(error)); }
        public static void ReportError(Window parent, string title, Exception error, bool logMessage) { ReportError(parent, title, ExceptionInfo.FromException(error), logMessage); }

        public static void ReportError(object sender, string title, Exception error) { ReportError(sender, title, ExceptionInfo.FromException(error)); }

        /// <summary>
        /// The exception's message becomes the dialog content; this reaches the full overload with
        /// logging on.
        /// </summary>
        public static void ReportError(Window parent, string title, ExceptionInfo error) { ReportError(parent, title, error, error.Message); }
        public static void ReportError(Window parent, string title, ExceptionInfo error, bool logMessage) { ReportError(parent, title, error, error.Message, logMessage); }

        /// <summary>
        /// Sender form of the same chain, ending in the object-sender full overload with logging
        /// on.
        /// </summary>
        public static void ReportError(object sender, string title, ExceptionInfo error) { ReportError(sender, title, error, error.Message); }
        public static void ReportError(object sender, string title, ExceptionInfo error, bool logMessage) { ReportError(sender, title, error, error.Message, logMessage); }

        /// <summary>
        /// Explicit content and logging flag; only the exception conversion happens here.
        /// </summary>
        public static void ReportError(Window parent, string title, Exception error, object errorContent, bool logMessage)
        { ReportError(parent, title, ExceptionInfo.FromException(error), errorContent, logMessage); }
        public static void ReportError(object sender, string title, Exception error, object errorContent, bool logMessage)
        { ReportError(sender, title, ExceptionInfo.FromException(error), errorContent, logMessage); }
        /// <summary>
        /// A log entry is written only when the content is a string or an error is present.
        /// Non-string content is logged with empty message text. Example: with a UI element as
        /// content and a null error, nothing is logged, but the dialog still appears.
        /// </summary>
        public static void ReportError(Window parent, string title, ExceptionInfo error, object errorContent, bool logMessage)
        {
            if (logMessage) { if ((errorContent is string) || (error != null)) { Logger.LogMessage(LogMessageType.Error, errorContent is string ? errorContent.ToString() : string.Empty, error, LogMessageSystemInfo.None); } }
            // Error dialog: error look, title as header, the content as body, no detail or footer,
            // and a single OK button, which is also the default result. Its custom style comes
            // from the shared resource dictionary.
            MPMessageBox.Show(parent, new MPMessageBox.MP3MessageBoxInitializationHandler(d => { d.outlook = MPMessageBox.Outlook.Error; d.header = title; d.content = errorContent; d.detail = null; d.footer = null; d.footerIcon = TaskDialogIcon.None; d.button = TaskDialogButton.OK; d.defaultResult = TaskDialogResult.OK; d.customStyle = _resources.SendReportLinkStyle; }));
        }
        /// <summary>
        /// Mirrors the Window version, with an arbitrary sender passed to the message box instead
        /// of an owner window.
        /// </summary>
        public static void ReportError(object sender, string title, ExceptionInfo error, object errorContent, bool logMessage)
        {
            if (logMessage) { if ((errorContent is string) || (error != null)) { Logger.LogMessage(LogMessageType.Error, errorContent is string ? errorContent.ToString() : string.Empty, error, LogMessageSystemInfo.None); } }
            MPMessageBox.Show(sender, new MPMessageBox.MP3MessageBoxInitializationHandler(d => { d.outlook = MPMessageBox.Outlook.Error; d.header = title; d.content = errorContent; d.detail = null; d.footer = null; d.footerIcon = TaskDialogIcon.None; d.button = TaskDialogButton.OK; d.defaultResult = TaskDialogResult.OK; d.customStyle = _resources.SendReportLinkStyle; }));
        }

        /// <summary>
        /// No exception is involved, yet logging stays on, so string content is still written to
        /// the log.
        /// </summary>
        public static void ReportError(Window parent, string title, object errorContent) { ReportError(parent, title, ExceptionInfo.FromException(null), errorContent); }
        public static void ReportError(object sender, string title, object errorContent) { ReportError(sender, title, ExceptionInfo.FromException(null), errorContent); }
        public static void ReportError(Window parent, string title, Exception error, object errorContent) { ReportError(parent, title, ExceptionInfo.FromException(error), errorContent); }
        public static void ReportError(object sender, string title, Exception error, object errorContent) { ReportError(sender, title, ExceptionInfo.FromException(error), errorContent); }
        /// <summary>
        /// The content-only overloads land here and switch logging on.
        /// </summary>
        public static void ReportError(Window parent, string title, ExceptionInfo error, object errorContent) { ReportError(parent, title, error, errorContent, true); }
        public static void ReportError(object sender, string title, ExceptionInfo error, object errorContent) { ReportError(sender, title, error, errorContent, true); }

        /// <summary>
        /// Warning without details; logging is on by way of the overload at the ExceptionInfo step.
        /// </summary>
        public static void DisplayWarning(Window parent, string title, object errorContent) { DisplayWarning(parent, title, errorContent, null, ExceptionInfo.FromException(null)); }
        public static void DisplayWarning(object sender, string title, object errorContent) { DisplayWarning(sender, title, errorContent, null, ExceptionInfo.FromException(null)); }

        public static void DisplayWarning(Window parent, string title, Exception error) { DisplayWarning(parent, title, ExceptionInfo.FromException(error)); }
        public static void DisplayWarning(object sender, string title, Exception error) { DisplayWarning(sender, title, ExceptionInfo.FromException(error)); }

        /// <summary>
        /// The exception's message becomes the content, and the exception itself is logged with it.
        /// </summary>
        public static void DisplayWarning(Window parent, string title, ExceptionInfo error) { DisplayWarning(parent, title, error.Message, null, error); }
        public static void DisplayWarning(object sender, string title, ExceptionInfo error) { DisplayWarning(sender, title, error.Message, null, error); }

        public static void DisplayWarning(Window parent, string title, object errorContent, object details, Exception error) { DisplayWarning(parent, title, errorContent, details, ExceptionInfo.FromException(error)); }
        public static void DisplayWarning(object sender, string title, object errorContent, object details, Exception error) { DisplayWarning(sender, title, errorContent, details, ExceptionInfo.FromException(error)); }
        /// <summary>
        /// Sets logging on for warnings that omit the flag.
        /// </summary>
        public static void DisplayWarning(Window parent, string title, object errorContent, object details, ExceptionInfo error) { DisplayWarning(parent, title, errorContent, details, error, true); }
        public static void DisplayWarning(object sender, string title, object errorContent, object details, ExceptionInfo error) { DisplayWarning(sender, title, errorContent, details, error, true); }

        public static void DisplayWarning(Window parent, string title, object errorContent, object details, Exception error, bool logMessage)
        { DisplayWarning(parent, title, errorContent, details, ExceptionInfo.FromException(error), logMessage); }

        public static void DisplayWarning(object sender, string title, object errorContent, object details, Exception error, bool logMessage)
        { DisplayWarning(sender, title, errorContent, details, ExceptionInfo.FromException(error), logMessage); }

        /// <summary>
        /// Same logging rule as for errors, but at warning level.
        /// </summary>
        public static void DisplayWarning(Window parent, string title, object errorContent, object details, ExceptionInfo error, bool logMessage)
        {
            if (logMessage) { if ((errorContent is string) || (error != null)) { Logger.LogMessage(LogMessageType.Warning, errorContent is string ? errorContent.ToString() : string.Empty, error, LogMessageSystemInfo.None); } }
            // Unlike the error dialogs, warnings pass their details object through to the message
            // box and use no custom style.
            MPMessageBox.Show(MPMessageBox.Outlook.Warning, parent, title, errorContent, details, null, TaskDialogIcon.None, TaskDialogButton.OK, TaskDialogResult.OK, true);
        }

        public static void DisplayWarning(object sender, string title, object errorContent, object details, ExceptionInfo error, bool logMessage)
        {
            if (logMessage) { if ((errorContent is string) || (error != null)) { Logger.LogMessage(LogMessageType.Warning, errorContent is string ? errorContent.ToString() : string.Empty, error, LogMessageSystemInfo.None); } }
            MPMessageBox.Show(MPMessageBox.Outlook.Warning, sender, title, errorContent, details, null, TaskDialogIcon.None, TaskDialogButton.OK, TaskDialogResult.OK, true);
        }

        /// <summary>
        /// Created once when the type is initialized and shared by every error dialog for its link
        /// style.
        /// </summary>
        private static MPErrorReportResourceDictionary _resources = new MPErrorReportResourceDictionary();

        /// <summary>
        /// The message is the dialog's content under the general error title; it is logged with the exception.
        /// </summary>
        public static void ReportError(Window owner, object message, Exception e) { ReportError(owner, Properties.Localizable.StrError, e, message); }
    }
}
