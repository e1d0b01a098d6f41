/*
 * Detects and clears a full temp folder. CheckForFullTempPath probes the folder by creating temp
 * files. RunCleanUpUtility shows a task dialog whose CleanUpTempFolderAction buttons call
 * AutoCleanUp, RunWindowsExplorer or RunSystemDiskCleanup. AutoCleanUp deletes files whose path
 * matches the temp-file pattern, reports the counts and then repeats the probe, so success means
 * the folder accepts new temp files again.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Text.RegularExpressions;
using System.Windows.Interop;

using Pelrorix.Windows.Controls;

using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.MotionPerfect
{
	static class TempFileManagement
	{
		/// <summary>
		/// Creates TEST_NUMBER_OF_TEMP_FILES temp files and registers each with a FileCleanupList
		/// that is disposed when the block ends. Any exception, such as Path.GetTempFileName
		/// failing to create a file, is logged and treated as full (true). The out path is set
		/// before the probe, so it holds the temp path in both outcomes.
		/// </summary>
		public static bool CheckForFullTempPath(out string tempFolderPath)
		{
			tempFolderPath = Path.GetTempPath();

			try
			{
				using (FileCleanupList cleanupList = new FileCleanupList(true))
				{
					for (int f = 0; f < TEST_NUMBER_OF_TEMP_FILES; f++)
					{
						cleanupList.Add(Path.GetTempFileName());
					}
				}
			}
			catch (Exception ex)
			{
				Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
				return true;
			}

			return false;
		}

		public static void RunSystemDiskCleanup(Window parent)
		{
			try
			{
				// The Process handle is disposed at once and the program is not waited for. Launch
				// failures are reported to the user.
				using (Process.Start("cleanmgr.exe"))
				{
				}
			}
			catch (Exception e2)
			{
				MPErrorReport.ReportError
				(
					parent,
					Localizable.StrError,
					e2
				);
			}
		}

		public static void RunWindowsExplorer(string tempFolderPath, Window parent)
		{
			try
			{
				// Passing a folder path to Process.Start lets the shell open it.
				using (Process.Start(tempFolderPath))
				{
				}
			}
			catch (Exception e2)
			{
				MPErrorReport.ReportError
				(
					parent,
					Localizable.StrError,
					e2
				);
			}
		}

		private const int TEST_NUMBER_OF_TEMP_FILES = 16;
		/// <summary>
		/// Matched against the whole path, ignoring case, so a name such as tmpA1B2.tmp at the end
		/// of the path qualifies.
		/// </summary>
		private static System.Text.RegularExpressions.Regex _regexTmpFile =
			new System.Text.RegularExpressions.Regex
			(
				"tmp[a-z0-9]+.tmp$",
				RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline
			);

		public static bool AutoCleanUp(string tempFolderPath, Window parent)
		{
			try
			{
				int failedCounter = 0;
				int succeededCounter = 0;

				// The counters are captured by the lambda and read after ExecuteInThread returns.
				// A failed delete is counted and skipped rather than ending the loop.
				CancelableOperation.ExecuteInThread(
					(oc) =>
					{
						CancelableOperation.Progress.LogMessage(LocalResources.StringTable.StrCleaningUpTemporaryFiles);

						foreach (string file in System.IO.Directory.EnumerateFiles(tempFolderPath))
						{
							if (_regexTmpFile.Match(file).Success)
							{
								try
								{
									File.Delete(file);
									succeededCounter++;
								}
								catch (Exception)
								{
									failedCounter++;
								}
							}
						}
					},
					new SimpleCommunicationsContext(),
					500
				);

				// For example, 0 deleted and 3 failed throws and is reported as an error. 5
				// deleted and 0 failed, or 0 and 0, shows the success message. 5 and 3 shows both
				// counts.
				if (succeededCounter == 0 && failedCounter > 0)
				{
					throw new ApplicationException(LocalResources.StringTable.StrNoneTempFilesWereDeleted);
				}
				else if (failedCounter == 0)
				{
					MPMessageBox.Show
					(
						MPMessageBox.Outlook.Information,
						parent,
						LocalResources.StringTable.StrCleanUpCompleted,
						string.Format
						(
							LocalResources.StringTable.StrCleanUpSucceeded_0,
							succeededCounter
						),
						true
					);
				}
				else
				{
					MPMessageBox.Show
					(
						MPMessageBox.Outlook.Information,
						parent,
						LocalResources.StringTable.StrCleanUpCompleted,
						string.Format
						(
							LocalResources.StringTable.StrCleanUpSucceeded_0_Failed_1,
							succeededCounter,
							failedCounter
						),
						true
					);
				}

				// The probe is repeated so success means the folder can take new temp files, not
				// only that some were deleted.
				return !TempFileManagement.CheckForFullTempPath(out tempFolderPath);
			}
			catch (Exception ex)
			{
				// Cancellation is not reported but still returns false.
				if (!ex.IsCancel())
				{
					Jalvador.SharedLibrary.MPErrorReport.ReportError(parent, Jalvador.SharedLibrary.Properties.Localizable.StrError, ex);
				}
				return false;
			}
		}

		public static bool RunCleanUpUtility(Window parent, string tempFolderPath)
		{
			TaskDialog taskDialog = new TaskDialog();

			MPMessageBox.SetOutlook(taskDialog, MPMessageBox.Outlook.Question);

			taskDialog.Header = LocalResources.StringTable.StrCleanUpTempFolder;

			taskDialog.ParentWindowHandle = new WindowInteropHelper(parent).Handle;
			taskDialog.TaskDialogWindow.Owner = parent;

			taskDialog.TaskDialogButton = Pelrorix.Windows.Controls.TaskDialogButton.None;

			CleanUpTempFolderAction content = new CleanUpTempFolderAction(taskDialog.TaskDialogWindow, tempFolderPath);

			taskDialog.Content = content;

			taskDialog.Show();

			// DialogResult is true only when the action control closed the dialog after a
			// successful automatic cleanup. Manual deletion, cancel, or closing the window gives
			// false or null.
			return (taskDialog.TaskDialogWindow.DialogResult == true);
		}
	}
}
