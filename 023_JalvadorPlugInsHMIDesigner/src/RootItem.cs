using System.IO;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// The HMI designer's root item of a project, owner of its designs.
    /// Only the members that the compiling files call are here so far.
    /// </summary>
    public partial class RootItem
    {
        /// <summary>
        /// Full path of a folder or file under the program's user data folder, where the designer
        /// unpacks its standard libraries and keeps the custom ones.
        /// </summary>
        public static string GetDataPath(string relativePath)
        {
            return Path.Combine(AppFolders.s_AppDataAbsFolder, relativePath);
        }
    }
}
