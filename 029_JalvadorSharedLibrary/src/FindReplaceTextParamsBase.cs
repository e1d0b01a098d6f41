using System.Text.RegularExpressions;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary.Interfaces;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// The options of a find or replace: the text, case and whole-word matching and the scopes.
    /// The searched text is taken literally; the regular expression built from it honours the
    /// options and the search direction.
    /// </summary>
    public class FindReplaceTextParamsBase : NotifyPropertyChangedBase, IFindReplaceTextParams
    {
        private bool _matchCase;
        private bool _matchWholeWord;
        private string _searchString = string.Empty;
        private string _replaceString = string.Empty;
        private IFindReplaceScopeEntry<FindReplaceScope> _scope;
        private IFindReplaceScopeEntryCollection<FindReplaceScope> _supportedScopes;
        private IFindReplaceScopeEntry<FindReplaceContentScope> _contentScope;
        private IFindReplaceScopeEntryCollection<FindReplaceContentScope> _supportedContentScopes;

        public bool MatchCase
        {
            get { return _matchCase; }
            set { if (_matchCase != value) { _matchCase = value; NotifyPropertyChanged(); } }
        }

        public bool MatchWholeWord
        {
            get { return _matchWholeWord; }
            set { if (_matchWholeWord != value) { _matchWholeWord = value; NotifyPropertyChanged(); } }
        }

        public string SearchString
        {
            get { return _searchString; }
            set { if (_searchString != value) { _searchString = value; NotifyPropertyChanged(); } }
        }

        public string ReplaceString
        {
            get { return _replaceString; }
            set { if (_replaceString != value) { _replaceString = value; NotifyPropertyChanged(); } }
        }

        public IFindReplaceScopeEntry<FindReplaceScope> Scope
        {
            get { return _scope; }
            set { if (_scope != value) { _scope = value; NotifyPropertyChanged(); } }
        }

        public IFindReplaceScopeEntryCollection<FindReplaceScope> SupportedScopes
        {
            get { return _supportedScopes; }
            set { if (_supportedScopes != value) { _supportedScopes = value; NotifyPropertyChanged(); } }
        }

        public IFindReplaceScopeEntry<FindReplaceContentScope> ContentScope
        {
            get { return _contentScope; }
            set { if (_contentScope != value) { _contentScope = value; NotifyPropertyChanged(); } }
        }

        public IFindReplaceScopeEntryCollection<FindReplaceContentScope> SupportedContentScopes
        {
            get { return _supportedContentScopes; }
            set { if (_supportedContentScopes != value) { _supportedContentScopes = value; NotifyPropertyChanged(); } }
        }

        /// <summary>
        /// Back to the defaults: no searched or replacing text, no case or whole-word matching.
        /// The scopes stay, as the find/replace provider sets them.
        /// </summary>
        public virtual void Reset()
        {
            MatchCase = false;
            MatchWholeWord = false;
            SearchString = string.Empty;
            ReplaceString = string.Empty;
        }

        /// <summary>
        /// Case is ignored unless MatchCase; a backward search runs right to left.
        /// </summary>
        public virtual RegexOptions ToRegexOptions(bool searchForward)
        {
            var options = RegexOptions.Multiline;
            if (!MatchCase)
                options |= RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;
            if (!searchForward)
                options |= RegexOptions.RightToLeft;
            return options;
        }

        /// <summary>
        /// The searched text escaped; with MatchWholeWord it must neither follow nor precede a
        /// word character.
        /// </summary>
        public virtual string ToRegexSearchString()
        {
            string pattern = Regex.Escape(SearchString ?? string.Empty);
            return MatchWholeWord ? @"(?<!\w)" + pattern + @"(?!\w)" : pattern;
        }

        public Regex ToRegex(bool searchForward)
        {
            return new Regex(ToRegexSearchString(), ToRegexOptions(searchForward));
        }

        /// <summary>
        /// The same options with another searched text.
        /// </summary>
        public IFindReplaceTextParams Clone(string newSearchString)
        {
            var clone = (FindReplaceTextParamsBase)MemberwiseClone();
            clone._searchString = newSearchString;
            return clone;
        }
    }
}
