using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.ComponentModel;
using System.Windows.Documents;
using Jalvador.SharedLibrary.Interfaces;
using ICSharpCode.AvalonEdit;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Contains definition for parameters defining search string.
    /// </summary>
    public interface IFindReplaceTextParams : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets whether search prefers case comparison
        /// </summary>
        bool MatchCase { get; }

        /// <summary>
        /// Gets whether search prefers to match whole words only
        /// </summary>
        bool MatchWholeWord { get; }

        /// <summary>
        /// Gets search string
        /// </summary>
        string SearchString { get; }

        /// <summary>
        /// Gets replace string
        /// </summary>
        string ReplaceString { get; }

        /// <summary>
        /// Produces regular expression match options to use with <see cref="IFindReplaceTextParams.ToRegex"/>
        /// </summary>
        /// <param name="searchForward">Whether search direction is forward</param>
        /// <returns>Regular expression options to use.</returns>
        RegexOptions ToRegexOptions(bool searchForward);

        /// <summary>
        /// Produces regular expression search string to use with <see cref="IFindReplaceTextParams.ToRegex"/>
        /// </summary>
        /// <returns>Regular expression text string to use.</returns>
        /// <remarks>
        /// The resulting string shall not be considered as a user facing attribute only mean to parametrize <see cref="IFindReplaceTextParams.ToRegex"/> method.
        /// </remarks>
        string ToRegexSearchString();

        /// <summary>
        /// Gets or sets a current search scope
        /// </summary>
        IFindReplaceScopeEntry<FindReplaceScope> Scope { get; set; }

        /// <summary>
        /// Gets or sets supported search scopes with respect to the current search context
        /// </summary>
        IFindReplaceScopeEntryCollection<FindReplaceScope> SupportedScopes { get; set;}

        /// <summary>
        /// Gets or sets a current search scope
        /// </summary>
        IFindReplaceScopeEntry<FindReplaceContentScope> ContentScope { get; set; }

        /// <summary>
        /// Gets or sets supported search scopes with respect to the current search context
        /// </summary>
        IFindReplaceScopeEntryCollection<FindReplaceContentScope> SupportedContentScopes { get; set; }

        /// <summary>
        /// Generates regular expression to be used to perform find and replace operations.
        /// </summary>
        /// <param name="searchForward">Whethr find forward</param>
        /// <returns>Regex class instance to perform find</returns>
        Regex ToRegex(bool searchForward);

        /// <summary>
        /// Clones this instance with new search string
        /// </summary>
        /// <param name="newSearchString">New search string</param>
        /// <returns>Cloned instance</returns>
        IFindReplaceTextParams Clone(string newSearchString);
    }

    /// <summary>
    /// Text search over one container. With wrapAround, FindNext continues from the other end
    /// instead of failing at the boundary. ReplaceAll adds one result per replacement and returns
    /// the count.
    /// </summary>
    public interface IFindReplaceTextProvider
    {
        /// <summary>
        /// Finds next search match.
        /// </summary>
        /// <param name="search">Search paramters</param>
        /// <param name="forward">Whether search forward</param>
        /// <param name="result">Result</param>
        /// <param name="wrapAround">Wrap around selection at container start\end</param>
        /// <returns>True if found match, otherwise false</returns>
        bool FindNext(IFindReplaceTextParams search, bool forward, out IFindReplaceResult result, bool wrapAround = true);

        /// <summary>
        /// Replaces next occurance in text using given parameters
        /// </summary>
        /// <param name="search">Search parameters</param>
        /// <param name="forward">Whether search forward</param>
        /// <param name="result">Result</param>
        /// <param name="wrapAround">Wrap around selection at container start\end</param>
        /// <returns>True if replaced match, otherwise false</returns>
        bool ReplaceNext(IFindReplaceTextParams search, bool forward, out IFindReplaceResult result, bool wrapAround = true);

        /// <summary>
        /// Replaces all match occurances
        /// </summary>
        /// <param name="search">Search parameters</param>
        /// <param name="results">Results <see cref="IFindReplaceResult"/> to be filled with each replacement</param>
        /// <returns>Number of matches</returns>
        int ReplaceAll(IFindReplaceTextParams search, List<IFindReplaceResult> results);

        /// <summary>
        /// Gets a value indicating whether replacement is possible.
        /// </summary>
        bool CanReplace { get; }

        /// <summary>
        /// Gets a value indicating whether could search in the opposite of search string's original direction
        /// </summary>
        bool CanSearchBackwards { get; }

        /// <summary>
        /// Gets supported set of search scopes
        /// </summary>
        IFindReplaceScopeEntryCollection<FindReplaceScope> SupportedScopes { get; }

        /// <summary>
        /// Gets the supported content scopes
        /// </summary>
        IFindReplaceScopeEntryCollection<FindReplaceContentScope> SupportedContentScopes { get; }


        /// <summary>
        /// Gets selected text, if empty string no text is selected, and null is find replace is not supported
        /// </summary>
        string SelectedText { get;}

        /// <summary>
        /// Gets string used to separate lines within match results text
        /// </summary>
        string NewLineSeparator { get; }

        /// <summary>
        /// Begins search activation
        /// </summary>
        /// <param name="search">Activation paramsters</param>
        void ActivateSearch(IFindReplaceTextParams search);

        /// <summary>
        /// Cancels search highlighting, dismisses search, no result is now active.
        /// </summary>
        void DeactivateSearch();

        /// <summary>
        /// Begins notification about active match change
        /// </summary>
        /// <param name="presenter">Calling object</param>
        void BeginNotificationOnActiveMatchChange(IEditorNavigationItemsPresenter presenter);

        /// <summary>
        /// Stops notification about active match change
        /// </summary>
        /// <param name="presenter">Calling object</param>
        void StopNotificationOnActiveMatchChange(IEditorNavigationItemsPresenter presenter);
    }
}
