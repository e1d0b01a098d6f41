/*
 * Holds version and build-stamp values for the oscilloscope plug-in as constants in a static class
 * with no behavior. Being const, each value is substituted into the code that uses it when that
 * code is compiled.
 */
namespace Jalvador.PlugIns.OscilloscopeTool
{
    /// <summary>
    /// Contains the Major Plus Minor Release numbers for the program.
    /// </summary>
    internal static class VersionInfo
    {
        public const string MPMajorDotMinor = "4.4";

        public const int Major = 2;
        public const int Minor = 4;
        public const int Build = 1;
        public const int Revision = 19435;

        public const bool IsOfficial = true;

        #region Read-Only Constants
        /// <summary>
        /// The build stamp is kept as separate calendar fields, with a single seconds count as a
        /// long below them.
        /// </summary>
        public const int BuildYear = 2020;
        public const int BuildMonth = 2;
        public const int BuildDay = 24;
        public const int BuildHour = 1;
        public const int BuildMinute = 3;
        public const long BuildSecondsSince1970UTC = 1582549413;
        #endregion
    }
}
