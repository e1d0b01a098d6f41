/*
 * Builds short timestamp-based temporary file names with a storage prefix, and parses prefixed
 * names back into storage and bare name. The private constructor stores the bare name, its storage
 * and RootItem.AddStoragePrefix's full form. FromString reverses that prefix using
 * RootItem.StorageNames.
 */
using Jalvador.CommunicationsLibrary;

namespace Jalvador.PlugIns.HMIDesigner
{    
    internal class TempFileName
    {
        public string FileAndPath { get { return _fileAndPath; } }
        public ProgramStorage_t Storage { get { return _storage; } }
        public string FullName { get { return _fullName; } }

        private string _fileAndPath;
        private ProgramStorage_t _storage;
        private string _fullName;

        const string _extTempFile = ".dm";

        /// <summary>
        /// Generates a name no longer than maxChars and chains to the private constructor.
        /// </summary>
        public TempFileName(ProgramStorage_t storage, int maxChars)
            : this(storage, GreateTmpFileName(maxChars))
        {
        }

        private TempFileName(ProgramStorage_t storage, string fileAndPath)
        {
            _fileAndPath = fileAndPath;
            _fullName = RootItem.AddStoragePrefix(_fileAndPath, storage);
            _storage = storage;
        }

        /// <summary>
        /// The name is the current tick count in lowercase hex plus ".dm". If that is longer than
        /// maxChars, only the last maxChars characters are kept: with maxChars 12, a 16-digit hex
        /// value becomes its last 9 digits plus ".dm". A maxChars below 3 also cuts into the
        /// extension.
        /// </summary>
        private static string GreateTmpFileName(int maxChars)
        {
            string tmpFilename = string.Format("{0:x}{1}", System.DateTime.Now.Ticks, _extTempFile);
            if (tmpFilename.Length > maxChars)
                tmpFilename = tmpFilename.Substring(tmpFilename.Length - maxChars);
            return tmpFilename;
        }

        /// <summary>
        /// Without a colon, the trimmed input is a name on CNC_MEMORY. With a colon, the first
        /// StorageNames prefix that matches, ignoring case, sets the storage and is stripped. If no
        /// prefix matches, or the remaining name is empty after trimming, the result is null, as it
        /// is for null or empty input.
        /// </summary>
        public static TempFileName FromString(string fullName)
        {
            ProgramStorage_t storage = ProgramStorage_t.CNC_MEMORY;
            string nameOnly = null;

            if (string.IsNullOrEmpty(fullName))
                return null;

            if (fullName.IndexOf(':') < 0)
            {
                nameOnly = fullName.Trim();
            }
            else
            {
                for (int i = 0; i < RootItem.StorageNames.Length; ++i)
                {
                    if (fullName.StartsWith(RootItem.StorageNames[i].Value, System.StringComparison.OrdinalIgnoreCase))
                    {
                        storage = RootItem.StorageNames[i].Key;
                        nameOnly = fullName.Substring(RootItem.StorageNames[i].Value.Length).Trim();
                        break;
                    }
                }
            }

            return string.IsNullOrEmpty(nameOnly) ? null : new TempFileName(storage, nameOnly);
        }
    }
}
