using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Jalvador.SharedLibrary;
using LocRes = Jalvador.MotionPerfect.LocalResources.StringTable;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// The manager of the program's own projects (<see cref="Project"/>): the current format is a folder
    /// with a .mpv3prj file, the old one a .prj file; a .zip holds an archived project.
    /// </summary>
    internal class ProjectManager : ProjectManagerBase<Project>
    {
        private const string s_extArchive = ".zip";

        private readonly MainWindow _mainWindow;

        public ProjectManager(MainWindow mainWindow)
        {
            if (mainWindow == null)
                throw new ArgumentNullException("mainWindow");
            _mainWindow = mainWindow;
        }

        #region Override of ProjectManagerBase<Project>

        public override string CurrentFormatFileExtension
        {
            get { return AppExtensions.s_extProj3File; }
        }

        public override IProject CurrentProject
        {
            get { return _mainWindow.Project; }
        }

        public override IProject CreateProject()
        {
            return new Project() { Controller = _mainWindow.Controller };
        }

        public override IProject ReadProject(string projectPath, ProjectComponent components = ProjectComponent.ProjectFile)
        {
            string projectName;
            IProject project = CreateProject();
            try
            {
                ReadProject(projectPath, project, out projectName, components);
            }
            catch
            {
                DisposeProject(project);
                throw;
            }
            return project;
        }

        public override void ReadProject(string projectPath, IProject project, out string projectName, ProjectComponent components = ProjectComponent.ProjectFile)
        {
            Project p = project as Project;
            if (p == null)
                throw new ArgumentException("project");
            if (!IsCurrentFormat(projectPath))
                throw new ProjectLoadException(LocRes.StrNoProjectInSelectedFolder);
            p.LoadFromFile(projectPath, components, null);
            projectName = p.FriendlyName;
        }

        /// <summary>
        /// The current project belongs to the main window and is left alone.
        /// </summary>
        public override void DisposeProject(IProject project)
        {
            Project p = project as Project;
            if (p != null && !IsCurrentProject(p))
                p.Dispose();
        }

        public override void SaveProject(IProject project, ProjectComponent components, bool addToHistory = true, bool assignFileName = true)
        {
            Project p = project as Project;
            if (p == null)
                throw new ArgumentException("project");
            if (IsCurrentProject(p))
            {
                _mainWindow.ProjectSave(p, components, addToHistory, assignFileName);
                return;
            }
            p.SaveContentToFile(p.FileName, components, FolderCleanupMode.None, assignFileName);
            if (addToHistory)
                WorkHistory.AddProject(p, _mainWindow.Controller != null ? _mainWindow.Controller.ConnectionSettings : null);
        }

        public override void SaveProjectAs(IProject project, string newPath, ProjectComponent components, FolderCleanupMode cleanUpMode, bool addToHistory, bool assignFileName = true)
        {
            Project p = project as Project;
            if (p == null)
                throw new ArgumentException("project");
            if (IsCurrentProject(p))
            {
                _mainWindow.ProjectSaveAs(p, newPath, cleanUpMode, components, addToHistory, assignFileName);
                return;
            }
            p.SaveContentToFile(newPath, components, cleanUpMode, assignFileName);
            if (addToHistory)
                WorkHistory.AddProject(p, _mainWindow.Controller != null ? _mainWindow.Controller.ConnectionSettings : null);
        }

        public override void LoadProject(string projectPath, IMainWindow mw)
        {
            MainWindow mainWindow = (mw as MainWindow) ?? _mainWindow;
            mainWindow.ProjectLoad(projectPath, true, true, ProjectCreateMethod.LoadOntoController);
        }

        public override bool IsCurrentProject(string projectFileName)
        {
            IProject current = CurrentProject;
            return current != null && current.IsProject && !string.IsNullOrEmpty(projectFileName)
                && string.Compare(Path.GetFullPath(current.FileName), Path.GetFullPath(projectFileName), true) == 0;
        }

        public override void SynchronizeProject(IProject project, IMainWindow mw)
        {
            Project p = project as Project;
            if (p == null)
                throw new ArgumentException("project");
            MainWindow mainWindow = (mw as MainWindow) ?? _mainWindow;
            mainWindow.ProjectSynchronize(p, ProjectCreateMethod.SyncExisting);
        }

        public override bool IsCurrentFormat(string projectPath)
        {
            return string.Compare(Path.GetExtension(projectPath), AppExtensions.s_extProj3File, true) == 0;
        }

        public override bool IsOldFormat(string fileExtension)
        {
            return string.Compare(Path.GetExtension(fileExtension), AppExtensions.s_extProj2File, true) == 0;
        }

        public override bool IsSupportedFormat(string fileExtension)
        {
            return IsCurrentFormat(fileExtension) || IsOldFormat(fileExtension) || IsArchive(fileExtension);
        }

        public override bool IsArchive(string projectPath)
        {
            return string.Compare(Path.GetExtension(projectPath), s_extArchive, true) == 0;
        }

        /// <summary>
        /// What project the folder holds: its .mpv3prj (current), else its .prj (old) file named after the folder.
        /// </summary>
        public override FolderContent FolderContainsProjectOfType(string folder, out string path)
        {
            path = string.Empty;
            if (string.IsNullOrEmpty(folder) || Path.GetDirectoryName(folder) == null || !Directory.Exists(folder))
                return FolderContent.Unknown;
            string file = Project.FileFromFolder(folder);
            if (File.Exists(file))
            {
                path = file;
                return FolderContent.MPV3;
            }
            file = Project.FileFromFolder(folder, AppExtensions.s_extProj2File);
            if (File.Exists(file))
            {
                path = file;
                return FolderContent.MPV2;
            }
            return FolderContent.Unknown;
        }

        public override IEnumerable<IWorkHistoryEntry> RecentProjects
        {
            get { return WorkHistory.ProjectItems.Select(whi => whi); }
        }

        public override EventHandler<ProjectValidationEventArgs> CreateValidator()
        {
            return ValidateProject;
        }

        /// <summary>
        /// A project to read must be in a supported format; one to write must not be loaded on a controller by another project.
        /// </summary>
        private void ValidateProject(object sender, ProjectValidationEventArgs args)
        {
            if (args.IsInReadMode)
            {
                if (args.FolderContent == FolderContent.Unknown)
                    args.AddIssue(LocRes.StrNoProjectInSelectedFolder, true);
                return;
            }
            if (!string.IsNullOrEmpty(args.ProjectPath) && string.Compare(Project.FriendlyNameFromPath(args.ProjectPath),
                    Path.GetFileName(Project.FolderFromFile(args.ProjectPath)), true) != 0)
            {
                args.AddIssue(LocRes.StrProjectFileNameNeedsToMatchContainingFolderName, true);
                return;
            }
            string controllerProjectFile;
            if (!string.IsNullOrEmpty(args.ProjectPath) && Project.IsProjectLoadedOnController(args.ProjectPath, out controllerProjectFile) && !IsCurrentProject(args.ProjectPath))
                args.AddIssue(LocRes.StrCanNotSyncWithThisProjectBecauseItIsCurrentlyLoadedOnAController, true);
        }

        public override IItemGroup ProjectAddPackage(IProject project, IPackage package)
        {
            if (!IsCurrentProject(project))
                throw new NotSupportedException();
            return _mainWindow.ProjectAddPackage((ItemPackage)package, null, false);
        }

        #endregion
    }
}
