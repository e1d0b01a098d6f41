namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// File extensions used to recognise solution, project, layout and property files; changing one
    /// stops existing files on disk from being matched.
    /// </summary>
    public static class AppExtensions
    {
        /// <summary>
        /// Extension of the Motion Perfect 3 Solution File.
        /// </summary>
        public const string s_extSolFile                  = ".mpv3sol";

        /// <summary>
        /// Extension of the Motion Perfect 3 Project File.
        /// </summary>
        public const string s_extProj3File                = ".mpv3prj";

        /// <summary>
        /// Extension of the Motion Perfect 2 Project File.
        /// </summary>
        public const string s_extProj2File                = ".prj";

        /// <summary>
        /// Extension of the properties file that correspond to remote files.
        /// </summary>
        public const string s_extRemoteContentsFile       = ".mpv3rc";

        /// <summary>
        /// Extension of the properties file that correspond to project items not backed by controller's file system.
        /// </summary>
        public const string s_extItemContentsFile         = ".mpv3ic";

        /// <summary>
        /// Extension of the desktop layout file.
        /// </summary>
        public const string s_extDesktopLayoutFile        = ".mpv3dlt";

        /// <summary>
        /// Extension of the IDE window layout files.
        /// </summary>
        public const string s_extWindowPosition           = ".mpv3pls";

        /// <summary>
        /// Extension of the window layouts backup file.
        /// </summary>
        public const string s_extLayoutBackupFile         = ".mpv4lout";

        /// <summary>
        /// Extension of the old (no longer used) user properties files.
        /// </summary>
        public const string s_extUserFile                 = ".user";

        /// <summary>
        /// Extension of the robot project files.
        /// </summary>
        public const string s_extUserRobotProjectFile     = ".urp";
    }
}
