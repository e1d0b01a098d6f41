/*
 * Carries the choices for opening a project through the project folder browser, fixed once built
 * since every setter is private.
 */
namespace Jalvador.SharedLibrary.UI
{
    public class ProjectFolderBrowserDescriptor
    {
        /// <summary>
        /// Desktop layout and tool settings load by default unless the caller passes false for
        /// them.
        /// </summary>
        public ProjectFolderBrowserDescriptor(ProjectFolderBrowserDialog.Mode mode, string projectFileAndPath, FolderCleanupMode cleanup, bool loadDesktop = true, bool loadToolSettings = true)
        {
            Mode = mode;
            ProjectFolderCleanupMode = cleanup;
            // Stored as given, with no check for null or that the file exists.
            ProjectFile = projectFileAndPath;
            LoadDesktopLayout = loadDesktop;
            LoadToolSettings = loadToolSettings;
        }

        public ProjectFolderBrowserDialog.Mode Mode { get; private set; }
        public string ProjectFile { get; private set; }
        public FolderCleanupMode ProjectFolderCleanupMode { get; private set; }
        public bool LoadDesktopLayout { get; private set; }
        public bool LoadToolSettings { get; private set; }
    }
}
