/*
 * Declares a provider returning search results for given find parameters.
 */
using System.Collections.Generic;

namespace Jalvador.SharedLibrary
{
    public interface ISearchProvider
    {
        IEnumerable<SearchResult> Search(IFindReplaceTextParams p);
    }
}
