namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// The program's version texts, as the main window's title and help strings show them.
    /// </summary>
    public static class UserInterface
    {
        /// <summary>
        /// The full version, e.g. "5.6.1.32404".
        /// </summary>
        public static string Version => AboutBox.ProductVersion;

        /// <summary>
        /// Major and minor only, e.g. "5.6".
        /// </summary>
        public static string ShortVersion => SharedLibrary.EllaRen.MPMajorDotMinor;
    }
}
