namespace Jalvador.MotionPerfect.Tools.GlobalData
{
    /// <summary>
    /// A tool with quick-find/search functionality.
    /// </summary>
    public interface IToolWithSearch
    {
        /// <summary>
        /// Runs a search using the given search string.
        /// </summary>
        /// <param name="searchText">The search string.</param>
        void Search(string searchText);
    }
}
