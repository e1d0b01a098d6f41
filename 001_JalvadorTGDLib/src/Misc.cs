using System;
using System.Diagnostics.Contracts;

namespace Jalvador.TGDLib
{
    /// <summary>
    /// Defines a handler for the PageRenamed event.
    /// </summary>
    /// <param name="oldPageName">the old name of the page</param>
    /// <param name="newPageName">the new name of the page</param>
    public delegate void PageRenamedHandler(String oldPageName, String newPageName);
}
