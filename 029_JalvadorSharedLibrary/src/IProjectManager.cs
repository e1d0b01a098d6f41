using System;
using System.Windows;
using System.Collections.Generic;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Creates, reads, saves and tracks projects and recent work history.
    /// </summary>
    public interface IProjectManager
    {
        /// <summary>
        /// When the current project is persisted to disk, return file extension of it
        /// </summary>
        string CurrentFormatFileExtension { get; }

        ComponentResourceKey FileIconFor(FolderContent content);

        IProject CurrentProject { get; }
        bool CanBeProjectName(string name, out string error);
        IProject CreateProject();
        /// <summary>
        /// Both ReadProject overloads read only the project file unless more components are
        /// requested.
        /// </summary>
        IProject ReadProject(string projectPath, ProjectComponent components = ProjectComponent.ProjectFile);
        /// <summary>
        /// Fills an existing project instead of creating a new one; projectName returns the name
        /// found in the file.
        /// </summary>
        void ReadProject(string projectPath, IProject project, out string projectName, ProjectComponent components = ProjectComponent.ProjectFile);
        void DisposeProject(IProject project);
        void SaveProject(IProject project, ProjectComponent components, bool addToHistory = true, bool assignFileName = true);
        /// <summary>
        /// cleanUpMode decides what happens to files already in the target folder.
        /// </summary>
        void SaveProjectAs(IProject project, string newPath, ProjectComponent components, FolderCleanupMode cleanUpMode, bool addToHistory, bool assignFileName = true);
        void LoadProject(string projectPath, IMainWindow mw);

        /// <summary>
        /// Determines whether [is current project] previously opened
        /// </summary>
        /// <param name="project">The project.</param>
        /// <returns>
        ///   <c>true</c> if [is current project] [the specified project]; otherwise, <c>false</c>.
        /// </returns>
        bool IsCurrentProject(IProject project);

        /// <summary>
        /// Determines whether [is current project] currently opened
        /// </summary>
        /// <param name="projectFileName">Name of the project file.</param>
        /// <returns>
        ///   <c>true</c> if [is current project] [the specified project file name]; otherwise, <c>false</c>.
        /// </returns>
        bool IsCurrentProject(string projectFileName);
        void SynchronizeProject(IProject project, IMainWindow mw);

        bool IsCurrentFormat(string projectPath);
        bool IsOldFormat(string fileExtension);
        bool IsSupportedFormat(string fileExtension);
        bool IsArchive(string projectPath);

        /// <summary>
        /// path returns the project file that was found; the result tells which kind of project it
        /// is.
        /// </summary>
        FolderContent FolderContainsProjectOfType(string folder, out string path);
        bool FolderContainsProject(string folder);
        string FolderFromFile(string projectFile);

        IEnumerable<IWorkHistoryEntry> RecentProjects
        {
            get;
        }

        IEnumerable<string> RecentPlaces
        { get; }

        /// <summary>
        /// Returns a handler to attach to the validation event of a project.
        /// </summary>
        EventHandler<ProjectValidationEventArgs> CreateValidator();
        IItemGroup ProjectAddPackage(IProject project, IPackage package);
    }
}
