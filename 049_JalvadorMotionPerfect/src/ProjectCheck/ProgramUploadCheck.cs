/*
 * Uploads project items to a controller and then checks the uploaded programs against the project.
 * Items set to a CRC-check action are compared by CRC, and mismatches are handled in one of two
 * ways. Sync-back downloads the controller copies, lets the user merge each one in
 * UploadedDifferencesWindow, uploads the merged copies and writes them back to the project.
 * Discard removes the programs from the controller and cancels the upload. Resolve and
 * ResolveAsControllerVersion, called from that window, edit the temporary project copy. The real
 * project file changes only after the merged copies upload successfully.
 */
using ICSharpCode.AvalonEdit.Document;
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;
using Jalvador.SharedLibrary;
using Localizable = Jalvador.SharedLibrary.Properties.Localizable;
using StrErrMotionPerfectUi = Jalvador.MotionPerfect.LocalResources.StringTable;
using System.Windows.Threading;
using ICSharpCode.AvalonEdit;
using Pelrorix.Windows.Controls;

namespace Jalvador.MotionPerfect.ProjectCheck
{
	/// <summary>
	/// Holds static methods for controller program file checks.
	/// </summary>
	public static class ProgramUploadCheck
	{
		/// <summary>
		/// ProgramEntry built from the item's descriptor, extended with the item itself and two
		/// temporary file paths used while comparing and merging.
		/// </summary>
		public class CompareEntry : CommunicationsLibrary.ProgramProtocol.ProgramEntry
		{
			public IProjectItem ProjectItem
			{
				get;
				private set;
			}

			public CompareEntry(IProjectItem p)
				: base(p.Descriptor.CreateProgramEntry(p))
			{
				ProjectItem = p;

				// Both copies sit in the system temp folder with a prefix on the item's file name:
				// for FileName "MAIN.BAS" they are "C.MAIN.BAS" for the controller and
				// "P.MAIN.BAS" for the project.
				string tmpFolder = Path.GetTempPath();
				TmpControllerFile = Path.Combine(tmpFolder, String.Format("C.{0}", p.FileName));
				TmpProjectFile = Path.Combine(tmpFolder, String.Format("P.{0}", p.FileName));
			}

			/// <summary>
			/// Local copy of the file in the project folder.
			/// </summary>
			public string TmpProjectFile
			{
				get;
				private set;
			}

			/// <summary>
			/// Local copy of the file in the controller.
			/// </summary>
			public string TmpControllerFile
			{
				get;
				private set;
			}

			/// <summary>
			/// Points the upload at TmpProjectFile, so the merged text is sent rather than the
			/// project file. The CRC, storage and download settings come from the base entry.
			/// </summary>
			public CommunicationsLibrary.ProgramProtocol.ProgramEntry CreateProgramEntryToUpload()
			{
				return new CommunicationsLibrary.ProgramProtocol.ProgramEntry(TmpProjectFile, fileCRC, programName, programType, programStorage, programDownload);
			}

			/// <summary>
			/// Download entries need only name and type, with TmpControllerFile as the target path
			/// for the controller's version.
			/// </summary>
			public CommunicationsLibrary.ProgramProtocol.ProgramEntry CreateProgramEntryToDownload()
			{
				return new CommunicationsLibrary.ProgramProtocol.ProgramEntry(TmpControllerFile, programName, programType);
			}
		}

