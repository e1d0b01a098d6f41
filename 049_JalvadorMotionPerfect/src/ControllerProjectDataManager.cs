/*
 * Keeps one XML registry of project data for a controller and moves it between three places: the
 * controller model (through its serialize and deserialize calls), a local file with the .mpv3rc
 * extension, and the PROJECT_DATA item stored on the controller. The file handlers decide which
 * local file is used and whether loading and saving also pull from or push to the controller.
 * Loading fills the registry and then deserializes it into the controller model, while saving
 * serializes first and then writes. SyncCheck builds the sync entry for a project, and
 * ResolveRemoteProjectDataEntry later carries out the action chosen for it.
 */
namespace Jalvador.MotionPerfect
{
    using Jalvador.CommunicationsLibrary;
    using static Jalvador.CommunicationsLibrary.ProgramProtocol;
    using ProgramEntry = Jalvador.CommunicationsLibrary.ProgramProtocol.ProgramEntry;
    using Jalvador.MotionPerfect.LocalResources;
    using Jalvador.MotionPerfect.ProjectCheck;
    using Jalvador.SharedLibrary;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Xml.Linq;

    public class ControllerProjectDataManager
    {
        private Controller _controller;

        #region Static

        public const string PROJECT_DATA_NAME = "PROJECT_DATA";

        /// <summary>
        /// The cache file is named from the connection info, so each connection gets its own file
        /// in the shared cache folder.
        /// </summary>
        private static string GetRemoteProjectDataLocalFileName(IController controller)
        {
            return Path.Combine(CacheFileHelper.s_CacheFolder, string.Format("Controller_{0}{1}", controller.ConnectionInfo.ToString(), ".mpv3rc"));
        }

        /// <summary>
        /// The project-side file sits beside the project file and keeps its base name, with only
        /// the extension swapped.
        /// </summary>
        private static string GetRemoteProjectDataLocalFileName(IProject project)
        {
            return Path.ChangeExtension(project.FileName, ".mpv3rc");
        }

        private static string GetRemoteProjectDataLocalFileName(string fileName)
        {
            return Path.ChangeExtension(fileName, ".mpv3rc");
        }

        private static RemoteStateBase GetRemoteState(Controller controller)
        {
            // Returns null when the controller has no PROJECT_DATA item of type project. Callers
            // treat null as "nothing on the controller".
            return controller.UnknownRemoteStates.FirstOrDefault(
                urs => urs.ItemName == PROJECT_DATA_NAME && urs.Type == ProgramType_t.project);
        }

        /// <summary>
        /// Looked up again on every read, so it reflects the controller's current remote states
        /// rather than a snapshot.
        /// </summary>
        private RemoteStateBase RemoteState
        {
            get { return ControllerProjectDataManager.GetRemoteState(_controller); }
        }

        #endregion

        #region Creators

        /// <summary>
        /// Load and Save exchange the given registry with one local file, and also with the
        /// controller while EnableControllerOperations is true.
        /// </summary>
        public interface IProjectDataFileHandler
        {
            bool EnableControllerOperations { get; set; }
            void Load(XmlRegistry projectData);
            void Save(XmlRegistry projectData, bool force = false);
        }

        private class ProjectDataFileHandler : IProjectDataFileHandler
        {
            /// <summary>
            /// The local file that Load reads and Save writes; the controller transfers also use
            /// this path.
            /// </summary>
            protected string localFileName;
            private readonly Controller controller;

            /// <summary>
            /// A null controller leaves both the file name and the controller null, which turns off
            /// the controller transfers in Load and Save.
            /// </summary>
            public ProjectDataFileHandler(Controller controller)
            {
                this.EnableControllerOperations = true;
                this.localFileName = (controller != null) ? ControllerProjectDataManager.GetRemoteProjectDataLocalFileName(controller) : null;
                this.controller = controller;
            }

            /// <summary>
            /// No controller is set here, so Load and Save only touch the local file next to the
            /// given project file name.
            /// </summary>
            public ProjectDataFileHandler(string projectFileName)
            {
                this.EnableControllerOperations = true;
                this.localFileName = ControllerProjectDataManager.GetRemoteProjectDataLocalFileName(projectFileName);
            }

