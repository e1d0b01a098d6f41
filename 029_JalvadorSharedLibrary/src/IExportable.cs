namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Interface for exporting item to file
    /// </summary>
    public interface IExportable
    {
        /// <summary>
        /// Writes the item to fileName, overwriting it.
        /// </summary>
        void SaveToFile(string fileName);
    }
}
