/*
 * Handler receiving the IProjectItem being disposed, with plain EventArgs.
 */
using System;

namespace Jalvador.SharedLibrary
{
    public delegate void DisposingItemEventHandler(IProjectItem sender, EventArgs args);
}
