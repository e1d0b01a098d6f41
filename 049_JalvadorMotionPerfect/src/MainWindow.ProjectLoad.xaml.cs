/*
 * Loads, creates or synchronizes the main window's project against the connected controller, and
 * handles related checks for MC_CONFIG changes and package updates. ProjectLoad first saves a
 * dirty current project, raises the connection state and refuses to run when sync mode is
 * disabled. It then settles on a project file, from the argument or a folder browser, and branches
 * on ProjectCreateMethod. The NewProject and backup-restore paths call ProjectLoad again with
 * LoadOntoController. A local projectClosed flag lets the catch block mark the controller
 * unsynchronized, and the finally block resets whichever projects did not end up synchronized or
 * adopted.
 */
using System;
using System.ComponentModel;
using AvalonDock.Layout;
using System.Collections.Generic;
using System.Linq;
using Jalvador.Themes;
using Jalvador.SharedLibrary;
using JalvadorComms = Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary.UI;
using System.IO;
using Pelrorix.Windows.Controls;
using Jalvador.MotionPerfect.Templates;
using Controller = Jalvador.MotionPerfect.Controller;
using Outlook = Jalvador.SharedLibrary.MPMessageBox.Outlook;

namespace Jalvador.MotionPerfect
{
	public partial class MainWindow : TWindow, INotifyPropertyChanged, ILayoutUpdateStrategy, IMainWindow, IComponentHost
	{
		/// <summary>
		/// The windows opened for remote user interfaces of this main window; nothing opens one in
		/// this build, so it stays empty.
		/// </summary>
		public List<System.Windows.Window> RemoteWindows { get; } = new List<System.Windows.Window>();

		/// <summary>
		/// Called when a chosen project folder may not match the controller; true cancels. The load
		/// that follows synchronizes the project with the controller, so it goes on.
		/// </summary>
		internal bool HandleUnsynchronizedProjectDetection(object sender)
		{
			return false;
		}

