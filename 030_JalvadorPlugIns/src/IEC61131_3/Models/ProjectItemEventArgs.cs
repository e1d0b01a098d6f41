using System;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    /// <summary>
    /// Arguments of the project's item events (programs, types, groups, variables added, renamed,
    /// removed); the item itself is the sender.
    /// </summary>
    public class ProjectItemEventArgs : EventArgs
    {
        public static readonly new ProjectItemEventArgs Empty = new ProjectItemEventArgs();
    }
}
