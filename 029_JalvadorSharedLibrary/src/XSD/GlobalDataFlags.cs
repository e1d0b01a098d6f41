namespace Jalvador.SharedLibrary.XSD
{
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// Describes global data flags.
    /// </summary>
    [Flags]
    public enum GlobalDataFlags : uint
    {
        /// <summary>
        /// No flag is selected.
        /// </summary>
        None = 0,

        /// <summary>
        /// Variable is retained.
        /// </summary>
        IsRetain = 1,

        /// <summary>
        /// Used to view the setting combining two values.
        /// </summary>
        APIAccess = 6,

        /// <summary>
        /// Is auto binded.
        /// </summary>
        IsAutoBinding = 8,

        /// <summary>
        /// Variable is retained (same flag as IsRetain).
        /// </summary>
        Retain = IsRetain,

        /// <summary>
        /// Unified API read access.
        /// </summary>
        ApiRead = 2,

        /// <summary>
        /// Unified API write access.
        /// </summary>
        ApiWrite = 4,

        /// <summary>
        /// Is auto binded (same flag as IsAutoBinding).
        /// </summary>
        AutoBinding = IsAutoBinding
    }
}
