using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Base of the project managers (of <typeparamref name="T"/> projects): each manager says which
    /// formats it reads and writes; the folder and name rules that all share are kept here.
    /// </summary>
    public abstract class ProjectManagerBase<T> : IProjectManager where T : class, IProject
    {
        #region IProjectManager

        public abstract string CurrentFormatFileExtension { get; }

        /// <summary>
        /// A robot project folder shows the robot folder icon, any other project the project folder icon.
        /// </summary>
        public virtual ComponentResourceKey FileIconFor(FolderContent content)
        {
            if ((content & FolderContent.RobotProject) != 0)
                return Themes.IconSet.FolderWithDocumentsAndRobot_32;
            return Themes.IconSet.ProjectFolder_16;
        }

        public abstract IProject CurrentProject { get; }

        /// <summary>
        /// A project name is the name of its folder and file, so it must be a non-empty file name.
        /// </summary>
        public virtual bool CanBeProjectName(string name, out string error)
        {
            error = string.Empty;
            if (string.IsNullOrWhiteSpace(name))
            {
                error = Localizable.ErrEmptyName;
                return false;
            }
            if (name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                error = Localizable.StrNameContainsInvalidCharacters;
                return false;
            }
            return true;
        }

        public abstract IProject CreateProject();
        public abstract IProject ReadProject(string projectPath, ProjectComponent components = ProjectComponent.ProjectFile);
        public abstract void ReadProject(string projectPath, IProject project, out string projectName, ProjectComponent components = ProjectComponent.ProjectFile);
        public abstract void DisposeProject(IProject project);
        public abstract void SaveProject(IProject project, ProjectComponent components, bool addToHistory = true, bool assignFileName = true);
        public abstract void SaveProjectAs(IProject project, string newPath, ProjectComponent components, FolderCleanupMode cleanUpMode, bool addToHistory, bool assignFileName = true);
        public abstract void LoadProject(string projectPath, IMainWindow mw);

        public virtual bool IsCurrentProject(IProject project)
        {
            return (project != null) && (project == CurrentProject);
        }

        public abstract bool IsCurrentProject(string projectFileName);
        public abstract void SynchronizeProject(IProject project, IMainWindow mw);
        public abstract bool IsCurrentFormat(string projectPath);
        public abstract bool IsOldFormat(string fileExtension);
        public abstract bool IsSupportedFormat(string fileExtension);
        public abstract bool IsArchive(string projectPath);
        public abstract FolderContent FolderContainsProjectOfType(string folder, out string path);

        public bool FolderContainsProject(string folder)
        {
            string path;
            return FolderContainsProjectOfType(folder, out path) != FolderContent.Unknown;
        }

        /// <summary>
        /// A project file lies in the project's folder.
        /// </summary>
        public string FolderFromFile(string projectFile)
        {
            return Path.GetDirectoryName(projectFile);
        }

        public abstract IEnumerable<IWorkHistoryEntry> RecentProjects { get; }

        /// <summary>
        /// The folders of the recent projects, each once.
        /// </summary>
        public virtual IEnumerable<string> RecentPlaces
        {
            get { return RecentProjects.Select(e => FolderFromFile(e.Path)).Where(f => !string.IsNullOrEmpty(f)).Distinct(StringComparer.OrdinalIgnoreCase); }
        }

        public abstract EventHandler<ProjectValidationEventArgs> CreateValidator();
        public abstract IItemGroup ProjectAddPackage(IProject project, IPackage package);

        #endregion
    }
}
