/*
 * Restores and resets the main window's docking desktop, and drives synchronizing a project with
 * the connected controller. DesktopLoad derives item-contents and user-settings paths from a
 * layout file name. It reloads each of the three parts only when its path or the connection state
 * has changed, falls back to resets on failure, and raises the loaded notification in a finally
 * block. DesktopResetCore hibernates tools, clears their XML data, closes documents and
 * deserializes a built-in layout chosen by connection state. ProjectSynchronize builds a project
 * check, may show check and key dialogs, collects keys through PromptForProjectKey, backs up the
 * project, resolves the sync and then queues follow-up checks on the dispatcher.
 */
using AvalonDock;
using AvalonDock.Layout;
using AvalonDock.Layout.Serialization;
using ICSharpCode.AvalonEdit.Utils;
using Pelrorix.Windows.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Xml.Linq;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.MotionPerfect.ProjectCheck;
using Jalvador.MotionPerfect.Properties;
using Jalvador.SharedLibrary;
using Jalvador.Themes;
using Popup = System.Windows.Controls.Primitives.Popup;

namespace Jalvador.MotionPerfect
{
    public partial class MainWindow : TWindow, INotifyPropertyChanged, ILayoutUpdateStrategy
    {
        /// <summary>
        /// Does nothing unless the docking manager exists and has finished loading. Each of the
        /// three parts is gated by its own tracker's Update result or by a connection-state change,
        /// so a repeated call with the same path and state leaves that part as it is. Errors from
        /// any part are kept in ex, with the last one winning, and are logged once after the loaded
        /// notification.
        /// </summary>
        internal void DesktopLoad(string fileName)
        {
            // ItemContentsFile gates both the item-contents file and the user settings file;
            // ItemsContent gates only the document layout.
            bool loadTools = ComponentsToLoad.HasFlag(ProjectComponent.ItemContentsFile);
            bool loadDocs = ComponentsToLoad.HasFlag(ProjectComponent.ItemsContent);
            if (MainDockingManager != null && MainDockingManager.IsLoaded)
            {
                Exception ex = null;
                try
                {
                    var state = Controller.ConnectionState;
                    // Compared before the stored state is overwritten, so a switch such as
                    // Disconnected to ConnDirect forces all three parts to reload even when every
                    // path is unchanged.
                    var stateChange = _lastStateDesktopSaved != state;
                    _lastStateDesktopSaved = state;
                    // Path.ChangeExtension swaps the extension, so a layout file named demo.layout
                    // gives demo.mpv3ic in the same folder.
                    string fileNameItemMemo = Path.ChangeExtension(fileName, ".mpv3ic");
                    if (_lastItemContentsLoaded.Update(fileNameItemMemo) || (stateChange))
                    {
                        //Save already loaded items to xml
                        HibernateTools();

                        // When tools are not requested or the file is missing, the registry is
                        // reset instead, so tools do not keep data from the previous desktop.
                        if (loadTools && File.Exists(fileNameItemMemo))
                        {
                            try
                            {
                                XmlRegistry.Load(fileNameItemMemo);
                            }
                            catch (Exception ex2)
                            {
                                ex = ex2;
                                // A broken item-contents file leaves an empty registry rather than
                                // a partly loaded one; the error is still logged at the end.
                                XmlRegistry.Reset();
                            }
                        }
                        else
                            XmlRegistry.Reset();
                    }

                    var fileNameUser = Path.ChangeExtension(fileName, ".user");
                    // Tracked apart from the item-contents file, so a changed .user path reloads
                    // only the user registry.
                    if (_lastUserSettingsLoaded.Update(fileNameUser) || (stateChange))
                    {
                        if (loadTools && File.Exists(fileNameUser))
                        {
                            try
                            {
                                XmlUserRegistry.Load(fileNameUser);
                            }
                            catch (Exception ex2)
                            {
                                ex = ex2;
                                XmlUserRegistry.Reset();
                            }
                        }
                        else
                        {
                            XmlUserRegistry.Reset();
                            // A desktop that has no .user file may keep its user settings in the
                            // .mpv3ic file, so that file is read into the user registry as well; a
                            // failure here only resets the registry and is not logged.
                            if (!File.Exists(fileNameUser) && File.Exists(fileNameItemMemo) && loadTools)
                            {
                                //Backward compatibility
                                try
                                {
                                    XmlUserRegistry.Load(fileNameItemMemo);
                                }
                                catch (Exception)
                                {
                                    //Ignore
                                    XmlUserRegistry.Reset();
                                }
                            }
                        }
                    }

                    // The layout file itself has its own tracker and is reloaded only when its
                    // path or the connection state changed.
                    if (_lastDesktopLoaded.Update(fileName) || (stateChange))
                    {
                        // DesktopResetCore is told to load the built-in default only when no saved
                        // layout will be loaded. Documents are therefore always closed first, and
                        // the default is never applied only to be replaced at once.
                        var load = loadDocs && File.Exists(fileName);
                        DesktopResetCore(false, false, !load);
                        if (load)
                        {
                            try
                            {
                                LayoutLoad(fileName);
                            }
                            catch (Exception ex2)
                            {
                                ex = ex2;
                                // A layout that fails partway is replaced by a second reset, which
                                // this time loads the default layout.
                                DesktopResetCore(false, false, true);
                            }
                        }
                    }
                }
                catch (Exception ex2)
                {
                    ex = ex2;
                }
                finally
                {
                    // Runs in finally so listeners are notified even when a load step threw; the
                    // error itself is logged only after they have been notified.
                    NotifyDesktopLoaded();
                }

                if (ex != null)
                {
                    Logger.LogMessage(LogMessageType.Error, StringTable.StrDesktopLoadFailed + ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// Iterates over a copy of the registry so entries can change while tools hibernate. An
        /// exception from one tool is logged and the remaining tools are still hibernated.
        /// </summary>
        public void HibernateTools()
        {
            foreach (ITool tool in ToolsRegistry.ToArray())
            {
                try
                {
                    tool.Hibernate();
                }
                catch (Exception ex)
                {
                    Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// Resolves the desktop file for the project and loads it. For a real project the active
        /// document is chosen later on the dispatcher, after the layout has been applied.
        /// </summary>
        public void DesktopLoad(Project p)
        {

            string file = DesktopGetFileName(p);
            DesktopLoad(file);
            if (p != null && p.IsProject)
            {
                Dispatcher.BeginInvoke(new Action(() => { ActivateDocumentContent(); }));
            }
        }

        /// <summary>
        /// Acts only when no document is active. A container flagged IsActiveContent wins;
        /// otherwise the first selected container becomes active, and if none is selected nothing
        /// changes.
        /// </summary>
        private void ActivateDocumentContent()
        {
            if (ActiveDocument == null && DocumentContainers.Count > 0)
            {
                bool found = false;
                foreach (IDocumentContainer c in DocumentContainers)
                {
                    if (c.IsActiveContent) { MainDockingManager.ActiveContent = c; found = true; break; }
                }
                if (!found)
                {
                    foreach (IDocumentContainer c in DocumentContainers)
                    {
                        if (c.IsSelected) { MainDockingManager.ActiveContent = c; break; }
                    }
                }
            }
        }

        /// <summary>
        /// DesktopResetting subscribers are told first, with the flag, before any tool or document
        /// is touched. The one flag drives both the tool reset and the user settings reset, and the
        /// default layout is loaded. Toolbar and status bar menu items are rechecked on the UI
        /// thread. On a connected controller in channel mode, the project data is then saved
        /// remotely.
        /// </summary>
        public void ResetDesktop(bool resetToolSettings)
        {
            if (DesktopResetting != null)
            {
                DesktopResetting(this, new DesktopResetEventArgs(resetToolSettings));
            }
            DesktopResetCore(resetToolSettings, resetToolSettings);
            UIExtensions.ExecuteInUIContext(this, () =>
            {
                __MenuItemToolbar.IsChecked = true;
                __MenuItemStatusbar.IsChecked = true;
            });
            if (this.Controller != null && this.Controller.IsConnected && this.Controller.IsInChannelMode)
            {
                SaveRemoteProjectData(true);
            }
        }

        /// <summary>
        /// Raised at the start of ResetDesktop, before DesktopResetCore runs.
        /// </summary>
        public event EventHandler<DesktopResetEventArgs> DesktopResetting;

        public event EventHandler DesktopLoaded;

        /// <summary>
        /// Shared by DesktopLoad and ResetDesktop. Tools are hibernated before their XML is cleared
        /// and before documents close. With resetUserSettings false, only ToolPositionSettings data
        /// is cleared from the user registry and other user values stay. With resetToolSettings
        /// true, the tool registry and the controller's project data manager are reset as well.
        /// </summary>
        private void DesktopResetCore(bool resetToolSettings, bool resetUserSettings, bool loadDefault = true)
        {
            HibernateTools();
            //Reset the xml of all tools
            ToolPositionSettings.ResetAllXMLData(XmlRegistry);
            // ToArray takes a copy because closing a container can change DocumentContainers
            // during the loop.
            foreach (IDocumentContainer container in DocumentContainers.ToArray())
            {
                //Close all the doc
                container.Close();
            }
            if (resetUserSettings)
            {
                XmlUserRegistry.Reset();
            }
            else
            {
                ToolPositionSettings.ResetAllXMLData(XmlUserRegistry);
            }
            if (resetToolSettings)
            {
                XmlRegistry.Reset();
                Controller.ProjectDataManager.Reset(true);
            }

            //Load default setting
            if (loadDefault)
            {
                string uri = null;
                // Each connection state has its own built-in layout resource.
                switch (this.Controller.ConnectionState)
                {
                    case ConnectionState.Disconnected:
                        uri = @"/MotionPerfect;component/DesktopLayouts/Disconnected.xml";
                        break;
                    case ConnectionState.ConnDirect:
                        uri = @"/MotionPerfect;component/DesktopLayouts/DirectMode.xml";
                        break;
                    case ConnectionState.ConnTool:
                        uri = @"/MotionPerfect;component/DesktopLayouts/ToolMode.xml";
                        break;
                    case ConnectionState.ConnSync:
                        uri = @"/MotionPerfect;component/DesktopLayouts/SyncMode.xml";
                        break;
                    default:
                        break;
                }
                var stream = Application.GetResourceStream(new Uri(uri, UriKind.RelativeOrAbsolute));
                try
                {
                    // The flag is false only while the serializer runs. The finally restores it
                    // even if deserialization throws, so code reading it can tell when a default
                    // layout is being applied.
                    _notDeserializingLayout = false;
                    _serializer.Deserialize(stream.Stream);
                }
                finally
                {
                    _notDeserializingLayout = true;
                }
            }

        }

        /// <summary>
        /// Casts the project items to encryptable items and forwards them with no top message.
        /// </summary>
        public ProjectKeyRegistry PromptForProjectKey(IEnumerable<IProjectItem> programs, ICollection<string> groups, DataFieldMode modeForGroups)
        {
            return PromptForProjectKey((IEnumerable<IEncryptableItem>)programs, groups, modeForGroups, null);
        }

        /// <summary>
        /// Builds a registry from the controller and prompts only for groups that have no key in
        /// it; when groups is null, the new registry is returned with no prompts. A cancel or a
        /// failed wizard returns null for the whole call, so callers treat null as cancel. Each
        /// generated or entered key is added locally, and the cache is saved after each one.
        /// </summary>
        public ProjectKeyRegistry PromptForProjectKey(IEnumerable<IEncryptableItem> programs, ICollection<string> groups, DataFieldMode modeForGroups, string topMessage)
        {
            ProjectKeyRegistry registry = new ProjectKeyRegistry(this.Controller);
            if (groups != null)
            {
                foreach (string group in groups)
                {
                    //Identify if the key is in the registry
                    var match = registry.GetKey(group);
                    if (match == null)
                    {
                        //Prompt the user to pick from own key or create new key
                        //using dialogbox
                        {
                            var dialog = new TaskDialog();
                            MPMessageBox.SetOutlook(dialog, MPMessageBox.Outlook.Question);
                            dialog.TaskDialogWindow.IsCloseButtonEnabled = true;
                            // An empty group name is the default group. When it is the only group,
                            // the header asks for the project key; otherwise it asks for the
                            // default key among several.
                            if (string.IsNullOrEmpty(group))
                            {
                                if (groups.Count == 1)
                                {
                                    dialog.Header = StringTable.TitleResolveProjectKey;
                                }
                                else
                                {
                                    dialog.Header = StringTable.TitleResolveProjectDefaultKey;
                                }
                            }
                            else
                                dialog.Header = string.Format(StringTable.TitleResolveProjectKeyForX, group);
                            dialog.ParentWindowHandle = (new WindowInteropHelper(this)).Handle;
                            dialog.TaskDialogButton = TaskDialogButton.Cancel;
                            dialog.TaskDialogWindow.Owner = this;
                            // The second argument is false only for a single unnamed group. The
                            // programs passed are the encrypted items whose EncryptionGroup
                            // matches this group.
                            ProjectKeyAction c = new ProjectKeyAction(dialog.TaskDialogWindow, 
                                groups.Count != 1 || !string.IsNullOrEmpty(groups.First()), group, programs.Where(i => string.Compare(i.EncryptionGroup, group) == 0 && i.IsItemEncrypted));
                            if (topMessage != null)
                            {
                                c.TopMessage = topMessage;
                            }
                                dialog.Content = c;
                            dialog.Show();
                            // Closing or cancelling this dialog ends the whole call with null, so
                            // no later group is asked.
                            if (dialog.TaskDialogWindow.DialogResult != true)
                            {
                                return null;
                            }
                            TaskDialog dialog2;
                            // The wizard context is disposed at the end of each group, including
                            // when the stored-key branch continues to the next group.
                            using (var context = ProjectEncryptWizard.CreateContext(this))
                            {
                                context.EncryptionGroup = group;
                                context.EncryptionGroupMode = modeForGroups;
                                IEncryptionTask task = null;
                                // GenerateNew goes straight to the generation wizard task;
                                // UseExisting first looks for a cached key.
                                if (c.Option == ProjectKeyAction.ProjectKeyOption.GenerateNew)
                                {
                                    task = Singleton<ProjectEncryptorTaskRegistry>.Instance.FindTask(StringTable.TitleGenerateProjectKey, context);
                                }
                                else if (c.Option == ProjectKeyAction.ProjectKeyOption.UseExisting)
                                {
                                    //Check if a project has already been encrypted
                                    //in a different project with the same group
                                    var key = registry.GetCachedKey(group);
                                    // A cached key for the same group is offered first. Choosing
                                    // it adds the key to the registry and skips the wizard for
                                    // this group.
                                    if (key != null)
                                    {
                                        //Ask the user if they want to use the existing key
                                        dialog2 = new TaskDialog();
                                        MPMessageBox.SetOutlook(dialog2, MPMessageBox.Outlook.Question);
                                        dialog2.ParentWindowHandle = (new WindowInteropHelper(this)).Handle;
                                        dialog2.TaskDialogButton = TaskDialogButton.Cancel;
                                        dialog2.TaskDialogWindow.Owner = this;
                                        dialog2.Header = StringTable.StrExistingProjectKeyFound;
                                        UseStoredProjectKeyAction d = new UseStoredProjectKeyAction(dialog2.TaskDialogWindow, key.EncryptionAuthority, key.Key);
                                        dialog2.Content = d;
                                        dialog2.Show();
                                        if (dialog2.TaskDialogWindow.DialogResult != true)
                                        {
                                            return null;
                                        }
                                        else if (d.Action == UseStoredProjectKeyAction.ActionType.UseStored)
                                        {
                                            registry.AddLocalKey(key);
                                            continue;
                                        }
                                    }
                                    // Reached when there is no cached key or the user declines it;
                                    // the key-entry wizard is then run.
                                    task = Singleton<ProjectEncryptorTaskRegistry>.Instance.FindTask(StringTable.TitleProjectKey, context);
                                }

                                // A missing wizard task is an error, not a cancel, so an
                                // ApplicationException is thrown instead of returning null.
                                if (task == null)
                                {
                                    throw new ApplicationException(StringTable.StrCanNotRunTheProjectKeyGenerationWizard);
                                }

                                // An empty key from a wizard that reports success is treated like
                                // a cancel.
                                if (!task.Run(context) || string.IsNullOrEmpty(context.ProjectKey))
                                {
                                    return null;
                                }

                                int code;
                                // OemKey maps to feature number 30 and UserKey to 31. Any other
                                // key type gives -1, which skips the feature check.
                                if (context.ProjectKeyType == PROJECT_ENCRYPTION.KeyType_t.OemKey)
                                {
                                    code = 30;
                                }
                                else if (context.ProjectKeyType == PROJECT_ENCRYPTION.KeyType_t.UserKey)
                                {
                                    code = 31;
                                }
                                else
                                {
                                    code = -1;
                                }

                                if (code > 0)
                                {
                                    // Features are refreshed from the controller before the
                                    // lookup. If no feature has that number, the key is stored
                                    // with no prompt. If the feature exists but is disabled, the
                                    // user must press OK or an OperationCanceledException aborts
                                    // the call.
                                    Controller.UpdateFeatures();
                                    var feature = Controller.Features.FirstOrDefault(f => f.Number == code);
                                    if (feature != null && !feature.IsEnabled)
                                    {
                                        //The feature is not enabled. Prompt the user
                                        if (MPMessageBox.Show(MPMessageBox.Outlook.Error, this,
                                            context.ProjectKeyType == PROJECT_ENCRYPTION.KeyType_t.OemKey ?
                                            string.Format(StringTable.StrOEMSecurityCodeFeatureNotEnabled) :
                                            string.Format(StringTable.StrUserSecurityCodeFeatureNotEnabled),
                                            StringTable.StrYouNeedToEnableThisFeatureFirstOrProjectLoadMightFail_, TaskDialogButton.OK | TaskDialogButton.Cancel, TaskDialogResult.OK, true) != TaskDialogResult.OK)
                                            throw new OperationCanceledException();
                                    }
                                }

                                //Save the key inside the registry
                                registry.AddLocalKey(context.EncryptionGroup, context.ProjectKey, context.ProjectKeyType, context.CacheKey);
                                // The cache is saved per group, so keys made before a later cancel
                                // stay in the cache.
                                registry.SaveCache();
                            }
                        }
                    }
                }
            }
            return registry;
        }

        /// <summary>
        /// Only real projects are synchronized; for anything else the call does nothing. All steps
        /// run inside a cancelable UI operation, and each user refusal surfaces as an
        /// OperationCanceledException. Sync mode disabled in settings is treated the same way.
        /// </summary>
        public void ProjectSynchronize(Project project, ProjectCreateMethod action, ProjectCheckStatusReport reportOptions = ProjectCheckStatusReport.UseAppSettings)
        {
            if (project.IsProject)
            {
                if (Settings.Default.SyncModeDisabled)
                {
                    throw new OperationCanceledException();
                }

                CancelableOperation.ExecuteInUIContext(context =>
                {
                    CancelableOperation.Progress.LogMessage(StringTable.MsgCheckingPrograms);
                    ProjectCheckItem projectChecks = new ProjectCheckItem();
                    //Save current project first if dirty
                    if (project.IsDirty)
                    {
                        // A dirty project is saved first so the checks compare the stored project
                        // with the controller.
                        ProjectSave(project, ProjectComponent.Default, true, true);
                    }

                    //Resolve controller ID.
                    ResolveControllerID(project);

                    // The SD card item check is skipped when loading onto the controller.
                    if (action != ProjectCreateMethod.LoadOntoController)
                    {
                        if (!CheckSDCardStorageItems(project))
                            throw new OperationCanceledException();
                    }

                    // Listeners can cancel the preparation through the event args.
                    UserCancelEventArgs e = new UserCancelEventArgs();
                    ProjectPrepareForProjectCheck(e, false);
                    if (e.Cancel)
                        throw new OperationCanceledException();

                    projectChecks.Build(Controller, project, action);
                    //Determines the action to be taken by default
                    switch (action)
                    {
                        case ProjectCreateMethod.LoadOntoController:
                            {
                                // Marks everything for copying to the controller. Unless
                                // SomeVariables is among the components to load, project data is
                                // set to keep its current values rather than being reset.
                                projectChecks.SetAction_CopyAllTo(true);
                                bool shouldReset = ComponentsToLoad.HasFlag(ProjectComponent.SomeVariables);
                                if (!shouldReset) Controller.ProjectDataManager.SetSyncAction(projectChecks, ProjectItemSyncAction.RetainCurrent);
                            }
                            break;

                        case ProjectCreateMethod.CreateFromController:
                            // Marks everything for copying from the controller.
                            projectChecks.SetAction_CopyAllTo(false);
                            break;
                        case ProjectCreateMethod.SyncExisting:
                            //Check if there is any encrypted program that is remote but not local
                            var first = projectChecks.ProgChecks.FirstOrDefault(p => !p.HasAction && p.RemoteState != null && p.ProjectItem != null && p.ProjectItem.Type.IsEncrypted());
                            // An encrypted program present on the controller that the check left
                            // without an action needs the user's decision. Choosing
                            // LoadOntoController turns the whole sync into a copy to the
                            // controller; any other confirmed choice keeps the actions already
                            // built.
                            if (first != null)
                            {
                                var dialog = new TaskDialog();
                                MPMessageBox.SetOutlook(dialog, MPMessageBox.Outlook.Error);
                                dialog.TaskDialogWindow.IsCloseButtonEnabled = true;
                                dialog.TaskDialogWindow.ShowInTaskbar = false;
                                dialog.Header = StringTable.StrUploadEncryptedProjectToController;
                                dialog.ParentWindowHandle = (new WindowInteropHelper(this)).Handle;
                                dialog.TaskDialogButton = TaskDialogButton.Cancel;
                                dialog.TaskDialogWindow.Owner = this;
                                CheckEncryptedProjectAction c = new CheckEncryptedProjectAction(dialog.TaskDialogWindow,
                                    projectChecks.ProgChecks.Where(ch => ch.IsAnyEncrypted && ch.IsLocalEncryptedZeroSize)  //Only programs that are either local or remote encrypted will be affected
                                    );
                                dialog.Content = c;
                                dialog.Show();
                                if (dialog.TaskDialogWindow.DialogResult != true)
                                {
                                    throw new OperationCanceledException();
                                }
                                else if (c.Method == ProjectCreateMethod.LoadOntoController)
                                {
                                    projectChecks.SetAction_CopyAllTo(true);
                                }
                            }
                            break;
                    }

                    //SD Card must be present to do any Sync. if the Project has SD card storage item.
                    bool sdRequired = project.Items.Any(p => p.Storage == ProgramStorage_t.sdcardStorage) && !Controller.IsSDCardPresent;
                    // The check window is shown when nothing was assigned automatically, or when
                    // the project has SD card items and the controller has no card. Closing it
                    // without a true result cancels.
                    if (!projectChecks.HasAction || sdRequired)
                    {
                        //Display Project Check Window
                        ProjectCheckWindow win = new ProjectCheckWindow(projectChecks);
                        if (!(ShowChildDialog(this, win, true) == true))
                        {
                            throw new OperationCanceledException();
                        }
                    }

                    //Prepare project key registry
                    HashSet<string> groups = new HashSet<string>();
                    // Only encrypted items being copied to the controller need keys. Null and
                    // empty group names fold into one empty entry, the default group.
                    foreach (ProgramCheckItem p in projectChecks.ProgChecks)
                    {
                        if (p.ProjectItem != null && p.ProjectItem.Type.IsEncrypted() && p.Action == ProjectItemSyncAction.CopyToController)
                        {
                            var group = p.ProjectItem.EncryptionGroup;
                            groups.Add(string.IsNullOrEmpty(group) ? string.Empty : group);
                        }
                    }

                    // A null registry from the key prompt means the user cancelled.
                    projectChecks.EncryptionKeys = PromptForProjectKey((IEnumerable<IProjectItem>)project.Items, groups, DataFieldMode.Editable);
                    if (projectChecks.EncryptionKeys == null)
                    {
                        throw new OperationCanceledException();
                    }
                    // The report is prepared before the sync changes anything, so it shows the
                    // state as checked. Force always shows it; UseAppSettings shows it only when
                    // the setting is on.
                    XElement xmlReport = ((reportOptions == ProjectCheckStatusReport.Force) || ((reportOptions == ProjectCheckStatusReport.UseAppSettings) && Settings.Default.DisplayProjectCheckStatusWindow)) ?
                        ProjectCheckStatusWindow.PrepareReport(projectChecks) : null;
                    ProjectBackup backup = null;
                    // The backup is taken before the window switches projects and before any
                    // change, so a cancel can restore the files.
                    backup = project.CreateBackup(StringTable.StrBeforeSync, false, false);
                    try
                    {
                        //Process the desired sync.
                        if (this.Project != project)
                        {
                            // When a different project is being synced, the current one is
                            // disposed and replaced before the folder is locked.
                            this.Project.Dispose();
                            this.Project = project;
                        }
                        LockProjectAndThrow(this.Project);
                        try
                        {
                            // DefferPurgeGroups is held for the whole of Resolve and released when
                            // the using block ends.
                            using (this.Project.DefferPurgeGroups(true))
                            {
                                projectChecks.Resolve(action, context);
                            }
                            if (Controller != null && this.Project != null)
                            {
                                Controller.IsSynchronized = this.Project.IsProject;
                            }
                        }
                        finally
                        {
                            //Save project with new attributes
                            if (this.Project.IsDirty)
                            {
                                ProjectSave(this.Project, ProjectComponent.Default, true, true);
                            }
                            else
                            {
                                // A clean project is still recorded in the work history, and its
                                // path and name are stored.
                                WorkHistory.AddProject(this.Project, Controller.ConnectionSettings);
                                ProjectStorePathAndName(false);
                            }
                        }
                        // A second backup records the state after the sync.
                        project.CreateBackup(StringTable.StrAfterSync, false, false);
                        NotifyProjectSynchronized();
                        // Follow-up actions are queued on the dispatcher so they run after the
                        // cancelable operation returns. The order is status report, then the name
                        // check, then the optional package update check.
                        List<Action> actions = new List<Action>();
                        if (reportOptions == ProjectCheckStatusReport.Force ||
                            ((reportOptions == ProjectCheckStatusReport.UseAppSettings) && Settings.Default.DisplayProjectCheckStatusWindow))
                        {
                            actions.Add(() => { DisplayProjectCheckStatusWindow(xmlReport, reportOptions == ProjectCheckStatusReport.Force); });
                        }
                        actions.Add(() =>
                       {
                           CheckForItemsWithProblemNames();
                       });
                        if (Settings.Default.CheckForPackageUpdates)
                        {
                            actions.Add(() =>
                           {
                               CheckForPackageUpdate(true);
                           });
                        }
                        Dispatcher.BeginInvoke(new Action<IEnumerable<Action>>(PostSyncActionSequence), actions);
                    }
                    catch (ApplicationException ex)
                    {
                        // Only a cancel triggers the restore. The folder lock is released first so
                        // the backup can be written over the project files. Any other application
                        // exception is passed on to the caller without a restore.
                        if (ex.IsCancel())
                        {
                            if (backup != null)
                            {
                                this.Project.ReleaseProjectFolderLocker();
                                ProjectBackup.RestoreBackup(this.Project.FileName, backup.FolderName, ProjectComponent.All);
                            }
                        }
                        else
                            throw;
                    }
                }, 0);
            }
        }
        /// <summary>
        /// Runs the queued actions in order inside RunTryCatchBlock, passing ex.IsCancel() as the
        /// predicate. An exception ends the loop, so later actions do not run.
        /// </summary>
        private void PostSyncActionSequence(IEnumerable<Action> actions)
        {
            this.RunTryCatchBlock(() =>
            {
                foreach (Action a in actions)
                {
                    a();
                }
            }, ex => ex.IsCancel());
        }

        /// <summary>
        /// Shown modally; force is true only for ProjectCheckStatusReport.Force.
        /// </summary>
        private void DisplayProjectCheckStatusWindow(XElement report, bool force)
        {
            ProjectCheckStatusWindow win = new ProjectCheckStatusWindow(report, force);
            this.ShowChildDialog(this, win, true);
        }

        /// <summary>
        /// Skipped when the user has turned the warning off. Each project item and each of its
        /// child items is tested with its own descriptor's CanBeItemName. The warning text is
        /// discarded and only the result is used.
        /// </summary>
        private void CheckForItemsWithProblemNames()
        {
            if (!Settings.Default.ShowWarningForProgramNames) return;
            List<IItemBase> probelmItems = new List<IItemBase>();
            //Identify items with potential problems with names
            foreach (IProjectItem item in Project.Items)
            {
                var descriptor = item.Descriptor;

                //Check if the item itself has potential problems with name
                string warning = string.Empty;
                if (!descriptor.CanBeItemName(Project, item, item.ItemName, out warning))
                {
                    probelmItems.Add(item);
                }

                //Check if the sub and local variables of this item has potential problems
                if (item.ChildItems != null)
                {
                    foreach (IItemBase c in item.ChildItems)
                    {
                        var childDescriptor = c.Descriptor;
                        warning = string.Empty;
                        if (!childDescriptor.CanBeItemName(Project, c, c.ItemName, out warning))
                        {
                            probelmItems.Add(c);
                        }
                    }
                }
            }
            if (probelmItems.Count > 0)
            {
                //Display Window to notify user
                TaskDialog dialog = new TaskDialog();
                dialog.TaskDialogWindow.Title = StringTable.TitleProgramsNamesProblem;
                dialog.TaskDialogWindow.IsCloseButtonEnabled = true;
                dialog.TaskDialogWindow.ShowInTaskbar = false;
                dialog.Header = StringTable.StrProgramNamesDoNotConform;
                MPMessageBox.SetOutlook(dialog, MPMessageBox.Outlook.Error);
                dialog.TaskDialogWindow.Owner = dialog.ParentWindow = this;
                dialog.TaskDialogButton = TaskDialogButton.OK;
                ProgramsWithNameProblemsContent c = new ProgramsWithNameProblemsContent(probelmItems, dialog, this.Project, this);
                dialog.Content = c;
                dialog.Show();
                // The opt-out is saved and propagated to the settings of the other domains, so the
                // warning stays off there as well.
                if (c.DoNotDisplayWarning)
                {
                    Settings.Default.ShowWarningForProgramNames = false;
                    Settings.Default.Save();
                    Solution.PropagateSettingsChangesCrossDomains<Settings>();
                }
            }

        }
    }
}