            /// <summary>
            /// Chains through the controller constructor and then replaces the cache file name, so
            /// data goes to the file beside the project while transfers still target the project's
            /// controller.
            /// </summary>
            public ProjectDataFileHandler(Project project)
                : this(project.Controller)
            {
                this.localFileName = ControllerProjectDataManager.GetRemoteProjectDataLocalFileName(project);
            }

            protected RemoteStateBase RemoteState
            {
                get { return ControllerProjectDataManager.GetRemoteState(this.controller); }
            }

            public bool EnableControllerOperations { get; set; }

            /// <summary>
            /// Pulls the controller copy into the local file first, then loads that file; a missing
            /// file resets the registry instead of leaving old contents in place.
            /// </summary>
            public void Load(XmlRegistry projectData)
            {
                if ((this.controller != null) && this.EnableControllerOperations)
                    ControllerToFile();
                if (File.Exists(this.localFileName))
                    projectData.Load(this.localFileName);
                else
                    projectData.Reset();
            }

            /// <summary>
            /// An empty registry deletes the local file instead of saving it; the push to the
            /// controller then sees no file and removes the remote item, so an empty registry
            /// clears both copies.
            /// </summary>
            public void Save(XmlRegistry projectData, bool force = false)
            {
                if (projectData.IsEmpty)
                    File.Delete(this.localFileName);
                else
                    projectData.Save(this.localFileName, force);

                if ((this.controller != null) && this.EnableControllerOperations)
                    FileToController();
            }

            /// <summary>
            /// Makes the controller copy match the local file: with no local file the remote item
            /// is removed, and otherwise the file is sent in a background operation.
            /// </summary>
            public void FileToController()
            {
                if (this.EnableControllerOperations)
                {
                    var remoteStateProjectData = this.RemoteState;

                    if (!File.Exists(this.localFileName))
                    {
                        // Nothing is removed when the controller has no item.
                        if (remoteStateProjectData != null)
                            using (this.controller.BeginTransfer(PROJECT_DATA_NAME, true, StorageMask.internalStorage))
                                this.controller.RemoveItem(remoteStateProjectData);
                    }
                    else
                        CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(oc =>
                            {
                                var entry = new ProgramEntry(this.localFileName, ControllerProjectDataManager.PROJECT_DATA_NAME, ProgramType_t.project);
                                var entries = new[] { entry };

                                CancelableOperation.Progress.LogMessage(string.Format(StringTable.StrTransferXToController,
                                    Path.GetFileName(this.localFileName)));
                                // A transfer is skipped only when a remote item exists and its CRC
                                // check passes for this file; a new item, a CRC mismatch or an
                                // unsuccessful entry all cause a transfer.
                                if ((remoteStateProjectData == null) || !this.controller.ProgramCRCCheck(entries, false) || !entry.success)
                                {
                                    // The second argument is true only when the item does not yet
                                    // exist on the controller.
                                    using (this.controller.BeginTransfer(PROJECT_DATA_NAME, remoteStateProjectData == null, StorageMask.internalStorage))
                                    {
                                        var context = new TransferToControllerContext(TransferToControllerFlags.None, null);

                                        // A failed transfer is only logged when the context
                                        // carries an error; it does not throw.
                                        if (!this.controller.TransferToController(entries, context) && (context.error != null))
                                            Logger.LogMessage(LogMessageType.Error, context.error.ErrorString);
                                    }
                                }
                            }, new SimpleCommunicationsContext(), 1000);
                }
            }

            /// <summary>
            /// Mirrors FileToController in the other direction; when the controller has no item the
            /// local file is deleted, so a later Load resets the registry.
            /// </summary>
            public void ControllerToFile()
            {
                if (this.EnableControllerOperations)
                {
                    if (this.RemoteState != null)
                        CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(oc =>
                            {
                                var entry = new ProgramEntry(this.localFileName, ControllerProjectDataManager.PROJECT_DATA_NAME, ProgramType_t.project);
                                var entries = new[] { entry };
                                CancelableOperation.Progress.LogMessage(string.Format(StringTable.StrTransferXFromController,
                                    Path.GetFileName(this.localFileName)));

                                // Downloads only when the CRC check fails or the entry is not
                                // marked successful, so an unchanged file is not transferred
                                // again.
                                if (!this.controller.ProgramCRCCheck(entries, false) || !entry.success)
                                    this.controller.TransferFromController(entries);
                            }, new SimpleCommunicationsContext(), 500);
                    else if (File.Exists(this.localFileName))
                        File.Delete(this.localFileName);
                }
            }
        }

