/*
 * Copies items and returns them as a sequence of code labels.
 */
using System.Collections.Generic;

namespace Jalvador.SharedLibrary
{
    public interface IItemManager
    {
        IEnumerable<CodeLabel> CopyItems();
    }
}
