namespace Jalvador.SharedLibrary.UI.MCSource
{
    /// <summary>
    /// Has a bit number.
    /// </summary>
    internal interface IBitNumber
    {
        /// <summary>
        /// Gets or sets the bit number.
        /// </summary>
        int BitNumber { get; set; }
    }
}
