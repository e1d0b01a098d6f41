using System;
using System.Linq;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Container object for search parameters .
    /// </summary>
    public class SearchParams : FindReplaceTextParams
    {
        public const Boolean _defaultSearchUp = false;
        bool _searchUp;

        /// <summary>
        /// Gets or sets if the search operation should search upwards when searching from the currently selected position, or if the search operation should search from the first matched item in the project.
        /// Defaults to <see langword="false"/>.
        /// </summary>
        public bool SearchUp
        {
            get => _searchUp;
            set
            {
                if (value != _searchUp)
                {
                    _searchUp = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets a values indicating if the parameters are valid for execution.
        /// </summary>
        public Boolean IsValid =>
            !String.IsNullOrEmpty(SearchString);

        /// <summary>
        /// Resets the values of all properties in the object.
        /// </summary>
        public override void Reset()
        {
            // Base reset runs first so the base class's defaults are restored before this class
            // restores its own.
            base.Reset();
            // Goes through the property setter, so a change raises PropertyChanged for bound
            // views.
            SearchUp = _defaultSearchUp;
            UseRegularExpressions = false;
        }

        bool _useRegularExpressions;

        /// <summary>
        /// Gets or sets if the searched text is a regular expression rather than plain text.
        /// Defaults to <see langword="false"/>.
        /// </summary>
        public bool UseRegularExpressions
        {
            get => _useRegularExpressions;
            set
            {
                if (value != _useRegularExpressions)
                {
                    _useRegularExpressions = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// A regular expression is used as typed; plain text is escaped by the base.
        /// </summary>
        public override string ToRegexSearchString()
        {
            if (!UseRegularExpressions)
                return base.ToRegexSearchString();
            string pattern = SearchString ?? string.Empty;
            return MatchWholeWord ? @"(?<!\w)(?:" + pattern + @")(?!\w)" : pattern;
        }
    }

}