        /// <summary>
        /// Uses the file beside the project and the project's controller.
        /// </summary>
        public static IProjectDataFileHandler CreateProjectFileHandler(Project project)
        {
            return new ProjectDataFileHandler(project);
        }

        /// <summary>
        /// Uses the connection-specific cache file and the given controller.
        /// </summary>
        public static IProjectDataFileHandler CreateCacheFileHandler(Controller controller)
        {
            return new ProjectDataFileHandler(controller);
        }

        /// <summary>
        /// Local only: no controller transfers happen through this handler.
        /// </summary>
        public static IProjectDataFileHandler CreateLocalFileHandler(string projectFileName)
        {
            return new ProjectDataFileHandler(projectFileName);
        }

        #endregion

        #region Lifecycle

        /// <summary>
        /// Initializes a new instance of the <see cref="ControllerProjectDataManager"/> class.
        /// </summary>
        /// <param name="controller">The controller.</param>
        public ControllerProjectDataManager(Controller controller)
        {
            _controller = controller;

            // Starts from a reset registry, so it is never null and is empty until something is
            // loaded or imported.
            this.ProjectData = new XmlRegistry();
            this.ProjectData.Reset();
        }

        #endregion

        #region Implementation

        private XmlRegistry ProjectData { get; set; }

        /// <summary>
        /// A null handler skips the load but still deserializes the current registry into the
        /// controller model.
        /// </summary>
        public void LoadRemoteProjectData(IProjectDataFileHandler fileHandler)
        {
            if (fileHandler != null)
                fileHandler.Load(this.ProjectData);

            DeserializeRemoteProjectData();
        }

        /// <summary>
        /// Serializes the controller model before writing, so the saved file reflects the model's
        /// current state rather than what was last loaded.
        /// </summary>
        public void SaveRemoteProjectData(IProjectDataFileHandler fileHandler, bool force = false)
        {
            SerializeRemoteProjectData();

            if (fileHandler != null)
                fileHandler.Save(this.ProjectData, force);
        }

        /// <summary>
        /// Replaces the registry object itself rather than copying into it, then pushes the
        /// imported contents into the controller model.
        /// </summary>
        public void ImportProjectData(XmlRegistry importedContents)
        {
            this.ProjectData = importedContents;
            DeserializeRemoteProjectData();
        }

        public void Reset(bool deserializeProjectData)
        {
            this.ProjectData.Reset();

            if (deserializeProjectData)
                DeserializeRemoteProjectData();
        }

