/*
 * Handles the main window's project commands: exporting a project as a template, PRJ file or ZIP
 * archive, encrypting it, closing tools and documents, importing or exporting values, and
 * resetting settings. It also saves projects together with their side files. Command handlers
 * funnel into the ProjectSave overloads. The public overload settles a file name, asking for a
 * folder when the project has none, and the protected one writes the project file, desktop layout
 * (.mpv3dlt), tool contents (.mpv3ic) and remote data. ProjectPrepareForProjectCheck lets each
 * item prepare, saves remote project data and can upload flagged items. LayoutSave and LayoutLoad
 * share one XML shape: the hibernated container layouts, then the docking layout.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Xml;
using System.Xml.Linq;
using AvalonDock.Layout;
using Pelrorix.Windows.Controls;
using Jalvador.BaseLib;
using Jalvador.MotionPerfect.Templates;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;
using Jalvador.SharedLibrary.UI;
using Jalvador.Themes;

namespace Jalvador.MotionPerfect
{
	public partial class MainWindow
	{
		private bool CanExportProject(string type)
		{
			// A null or empty type is refused. "TEMPLATE" is allowed without an open project, and
			// every other type needs one. The comparison is exact, so a lowercase "template" is
			// only enabled when a project is open, even though Execute upper-cases the type.
			return !string.IsNullOrEmpty(type) && (Project.IsProject || type == "TEMPLATE");
		}

		private void Cmd_ProjectExport_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			string type = e.Parameter as string;
			e.CanExecute = CanExportProject(type);
			e.ContinueRouting = false;
		}

		private void Cmd_ProjectExport_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			string ext = e.Parameter as string;
			if (!CanExportProject(ext))
			{
				return;
			}

			// Types other than TEMPLATE, PRJ and ZIP pass the check but match no case, so they do
			// nothing.
			switch (ext.ToUpper())
			{
				case "TEMPLATE":
					if (Project != null && Project.IsProject)
					{
						// An open project is saved and prepared with upload enabled, so the wizard
						// works from current files and controller contents. Without a project, the
						// wizard opens directly.
						ProjectSaveIfDirty();
						ProjectPrepareForProjectCheck(null, true);
					}
					using (WizardDialog wizard = ExportProjectTemplateWizard.CreateWizard(this))
					{
						ShowChildDialog(this, wizard, true, WindowLocation.CenterOwner);
					}
					break;

				case "PRJ":
					{
						// A cancelled folder dialog returns null and ends the export without an
						// error.
						ProjectFolderBrowserDescriptor result = ProjectSelectFolder(ProjectFolderBrowserDialog.Mode.Save, string.Empty);
						if (result == null)
						{
							break;
						}
						this.RunTryCatchBlock(() =>
						{
							Project.CleanUpProjectFolder(Path.GetDirectoryName(result.ProjectFile), result.ProjectFolderCleanupMode);
							// The raw parameter becomes the extension. For example, a project file
							// D:\P\Motor.abc with parameter "PRJ" is written as D:\P\Motor.PRJ.
							string prjFile = Path.ChangeExtension(result.ProjectFile, ext);
							Project.SaveToPRJ(prjFile);
							this.OpenFolderSelectFile(prjFile, LocalResources.StringTable.StrProjectExported, LocalResources.StringTable.StrProjectExportedDetails);
						}, LocalResources.StringTable.StrProjectExportError);
					}
					break;

				case "ZIP":
					{
						FileSaveDialog dlg = new FileSaveDialog("Export");
						dlg.Filter = LocalResources.StringTable.FilterZIPArchiveFiles;
						if (dlg.ShowDialog().GetValueOrDefault())
						{
							this.RunTryCatchBlock(() =>
							{
								// Saving all components can throw OperationCanceledException if
								// the user cancels the folder prompt. The predicate below marks
								// that as a cancellation.
								ProjectSave(Project, ProjectComponent.All, true, true);
								bool includeBackups = ExportProjectToZIPAction.AskUserToIncludeBackups();
								Project.SaveToZIP(dlg.FileName, includeBackups);
								this.OpenFolderSelectFile(dlg.FileName, LocalResources.StringTable.StrProjectZipped, LocalResources.StringTable.StrProjectZippedDetails);
							}, LocalResources.StringTable.StrProjectExportError, ex => ExceptionExtensions.IsCancel(ex));
						}
					}
					break;
			}
		}

		private void Cmd_ProjectEncrypt_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Always enabled. Execute copes with having no open project by skipping the save.
			e.CanExecute = true;
		}

		private void Cmd_ProjectEncrypt_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			try
			{
				if (Project != null && Project.IsProject)
				{
					// Items are prepared without uploading to the controller, and then every
					// component is saved before the encryptor reads the project.
					ProjectPrepareForProjectCheck(null, false);
					ProjectSave(Project, ProjectComponent.All, true, true);
				}
				using (IEncryptionContext context = ProjectEncryptWizard.CreateContext(this))
				{
					// The context is disposed once the dialog returns. Cancellations are not
					// reported, while any other failure is shown as an error.
					ProjectEncryptorMain.ShowDialog(Singleton<ProjectEncryptorTaskRegistry>.Instance.GetTasks(context), context, null, false);
				}
			}
			catch (Exception ex)
			{
				if (!ExceptionExtensions.IsCancel(ex))
				{
					MPErrorReport.ReportError(this, Localizable.StrError, ex);
				}
			}
		}

		private void Cmd_CloseActiveTool_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			// Marked handled before closing, so a failing Close is only logged and the command
			// does not route further.
			e.Handled = true;
			LayoutContent activeContent = MainDockingManager?.Layout?.ActiveContent;
			if (activeContent != null)
			{
				try
				{
					activeContent.Close();
				}
				catch (Exception ex)
				{
					Logger.LogMessage(LogMessageType.Error, ex.Message, ex, LogMessageSystemInfo.None);
				}
			}
		}

		private void Cmd_CloseActiveTool_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.ContinueRouting = false;
			e.CanExecute = MainDockingManager?.Layout?.ActiveContent != null;
		}

		private void Cmd_OpenEditor_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			// With no command parameter, the current controller is the target. The CanExecute
			// handler below uses the same fallback.
			StaticCommands.OpenEditor_Execute(this, e.Parameter ?? Controller);
		}

		private void Cmd_OpenEditor_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = StaticCommands.OpenEditor_CanExecute(e.Parameter ?? Controller);
		}

		private void Cmd_ProgramDebug_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			StaticCommands.ProgramDebug_Execute(this, e.Parameter ?? Controller);
		}

		private void Cmd_ProgramDebug_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = StaticCommands.ProgramDebug_CanExecute(e.Parameter ?? Controller);
		}

		private void Cmd_CloseAllDocuments_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			e.Handled = true;
			try
			{
				// OpenDocuments is re-queried on each pass instead of walked with foreach, so
				// closing a document can change the collection. The first exception stops the loop
				// and is reported.
				while (OpenDocuments.Any())
				{
					OpenDocuments.First().Close();
				}
			}
			catch (Exception ex)
			{
				MPErrorReport.ReportError(this, Localizable.StrError, ex);
			}
		}

		private void Cmd_CloseAllDocuments_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Requires a controller that is synchronized with the project and at least one open
			// document.
			e.CanExecute = Controller != null && Controller.IsSynchronized && OpenDocuments.Any();
			e.ContinueRouting = false;
		}

		private void ResetWindowLayout_Click(object sender, RoutedEventArgs e)
		{
			this.RunTryCatchBlock(() =>
			{
				TaskDialog dialog = new TaskDialog();
				MPMessageBox.SetOutlook(dialog, MPMessageBox.Outlook.Information);
				dialog.Header = LocalResources.StringTable.StrResetDesktopSettings;
				dialog.ParentWindowHandle = new WindowInteropHelper(this).Handle;
				dialog.TaskDialogButton = TaskDialogButton.OkCancel;
				dialog.TaskDialogWindow.Owner = this;
				DesktopAction desktopAction = new DesktopAction(dialog.TaskDialogWindow, DesktopAction.Mode.Reset);
				dialog.Content = desktopAction;
				dialog.Show();
				// Nothing is reset if the dialog is not confirmed with OK or the chosen option is
				// Cancel. DesktopAndTool passes true to ResetDesktop, and any other option passes
				// false.
				if (!dialog.TaskDialogWindow.DialogResult.GetValueOrDefault() || desktopAction.Option == DesktopAction.ActionOption.Cancel)
				{
					return;
				}
				ResetDesktop(desktopAction.Option == DesktopAction.ActionOption.DesktopAndTool);
			}, true, Localizable.StrError, null);
		}

		private void Cmd_ImportExportValues_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			Controller controller = Controller;
			// Relies on the ConnectionState enum order: any state below Connected blocks the
			// command.
			if (controller == null || controller.ConnectionState < ConnectionState.Connected)
			{
				return;
			}

			Window valuesWindow;
			string mode = e.Parameter as string;
			// Only "import" or "IMPORT" select import. Any other parameter, including null, opens
			// the export window.
			if (mode == "import" || mode == "IMPORT")
			{
				ImportValuesWindow importWindow = new ImportValuesWindow(Controller);
				// If browsing or loading fails or is cancelled, no window is shown.
				if (!importWindow.BrowseAndLoad())
				{
					return;
				}
				valuesWindow = importWindow;
			}
			else
			{
				valuesWindow = new ExportValuesWindow(Controller);
			}
			ShowChildDialog(this, valuesWindow, true, WindowLocation.CenterOwner);
		}

		private void Cmd_ImportExportValues_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			Controller controller = Controller;
			e.CanExecute = controller != null && controller.ConnectionState >= ConnectionState.Connected;
		}

		private void Cmd_FactoryReset_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			if (MPMessageBox.Show(MPMessageBox.Outlook.Information, this, LocalResources.StringTable.TitleResetSoftwareSettings, LocalResources.StringTable.StrMotionPerfectWillBeRestartedToResetSettings, TaskDialogButton.YesNo, TaskDialogResult.Yes, true) == TaskDialogResult.Yes)
			{
				// The restart arguments carry /clean and this process id. For example, pid 4120
				// gives "/parent=4120".
				MPSingletons.App.RequestRestart(new string[] { "/clean", string.Format("/parent={0}", Process.GetCurrentProcess().Id.ToString()) });
			}
		}

		private void Cmd_TemplatesManager_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			this.RunTryCatchBlock(() =>
			{
				using (TemplatesManagerWindow managerWindow = new TemplatesManagerWindow(this))
				{
					ShowChildDialog(this, managerWindow, true, WindowLocation.CenterOwner);
				}
			});
		}

		private void Cmd_PackageManager_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			this.RunTryCatchBlock(() =>
			{
				using (PackageManagerWindow managerWindow = new PackageManagerWindow(this))
				{
					ShowChildDialog(this, managerWindow, true, WindowLocation.CenterOwner);
					// After the manager window closes, package updates are checked again, but only
					// for an open project with the setting enabled.
					if (Project != null && Project.IsProject && Properties.Settings.Default.CheckForPackageUpdates)
					{
						CheckForPackageUpdate(true);
					}
				}
			});
		}

		private void Cmd_ShowLayoutManagerWindowCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = Controller != null && Controller.IsConnected && Controller.IsInChannelMode;
		}

		private void Cmd_ShowLayoutManagerWindowExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			ShowLayoutManagerWindow();
			e.Handled = true;
		}

		public void ProjectClose(bool promptUser)
		{
			// Nothing happens when no project is open.
			if (!Project.IsProject)
			{
				return;
			}
			if (promptUser)
			{
				bool hasChanges;
				// Closing is aborted by throwing OperationCanceledException, both when the project
				// refuses to close and when an item cancels during preparation.
				if (!Project.CanBeClosed(out hasChanges))
				{
					throw new OperationCanceledException();
				}
				UserCancelEventArgs cancelArgs = new UserCancelEventArgs();
				ProjectPrepareForProjectCheck(cancelArgs, false);
				if (cancelArgs.Cancel)
				{
					throw new OperationCanceledException();
				}
			}
			// Reached when the close is not cancelled. This also runs when promptUser is false, in
			// which case no checks are made.
			Controller.IsSynchronized = false;
		}

		public void SaveRemoteProjectData(bool uploadToController)
		{
			// A synchronized controller stores its data with the project. Otherwise the data goes
			// to the controller's cache.
			ControllerProjectDataManager.IProjectDataFileHandler fileHandler = Controller.IsSynchronized
				? ControllerProjectDataManager.CreateProjectFileHandler(Project)
				: ControllerProjectDataManager.CreateCacheFileHandler(Controller);
			fileHandler.EnableControllerOperations = uploadToController;
			Controller.ProjectDataManager.SaveRemoteProjectData(fileHandler, false);
		}

		private void ProjectPrepareForProjectCheck(UserCancelEventArgs e, bool uploadToController)
		{
			// e may be null, which means no cancellation is possible. An already cancelled request
			// does nothing.
			if (e != null && e.Cancel)
			{
				return;
			}
			// Walks a copy of Items, so the loop does not depend on the live collection while each
			// item prepares. It stops as soon as an item sets Cancel.
			foreach (IProjectItem item in Project.Items.ToList())
			{
				item.PrepareForProjectCheck(e);
				if (e != null && e.Cancel)
				{
					return;
				}
			}

			SaveRemoteProjectData(uploadToController);

			if (!uploadToController)
			{
				return;
			}

			// The list is created only when the first item needs upload. The storage masks of all
			// entries are OR-ed so that one transfer covers every storage area involved.
			List<ProjectItemEntry> entries = null;
			StorageMask storageMask = default(StorageMask);
			foreach (IProjectItem item in Project.Items)
			{
				try
				{
					if (item.FileNeedsUpload)
					{
						if (entries == null)
						{
							entries = new List<ProjectItemEntry>();
						}
						ProjectItemEntry entry = item.Descriptor.CreateProgramEntry(item);
						entries.Add(entry);
						storageMask |= Controller.GetStorageMask(entry.programStorage);
					}
				}
				catch (Exception ex)
				{
					// An item whose entry cannot be built is logged as a warning and skipped. The
					// rest of the items are still uploaded.
					Logger.LogMessage(LogMessageType.Warning, ex.Message, ex, LogMessageSystemInfo.None);
				}
			}

			if (entries != null && entries.Count > 0)
			{
				using (Controller.BeginTransfer(null, false, storageMask))
				using (Controller.CreateFileTransferHelper(entries.Any(entry => ProgramTypeExtensions.IsHMIType(entry.programType))))
				{
					TransferToControllerContext context = new TransferToControllerContext(TransferToControllerFlags.None, null);
					// On failure, the controller error is logged if there is one, otherwise a
					// generic message. The FileNeedsUpload flags stay set.
					if (!Controller.TransferToController(entries, context))
					{
						if (context.error != null)
						{
							Logger.LogMessage(LogMessageType.Warning, context.error.ErrorString, LogMessageSystemInfo.None);
							return;
						}
						Logger.LogMessage(LogMessageType.Warning, LocalResources.StringTable.StrSomeItemsFailedToSaveToController, LogMessageSystemInfo.None);
						return;
					}
					// Flags are cleared only after the whole transfer succeeded.
					foreach (ProjectItemEntry entry in entries)
					{
						entry.ProjectItem.FileNeedsUpload = false;
					}
				}
			}
		}

		public void ProjectSaveIfDirty()
		{
			Project project = Project;
			if (!project.IsProject)
			{
				return;
			}
			// The desktop files are always written. The project file and item contents are written
			// only when the project is dirty.
			DesktopSave(project);
			if (project.IsDirty)
			{
				ProjectSave(project, ProjectComponent.ProjectFile | ProjectComponent.ItemsContent, true, true);
			}
		}

		public void ProjectSaveAs(Project p, string newPath, FolderCleanupMode cleanUpMode, ProjectComponent componentsToSave, bool addToHistory, bool assignFileName = true)
		{
			if (!p.IsProject)
			{
				return;
			}
			ProjectSave(p, newPath, cleanUpMode, componentsToSave, addToHistory, assignFileName);
		}

		public void ProjectSave(Project p, ProjectComponent componentsToSave = ProjectComponent.ProjectFile, bool addToHistory = false, bool assignFileName = true)
		{
			if (!p.IsProject)
			{
				return;
			}
			// None is used when the project already has a file, so existing folder contents are
			// not cleaned.
			FolderCleanupMode cleanupMode = FolderCleanupMode.None;
			string fileName = p.FileName;
			if (string.IsNullOrEmpty(fileName))
			{
				ProjectFolderBrowserDescriptor descriptor = ProjectSelectFolder(ProjectFolderBrowserDialog.Mode.Save, fileName);
				if (descriptor == null)
				{
					throw new OperationCanceledException();
				}
				fileName = descriptor.ProjectFile;
				cleanupMode = descriptor.ProjectFolderCleanupMode;
			}
			ProjectSave(p, fileName, cleanupMode, componentsToSave, addToHistory, assignFileName);
		}

		public ProjectFolderBrowserDescriptor ProjectValidateFolder(ProjectFolderBrowserDialog.Mode saveMode, string pathToValidate)
		{
			if (string.IsNullOrEmpty(pathToValidate))
			{
				return null;
			}
			// A null or empty path returns null without validating.
			return ProjectFolderBrowserDialog.ValidateFolder(pathToValidate, false, null, false, saveMode, ProjectManager, this);
		}

		public ProjectFolderBrowserDescriptor ProjectSelectFolder(ProjectFolderBrowserDialog.Mode saveMode, string initialProjectPath)
		{
			// The default project name is the controller's project name, or empty without a
			// controller.
			return ProjectSelectFolder(saveMode, initialProjectPath, Controller?.ProjectName ?? string.Empty, null, false, ProjectManager.CreateValidator());
		}

		public ProjectFolderBrowserDescriptor ProjectSelectFolder(ProjectFolderBrowserDialog.Mode mode, string initialProjectPath, string defaultName, CancelEventHandler checkIfOKToProceed, bool forceInitialPath, EventHandler<ProjectValidationEventArgs> validator)
		{
			// Only null falls back to the controller's solution project path. An empty string is
			// passed through unchanged.
			initialProjectPath = initialProjectPath ?? (Controller != null ? Controller.SolutionItem.ProjectPath : string.Empty);
			ProjectFolderBrowserDialog dialog = new ProjectFolderBrowserDialog(ProjectManager, mode, initialProjectPath, forceInitialPath, defaultName, validator);
			if (checkIfOKToProceed != null)
			{
				dialog.CheckIfOKToProceed += checkIfOKToProceed;
			}
			dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			// Returns null when the dialog is closed without confirmation. Otherwise the chosen
			// path, cleanup mode and load options are packed into a descriptor.
			if (!ShowChildDialog(this, dialog, true, WindowLocation.CenterOwner).GetValueOrDefault())
			{
				return null;
			}
			return new ProjectFolderBrowserDescriptor(mode, dialog.ProjectPath, dialog.ProjectFolderCleanupMode, dialog.LoadDesktopLayout, dialog.LoadToolSettings);
		}

		protected void ProjectSave(Project prj, string fileName, FolderCleanupMode cleanup, ProjectComponent componentsToSave, bool addToHistory, bool assignFileName = true)
		{
			// The project lock is suspended while the folder is created and the content is
			// written, and restored when the using block ends.
			using (Project != null ? Project.SuspendProjectLock(fileName) : null)
			{
				Project.CreateProjectFolder(fileName, cleanup);
				if (componentsToSave.HasFlag(ProjectComponent.DesktopLayoutFile))
				{
					// The layout file sits beside the project file. For example, D:\P\Motor.abc
					// gives D:\P\Motor.mpv3dlt.
					string layoutFileName = Path.ChangeExtension(fileName, ".mpv3dlt");
					DesktopSave(layoutFileName);
				}
				prj.SaveContentToFile(fileName, componentsToSave, cleanup, assignFileName);
				// Stored path and name are refreshed only when saving the current project, not
				// another Project instance.
				if (ReferenceEquals(Project, prj))
				{
					ProjectStorePathAndName(false);
				}
				prj.IsDirty = false;
			}
			// Item contents and remote data are written after the lock block, next to the project
			// file.
			if (componentsToSave.HasFlag(ProjectComponent.ItemsContent))
			{
				ItemsContentsSave(Path.ChangeExtension(fileName, ".mpv3ic"));
			}
			if (componentsToSave.HasFlag(ProjectComponent.RemoteContentsFile))
			{
				Controller.ProjectDataManager.SaveRemoteProjectData(ControllerProjectDataManager.CreateLocalFileHandler(fileName), false);
			}
			// The backup list is reread after every save, so it reflects the files just written.
			prj.ReadBackupList();
			if (addToHistory)
			{
				WorkHistory.AddProject(prj, Controller.ConnectionSettings);
			}
		}

		private string DesktopGetFileName(Project p)
		{
			// Without an open project, the layout falls back to a default file in the default
			// folder whose name includes the connection state.
			return GetProjectPathWithOtherExtension(p, ".mpv3dlt") ?? MakeDefaultPathName(AppFolders.s_DefaultAbsFolder, null, true, ".mpv3dlt");
		}

		internal string GetWindowPositionPathName()
		{
			return GetProjectPathWithOtherExtension(Project, ".mpv3pls") ?? MakeDefaultPathName(AppFolders.s_DefaultAbsFolder, null, false, ".mpv3pls");
		}

		private string GetProjectPathWithOtherExtension(Project p, string extension)
		{
			if (p == null || !p.IsProject)
			{
				return null;
			}
			return Path.ChangeExtension(p.FileName, extension);
		}

		public string MakeDefaultPathName(string path, string prefix, bool appendConnectionState, string suffix)
		{
			// When requested, the connection state enum name, such as "Connected", is passed into
			// the default name.
			return DesktopLayoutMergeHelper.MakeDefaultPathName(Controller, path, prefix, appendConnectionState ? Controller.ConnectionState.ToString() : null, suffix);
		}

		internal void DesktopSave(string fileName)
		{
			ItemsContentsSave(Path.ChangeExtension(fileName, ".mpv3ic"));
			Controller.ProjectDataManager.SaveRemoteProjectData(ControllerProjectDataManager.CreateLocalFileHandler(fileName), false);
			// The layout is written only once the docking manager is loaded. A layout failure is
			// logged as a warning and does not undo the content files already saved.
			if (MainDockingManager != null && MainDockingManager.IsLoaded)
			{
				try
				{
					LayoutSave(fileName);
				}
				catch (Exception ex)
				{
					Logger.LogMessage(LogMessageType.Warning, ex.Message, ex, LogMessageSystemInfo.None);
				}
			}
		}

		private void ItemsContentsSave(string fileName)
		{
			// Each tool and document container serializes into the XML registries first, so the
			// registries hold current data before they are written.
			foreach (ITool tool in ToolsRegistry)
			{
				tool.Serialize();
			}
			foreach (IDocumentContainer container in DocumentContainers)
			{
				((DocumentContainer)container).Serialize();
			}
			XmlRegistry.Save(fileName, false);
			// User data goes beside the contents file. For example, Motor.mpv3ic gives Motor.user.
			string userFileName = Path.ChangeExtension(fileName, ".user");
			XmlUserRegistry.Save(userFileName, false);
		}

		internal void LayoutSave(string fileName)
		{
			// The registry is cleared and refilled with each container's layout under its
			// ContentId. LayoutLoad reads back this same root element, registry and docking layout
			// in the same order.
			HibernatedRegistry.Reset();
			foreach (DocumentContainer container in DocumentContainers)
			{
				XElement layout = container.SaveLayout();
				HibernatedRegistry.SetXmlContent(container.ContentId, layout);
			}
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = true;
			using (XmlWriter writer = XmlWriter.Create(fileName, settings))
			{
				writer.WriteStartElement(_keyMotionPerfectLayout);
				HibernatedRegistry.WriteTo(writer);
				_serializer.Serialize(writer);
				writer.WriteEndElement();
			}
		}

		internal void LayoutLoad(string fileName)
		{
			// Tools are hibernated and the registry is cleared before the saved layout replaces
			// the current one.
			HibernateTools();
			HibernatedRegistry.Reset();
			XmlReaderSettings settings = new XmlReaderSettings();
			settings.IgnoreWhitespace = true;
			// The buffer is presized to the file length, or to 0 when the file does not exist.
			using (MemoryStream stream = new MemoryStream(File.Exists(fileName) ? (int)new FileInfo(fileName).Length : 0))
			{
				using (XmlReader sourceReader = XmlReader.Create(fileName, settings))
				{
					// The file is first passed through an XSLT resource into memory, and the
					// transformed copy is what gets read.
					XlstExtensions.TransformUsingXsltFromResource(sourceReader, "/MotionPerfect;component/DesktopLayouts/FixAvalonDockLayoutFormat.xslt", stream, null);
				}
				// The stream is rewound so the reader starts at the transformed output and not at
				// its end.
				stream.Position = 0L;
				using (XmlReader reader = XmlReader.Create(stream, settings))
				{
					reader.ReadStartElement(_keyMotionPerfectLayout);
					HibernatedRegistry.ReadFrom(reader);
					try
					{
						// The flag is false only while the docking layout deserializes, and the
						// finally block restores it even if deserialization throws.
						_notDeserializingLayout = false;
						_serializer.Deserialize(reader);
					}
					finally
					{
						_notDeserializingLayout = true;
					}
					reader.ReadEndElement();
				}
			}
		}

		internal bool LoadLayoutAndToolConfigurationQuestion(string desktopLayoutFileName)
		{
			bool isLoaded = false;
			this.RunTryCatchBlock(() =>
			{
				TaskDialog dialog = new TaskDialog();
				MPMessageBox.SetOutlook(dialog, MPMessageBox.Outlook.Information);
				dialog.Header = LocalResources.StringTable.StrLoadDesktopSettings;
				dialog.ParentWindowHandle = new WindowInteropHelper(this).Handle;
				dialog.TaskDialogButton = TaskDialogButton.OkCancel;
				dialog.TaskDialogWindow.Owner = this;
				DesktopAction desktopAction = new DesktopAction(dialog.TaskDialogWindow, DesktopAction.Mode.Load);
				dialog.Content = desktopAction;
				dialog.Show();
				// Returns false when the dialog is not confirmed with OK or the option is Cancel.
				// DesktopAndTool loads the desktop and tool settings, and any other option loads
				// only the layout.
				if (!dialog.TaskDialogWindow.DialogResult.GetValueOrDefault() || desktopAction.Option == DesktopAction.ActionOption.Cancel)
				{
					return;
				}
				if (desktopAction.Option == DesktopAction.ActionOption.DesktopAndTool)
				{
					DesktopLoad(desktopLayoutFileName);
				}
				else
				{
					LayoutLoad(desktopLayoutFileName);
				}
				// Set only after loading succeeds. Exceptions are handled by RunTryCatchBlock and
				// leave the result false.
				isLoaded = true;
			}, true, Localizable.StrError, ex => ExceptionExtensions.IsCancel(ex));
			return isLoaded;
		}

		private void DesktopSave(Project p)
		{
			// Uses the project's layout path or the default path, and the content and remote files
			// are derived from that same name.
			string fileName = DesktopGetFileName(p);
			DesktopSave(fileName);
		}

		private ProjectComponent ComponentsToLoad
		{
			get { return _componentsToLoad; }
			set { _componentsToLoad = value; }
		}
	}
}
