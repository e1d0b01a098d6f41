/*
 * Source of breakpoints that can enumerate them, delete one or all of them, and notify property
 * changes.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Jalvador.SharedLibrary
{
    public interface IBreakpointProvider : INotifyPropertyChanged
    {
        IEnumerable<IBreakpoint> AllBreakpoints { get; }
        void DeleteBreakpoint(IBreakpoint bp);
        void DeleteAllBreakpoints();
    }
}
