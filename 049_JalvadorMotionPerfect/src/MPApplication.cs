namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Facts about the program itself, as its windows show them.
    /// </summary>
    public static class MPApplication
    {
        /// <summary>
        /// The program's version as "major.minor", for titles.
        /// </summary>
        public static string ProductVersionMajorMinorString => UserInterface.ShortVersion;
    }
}
