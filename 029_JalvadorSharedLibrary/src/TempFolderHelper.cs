using System.IO;

namespace Jalvador.SharedLibrary
{
    public static class TempFolderHelper
	{
        ///<summary>Create a temporary directory in the system TEMP folder.</summary>
        ///<remarks>
        ///The created folder has to be deleted after use.
        ///</remarks>
        /// <returns> The name of a newly created directory. </returns>
        /// <param name = "prefix"> An optional prefix to apply to the newly created directory name.  Defaults to `"mp_"`.</param>
        public static string Create(string prefix = "mp_")
        {
            // Names are retried until nothing, file or folder, exists at the path; another process
            // could still take the name before creation.
            string tempPath = Path.GetTempPath();
            string filePath;
            do
            {
                // GetRandomFileName returns a name with no directory part, e.g. "mp_" plus
                // "ab12cd34.efg".
                var fileName = prefix + Path.GetFileName(Path.GetRandomFileName());
                filePath = Path.Combine(tempPath, fileName);
            } while (File.Exists(filePath) || Directory.Exists(filePath));
            Directory.CreateDirectory(filePath);
            return filePath;
        }
    }
}
