namespace Jalvador.HMIComponents
{
    /// <summary>
    /// Implemented by the editor.
    /// </summary>
    public interface IFileFolderContext
    {
        /// <summary>
        /// Takes a file name and builds a file location from it.
        /// </summary>
        /// <param name="file">File name.</param>
        /// <returns>Full path name.</returns>
        string BuildFileLocation(string file);
    }
}
