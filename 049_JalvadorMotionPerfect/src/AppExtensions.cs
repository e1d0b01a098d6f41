/*
 * Defines, as shared string constants, the file-name extensions the application uses for
 * solutions, projects, contents, desktop layouts, window positions and user files.
 */
namespace Jalvador.MotionPerfect
{
    using System.Windows;

    /// <summary>
    /// Being const, each value is compiled into the code that reads it.
    /// </summary>
    static class AppExtensions
    {
        public const string s_extSolFile = ".mpv3sol";
        public const string s_extProj3File = ".mpv3prj";
        public const string s_extProj2File = ".prj";
        public const string s_extRemoteContentsFile = ".mpv3rc";
        public const string s_extItemContentsFile = ".mpv3ic";
        public const string s_extDesktopLayoutFile = ".mpv3dlt";
        public const string s_extWindowPosition = ".mpv3pls";
        public const string s_extUserFile = ".user";

    }

}
