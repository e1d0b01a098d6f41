using System.Collections.Generic;
using System.Windows;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Something which provides selection context for a view
    /// </summary>
    public interface ISelectedItemsProvider
    {
        IEnumerable<object> SelectedItems
        {
            get;
        }
    }
}