        /// <summary>
        /// Returns null when neither the controller nor the local files have project data, meaning
        /// nothing needs syncing.
        /// </summary>
        public ProgramCheckItem SyncCheck(ProjectCheckItem parent, ProjectCreateMethod action)
        {
            var project = parent.Project;
            // A synchronized controller writes to the file beside the project; otherwise the
            // connection cache file is used.
            var fileHandler = ((parent.Controller != null) && parent.Controller.IsSynchronized) ?
                                          ControllerProjectDataManager.CreateProjectFileHandler(project) :
                                          ControllerProjectDataManager.CreateCacheFileHandler(parent.Controller);
            var cacheName = GetRemoteProjectDataLocalFileName(project);
            var fileExists = File.Exists(cacheName);
            var remoteVersion = 0;
            var currentVersion = 0;

            // Versions are compared only for an unsynchronized controller with an existing
            // project-side file. A value that fails to parse stays 0.
            if (((parent.Controller != null) && !parent.Controller.IsSynchronized) &&
                fileExists)
            {
                int.TryParse(this.ProjectData.GetContentsVersion(), out currentVersion);
                // The Version attribute is read from the root element of the project-side file.
                int.TryParse(XElement.Load(cacheName).GetAttributeValueOrDefault<string>("Version"), out remoteVersion);
            }

            // Disabling controller operations makes this save write only the local file, so
            // checking for sync does not transfer anything to the controller.
            fileHandler.EnableControllerOperations = false;
            SaveRemoteProjectData(fileHandler);
            // Checked again because the save above may have created or deleted the file.
            fileExists = File.Exists(cacheName);

            if ((this.RemoteState != null) || fileExists)
            {
                var check = new ProgramCheckItem(parent);

                switch (action)
                {
                    case ProjectCreateMethod.CreateFromController: check.Action = ProjectItemSyncAction.CopyToProject; break;
                    case ProjectCreateMethod.LoadOntoController: check.Action = ProjectItemSyncAction.CopyToController; break;
                    // Example: current version 3 against remote version 2 gives CopyToProject, and
                    // 2 against 3 gives CopyToController. Equal versions, or a project name that
                    // differs from the controller's, leave the action as created.
                    case ProjectCreateMethod.SyncExisting:
                        {
                            // Don't copy project settings when names differ.
                            if ((this.RemoteState == null) || (parent.Project.FriendlyName == this.RemoteState.Controller.ProjectName))
                            {
                                if (parent.Controller.IsSynchronized)
                                    check.Action = ProjectItemSyncAction.Merged;
                                else if (currentVersion > remoteVersion)
                                    check.Action = ProjectItemSyncAction.CopyToProject;
                                else if (remoteVersion > currentVersion)
                                    check.Action = ProjectItemSyncAction.CopyToController;
                            }
                        }

                        break;
                }

                // Resolution is deferred: the chosen action is applied later by
                // ResolveRemoteProjectDataEntry.
                check.SpecialProcessing = ResolveRemoteProjectDataEntry;
                // Reuses the project's existing project-data item when one is found by its fixed
                // name, creates one otherwise, and sets none when no file exists.
                check.ProjectItem = fileExists ? (parent.Project.FindItemByName<IProjectItem>(RemoteProjectDataItem._descriptor.FixedItemName)) ?? new RemoteProjectDataItem(parent.Project) : null;
                check.RemoteState = this.RemoteState;
                check.UsePredefinedAction = true;

                return check;
            }

            return null;
        }

        /// <summary>
        /// Applies the action to every check that is either the project-data item or tied to this
        /// controller's PROJECT_DATA remote state.
        /// </summary>
        public void SetSyncAction(ProjectCheckItem item, ProjectItemSyncAction action)
        {
            foreach (var pc in item.ProgChecks)
                if ((pc.ProjectItem is RemoteProjectDataItem) || ((this.RemoteState != null) && (pc.RemoteState == this.RemoteState)))
                    pc.Action = action;
        }

        #endregion

        #region Implementation

        private void SerializeRemoteProjectData()
        {
            this._controller.SerializeRemoteProjectData(this.ProjectData);
        }

        private void DeserializeRemoteProjectData()
        {
            this._controller.DeserializeRemoteProjectData(this.ProjectData);
        }

        /// <summary>
        /// Carries out the action chosen for the sync entry. None and Merged need no work.
        /// </summary>
        private void ResolveRemoteProjectDataEntry(ProgramCheckItem pc)
        {
            switch (pc.Action)
            {
                case ProjectItemSyncAction.Remove:
                    this.Remove(pc.Parent.Project);
                    break;
                case ProjectItemSyncAction.CopyToController:
                    // If the copy throws, the error is logged and the project data is removed,
                    // clearing the local file and the controller item.
                    try {
                        CopyToController(pc.Parent.Project);
                    }
                    catch (Exception exc) {
                        Logger.LogMessage(LogMessageType.Error, LocalResources.StringTable.StrCopyRemoteProjectData, exc);
                        this.Remove(pc.Parent.Project);
                    }
                    break;
                case ProjectItemSyncAction.CopyToProject:
                    CopyToProject(pc.Parent.Project);
                    break;
                case ProjectItemSyncAction.Custom_Resolve:
                    // When the merged file is missing, nothing happens.
                    if (File.Exists(pc.MergedFile))
                    {
                        var cachedProjectDataName = GetRemoteProjectDataLocalFileName(pc.Parent.Project);

                        // The merged result overwrites the project-side file and is then pushed to
                        // the controller.
                        File.Copy(pc.MergedFile, cachedProjectDataName, true);
                        this.CopyToController(pc.Parent.Project);
                    }
                    break;

                case ProjectItemSyncAction.None: break;
                case ProjectItemSyncAction.Merged: break;
            }
        }

