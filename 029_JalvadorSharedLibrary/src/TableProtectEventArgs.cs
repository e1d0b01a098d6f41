/*
 * Event data carrying Start and End values and a Protect flag, all set in the constructor and
 * read-only afterwards.
 */
using System;

namespace Jalvador.SharedLibrary
{
    public class TableProtectEventArgs : EventArgs
    {
        public int Start { get; }
        public int End { get; }
        public bool Protect { get; }

        public TableProtectEventArgs(int start, int end, bool protect)
        {
            Start = start;
            End = end;
            Protect = protect;
        }
    }
}
