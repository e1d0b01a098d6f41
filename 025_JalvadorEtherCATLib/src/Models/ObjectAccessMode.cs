using System;

namespace Jalvador.EtherCATLib.Models
{
    /// <summary>
    /// The access an object dictionary entry allows.
    /// </summary>
    [Flags]
    public enum ObjectAccessMode
    {
        None = 0,
        Read = 1,
        Write = 2,
        All = Read | Write
    }
}