		#region Project Handling Methods
		/// <summary>
		/// warnUser decides whether confirmation dialogs appear before controller content is
		/// replaced. allowPrompt decides whether any dialog or folder browsing is allowed at all;
		/// where it is false, a step that needs one throws instead. A user cancel at any point
		/// surfaces to the caller as OperationCanceledException.
		/// </summary>
		public void ProjectLoad(string projectFile, bool warnUser, bool allowPrompt, ProjectCreateMethod action)
		{
			// This path can be replaced by the browser result, a temporary copy of an archive, or
			// a backup owner path. The error messages built in the catch block use whatever value
			// it holds at that moment.
			string projectFileLocation = projectFile;
			Project localProject = null;

			var controller = this.Controller;
			// Set before each ProjectClose and on the early refusals. Once it is true, any
			// exception clears controller.IsSynchronized, which makes the finally block reset the
			// current project.
			bool projectClosed = false;

			try
			{
				// The ComponentsToLoad changes made after the folder browser happen inside this
				// scope.
				using (new ComponentsToLoadScopeHelper(this))
				{
					// Saves pending edits of the current project before anything can close or
					// replace it.
					if (this.Project != null && this.Project.IsProject && this.Project.IsDirty)
					{
						this.Project.SaveContentToFile(this.Project.FileName, ProjectComponent.ProjectFile,
							FolderCleanupMode.WipeOut, true);
					}

					if (action == ProjectCreateMethod.CreateFromController ||
					    action == ProjectCreateMethod.NewProjectFromController)
					{
						// Declining makes this throw, and the catch block rethrows a cancel
						// exception.
						if (warnUser &&
						    MPMessageBox.Show(Outlook.Question, this, LocalResources.StringTable.TitleCreateProjectFromController,
							    LocalResources.StringTable.MsgCreateProjectFromController, TaskDialogButton.OKCancel,
							    TaskDialogResult.OK, true) != TaskDialogResult.OK)
						{
							throw new OperationCanceledException();
						}
					}

					// Enum ordering: any state below ConnTool is raised to ConnTool, and higher
					// states are left alone.
					if (controller.ConnectionState < ConnectionState.ConnTool)
					{
						this.SetConnectionState(ConnectionState.ConnTool);
					}

					#region Enforcing Synchonous Mode

					// With sync mode disabled, loading is always refused as a cancel, and
					// projectClosed makes the controller count as unsynchronized.
					if (Properties.Settings.Default.SyncModeDisabled)
					{
						projectClosed = true;
						throw new OperationCanceledException();
					}

					// With prompts allowed, a locked controller is unlocked through
					// LockUnlockController and the load goes on. Without prompts it fails with the
					// localized "controller is locked" message.
					if (controller.IsLocked)
					{
						projectClosed = true;
						if (allowPrompt)
						{
							LockUnlockController(false);
						}
						else
						{
							string exceptionDesc = LocalResources.StringTable.MsgControllerIsLocked;
							throw new ApplicationException(exceptionDesc);
						}
					}

					#endregion

					#region Determining If Project File Exists

					// An empty path means the folder must be browsed for. NewProject turns
					// browsing off here because its branch opens its own folder dialog later.
					bool selectFolder = string.IsNullOrEmpty(projectFileLocation);
					if (!selectFolder)
					{
						// Only LoadOntoController and SyncExisting need an existing file. A
						// missing file, or a folder the ProjectManager does not recognize as a
						// project, counts as missing.
						if ((action == ProjectCreateMethod.LoadOntoController || action ==
						     ProjectCreateMethod.SyncExisting) && (!File.Exists(projectFileLocation) ||
						                                           !this.ProjectManager.FolderContainsProject(
							                                           Project.FolderFromFile(projectFileLocation))))
						{
							if (allowPrompt)
							{
								// Browse is OtherButtonBase and Cancel is OtherButtonBase + 1,
								// which is also the default. Any answer other than Browse cancels.
								if (MPMessageBox.Show(Outlook.Question, this,
									    string.Format(LocalResources.StringTable.StrProjectPath_0_DoesNotExist,
										    projectFileLocation),
									    LocalResources.StringTable.StrMissingProject,
									    new[]
									    {
										    LocalResources.StringTable.StrBrowse, SharedLibrary.Properties.Localizable.StrCancel
									    }, TaskDialogResult.OtherButtonBase + 1, true) != TaskDialogResult.OtherButtonBase)
								{
									throw new OperationCanceledException();
								}

								selectFolder = true;
							}
							else
							{
								string exceptionDesc = string.Format(LocalResources.StringTable.StrProjectPath_0_DoesNotExist,
									projectFileLocation);
								throw new ApplicationException(exceptionDesc);
							}
						}
					}
					else if (action == ProjectCreateMethod.NewProject)
					{
						selectFolder = false;
					}

					#endregion

					#region Selecting Project Folder

					FolderCleanupMode folderMode = FolderCleanupMode.None;
					bool userPromptedToRevertBackup = false;
					bool revertBackup = false;
					bool isArchive = false;
					bool isCurrentFormat = true;
					// Browsing needs a dialog, so without allowPrompt the load is cancelled.
					if (selectFolder)
					{
						if (!allowPrompt)
						{
							throw new OperationCanceledException();
						}

						// Maps the requested action onto the browser mode. Any action not named
						// below, LoadOntoController included, uses Existing.
						ProjectFolderBrowserDialog.Mode pFolderBrowserMode = ProjectFolderBrowserDialog.Mode.Existing;
						string initialName = string.Empty;
						if (action == ProjectCreateMethod.NewProjectFromController)
						{
							pFolderBrowserMode = ProjectFolderBrowserDialog.Mode.NewProjectFromController;
						}
						else if (action == ProjectCreateMethod.CreateFromController)
						{
							pFolderBrowserMode = ProjectFolderBrowserDialog.Mode.CreateFromController;
							try
							{
								// A failure reading the controller's project name is logged, and
								// the suggested name stays empty.
								initialName = this.Controller?.ProjectName ?? string.Empty;
							}
							catch (Exception ex)
							{
								Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
							}
						}
						else if (action == ProjectCreateMethod.SyncExisting)
						{
							pFolderBrowserMode = ProjectFolderBrowserDialog.Mode.SyncExisting;
						}
						else
						{
							pFolderBrowserMode = ProjectFolderBrowserDialog.Mode.Existing;
						}

						// The mismatch callback skips the check when the sender is the Controller
						// and no remote windows are open. Otherwise it sets Cancel from
						// HandleUnsynchronizedProjectDetection.
						ProjectFolderBrowserDescriptor pfbResult =
							ProjectSelectFolder(pFolderBrowserMode, projectFileLocation, initialName, delegate(object senderMismatch, CancelEventArgs cancelEventArgs)
							{
								/// If there are no UI's present then, no point in checking sync 
								/// status. It is assumed that model torture app being one of that type, developer 
								/// is aware that controller is not synchronized with app.
								if (senderMismatch is Controller && this.RemoteWindows.Count == 0)
								{
									return;
								}

								cancelEventArgs.Cancel = this.HandleUnsynchronizedProjectDetection(senderMismatch);
							}, false, this.ProjectManager.CreateValidator());
						// A null descriptor means the browser was dismissed.
						if (pfbResult == null)
						{
							throw new OperationCanceledException();
						}

						if (!pfbResult.LoadDesktopLayout)
						{
							// XOR flips the DesktopLayoutFile bit of ComponentsToLoad, so a layout
							// that was set to load is skipped.
							this.ComponentsToLoad ^= ProjectComponent.DesktopLayoutFile;
						}
						if (!pfbResult.LoadToolSettings)
						{
							// Flips both item-content bits in one XOR, so tool settings that were
							// set to load are skipped.
							this.ComponentsToLoad ^= (ProjectComponent.ItemsContent | ProjectComponent.ItemContentsFile);
						}

						projectFileLocation = pfbResult.ProjectFile;
						folderMode = pfbResult.ProjectFolderCleanupMode;
					}

					#endregion

					// An old-format file or an archive cannot be synchronized in place.
					// SyncExisting is therefore downgraded to LoadOntoController, which saves such
					// files into a new folder further down.
					isCurrentFormat = this.ProjectManager.IsCurrentFormat(projectFileLocation);
					isArchive = this.ProjectManager.IsArchive(projectFileLocation);
					if ((!isCurrentFormat || isArchive) && action == ProjectCreateMethod.SyncExisting)
					{
						action = ProjectCreateMethod.LoadOntoController;
					}

					// controllerHasItems decides whether the overwrite confirmations in the
					// LoadOntoController branch are shown.
					controller.UpdateControllerProgramList();
					bool controllerHasItems = controller.RemoteStates.Count() > 0;
					// The handler is passed to every LoadFromFile below, and its ProjectModified
					// flag is folded into the project's IsDirty.
					var failureHandler = new ProjectLoadFailureHandler(this, action);

					switch (action)
					{
						// The new project is built from the chosen template into a newly browsed
						// folder, after warning that controller programs will be lost. The method
						// then calls itself with LoadOntoController and warnings off, and returns
						// so this call does no more work.
						case ProjectCreateMethod.NewProject:
							using (var templateWindow = new NewProjectFromTemplateWindow(this))
							{
								templateWindow.Initialize();
								if (!ShowChildDialog(this, templateWindow, true, WindowLocation.CenterOwner).GetValueOrDefault() ||
								    templateWindow.SelectedTemplate == null)
								{
									throw new OperationCanceledException();
								}

								ProjectFolderBrowserDescriptor newProjectFolder = ProjectSelectFolder(
									ProjectFolderBrowserDialog.Mode.NewProjectFromController, projectFileLocation, string.Empty,
									null, false, this.ProjectManager.CreateValidator());
								if (newProjectFolder == null)
								{
									throw new OperationCanceledException();
								}

								projectFileLocation = newProjectFolder.ProjectFile;
								folderMode = newProjectFolder.ProjectFolderCleanupMode;

								// Re-reads the program list so the erase warning reflects the
								// controller after the two dialogs.
								this.Controller.UpdateControllerProgramList();
								controllerHasItems = this.Controller.RemoteStates.Any();
								if (controllerHasItems &&
								    MPMessageBox.Show(Outlook.Warning, this, LocalResources.StringTable.TitleEraseControllerContent,
									    LocalResources.StringTable.StrNewProjectProgramsOnTheControllerWillBeLost,
									    TaskDialogButton.OKCancel, TaskDialogResult.None, true) != TaskDialogResult.OK)
								{
									throw new OperationCanceledException();
								}

								// Marked closed before closing, so a failure in the duplicate
								// checks or template creation still leaves the controller
								// unsynchronized.
								projectClosed = true;
								ProjectClose(false);
								CheckForDuplicateProjectAndThrow(projectFileLocation);
								CheckForLoadedProjectAndThrow(projectFileLocation);
								templateWindow.SelectedTemplate.CreateProject(projectFileLocation, folderMode, this.Controller);
								// The erase was already confirmed, hence warnUser false. The
								// nested call has its own catch and finally, and the outer finally
								// still runs afterwards.
								ProjectLoad(projectFileLocation, false, true, ProjectCreateMethod.LoadOntoController);
								return;
							}

						// Builds a fresh project from the controller's values, saves its project
						// file into the chosen folder, synchronizes it and raises its Loaded
						// event.
						case ProjectCreateMethod.NewProjectFromController:
						case ProjectCreateMethod.CreateFromController:
							// A false result cancels the load before anything is closed.
							if (!CheckForEncryptedItemsOnController(controller))
							{
								throw new OperationCanceledException();
							}

							CheckForDuplicateProjectAndThrow(projectFileLocation);
							CheckForLoadedProjectAndThrow(projectFileLocation);
							projectClosed = true;
							ProjectClose(false);
							localProject = new Project();
							localProject.ControllerToProjectValues(controller);
							ProjectSave(localProject, projectFileLocation, folderMode, ProjectComponent.ProjectFile, true, true);
							ProjectSynchronize(localProject, action, ProjectCheckStatusReport.UseAppSettings);
							localProject.FireLoaded();
							break;

						case ProjectCreateMethod.LoadOntoController:
						{
							// Confirmations are asked only when the caller wants warnings and the
							// controller already holds programs. Otherwise the load proceeds
							// silently.
							if (warnUser && controllerHasItems)
							{
								if (isArchive)
								{
									// A non-empty owner path means the archive is a backup of a
									// known project, so the user chooses between reverting that
									// project and importing. A null answer cancels.
									if (!string.IsNullOrEmpty(ProjectBackup.GetBackupOwnerPath(projectFileLocation, this.ProjectManager)) &&
									    !userPromptedToRevertBackup)
									{
										bool? loadBackup = LoadBackupAsProjectAction.PromptLoadBackup(this);
										if (!loadBackup.HasValue)
										{
											throw new OperationCanceledException();
										}

										revertBackup = loadBackup.Value;
									}

									// Reverting needs two OKs: first the restore warning with its
									// options, then the erase-controller confirmation.
									if (revertBackup)
									{
										var restoreWarning = new BackupRestoreWarning();
										if (MPMessageBox.Show(Outlook.Warning, this, LocalResources.StringTable.StrRestoreProjectFromBackup,
											    restoreWarning, TaskDialogButton.OKCancel, TaskDialogResult.None, true) != TaskDialogResult.OK)
										{
											throw new OperationCanceledException();
										}

										// Runs only after OK, so options chosen in the warning
										// control are applied only when the restore is accepted.
										restoreWarning.UpdateSettings();
										if (MPMessageBox.Show(Outlook.Warning, this, LocalResources.StringTable.TitleEraseControllerContent,
											    LocalResources.StringTable.StrWARNINGTheCurrentProjectOnTheControllerWillBeLost,
											    TaskDialogButton.YesNo, TaskDialogResult.None, true) != TaskDialogResult.Yes)
										{
											throw new OperationCanceledException();
										}
									}
									else if (MPMessageBox.Show(Outlook.Question, this, LocalResources.StringTable.StrImportProject,
										         LocalResources.StringTable.StrImportingTheBackupOntoTheController,
										         TaskDialogButton.YesNo, TaskDialogResult.None, true) != TaskDialogResult.Yes)
									{
										throw new OperationCanceledException();
									}
								}
								else if ((isCurrentFormat &&
								          MPMessageBox.Show(Outlook.Question, this, SharedLibrary.Properties.Localizable.StrOverwrite,
									          LocalResources.StringTable.StrLoadingTheProjectOntoTheController,
									          TaskDialogButton.YesNo, TaskDialogResult.None, true) != TaskDialogResult.Yes) ||
								         (!isCurrentFormat &&
								          MPMessageBox.Show(Outlook.Question, this, LocalResources.StringTable.StrImportProject,
									          LocalResources.StringTable.StrImportingTheProjectOntoTheController,
									          TaskDialogButton.YesNo, TaskDialogResult.None, true) != TaskDialogResult.Yes))
								{
									throw new OperationCanceledException();
								}
							}

							// Stays empty unless an archive is copied to temp. The finally block
							// deletes only a non-empty, existing temp folder.
							string backupFileTempPath = string.Empty;
							string originalProjectFile = projectFileLocation;
							try
							{
								ProjectComponent componentsToSave;
								if (isArchive)
								{
									// The archive's folder is copied under a random temp folder,
									// keeping its last name segment: ...\Proj\p.ext becomes
									// temp\random\Proj\p.ext. Loading then works on the copy and
									// leaves the archive untouched. If the copy fails, the
									// original path is used.
									backupFileTempPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
									string archiveFolder = Path.GetDirectoryName(projectFileLocation);
									string archiveFolderName = archiveFolder.Split(Path.DirectorySeparatorChar).LastOrDefault();
									if (!string.IsNullOrWhiteSpace(archiveFolderName))
									{
										string tempProjectFolder = Path.Combine(backupFileTempPath, archiveFolderName);
										if (Project.CopyDirectory(archiveFolder, tempProjectFolder, true, true, null, null))
										{
											projectFileLocation = Path.Combine(tempProjectFolder, Path.GetFileName(projectFileLocation));
										}
									}
									else
									{
										// With no folder name to keep, no copy is made and there
										// is nothing to delete later.
										backupFileTempPath = string.Empty;
									}
								}

								// The upgrade/downgrade check needs prompts and applies only to
								// current-format files.
								if (allowPrompt && isCurrentFormat && !CheckForProjectUpgrade(projectFileLocation))
								{
									throw new OperationCanceledException();
								}

								localProject = new Project();
								componentsToSave = ProjectComponent.ProjectFile | ProjectComponent.ItemsContent;
								// Revert path: go back to the archive path, close the current
								// project, and load the backup's owner project. Then work out
								// which components to restore, back up the owner before restoring,
								// and restore. Finally, load the owner onto the controller through
								// a nested call.
								if (revertBackup)
								{
									projectFileLocation = originalProjectFile;
									projectClosed = true;
									ProjectClose(false);
									string backupName = Path.GetFileNameWithoutExtension(projectFileLocation);
									projectFileLocation = ProjectBackup.GetBackupOwnerPath(projectFileLocation, this.ProjectManager);
									try
									{
										localProject.LoadFromFile(projectFileLocation, ProjectComponent.All, failureHandler);
										localProject.IsDirty |= failureHandler.ProjectModified;
										var backupSettings = Properties.ProjectBackupSettings.Default;
										// Starts from All and XORs out what the backup settings
										// exclude. With RestoreFromBackupDesktopLayout false,
										// every component except the desktop layout is restored.
										componentsToSave = ProjectComponent.All;
										if (!backupSettings.RestoreFromBackupDesktopLayout)
										{
											componentsToSave ^= ProjectComponent.DesktopLayoutFile;
										}
										if (!backupSettings.RestoreFromBackupItemsContents)
										{
											componentsToSave ^= ProjectComponent.ItemsContent;
										}

										localProject.CreateBackup(LocalResources.StringTable.StrBeforeBackupRestore, false, false);
									}
									finally
									{
										// Disposed even when loading or backing up fails. Nulling
										// it keeps the outer finally from resetting a disposed
										// project.
										localProject.Dispose();
										localProject = null;
									}

									// backupName is the archive's file name without its extension.
									ProjectBackup.RestoreBackup(projectFileLocation, backupName, componentsToSave);
									ProjectLoad(projectFileLocation, false, true, ProjectCreateMethod.LoadOntoController);
									return;
								}

								// The three checks throw for encrypted items without a serial
								// number, unsupported packages and damaged packages.
								localProject.LoadFromFile(projectFileLocation, ProjectComponent.All, failureHandler);
								localProject.IsDirty |= failureHandler.ProjectModified;
								CheckForEncryptedItemsNoSerialNumberAndThrow(localProject);
								CheckForUnsupportedPackagesAndThrow(localProject);
								CheckForDamagedPackagesAndThrow(localProject);

								// Collects distinct encryption groups of encrypted items. A null
								// or empty group is stored as the empty string, so all ungrouped
								// encrypted items count as one group.
								var encryptionGroups = new HashSet<string>();
								foreach (IProjectItem item in localProject.Items)
								{
									if (item.Type.IsEncrypted())
									{
										string group = ((IEncryptableItem)item).EncryptionGroup;
										encryptionGroups.Add(string.IsNullOrEmpty(group) ? string.Empty : group);
									}
								}

								// Encrypted items need keys to be entered, which is impossible
								// without prompts.
								if (!allowPrompt && encryptionGroups.Any())
								{
									throw new OperationCanceledException();
								}

								// A null result cancels. The keys are applied only after the
								// project is saved, just before synchronization.
								var keys = PromptForProjectKey(localProject.Items, encryptionGroups, DataFieldMode.Editable);
								if (keys == null)
								{
									throw new OperationCanceledException();
								}

								// A project with no encrypted items clears the controller's
								// project key.
								if (encryptionGroups.Count == 0)
								{
									controller.SetProjectKey(string.Empty, JalvadorComms.PROJECT_ENCRYPTION.KeyType_t.NoKey);
								}

								ProjectFolderBrowserDescriptor saveFolder = null;
								// Old-format and archive projects must be saved into a new folder
								// before use. The SaveArchiveValidator wraps the ProjectManager's
								// validator for this project.
								if (!isCurrentFormat || isArchive)
								{
									if (!allowPrompt)
									{
										throw new OperationCanceledException();
									}

									saveFolder = ProjectSelectFolder(ProjectFolderBrowserDialog.Mode.CreateFromController, string.Empty, string.Empty,
										delegate(object senderMismatch, CancelEventArgs cancelEventArgs)
										{
											if (senderMismatch is Controller && this.RemoteWindows.Count == 0)
											{
												return;
											}

											cancelEventArgs.Cancel = this.HandleUnsynchronizedProjectDetection(senderMismatch);
										}, false,
										SaveArchiveValidator.CreateValidator(this.ProjectManager.CreateValidator(), localProject, isArchive));
									if (saveFolder == null)
									{
										throw new OperationCanceledException();
									}

									string newProjectFile = saveFolder.ProjectFile;
									CheckForDuplicateProjectAndThrow(newProjectFile);
									projectClosed = true;
									ProjectClose(false);
									CheckForLoadedProjectAndThrow(newProjectFile);
									// Saves every component to the new location. Marking the
									// project dirty makes the later ProjectSave run again after
									// controller values are merged.
									localProject.SaveContentToFile(newProjectFile, ProjectComponent.All, saveFolder.ProjectFolderCleanupMode, true);
									localProject.IsDirty = true;
								}
								else
								{
									CheckForDuplicateProjectAndThrow(projectFileLocation);
									CheckForLoadedProjectAndThrow(projectFileLocation);
									projectClosed = true;
									ProjectClose(false);
								}

								if (allowPrompt)
								{
									ResolveControllerID(localProject);
								}

								if (!CheckSDCardStorageItems(localProject))
								{
									throw new OperationCanceledException();
								}

								// Adopts the loaded project as current, disposing the previous
								// one.
								if (this.Project != localProject)
								{
									this.Project.Dispose();
									this.Project = localProject;
								}

								// Imported old-format data replaces the desktop and tool registry
								// and goes into the controller's project data, which is saved
								// beside the new project file. Those content and layout components
								// are then added to the save set.
								if (!isCurrentFormat)
								{
									DesktopResetCore(false, true, true);
									XmlRegistry = localProject.ImportedToolContents;
									controller.ProjectDataManager.ImportProjectData(localProject.ImportedRemoteContents);
									controller.ProjectDataManager.SaveRemoteProjectData(
										ControllerProjectDataManager.CreateLocalFileHandler(localProject.FileName), false);
									componentsToSave |= ProjectComponent.ItemsContent | ProjectComponent.ItemContentsFile | ProjectComponent.DesktopLayoutFile;
								}

								ProjectStorePathAndName(true);
								// Controller values may change the project. Any change, or earlier
								// dirtiness, triggers a save of exactly componentsToSave.
								bool valuesChanged = localProject.ControllerToProjectValues(controller);
								localProject.IsDirty |= valuesChanged;
								if (localProject.IsDirty)
								{
									ProjectSave(localProject, componentsToSave, true, true);
								}

								// Keys are applied through a cancelable UI-context operation
								// before synchronization starts.
								CancelableOperation.ExecuteInUIContext(context => this.ApplyProjectKeys(context, keys), 500);
								ProjectSynchronize(localProject, action, ProjectCheckStatusReport.UseAppSettings);
							}
							finally
							{
								try
								{
									// Removes the temporary archive copy. A failure is only logged
									// as a warning, so cleanup never replaces the load's own
									// result or exception.
									if (isArchive && !string.IsNullOrWhiteSpace(backupFileTempPath) && Directory.Exists(backupFileTempPath))
									{
										Directory.Delete(backupFileTempPath, true);
									}
								}
								catch (Exception ex)
								{
									Logger.LogMessage(LogMessageType.Warning, ex.Message, ex);
								}
							}

							break;
						}

						// Unlike LoadOntoController, the upgrade check here always runs, and
						// IsDirty is assigned from the failure handler rather than OR-ed.
						case ProjectCreateMethod.SyncExisting:
							CheckForDuplicateProjectAndThrow(projectFileLocation);
							CheckForLoadedProjectAndThrow(projectFileLocation);
							if (!CheckForProjectUpgrade(projectFileLocation))
							{
								throw new OperationCanceledException();
							}

							localProject = new Project();
							localProject.LoadFromFile(projectFileLocation, ProjectComponent.All, failureHandler);
							localProject.IsDirty = failureHandler.ProjectModified;
							CheckForEncryptedItemsNoSerialNumberAndThrow(localProject);
							CheckForUnsupportedPackagesAndThrow(localProject);
							CheckForDamagedPackagesAndThrow(localProject);
							projectClosed = true;
							ProjectClose(false);
							ProjectSynchronize(localProject, action, ProjectCheckStatusReport.UseAppSettings);
							break;

						default:
							// Any other ProjectCreateMethod value is rejected with its name in the
							// message.
							throw new ApplicationException("Unsupported method requested: " + action.ToString());
					}
				}
			}
			catch (Exception ex)
			{
				if (projectClosed)
				{
					controller.IsSynchronized = false;
				}

				// Every cancel, however wrapped, is rethrown as a new plain
				// OperationCanceledException.
				if (ex.IsCancel())
				{
					throw new OperationCanceledException();
				}
				else if (ex.CheckFor<ProjectLoadException>() is Exception seX)
				{
					throw new ApplicationException(string.Format(LocalResources.StringTable.StrCannotLoad_0_DueTo_1_,
						projectFileLocation, seX.Message), ex);
				}
				else if (ex.CheckFor<ProjectItemLoadFailedException>() is Exception ex1)
				{
					var e = (ProjectItemLoadFailedException)ex1;
					throw new ApplicationException(
						string.Format(LocalResources.StringTable.StrCannotLoad_0_DueTo_1_ItemDataIsProbablyCorrupted,
							e.Item.DisplayName, e.Message), ex);
				}
				else
				{
					throw ex.PreserveStack();
				}
			}
			finally
			{
				// Runs on success and on failure. An unsynchronized controller resets the current
				// project, and a loaded project that did not become current is reset too.
				if (!controller.IsSynchronized)
				{
					this.Project.Reset();
				}

				if (localProject != null && localProject != this.Project)
				{
					localProject.Reset();
				}
			}
		}

