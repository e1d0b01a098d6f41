using System.IO;

namespace Windows.Native
{
    /// <summary>
    /// Recursive folder copy and delete.
    /// </summary>
    public static class DirectoryCopy
    {
        /// <summary>
        /// Copies every file and subfolder of source into destination, creating folders as
        /// needed and overwriting files of the same name. Files only in destination stay.
        /// </summary>
        public static void CopyDirectory(string source, string destination)
        {
            var dir = new DirectoryInfo(source);
            if (!dir.Exists)
                throw new DirectoryNotFoundException(source);

            Directory.CreateDirectory(destination);
            foreach (FileInfo file in dir.GetFiles())
                file.CopyTo(Path.Combine(destination, file.Name), true);
            foreach (DirectoryInfo sub in dir.GetDirectories())
                CopyDirectory(sub.FullName, Path.Combine(destination, sub.Name));
        }

        /// <summary>
        /// Deletes the folder with everything in it; read-only files are deleted too. A missing
        /// folder is no error.
        /// </summary>
        public static void DeleteDirectoryRecursive(string path)
        {
            var dir = new DirectoryInfo(path);
            if (!dir.Exists)
                return;

            foreach (FileInfo file in dir.GetFiles("*", SearchOption.AllDirectories))
                file.Attributes = FileAttributes.Normal;
            dir.Delete(true);
        }
    }
}
