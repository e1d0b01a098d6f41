using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Jalvador.TGDLib
{
    /// <summary>
    /// A single searchable value of an item (a name, a key code ...) given as its own find and
    /// replace methods. It has no children, so it is searched whether or not the search is deep.
    /// </summary>
    public class FindReplaceEndPoint : IFindReplace
    {
        private readonly Func<Regex, SearchPath, IValidatorContext, List<FindReplaceResult>, MatchHandler, int> _find;
        private readonly Func<SearchPath, int, Regex, string, IValidatorContext, string, ReplaceHandler, bool> _replace;

        public FindReplaceEndPoint(Func<Regex, SearchPath, IValidatorContext, List<FindReplaceResult>, MatchHandler, int> find,
            Func<SearchPath, int, Regex, string, IValidatorContext, string, ReplaceHandler, bool> replace)
        {
            _find = find;
            _replace = replace;
        }

        public bool Replace(SearchPath path, int pathNode, Regex search, string replacement, IValidatorContext validator, string originalText, ReplaceHandler handler)
        {
            return _replace(path, pathNode, search, replacement, validator, originalText, handler);
        }

        public int Find(Regex search, SearchPath path, IValidatorContext validator, List<FindReplaceResult> results, MatchHandler handler, bool deep)
        {
            return _find(search, path, validator, results, handler);
        }

        public IEnumerable<FindReplaceTarget> EnumFindReplaceTargets(SearchPath path)
        {
            return new FindReplaceTarget[0];
        }
    }
}
