namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// How much of a folder to clean up, from wiping it out to leaving it untouched.
    /// </summary>
    public enum FolderCleanupMode
    {
        WipeOut,
        Minimal,
        None,
        /// <summary>
        /// Keeps the folder while saving, then removes the files in it that belong to no project
        /// item (a removed item's file).
        /// </summary>
        RemoveUnattechedFiles,
        /// <summary>
        /// The IEC plug-in's name for the cleanup done when the project file is rewritten after a
        /// task or library is removed: the same as Minimal, which 032 and 043 use there.
        /// </summary>
        ForcedCleanup = Minimal
    }
}