		/// <summary>
		/// Offers a controller reset only when the controller is synchronized and reports a
		/// modified MC_CONFIG. The Reset button is OtherButtonBase and the default; Close does
		/// nothing.
		/// </summary>
		public void Check_MC_CONFIG_ChangedAndRestart()
		{
			var c = this.Controller;
			if (c?.IsSynchronized == true &&
			    c.IsModifiedMC_CONFIG &&
			    TaskDialogResult.OtherButtonBase == MPMessageBox.Show(Outlook.Question, this,
				    LocalResources.StringTable.StrMC_CONFIGFileChanged,
				    LocalResources.StringTable.StrMC_CONFIGFileHasBeenAdded___, new string[] { LocalResources.StringTable.StrResetMC, SharedLibrary.Properties.Localizable.StrClose },
				    TaskDialogResult.OtherButtonBase, true))
			{
				ResetController(false);
			}
		}

		/// <summary>
		/// Compares only Major and Minor of the version saved in the project with 5.6, so a 5.6.3
		/// file returns true without a prompt. A 5.4 file gets the upgrade prompt and a 6.0 file
		/// the downgrade prompt. After OK, a backup is made with the "upgrade_" or "downgrade_"
		/// prefix; Cancel returns false and no backup is made.
		/// </summary>
		private bool CheckForProjectUpgrade(string projectFile)
		{
			ProjectEnvironment project = new ProjectEnvironment(null);
			project.LoadFromFile(projectFile);

			Version fileAssemblyVersion = project.SoftwareVersion;
			Version assemblyVersion = new Version(5, 6);

			if (fileAssemblyVersion.Major != assemblyVersion.Major ||
			    fileAssemblyVersion.Minor != assemblyVersion.Minor)
			{
				if ((fileAssemblyVersion.Major < assemblyVersion.Major) || ((fileAssemblyVersion.Major == assemblyVersion.Major) && (fileAssemblyVersion.Minor < assemblyVersion.Minor)))
				{
					if (
					    MPMessageBox.Show(Outlook.Question, this, LocalResources.StringTable.StrUpgradingProject,
						    string.Format(LocalResources.StringTable.StrTheProjectWasLastModifiedByMotionPerfectV_0_1___Upgrade_case,
							    fileAssemblyVersion.Major,
							    fileAssemblyVersion.Minor), TaskDialogButton.OKCancel, TaskDialogResult.None, true) !=
					    TaskDialogResult.OK)
					{
						return false;
					}
					ProjectBackup.CreateBackup(projectFile,
						string.Format(LocalResources.StringTable.StrBeforeUpgradeFromMPv_0_1_, fileAssemblyVersion.Major,
							fileAssemblyVersion.Minor), "upgrade_");
				}
				else
				{
					if (
					    MPMessageBox.Show(Outlook.Warning, this, LocalResources.StringTable.StrDowngradingProject,
						    string.Format(LocalResources.StringTable.StrTheProjectWasLastModifiedByMotionPerfectV_0_1___DowngradeCase,
							    fileAssemblyVersion.Major,
							    fileAssemblyVersion.Minor), TaskDialogButton.OKCancel, TaskDialogResult.None, true) !=
					    TaskDialogResult.OK)
					{
						return false;
					}
					ProjectBackup.CreateBackup(projectFile,
						string.Format(LocalResources.StringTable.StrBeforeDowngradeFromMPv_0_1_,
							fileAssemblyVersion.Major, fileAssemblyVersion.Minor), "downgrade_");
				}
			}

			return true;
		}
		#endregion