		/// <summary>
		/// Does nothing for a null or empty list. Otherwise it asks once for confirmation and
		/// downloads every controller copy in one transfer. It then shows one diff dialog per item,
		/// uploads all merged copies in one transfer, and only then overwrites the project files.
		/// Cancelling or any failed step throws, so the project files stay unchanged.
		/// </summary>
		private static void ResolveSyncBackFromControllerInternal(Controller ctrl, Window uiParent, List<CompareEntry> items, FileCleanupList fileCleanupList)
		{
			if (items != null && items.Count > 0)
			{
				// A missing "UploadedItemsResolveList" resource also yields false and so cancels
				// the operation, just as choosing Cancel does.
				if (!CancelableOperation.ExecuteWithResultInUIContext(oc =>
				{
					FrameworkElement req = App.Current.Resources["UploadedItemsResolveList"] as FrameworkElement;
					if (req == null)
						return false;

					req.DataContext = items;
					return MPMessageBox.Show(MPMessageBox.Outlook.Warning, uiParent, StrErrMotionPerfectUi.StrChangesByController, req, new string[] { Localizable.StrResolve, Localizable.StrCancel }, TaskDialogResult.CommandButton1, true) == TaskDialogResult.CommandButton1;
				}))
				{
					throw new OperationCanceledException();
				}

				List<CommunicationsLibrary.ProgramProtocol.ProgramEntry> reqProgramEntries = new List<CommunicationsLibrary.ProgramProtocol.ProgramEntry>();
				foreach (CompareEntry item in items)
				{
					CommunicationsLibrary.ProgramProtocol.ProgramEntry pe = item.CreateProgramEntryToDownload();
					reqProgramEntries.Add(pe);
				}

				CancelableOperation.Progress.LogMessage(StrErrMotionPerfectUi.MsgDownloadingFromController);
				if (!ctrl.TransferFromController(reqProgramEntries))
				{
					throw new ApplicationException(StrErrMotionPerfectUi.ErrReadProgramFromController);
				}

				// The downloaded controller copies join the same cleanup list as the temporary
				// project copies.
				foreach (CommunicationsLibrary.ProgramProtocol.ProgramEntry item in reqProgramEntries)
				{
					fileCleanupList.Add(item.fileName);
				}

				var window = MPSingletons.MainWindow;

				foreach (CompareEntry item in items)
				{
					// dlgResult stays null unless the dialog actually ran. Any result other than
					// true cancels all remaining items and skips the upload.
					bool? dlgResult = null;
					window.Window.ExecuteInUIContext(() =>
					{
						var win = new UploadedDifferencesWindow(item.ProjectItem.DisplayName, item.TmpProjectFile, item.TmpControllerFile, (TokenTable)ctrl.TokenTable, window);
						dlgResult = MainWindow.Instance.ShowChildDialog(uiParent, win);
					});

					if (!(dlgResult == true))
					{
						throw new OperationCanceledException();
					}
				}

				List<CommunicationsLibrary.ProgramProtocol.ProgramEntry> reqProgramEntries2 = new List<CommunicationsLibrary.ProgramProtocol.ProgramEntry>();
				foreach (CompareEntry item in items)
				{
					CommunicationsLibrary.ProgramProtocol.ProgramEntry pe = item.CreateProgramEntryToUpload();
					reqProgramEntries2.Add(pe);
				}

				CancelableOperation.Progress.LogMessage(StrErrMotionPerfectUi.MsgUploadingToController);
				// The context receives the controller's error so it can travel inside the thrown
				// exception.
				TransferToControllerContext ctx = new TransferToControllerContext();
				if (!ctrl.TransferToController(reqProgramEntries2, ctx))
				{
					throw new TransferToControllerException(StrErrMotionPerfectUi.ErrWriteProgramToController, ctx.error);
				}

				// Copies happen only after the whole upload succeeded, so project and controller
				// end up with the same text.
				foreach (CompareEntry item in items)
				{
					File.Copy(item.TmpProjectFile, item.fileName, true);

					// Only Program items receive the code-file-changed notification.
					if (item.ProjectItem is Jalvador.SharedLibrary.Program)
					{
						Jalvador.SharedLibrary.Program prog = (Jalvador.SharedLibrary.Program)item.ProjectItem;
						prog.RaiseCodeFileChanged(uiParent);
					}
				}
			}
		}