        /// <summary>
        /// Reads the file beside the project without contacting the controller, then saves through
        /// the project handler, which also sends it to the controller.
        /// </summary>
        private void CopyToController(Project project)
        {
            LoadRemoteProjectData(CreateLocalFileHandler(project.FileName));
            SaveRemoteProjectData(CreateProjectFileHandler(project));
        }

        /// <summary>
        /// Pulls from the controller into its cache file, aligns the project's groups with the
        /// controller, then force-saves into the project file. The save's push back is skipped when
        /// the CRC already matches.
        /// </summary>
        private void CopyToProject(Project project)
        {
            LoadRemoteProjectData(CreateCacheFileHandler(this._controller));
            ResolveProjectGroups(project);
            SaveRemoteProjectData(CreateProjectFileHandler(project), true);
        }

        /// <summary>
        /// Saving the reset, empty registry deletes the project file and removes the controller
        /// item.
        /// </summary>
        private void Remove(Project project)
        {
            Reset(true);
            SaveRemoteProjectData(ControllerProjectDataManager.CreateProjectFileHandler(project));
        }

        /// <summary>
        /// Rebuilds the project groups from the controller groups, working in two passes so that
        /// every group exists before any parent link is set.
        /// </summary>
        private void ResolveProjectGroups(Project project)
        {
            // Removes empty project groups that also exist on the controller, so they can be
            // rebuilt from the controller's layout.
            ClearGroups((Collection<IItemGroup>)project.Groups);

            var newGroups = new List<IItemGroup>();
            var newMemberLists = new Dictionary<string, List<string>>();

            // First pass... make sure groups are there.
            foreach (var group in this._controller.Groups)
                if (group.Type == "Group")
                {
                    // Matches by Id first and falls back to FullName when no Id matches.
                    var newGroup = project.Groups.FirstOrDefault(g => g.Id == group.Id) ??
                                   project.Groups.FirstOrDefault(g => g.FullName == group.FullName);

                    if (newGroup == null)
                    {
                        try
                        {
                            newGroup = project.GetOrCreateGroup(group);
                        }
                        catch (Exception exc)
                        {
                            // Wraps the creation error as a load failure, which stops the rest of
                            // the group rebuild.
                            throw new ProjectLoadException(StringTable.StrUnsupportedProjectGroupType, exc);
                        }

                        if (newGroup != null)
                        {
                            // Only newly created groups get a member list, and only their
                            // sub-group Ids are recorded; other items are ignored.
                            var memberList = new List<string>();

                            foreach (var item in group.Items)
                                if (item is IItemGroup)
                                    memberList.Add(item.Id);

                            newMemberLists[newGroup.Id] = memberList;
                            newGroups.Add(newGroup);
                        }
                    }
                }

            // Second pass... put groups where they belong.
            foreach (var group in newGroups)
                foreach (var itemID in newMemberLists[group.Id])
                {
                    // Example: if new group A listed sub-group Id B, the project group with Id B
                    // gets A as its parent. An Id with no project group is skipped.
                    var member = project.Groups.FirstOrDefault(g => g.Id == itemID);

                    if (member != null)
                        member.Group = group;
                }
        }

        /// <summary>
        /// A group counts as empty when it has no items or only null items and sub-groups. It is
        /// removed only if the controller has a group with the same Id or FullName.
        /// </summary>
        private void ClearGroups(Collection<IItemGroup> groupsToClear)
        {
            var groupsToDelete = new List<IItemGroup>();

            foreach (var group in groupsToClear)
            {
                var isEmpty = true;

                if ((group.Items != null) && group.Items.Any())
                    foreach (var item in group.Items)
                        if ((item != null) && !(item is IItemGroup))
                        {
                            isEmpty = false;
                            break;
                        }

                if (isEmpty)
                {
                    var foundGroup = this._controller.Groups.FirstOrDefault(g => g.Id == group.Id) ??
                                     this._controller.Groups.FirstOrDefault(g => g.FullName == group.FullName);

                    if (foundGroup != null)
                        groupsToDelete.Add(group);
                }
            }

            // Removals happen after the scan so the collection is not changed while it is
            // enumerated. Groups that cannot be deleted are not disposed but are still removed
            // from the collection.
            foreach (var group in groupsToDelete)
            {
                if (group.CanBeDeleted)
                    group.Dispose();

                groupsToClear.Remove(group);
            }
        }

        #endregion
    }
}