		/// <summary>
		/// Checks whether newer versions of the packages used in the current project
		/// are available and, if so, prompts the user to update them.
		/// </summary>
		/// <param name="automaticCheck"></param>
		public void CheckForPackageUpdate(bool automaticCheck)
		{
			// All package queries run inside the manager's BeginUse scope.
			var ipm = BaseLib.Singleton<ItemPackageManagerImpl>.Instance;
			using (ipm.BeginUse())
			{
				// incY is true for the first GetPackagesById call only and false for every later
				// one.
				bool incY = true;
				List<PackageUpdate> updateInfo = new List<PackageUpdate>();
				foreach (var pkg in this.Project.Groups.OfType<ItemGroupPackage>())
				{
					// Candidates are versions other than the installed one that the controller
					// supports. An update is recorded only when the first candidate compares
					// newer: with 1.2 installed and 1.3 first, it is recorded; with 1.1 first, it
					// is not.
					var packages =
						ipm.GetPackagesById(pkg.Id, incY)
							.Where(p => p.VersionString != pkg.VersionString && this.Controller.SupportsPackage(p))
							.ToArray();
					incY = false;
					if (packages != null && packages.Count() > 0 &&
					    VersionStringComparer.CompareVersions(packages.First().VersionString, pkg.VersionString) > 0)
					{
						updateInfo.Add(new PackageUpdate(pkg, packages));
					}
				}

				// The dialog appears only if some package is not set to NeverUpdate. If it is
				// accepted, UpdatePackages runs only when at least one package is set to Update. A
				// manual check with nothing offered reports no updates, while an automatic check
				// stays silent.
				if (updateInfo.Any(p => p.Package.UpdateAction != ItemGroupPackage.UpdateType.NeverUpdate))
				{
					if (PackagesUpdateControl.DisplayUpdatePackages(updateInfo,
						automaticCheck
							? LocalResources.StringTable.StrThereAreNewerVersionsOfThePackagesInThisProject
							: LocalResources.StringTable.StrUpdatePackages))
					{
						// make sure the project is re-saved, this will save the latest packages
						this.Project.SetDirty();

						if (updateInfo.Any(p => p.Package.UpdateAction == ItemGroupPackage.UpdateType.Update))
						{
							UpdatePackages(updateInfo);
						}
					}
				}
				else if (automaticCheck == false)
				{
					MPMessageBox.Show(Outlook.Information, this,
						LocalResources.StringTable.StrNoPackagesToUpdate,
						LocalResources.StringTable.StrThereAreNoUpdatesForThePackagesInTheProject, true);
				}
			}

		}
	}
}