		/// <summary>
		/// Shows the mismatching items with a Remove-only dialog; the encryption warning is visible
		/// when any item is encrypted. The dialog's result is ignored. Each item's remote state is
		/// then removed from the controller, skipping items without one. A non-empty list always
		/// ends in OperationCanceledException.
		/// </summary>
		public static void ResolveDiscardFromControllerInternal(Controller ctrl, Window uiParent, List<CompareEntry> items, FileCleanupList fileCleanupList)
		{
			if (items != null && items.Count > 0)
			{
				// If the "UploadedItemsDiscardList" resource is missing, no dialog appears but the
				// removal still happens.
				CancelableOperation.ExecuteInUIContext(oc =>
				{
					FrameworkElement req = App.Current.Resources["UploadedItemsDiscardList"] as FrameworkElement;
					if (req != null)
					{
						req.DataContext = new
						{
							Differences = items,
							CodeEncryptionWarningVisibility = items.Any(x => x.ProjectItem.IsItemEncrypted) ? Visibility.Visible : Visibility.Collapsed,
						};
						MPMessageBox.Show(MPMessageBox.Outlook.Warning, uiParent, Localizable.StrMismatch, req, new string[] { Localizable.StrRemove }, TaskDialogResult.CommandButton1, true);
					}
				});

				foreach (CompareEntry item in items)
				{
					CancelableOperation.Progress.LogMessage(String.Format(StrErrMotionPerfectUi.MsgRemovingProgramX, item.programName));
					if (item.ProjectItem != null && item.ProjectItem.RemoteState != null)
						ctrl.RemoveItem(item.ProjectItem.RemoteState);
				}

				throw new OperationCanceledException();
			}
		}

