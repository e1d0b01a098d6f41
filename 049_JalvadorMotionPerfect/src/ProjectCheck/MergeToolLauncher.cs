/*
 * Runs an external merge tool while a modal warning dialog is shown over a parent window, and
 * returns only after that dialog closes. A worker thread starts the process and polls it.
 * Meanwhile the UI thread waits in ShowDialog, whose nested loop keeps handling the dialog and the
 * actions the worker posts through the captured dispatcher. The two threads share the process and
 * two flags. The dialog's Closing handler either cancels the close or sets terminationRequested,
 * after which the worker kills the tool; in every outcome the worker finally posts a request to
 * close the dialog.
 */
using System;
using Pelrorix.Windows.Controls;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Interop;

namespace Jalvador.MotionPerfect.ProjectCheck
{
    internal class MergeToolLauncher
    {
        /// <summary>
        /// mergeToolExe and args go straight to Process.Start. A failure to start is logged and
        /// reported to the user rather than thrown to the caller.
        /// </summary>
        public static void LaunchAndWait(Window parent, string mergeToolExe, string args)
        {
            // This is needed to allow reentrance calls to the UI dispatcher saved here
            // This allows to handle buttons from the merge tolls while it is running.
            Dispatcher uiDispatcher = Dispatcher.CurrentDispatcher;

            // This not using MPMessageBox to prevent the user does additional modification to the project while in the check
            TaskDialog td = new TaskDialog()
            {
                Header = StringTable.StrExternalMergeToolLaunched,
                Content = StringTable.MsgExternalMergeToolLaunched,
                TaskDialogButton = TaskDialogButton.Cancel,
                Button1Text = StringTable.StrTerminateMergeProcess,
            };
            MPMessageBox.SetOutlook(td, MPMessageBox.Outlook.Warning);
            var tdw = td.TaskDialogWindow;
            // A null parent gives a zero handle and no owner, so the dialog is shown unowned.
            IntPtr handle = parent != null ? new WindowInteropHelper(parent).Handle : IntPtr.Zero;
            td.ParentWindowHandle = handle;
            tdw.ParentWindow = tdw.Owner = parent;
            tdw.ParentWindowHandle = handle;
            tdw.ShowInTaskbar = false;
            tdw.Topmost = false;

            // Set by the Closing handler on the UI thread and polled by the worker to stop
            // waiting.
            bool terminationRequested = false;
            // True while the Closing handler runs, so the worker's posted close does not call
            // Close during a close already in progress.
            bool isClosing = false;
            // Stays null until the worker starts the process; the Closing handler treats null like
            // an exited process.
            Process procMerge = null;
            Thread thMerge = new Thread(
                    () =>
                    {
                        try
                        {
                            procMerge = Process.Start(mergeToolExe, args);
                            // The loop ends when the process exits or when the worker sees a
                            // termination request, checked about every 500 ms.
                            while (!procMerge.HasExited && !terminationRequested)
                            {
                                procMerge.WaitForExit(500); // This will allow the Main thread process pending events
                            }

                            // Reached after a termination request while the tool is still running,
                            // so the process is killed.
                            if (!procMerge.HasExited)
                            {
                                procMerge.Kill();
                            }
                        }
                        catch (System.Exception ex)
                        {
                            Logger.LogMessage(
                                LogMessageType.Error,
                                string.Format("Start merge tool {0} with arguments {1}", mergeToolExe, args),
                                ex);

                            // The error report opens a window, so it is posted to the UI thread's
                            // dispatcher.
                            uiDispatcher.BeginInvoke(new System.Action(() =>
                            {
                                MPErrorReport.ReportError(parent, ex.Message, ex);
                            }
                            ));
                        }
                        finally
                        {
                            // Force close the window
                            uiDispatcher.BeginInvoke(new System.Action(() =>
                            {
                                if (tdw.IsLoaded)
                                {
                                    foreach (Window o in tdw.OwnedWindows)
                                    {
                                        // Close owned windows first
                                        o.Close();
                                    }
                                    // Skipped while the Closing handler runs, because that close
                                    // is already under way.
                                    if (!isClosing)
                                        tdw.Close();
                                }
                            }
                            ));
                        }
                    }
                    );
            thMerge.Start();

            // Attached after the worker starts. It runs on the UI thread each time the user or the
            // worker closes the dialog.
            tdw.Closing +=
                (o, e) =>
                {
                    isClosing = true;
                    try
                    {
                        // If the process never started or has already ended, there is nothing to
                        // stop, so the close proceeds.
                        if (procMerge == null || procMerge.HasExited)
                            return;

                        // The close goes ahead if the user picks the terminate button or if the
                        // tool exited while the question was open; any other answer keeps the
                        // dialog open.
                        if (MPMessageBox.Show(MPMessageBox.Outlook.Error, tdw,
                            StringTable.StrProcessTermination,
                            StringTable.StrMergeTollTerminationWarning,
                            new string[]
                                            {
                                            StringTable.StrTerminateMergeProcess,
                                            StringTable.StrNotYet,
                                            },
                            TaskDialogResult.Cancel, suppressCheckbox: true) == TaskDialogResult.CustomButton1 || // TaskDialogResult.Cancel Dialog is auto closed after this step
                             procMerge.HasExited) // After closing it can check if merge tool is closed
                        {
                           // With suppress check box=true Windows closing does not implicit closes the window
                            // We need to explicit close it
                            terminationRequested = true;
                        }
                        else
                        {
                            // Cancelling keeps the dialog open and leaves the tool running, with
                            // the worker still polling.
                            e.Cancel = true;
                        }
                    }
                    finally
                    {
                        isClosing = false;
                    }
                };
            // Blocks until the dialog closes, while a nested dispatcher loop runs the worker's
            // posted close and error report.
            tdw.ShowDialog();
        }
    }
}
