using System;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    /// <summary>
    /// The state the debugged IEC application went to.
    /// </summary>
    public class DebugStatusChangeEventArgs : EventArgs
    {
        public DebugStatusChangeEventArgs(OState state)
        {
            State = state;
        }

        public OState State { get; private set; }
    }
}