		/// <summary>
		/// Groups entries by encryption key, uploads every group inside one transfer session, then
		/// runs the CRC check and resolve loop for items whose action asks for it. A null items
		/// argument throws ArgumentNullException; an empty one returns before any transfer.
		/// </summary>
		public static void UploadAndCheck(IEnumerable<IProjectItem> items, bool analyzeLinesBeforeUpload, IEnumerable<CheckOnUpload> actionsOnUpload, Controller ctrl, Window uiParent, ProjectKeyRegistry projectKeys)
		{
			if (items == null)
				throw new ArgumentNullException(nameof(items));
			if (!items.Any())
				return;

			// A fresh GUID cannot equal any encryption group name, including the empty string used
			// for encrypted items that have no group.
			String defaultGroupKey = Guid.NewGuid().ToString();
			Dictionary<String, List<CommunicationsLibrary.ProgramProtocol.ProgramEntry>> programsToUpload = new Dictionary<String, List<CommunicationsLibrary.ProgramProtocol.ProgramEntry>>(projectKeys != null ? projectKeys.Count : 1);
			foreach (var item in items)
			{
				// Unencrypted items all share the default group. Encrypted items are grouped by
				// EncryptionGroup, with null mapped to "".
				var key = item.Type.IsEncrypted() ? (item.EncryptionGroup ?? string.Empty) : defaultGroupKey;
				List<CommunicationsLibrary.ProgramProtocol.ProgramEntry> programEntryList = null;
				if (!programsToUpload.TryGetValue(key, out programEntryList))
				{
					programEntryList = new List<CommunicationsLibrary.ProgramProtocol.ProgramEntry>();
					programsToUpload[key] = programEntryList;
				}
				var pe = item.Descriptor.CreateProgramEntry(item);
				programEntryList.Add(pe);

				// The analyzer reads and writes the same path, so the project file is converted in
				// place.
				if (analyzeLinesBeforeUpload)
				{
					var nativeItemDescriptor2 = item.Descriptor as NativeProjectItemFactory.ILineAnalyzerFactory;
					if (nativeItemDescriptor2 != null)
					{
						var analyzer = nativeItemDescriptor2.CreateLineAnalyzer(ctrl);
						if (analyzer != null)
						{
							analyzer.AnalyzeAndConvert(item.Project, item.FileNameAndPath, item.FileNameAndPath);
						}
					}
				}
			}

			// ORs together the storage masks of all entries so the session allocates every storage
			// any entry needs up front.
			StorageMask storageMaskToAllocate = StorageMask.None;
			foreach (var kvp in programsToUpload)
			{
				foreach (var pe in kvp.Value)
				{
					storageMaskToAllocate |= Controller.GetStorageMask(pe.programStorage);
				}
			}

			// The using block closes the transfer session even when an upload, a check or the
			// user's cancel throws.
			using (ctrl.BeginTransfer(null, true, storageMaskToAllocate))
			{
				string lastGroupKey = null;
				foreach (var kvp in programsToUpload)
				{
					var programEntryList = kvp.Value;

					if (kvp.Key != defaultGroupKey)
					{
						if (projectKeys == null)
						{
							throw new ApplicationException(String.Format(Localizable.StrMissingKeyForGroupX, kvp.Key));
						}

						// Each dictionary key is visited once, so a key is applied once per group.
						// For example, groups "A" then "B" apply "A", upload, then apply "B". Any
						// encrypted group throws when no key registry was passed.
						if (lastGroupKey == null || lastGroupKey != kvp.Key)
						{
							projectKeys.ApplyProjectKey(kvp.Key);
							lastGroupKey = kvp.Key;
						}
					}

					CancelableOperation.Progress.LogMessage(StrErrMotionPerfectUi.MsgUploadingToController);
					Jalvador.SharedLibrary.TransferToControllerContext ctx = new Jalvador.SharedLibrary.TransferToControllerContext();
					// A failed group stops the groups after it.
					if (!ctrl.TransferToController(programEntryList, ctx))
					{
						throw new TransferToControllerException(StrErrMotionPerfectUi.ErrWriteProgramToController, ctx.error);
					}
				}

				using (FileCleanupList fileCleanupList = new FileCleanupList(true))
				{
					List<CompareEntry> foundDifferencesOnControllerSyncBack = new List<CompareEntry>();
					List<CheckOnUpload> chosenActions = new List<CheckOnUpload>();
					// Actions are paired with items by position and override the descriptor's
					// default. With items [a,b,c] and actions [Discard], a uses Discard while b
					// and c fall back to their descriptor's ActionOnUpload.
					using (var e = (actionsOnUpload != null) ? actionsOnUpload.GetEnumerator() : null)
					{
						foreach (var item in items)
						{
							CheckOnUpload act;
							if (e != null && e.MoveNext())
								act = e.Current;
							else
								act = item.Descriptor.ActionOnUpload;

							// Only the two CRC-check actions produce compare entries; items with
							// other actions are not checked.
							if (act == CheckOnUpload.CheckCRCAndSyncFromController || act == CheckOnUpload.CheckCRCAndDiscard)
							{
								var cmpEntry = new CompareEntry(item);
								foundDifferencesOnControllerSyncBack.Add(cmpEntry);
								chosenActions.Add(act);
								// Merging edits this temporary copy, leaving the project file
								// untouched until sync-back finishes.
								File.Copy(item.FileNameAndPath, cmpEntry.TmpProjectFile, true);
								fileCleanupList.Add(cmpEntry.TmpProjectFile);
							}
						}
					}

					if (foundDifferencesOnControllerSyncBack.Count > 0)
					{
						List<CompareEntry> dataToDiscard = null;
						// Each pass re-checks every entry's CRC and sorts the failures by their
						// chosen action. Sync-back failures are resolved, which re-uploads them,
						// and the check then repeats. The loop ends once no sync-back failures
						// remain, or when a cancel exits through an exception. Because
						// dataToDiscard is reset on every pass, only the final pass's discards
						// count.
						for (; ; )
						{
							ctrl.ProgramCRCCheck(foundDifferencesOnControllerSyncBack.Cast<CommunicationsLibrary.ProgramProtocol.ProgramEntry>());

							dataToDiscard = null;
							List<CompareEntry> dataToOverwrite = null;

							for (int i = 0; i < foundDifferencesOnControllerSyncBack.Count; ++i)
							{
								if (!foundDifferencesOnControllerSyncBack[i].success)
								{
									// Sorting uses the action chosen above for each item, so an
									// overridden action decides how a mismatch is handled.
									switch (chosenActions[i])
									{
										case CheckOnUpload.CheckCRCAndSyncFromController:
											if (dataToOverwrite == null)
												dataToOverwrite = new List<CompareEntry>();
											dataToOverwrite.Add(foundDifferencesOnControllerSyncBack[i]);
											break;
										case CheckOnUpload.CheckCRCAndDiscard:
											if (dataToDiscard == null)
												dataToDiscard = new List<CompareEntry>();
											dataToDiscard.Add(foundDifferencesOnControllerSyncBack[i]);
											break;
									}
								}
							}

							if (dataToOverwrite == null)
								break;
							ResolveSyncBackFromControllerInternal(ctrl, uiParent, dataToOverwrite, fileCleanupList);
						}

						// Discards run only after the sync-back mismatches are settled; any
						// discard ends the upload as cancelled.
						if (dataToDiscard != null)
						{
							ResolveDiscardFromControllerInternal(ctrl, uiParent, dataToDiscard, fileCleanupList);
							throw new OperationCanceledException();
						}
					}
				}
			}
		}

