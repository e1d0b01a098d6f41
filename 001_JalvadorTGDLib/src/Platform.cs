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
        WindowsCE = 1,
        /// <summary>
        /// Any panel that is not a desktop PC, as the controller reports a client's platform
        /// (this build's own value).
        /// </summary>
        LowLevelDevice = 2
    }
}
