namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// How much of a folder to clean up, from wiping it out to leaving it untouched.
    /// </summary>
    public enum FolderCleanupMode
    {
        WipeOut,
        Minimal,
        None
    }
}
