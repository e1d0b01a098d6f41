/*
 * A named category that forms a tree through its SubCategories.
 */
using System.Collections.Generic;

namespace Jalvador.SharedLibrary
{
    public interface ICategory
    {
        string Name { get; }
        IEnumerable<ICategory> SubCategories { get; }
    }
}