		/// <summary>
		/// A null action produces a null sequence, so the item uses its descriptor's default
		/// action.
		/// </summary>
		public static void UploadAndCheck(IProjectItem item, bool analyzeLinesBeforeUpload, CheckOnUpload? actionOnUpload, Controller ctrl, Window uiParent, ProjectKeyRegistry projectkeys)
		{
			UploadAndCheck(new[] { item }, analyzeLinesBeforeUpload, actionOnUpload != null ? new[] { actionOnUpload.Value } : null, ctrl, uiParent, projectkeys);
		}

		/// <summary>
		/// Called before each difference is handled.
		/// </summary>
		public delegate void ResolveProgress(FileMismatch mi, Difference inProgress);

		/// <summary>
		/// Applies every difference to the document inside one undo group. If any difference is
		/// cancelled or throws, the whole group is undone and all differences are marked
		/// unresolved. On success the text is written to FileProject, and the return value reports
		/// whether all differences were applied.
		/// </summary>
		public static bool Resolve(FileMismatch mi, TokenTable tokenTable, Window uiParent, ResolveProgress progress)
		{
			mi.Document.UndoStack.StartUndoGroup(mi);
			// The empty operation keeps the group from being empty, so the later Undo reverts
			// exactly this group even if no edit was made.
			mi.Document.UndoStack.Push(new EmptyUndoOperation());
			Int32 resolveCount = 0;
			try
			{
				foreach (Difference item in mi.Differences)
				{
					if (progress != null)
						progress(mi, item);

					// Casing differences need a user-confirmed name; every other kind resolves
					// directly.
					CasingDifference i = item as CasingDifference;
					if (i != null)
					{
						var replacement = i.Replacement;
						var txt = i.UpperToLower ? String.Format(StrErrMotionPerfectUi.MsgDlgTokenToVariable, i.Text, i.Replacement) :
							String.Format(StrErrMotionPerfectUi.MsgDlgVariableToToken, i.Text, i.Replacement);
						// The validator returns null to accept the name or an error message to
						// reject it.
						NameDialog dlg = new NameDialog(txt, delegate(object s, String name)
						{
							name = name == null ? String.Empty : name.Trim();
							if (name.Length == 0)
							{
								return Localizable.ErrEmptyName;
							}

							// nonLetterCount is incremented for each letter here, so comparing it
							// with capitalLetterCount tests for all-uppercase.
							int numCount = 0;
							int underScoreCount = 0;
							int nonLetterCount = 0;
							int capitalLetterCount = 0;
							char firstletter = '\0';

							int ep = 0;
							// Scanning stops at the first character that is not a letter, digit or
							// underscore, leaving ep at that position.
							while (ep < name.Length)
							{
								char c = name[ep];
								if (char.IsLetter(c))
								{
									++nonLetterCount;
									if (char.IsUpper(c))
										++capitalLetterCount;
									if (firstletter == '\0')
										firstletter = c;
									++ep;
									continue;
								}
								else if (char.IsNumber(c))
								{
									++numCount;
									++ep;
									continue;
								}
								else if (c == '_')
								{
									++underScoreCount;
									++ep;
									continue;
								}
								break;
							}


							// Names with other characters, or made only of digits, pass only if
							// they parse as an invariant-culture number. For example "1.5" and
							// "12" are accepted while "a-b" is rejected.
							if ((ep != name.Length) || numCount == name.Length)
							{
								double d = 0.0;
								if (double.TryParse(name, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out d))
									return null;
								return StrErrMotionPerfectUi.StrEnterValidCommandOrParam;
							}

							// For example "1abc" and "__" are rejected.
							if ((!char.IsLetter(name[0]) && name[0] != '_') || underScoreCount == name.Length)
							{
								return StrErrMotionPerfectUi.StrEnterValidCommandOrParam;
							}

							// The lookup ignores case, but a matching token must be typed all
							// uppercase. If the table has "SPEED", then "speed" is rejected.
							CommunicationsLibrary.TOKENTABLE.TokenBase_t tt = tokenTable.Tokens.FirstOrDefault(t => String.Compare(t._name, name, true) == 0);
							if (tt != null)
							{
								if (capitalLetterCount != nonLetterCount)
									return StrErrMotionPerfectUi.StrCommandsOrParamsAllUpperCase;
							}

							// A leading capital marks a command: "Abc" fails the uppercase rule
							// and "ABC" fails if it is not in the table. Lowercase-led names are
							// variables, so "abC" is rejected.
							if (char.IsUpper(firstletter))
							{
								if (capitalLetterCount != nonLetterCount)
									return StrErrMotionPerfectUi.StrCommandsOrParamsAllUpperCase;
								if (tt == null)
									return StrErrMotionPerfectUi.StrConntrollerDoesNotSupprtThisCommand;
							}
							else
							{
								if (capitalLetterCount != 0)
									return StrErrMotionPerfectUi.StrVariablesAllLowerCase;
							}
							return null;
						});
						dlg.Title = Localizable.StrResolve;
						dlg.Owner = uiParent;
						dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
						dlg.ItemName = replacement;
						dlg.CharacterCasing = CharacterCasing.Normal;
						dlg.ItemTitle = StrErrMotionPerfectUi.StrChangeTo;
						dlg.ErrorAsToolTip = false;

						bool? res = false;
						// The lambda always returns false, so res is examined after the dialog.
						// Anything but OK breaks out early, leaving resolveCount short and
						// triggering the rollback.
						if (!CancelableOperation.ExecuteWithResultInUIContext(oc =>
						{
							res = dlg.ShowDialog();
							return false;
						}))
						{
							if (!(res == true))
							{
								break;
							}
						}

						i.Resolve(dlg.ItemName);
					}
					else
					{
						item.Resolve();
					}
					// Counts only differences handled without cancel or exception. An exception
					// skips the increment and lands in the empty catch.
					++resolveCount;
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				mi.Document.UndoStack.EndUndoGroup();
			}

			
			// For example, with 3 differences and a cancel at the second, resolveCount is 1, so
			// the group is undone.
			bool success = (resolveCount == mi.DifferenceCount);
			if (!success)
			{
				// A single Undo reverts the whole group opened above.
				mi.Document.UndoStack.Undo();
				foreach (Difference item in mi.Differences)
				{
					item.IsResolved = false;
				}
			}
			else
			{
				File.WriteAllText(mi.FileProject, mi.Document.Text);
			}

			return success;
		}

		/// <summary>
		/// Overwrites the temporary project copy with the controller copy. A file error is reported
		/// to the user and returns false.
		/// </summary>
		public static bool ResolveAsControllerVersion(FileMismatch mi, Window uiParent)
		{
			try
			{
				File.Copy(mi.FileController, mi.FileProject, true);
				return true;
			}
			catch (Exception excr)
			{
				MPErrorReport.ReportError(uiParent, StrErrMotionPerfectUi.ErrFileOperation, excr);
				return false;
			}
		}

		/// <summary>
		/// No-op operation, used only so the undo group is never empty.
		/// </summary>
		private class EmptyUndoOperation : IUndoableOperation
		{
			public void Undo()
			{
			}

			public void Redo()
			{
			}
		}
	}
}
