/*
 * Contract for an object that holds TGDData.Style entries, with add, remove, lookup by style ID
 * and a count.
 */
using System.Collections.Generic;

namespace Jalvador.TGDLib
{
    using Style = TGDData.Style;

    public interface IStyleSupport
    {
        IEnumerable<Style> Styles { get; set; }
        void AddStyle(Style style);
        void RemoveStyle(Style style);
        Style GetStyle(string styleID);
        int StyleCount { get; }
    }
}
