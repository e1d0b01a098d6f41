namespace Jalvador.TGDLib
{
    /// <summary>
    /// Identifies a common platform that a library can run on.
    /// </summary>
    public enum Platform
    {
        /// <summary>
        /// Explicit values keep each member's number fixed even if members are reordered.
        /// </summary>
        WindowsDesktop = 0,
        WindowsCE = 1
    }
}
