/*
 * Collects resources in a list and releases them when the list is disposed, through a Cleanup hook
 * that each derived list supplies. The file list deletes files and the directory list deletes
 * whole directory trees. Both swallow failures unless built with silentMode false, in which case
 * the failure surfaces as an IOException that carries a localized message. A separate static
 * helper empties a folder in place.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Resource object cleanup provider, items may be automaticaly cleaned up on Dispose.
    /// </summary>
    public abstract class ObjectCleanupList<T> : List<T>, IDisposable
    {
        protected abstract void Cleanup(T objectToCleanup);

        /// <summary>
        /// Items are cleaned in list order, and the list is emptied only after every Cleanup
        /// returns; if one throws, the loop stops and the remaining items stay in the list.
        /// </summary>
        public void Dispose()
        {
            foreach (var x in this)
            {
                Cleanup(x);
            }
            Clear();
        }
    }

    /// <summary>
    /// Delete a list of specific files (the file names), this is primarily useful for deleting temporary files.
    /// </summary>
    public class FileCleanupList : ObjectCleanupList<string>
    {
        private bool _silentMode = true;

        public FileCleanupList(bool silentMode = true)
        {
            _silentMode = silentMode;
        }

        protected override void Cleanup(string objectToCleanup)
        {
            try
            {
                // File.Delete does not fail for a path that does not exist, so a file that is
                // already gone is not an error.
                File.Delete(objectToCleanup);
            }
            catch (Exception ex)
            {
                string s = string.Format(Jalvador.SharedLibrary.Properties.Localizable.StrCannotDeleteFile_0_r_n_1_, Path.GetFileName(objectToCleanup), ex.Message);
                if(!_silentMode)
                    throw new IOException(s, ex);
            }
        }
    }

    /// <summary>
    /// similarly to FileCleanupList, but for a list of directories.
    /// </summary>
    public class DirectoryCleanupList : ObjectCleanupList<string>
    {
        private bool _silentMode = true;

        public DirectoryCleanupList(bool silentMode = true)
        {
            _silentMode = silentMode;
        }
        protected override void Cleanup(string objectToCleanup)
        {
            try
            {
                if(Directory.Exists(objectToCleanup))
                    Directory.Delete(objectToCleanup, true);
            }
            catch (Exception ex)
            {
                string s = string.Format(Jalvador.SharedLibrary.Properties.Localizable.StrCannotDeleteDirectory_0_r_n_1_, Path.GetDirectoryName(objectToCleanup), ex.Message);
                if(!_silentMode)
                    throw new IOException(s, ex);
            }
        }

        /// <summary>
        /// Deletes the files and subdirectories inside folder but keeps folder itself; a missing
        /// folder is a no-op, and unlike Cleanup nothing is caught here.
        /// </summary>
        public static void CleanupFolder(string folder)
        {
            if (Directory.Exists(folder))
            {
                foreach (string file in Directory.EnumerateFiles(folder))
                {
                    File.Delete(file);
                }

                foreach (string childDirectory in Directory.EnumerateDirectories(folder))
                {
                    System.IO.Directory.Delete(childDirectory, true);
                }
            }
        }
    }
}
