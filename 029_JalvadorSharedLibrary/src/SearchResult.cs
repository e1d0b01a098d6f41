namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// A text found on a settings page: the page's tree path and the text joined by
    /// PageSettingsBase.SearchSettingsPathSeperator, the page type it is on, and which of several
    /// equal texts on that page it is.
    /// </summary>
    public class SearchResult
    {
        public string FoundedMatch { get; set; }
        public string Location { get; set; }
        public int FoundMatchIndex { get; set; }
    }
}
