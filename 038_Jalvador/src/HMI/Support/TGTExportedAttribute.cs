using System;

namespace Jalvador.HMI.Support
{
    /// <summary>
    /// Specifies that a class field is exported in the TGT libraries.
    /// </summary>
    public class TGTExportedAttribute : Attribute
    {
    }
}
