using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Jalvador.TGDLib
{
    /// <summary>
    /// One match found in a design: the path to the value that holds it and where in the value
    /// the search pattern matched. Replacing goes back through the path.
    /// </summary>
    public class FindReplaceResult
    {
        private FindReplaceResult(SearchPath path, Tuple<int, int>[] matches, Regex search)
        {
            Path = path;
            Matches = matches;
            Search = search;
        }

        /// <summary>
        /// Own copy of the path, taken when the match was found.
        /// </summary>
        public SearchPath Path { get; private set; }

        /// <summary>
        /// Start and length of each match in the value.
        /// </summary>
        public Tuple<int, int>[] Matches { get; private set; }

        /// <summary>
        /// The pattern that matched, for replacing the match later.
        /// </summary>
        public Regex Search { get; private set; }

        /// <summary>
        /// Matches of search in value, through handler when one is given. A null value has no
        /// matches.
        /// </summary>
        public static Tuple<int, int>[] GetMatches(string value, object valueType, Regex search, MatchHandler handler)
        {
            if (value == null)
                return new Tuple<int, int>[0];
            if (handler != null)
                return handler(value, valueType, search) ?? new Tuple<int, int>[0];
            List<Tuple<int, int>> matches = new List<Tuple<int, int>>();
            foreach (Match m in search.Matches(value))
                matches.Add(Tuple.Create(m.Index, m.Length));
            return matches.ToArray();
        }

        /// <summary>
        /// Adds a result for value when search matches it. The path is cloned, because callers
        /// go on changing theirs.
        /// </summary>
        public static bool AddMatch(string value, object valueType, Regex search, SearchPath path, List<FindReplaceResult> results, MatchHandler handler)
        {
            Tuple<int, int>[] matches = GetMatches(value, valueType, search, handler);
            if (matches.Length == 0)
                return false;
            results.Add(new FindReplaceResult(path.Clone(), matches, search));
            return true;
        }
    }
}
