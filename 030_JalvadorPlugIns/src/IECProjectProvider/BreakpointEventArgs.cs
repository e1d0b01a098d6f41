/*
 * Carries one breakpoint together with the kind of change that happened to it, as the payload of
 * the breakpoint manager's BreakpointChanged event; both values are fixed at construction.
 */
namespace Jalvador.PlugIns.IECProjectProvider
{
    using System;

    public class BreakpointEventArgs : EventArgs
    {
        private IECBreakpoint _bkp;
        private Jalvador.PlugIns.IECProjectProvider.BreakpointEvent _event;

        public BreakpointEventArgs(IECBreakpoint bkp, Jalvador.PlugIns.IECProjectProvider.BreakpointEvent e)
        {
            this._event = e;
            this._bkp = bkp;
        }

        public IECBreakpoint Breakpoint
        {
            get
            {
                return this._bkp;
            }
        }

        public Jalvador.PlugIns.IECProjectProvider.BreakpointEvent Event
        {
            get
            {
                return this._event;
            }
        }
    }
}
