namespace Jalvador.SharedLibrary.UI.MCSource
{
    /// <summary>
    /// Describes the kind of a value.
    /// </summary>
    internal interface IValueInfo
    {
        /// <summary>
        /// Gets a value indicating whether the value supports bits.
        /// </summary>
        bool ValueSupportsBits { get; }

        /// <summary>
        /// Gets a value indicating whether the value is of a numeric type.
        /// </summary>
        bool IsValueNumericType { get; }
    }
}
