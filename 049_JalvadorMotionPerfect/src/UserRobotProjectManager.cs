using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using static Jalvador.MotionPerfect.Utility;
using LocRes = Jalvador.MotionPerfect.LocalResources.StringTable;
using System.Windows.Controls;
using Jalvador.UI;
using Size = System.Windows.Size;
using System.Windows;
using Jalvador.MathLib;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.MotionPerfect
{
    internal class UserRobotProjectManager : ProjectManagerBase<UserRobotProject>
    {
        #region Public Interface

        public static IEnumerable<IProjectItemDescriptor> RobotProgramDescriptors
        {
            get { return _robotProgramDescriptors; }
        }

        public UserRobotProjectManager(Controller controller)
        {
            _controller = controller;
        }

        #region Override of ProjectManagerBase<UserRobotProject>

        /// <summary>
        /// Gets the file extension of current format (i.e. the format that is supported by this release/version).
        /// If not applicable (i.e. the project manager does not support PELRORIXEwinder projects), <c>null</c>
        /// will be returned.
        /// </summary>
        public override string CurrentFormatFileExtension
        {
            get { return ".urp"; }
        }

        /// <summary>
        /// Not supported: UserRobotProjectManager does not support project concept, it just maintains content of Robots.
        /// </summary>
        public override IProject CurrentProject
        {
            get
            {
                // Callers must not use this property with this manager, because it always throws.
                throw new NotSupportedException(LocRes.StrUserRobotProjectManagerDoesNotSupportCurrentProject);
            }
        }

        /// <summary>
        /// Creates a new urp project. The project does not holds any items.
        /// </summary>
        /// <returns></returns>
        public override IProject CreateProject()
        {
            return new UserRobotProject(_controller);
        }

        /// <summary>
        /// Reads a <paramref name="projectPath"/> project, without setting it as current.
        /// </summary>
        /// <param name="projectPath">Path to the urp project file.</param>
        /// <param name="components">Components (i.e. @new/@skip sections) to omit when loading the project.</param>
        /// <returns>The new project.</returns>
        public override IProject ReadProject(string projectPath, ProjectComponent components = ProjectComponent.Default)
        {
            IProject project = null;
            // CreateProject always returns a UserRobotProject, so this cast does not give null
            // here.
            UserRobotProject userRobotProject = CreateProject() as UserRobotProject;
            userRobotProject.LoadFromFile(projectPath,components);
            project = userRobotProject;

            //add to the work history
            WorkHistory.AddURP(userRobotProject);
            return project;
        }

        /// <summary>
        /// Reads a <paramref name="projectPath"/> project to <paramref name="project"/>.
        /// </summary>
        /// <param name="projectPath">Path to the urp project file.</param>
        /// <param name="project">The <see cref="IProject"/> to load.</param>
        /// <param name="projectName">The loaded project name</param>
        /// <param name="components">Components (i.e. @new/@skip sections) to omit when loading the project.</param>
        public override void ReadProject(string projectPath, IProject project, out string projectName, ProjectComponent components = ProjectComponent.Default)
        {
            UserRobotProject userRobotProject = project as UserRobotProject;
            if (userRobotProject == null)
            {
#pragma warning disable ERP022 // Unobserved exception in a generic exception handler
                // This is also thrown when a non-null project of another type is passed, because
                // the as cast gives null.
                throw new ArgumentNullException("project");
#pragma warning restore ERP022 // Unobserved exception in a generic exception handler
            }
            userRobotProject.LoadFromFile(projectPath, components);
            projectName = userRobotProject.FriendlyName;

            //add to the work history
            WorkHistory.AddURP(userRobotProject);
        }

        /// <summary>
        /// Performs extra cleanup on project <paramref name="project" />.
        /// </summary>
        /// <param name="project">The <see cref="IProject" />.</param>
        public override void DisposeProject(IProject project)
        {
            UserRobotProject userRobotProject = project as UserRobotProject;
            if (userRobotProject != null)
            {
                // The project is reset before it is disposed. A project of another type is ignored
                // without an error.
                userRobotProject.Reset();
                userRobotProject.Dispose();

                userRobotProject = null;
            }
        }

        /// <summary>
        /// Saves <paramref name="project"/> to the controlelr's file system, under current robot project name.
        /// </summary>
        /// <param name="project">The project to be saved.</param>
        /// <param name="components">Components (i.e. @new/@skip sections) to omit when saving the project.</param>
        /// <param name="addToHistory">If <c>true</c>, adds the project to the project history list.</param>
        /// <param name="assignFileName">Assign a new filename based on the controller's robotproject name.</param>
        public override void SaveProject(IProject project, ProjectComponent components, bool addToHistory, bool assignFileName = true)
        {
            UserRobotProject userRobotProject = project as UserRobotProject;
            if (userRobotProject == null)
            {
                // Any project that is not a UserRobotProject is rejected before anything is
                // written.
                throw new ArgumentException("project");
            }
            // The project is saved to the file name it already holds. SaveProjectAs records the
            // new path first instead.
            userRobotProject.SaveContentToFile(userRobotProject.FileName, components, FolderCleanupMode.None, assignFileName);
            if (addToHistory)
            {
                WorkHistory.AddURP(userRobotProject);
            }
        }

        /// <summary>
        /// Saves a <paramref name="project"/> to the new <paramref name="newPath"/>.
        /// </summary>
        /// <param name="project">The project to be saved.</param>
        /// <param name="newPath">New folder path.</param>
        /// <param name="components">Components (i.e. @new/@skip sections) to omit when saving the project.</param>
        /// <param name="cleanUpMode">Specification for removing file and/or program blocks not supported by the current format version.</param>
        /// <param name="addToHistory">If <c>true</c>, adds the project to the project history list.</param>
        /// <param name="assignFileName">Assign a new filename "new filename" file.</param>
        public override void SaveProjectAs(IProject project, string newPath, ProjectComponent components, FolderCleanupMode cleanUpMode, bool addToHistory, bool assignFileName = false)
        {
            UserRobotProject userRobotProject = project as UserRobotProject;
            if (userRobotProject == null)
            {
                throw new ArgumentException("project");
            }
            // The new path is stored before saving so that the project's file name matches the
            // file being written.
            userRobotProject.StoreFileName(newPath);
            userRobotProject.SaveContentToFile( newPath, components, cleanUpMode, assignFileName);
            if (addToHistory)
            {
                WorkHistory.AddURP(userRobotProject);
            }
        }

        /// <summary>
        /// For User Robot project, content from <paramref name="projectPath"/> project is transferred to the controller.
        /// Actually, this function may not be necessary for project of type <see cref="UserRobotProject"/>. We are
        /// exposing it here just to be compatible with the interpretation of function name "Load Project" that
        /// is shared with project managers supporting "true" projects.
        /// </summary>
        /// <param name="projectPath">Path to the robot project file.</param>
        /// <param name="mw">Main window.</param>
        public override void LoadProject(string projectPath, IMainWindow mw)
        {
#pragma warning disable ERP022 // Unobserved exception in a generic exception handler
            CancelableOperation.ExecuteInUIContext(delegate
#pragma warning restore ERP022 // Unobserved exception in a generic exception handler
            {
                // Refreshing the controller program list first makes RemoteStates reflect what is
                // actually on the controller before programs are stopped.
                _controller.UpdateControllerProgramList();

                CancelableOperation.Progress.LogMessage(LocRes.StrStoppingPrograms);
                // Only running robot programs are stopped. Other programs on the controller are
                // left as they are.
                foreach (var remoteState in _controller.RemoteStates)
                {
                    if (RobotProgramDescriptors.Contains(remoteState.Descriptor))
                    {
                        var runnableState = remoteState as IRunnableItem;
                        if (runnableState != null)
                        {
                            if (runnableState.IsRunning)
                            {
                                runnableState.Stop(-1);
                            }
                        }
                    }
                }

                //load robot project
                UserRobotProject robotProject = CreateProject() as UserRobotProject;
                // Only the robot program group component is passed when loading the file.
                robotProject.LoadFromFile(projectPath, ProjectComponent.ItemsContent);

                //transfer project to the controller
                IProject project = _controller.MainWindow.Project;
                // With a true project open in the main window, the programs are added to that
                // project and transferred from it. Otherwise they go straight to the controller.
                if (project != null && project.IsProject)
                {
                    LoadProjectSynchronized(robotProject);
                }
                else
                {
                    LoadProjectNotSynchronized(robotProject);
                }

                //add to the work history
                WorkHistory.AddURP(robotProject);
            }, 500);
        }

        private void LoadProjectSynchronized(UserRobotProject robotProject)
        {
            IProject project = _controller.MainWindow.Project;
            // The transfer scope is closed by the using block even when a step throws. Everything
            // inside it, including program removal, autorun changes and every program copy, runs
            // within one transfer.
            using (_controller.BeginTransfer(null, true, StorageMask.all))
            {
                //Remove all robot programs from main project first
                List<IProjectItem> itemsToRemove = new List<IProjectItem>();
                foreach (var item in project.Items)
                {
                    if (RobotProgramDescriptors.Contains(item.Descriptor))
                    {
                        itemsToRemove.Add(item);
                    }
                }

                foreach (var item in itemsToRemove)
                {
                    project.RemoveItem(item, false);
                }

                itemsToRemove.Clear();

                // The target group is found or created using the robot project's friendly name, so
                // reloading the same project reuses its group.
                SelectItemGroupInfo selectItemGroupInfo = new SelectItemGroupInfo(false, ItemGroupRobotPrograms.GetOrCreate(project, null, robotProject.FriendlyName));
                foreach (var srcItem in robotProject.Items)
                {
                    IProjectItem dstItem = project.CreateAndAddItem(srcItem.ItemName, srcItem.Descriptor, srcItem.Storage, selectItemGroupInfo);
                    dstItem.CopyContentFrom(srcItem);

                    //transfer robot program to controller
                    TransferToControllerContext transferContext = new TransferToControllerContext(TransferToControllerFlags.WarningsAsErrors);
                    if (_controller.TransferToController(dstItem, transferContext) == false)
                    {
                        Logger.LogMessage(
                            LogMessageType.Info,
                            transferContext.error?.ErrorString ?? string.Format(Localizable.StrFailedToTransfer_0_ToController, dstItem.ItemName));
                    }

                    if (dstItem != null && dstItem.IsRunnableType)
                    {
                        var srcRunnable = srcItem as IRunnableItem;
                        var dstRunnable = dstItem as IRunnableItem;
                        if (srcRunnable != null && dstRunnable != null)
                        {
                            dstRunnable.IsAutorun = srcRunnable.IsAutorun;
                            dstRunnable.AutorunProcess = srcRunnable.AutorunProcess;
                            dstRunnable.ProcessAffinity = srcRunnable.ProcessAffinity;

                            // The flags are copied first so the call below uses the source
                            // project's autorun process. The controller is always told explicitly,
                            // so a previous autorun setting does not survive when the source has
                            // autorun off.
                            if (dstRunnable.IsAutorun)
                            {
                                _controller.SetAutorun(dstRunnable.RemoteState as ProgramRemoteState, dstRunnable.AutorunProcess);
                            }
                            else
                            {
                                _controller.ClearAutorun(dstRunnable.RemoteState as ProgramRemoteState);
                            }
                        }
                    }
                }
            }
            // This runs only after the transfer scope has closed without an exception, so a failed
            // load keeps the previous robot project name on the controller.
            _controller.RobotProjectName=robotProject.FriendlyName;
            // Only the first group of type "RobotProject" is renamed. If no such group exists,
            // nothing is renamed.
            ItemGroupRobotPrograms itemGroup =
                    project.Groups.FirstOrDefault((IItemGroup g) => { return g.Type == "RobotProject"; }) as ItemGroupRobotPrograms;
            if (itemGroup != null)
            {
                itemGroup.DisplayName = robotProject.FriendlyName;
            }
        }

        private void LoadProjectNotSynchronized(UserRobotProject robotProject)
        {
            using (_controller.BeginTransfer(null, true, StorageMask.all))
            {
                //Remove all robot programs from controller first
                List<IProjectItemRemoteState> remoteStatesToRemove = new List<IProjectItemRemoteState>();
                // Each matching remote state is cast directly, so one that does not implement
                // IProjectItemRemoteState throws InvalidCastException.
                foreach (var rs in _controller.RemoteStates)
                {
                    if (RobotProgramDescriptors.Contains(rs.Descriptor))
                    {
                        remoteStatesToRemove.Add((IProjectItemRemoteState)rs);
                    }
                }

                foreach (var item in remoteStatesToRemove)
                {
                    _controller.RemoveItem(item);
                }

                remoteStatesToRemove.Clear();

                foreach (var program in robotProject.Items)
                {
                    TransferToControllerContext transferContext = new TransferToControllerContext();
                    if (_controller.TransferToController(program, transferContext) == false)
                    {
                        // Unlike the synchronized path, one failed transfer aborts the whole load.
                        // Robot programs already removed from the controller stay removed, and
                        // programs copied earlier in the loop stay on it.
                        throw new TransferToControllerException(LocRes.ErrWriteProgramToController, transferContext.error);
                    }

                    //Bind newly transferred program with main project item (if exists)...
                    RemoteStateBase remoteState = _controller.RemoteStates.FirstOrDefault(r => string.Compare(r.ItemName, program.ItemName, true) == 0 && r.Type == program.Type);
                    program.RemoteState = (IProjectItemRemoteState)remoteState;

                    //update robot programs autorun state
                    ProgramRemoteState programRemoteState = remoteState as ProgramRemoteState;
                    if (programRemoteState != null && programRemoteState.IsRunnableType)
                    {
                        var srcRunnable = program as IRunnableItem;
                        if (srcRunnable != null)
                        {
                            programRemoteState.IsAutorun = srcRunnable.IsAutorun;
                            programRemoteState.AutorunProcess = srcRunnable.AutorunProcess;
                            programRemoteState.ProcessAffinity = srcRunnable.ProcessAffinity;

                            if (programRemoteState.IsAutorun)
                            {
                                _controller.SetAutorun(programRemoteState, programRemoteState.AutorunProcess);
                            }
                            else
                            {
                                _controller.ClearAutorun(programRemoteState);
                            }
                        }
                    }

                }
            }
            _controller.RobotProjectName = robotProject.FriendlyName;
        }

        /// <summary>
        /// Determines if <paramref name="projectFileName"/> is among currently opened Sidewinder projects.
        /// </summary>
        /// <param name="projectFileName">File name to check.</param>
        /// <returns><c>true</c> if <paramref name="projectFileName"/> is among currently opened Sidewinder
        /// projects; otherwise <c>false</c>. For User Robot project format the result is always <c>false</c>.</returns>
        public override bool IsCurrentProject(string projectFileName)
        {
            // User robot projects are never tracked as open, so this is always false.
            return false;
        }

        /// <summary>
        /// Gets the path of the project file from the <paramref name="folder" />.
        /// </summary>
        /// <param name="folder">The folder.</param>
        /// <param name="path">Path for the project file.</param>
        /// <returns>What the folder contains.</returns>
        public override FolderContent FolderContainsProjectOfType(string folder, out string path)
        {
            FolderContent retVal = FolderContent.Unknown;
            path = null;
            // Null or empty input, a root path (for which Path.GetDirectoryName returns null) and
            // a folder that does not exist all give FolderContent.Unknown with path left null.
            if (string.IsNullOrEmpty(folder))
            {
                return retVal;
            }
            string parentFolder = Path.GetDirectoryName(folder);
            if (parentFolder == null)
            {
                return retVal;
            }
            if (!Directory.Exists(folder))
            {
                return retVal;
            }
            // URP
            string urp = UserRobotProject.FileFromFolder(folder);
            if (File.Exists(urp))
            {
                path = urp;
                // FolderContent is combined as flags. This manager only ever contributes the
                // UserRobotProject bit.
                retVal |= FolderContent.RobotProject;
            }
            return retVal;
        }


        /// <summary>
        /// Updates project's <paramref name="project"/> items to reflect the items on the controller. At the end of the function
        /// both project and controller will have equal item lists.
        /// </summary>
        /// <param name="project"></param>
        /// <param name="mw">Main window.</param>
        public override void SynchronizeProject(IProject project, IMainWindow mw)
        {
            UserRobotProject urp = project as UserRobotProject;
            if (urp == null)
            {
#pragma warning disable ERP022 // Unobserved exception in a generic exception handler
                throw new ArgumentException("project");
#pragma warning restore ERP022 // Unobserved exception in a generic exception handler
            }

#pragma warning disable ERP022 // Unobserved exception in a generic exception handler
            CancelableOperation.ExecuteInUIContext(delegate
#pragma warning restore ERP022 // Unobserved exception in a generic exception handler
            {
                _controller.UpdateControllerProgramList();

                //get controller robot programs
                List<IProjectItemRemoteState> remoteRobotPrograms = new List<IProjectItemRemoteState>();
                foreach (var rs in _controller.RemoteStates)
                {
                    if (RobotProgramDescriptors.Contains(rs.Descriptor))
                    {
                        remoteRobotPrograms.Add((IProjectItemRemoteState)rs);
                    }
                }

                //forward scan controller remote robot programs...
                //1 delete project programs that do not exist on the controller
                List<IProjectItem> projectItemsCopy = new List<IProjectItem>();
                projectItemsCopy.AddRange(project.Items);
                foreach (var pi in projectItemsCopy)
                {
                    // A match needs the same name, ignoring case, and the same Type. For example,
                    // "Pick" and "PICK" of the same type match.
                    IProjectItemRemoteState remoteState = remoteRobotPrograms.FirstOrDefault(rp => string.Compare(rp.ItemName, pi.ItemName, true) == 0 && rp.Type == pi.Type);
                    if (remoteState == null)
                    {
                        urp.RemoveItem(pi, true);
                    }
                }

                //2 add remote programs that are not present in the project
                foreach (var rs in remoteRobotPrograms)
                {
                    // This lookup compares names only, not Type. Any existing item with that name,
                    // whatever its type, stops the remote program from being added.
                    IProjectItem project_item = urp.Items.FirstOrDefault(p => string.Compare(p.ItemName, rs.ItemName, true) == 0);
                    if (project_item == null)
                    {
                        // A null group info is passed, so added items get no explicit group
                        // selection.
                        urp.CreateAndAddItem(rs.ItemName, rs.Descriptor, rs.Storage, null);
                    }
                }

                //3 bind project items with remote items if they exist
                foreach (var pi in urp.Items)
                {
                    IProjectItemRemoteState remoteState = remoteRobotPrograms.FirstOrDefault(p => string.Compare(p.ItemName, pi.ItemName, true) == 0 && p.Type == pi.Type);
                    if (remoteState != null)
                    {
                        pi.RemoteState = remoteState;
                    }
                }

                //update runnable programs autorun...
                foreach (var pi in urp.Items)
                {
                    if (pi.IsRunnableType)
                    {
                        var dstRunnable = pi as IRunnableItem;
                        var srcRunnable = pi.RemoteState as IRunnableItem;
                        if (dstRunnable != null && srcRunnable != null)
                        {
                            dstRunnable.IsAutorun = srcRunnable.IsAutorun;
                            dstRunnable.AutorunProcess = srcRunnable.AutorunProcess;
                            dstRunnable.ProcessAffinity = srcRunnable.ProcessAffinity;
                        }
                    }
                }
            }, 500);
        }

        /// <summary>
        /// Determines if <paramref name="projectPath"/> is of current PELRORIXEwinder format and version.
        /// </summary>
        /// <param name="projectPath">Path to the file to check.</param>
        /// <returns><see langword="true" /> if the human project is of the current format and version; otherwise <see langword="false" />.</returns>
        /// <remarks>
        /// Verification is done by checking the file extension.
        /// </remarks>
        public override bool IsCurrentFormat(string projectPath)
        {
            // The extension check ignores case and compares against the value including its dot.
            // For example, "cell.URP" and ".urp" both give true, and "cell.urp.bak" gives false.
            return string.Compare(Path.GetExtension(projectPath), ".urp", true) == 0;
        }

        /// <summary>
        /// Determines if <paramref name="fileExtension"/> is of an old PELRORIXEwinder format.
        /// </summary>
        /// <param name="fileExtension">File extension to check.</param>
        /// <returns><c>true</c> if <paramref name="fileExtension"/> is of an old PELRORIXEwinder format; <c>false</c> otherwise.</returns>
        /// <remarks>UserRobotProject does not have old formats - this method always returns <c>false</c>.</remarks>
        public override bool IsOldFormat(string fileExtension)
        {
            // There are no older user robot formats to detect.
            return false;
        }

        /// <summary>
        /// Determines if <paramref name="fileExtension"/> is of a supported PELRORIXEwinder format.
        /// </summary>
        /// <param name="fileExtension">File extension to check.</param>
        /// <returns><c>true</c> if <paramref name="fileExtension"/> is of a supported PELRORIXEwinder format; <c>false</c> otherwise.</returns>
        /// <remarks>UserRobotProject does not have old formats - this method is equivalent to <see cref="IsCurrentFormat"/>.</remarks>
        public override bool IsSupportedFormat(string fileExtension)
        {
            // This works for a bare extension because Path.GetExtension(".urp") returns ".urp".
            return IsCurrentFormat(fileExtension);
        }

        /// <summary>
        /// Determines if the project is a "true" project archive, i.e. a .pmc file, or a SDWP preserved bundle package.
        /// </summary>
        /// <remarks>Returns always <c>false</c> because a user robot project is not an archive.</remarks>
        /// <param name="projectPath">Project file path.</param>
        /// <returns><c>true</c> if the <paramref name="projectPath"/> is a project archive;
        /// otherwise <c>false</c>.</returns>
        public override bool IsArchive(string projectPath)
        {
            // A user robot project file is never treated as an archive.
            return false;
        }
        #endregion

        #endregion

        #region Private Interface
        private Controller _controller;
        /// <summary>
        /// This static list is shared by all instances. It decides which items count as robot
        /// programs when stopping, removing, synchronizing and validating.
        /// </summary>
        private static IProjectItemDescriptor[] _robotProgramDescriptors = new IProjectItemDescriptor[] 
                                                        {   NativeProjectItemFactory._cidROBOT,
                                                            NativeProjectItemFactory._cidROBOT_BASIC, 
                                                            NativeProjectItemFactory._cidROBOTLibrary, 
                                                            NativeProjectItemFactory._cidROBOT_BASICLibrary };
        #endregion

        #region Override of ProjectManagerBase

        public override IEnumerable<IWorkHistoryEntry> RecentProjects
        {
            get
            {
                // Recent projects are taken straight from the user robot project entries in the
                // work history.
                return WorkHistory.URPItems.Select(whi => whi);
            }
        }

        public override EventHandler<ProjectValidationEventArgs> CreateValidator()
        {
            return ValidateProject;
        }

        private void ValidateProject(object sender, ProjectValidationEventArgs args)
        {
            // Validation applies only while reading a true project. It stops at the first item
            // that is not a robot program, so at most one issue is reported.
            if (args.IsInReadMode && args.Project.IsProject)
            {
                foreach (var pi in args.Project.Items)
                {
                    if (!RobotProgramDescriptors.Contains(pi.Descriptor))
                    {
                        args.AddIssue(LocRes.StrProjectShouldContainOnlyRobotPrograms_, false);
                        return;
                    }
                }
            }
        }
        #endregion


        #region Packages Unsupported in urp

        public override IItemGroup ProjectAddPackage(IProject project, IPackage package)
        {
            // Packages are rejected for every project passed to this manager.
            throw new NotSupportedException("Robot projects do not support packages.");
        }
        #endregion
        
    }
}
