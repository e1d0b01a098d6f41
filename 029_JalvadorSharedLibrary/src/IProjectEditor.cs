/*
 * Lets an editor report the items currently selected in it.
 */
using System.Collections.Generic;

namespace Jalvador.SharedLibrary
{
    public interface IProjectEditor
    {
        IEnumerable<IItemBase> GetSelectedItems();
    }
}
