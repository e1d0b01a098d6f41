/*
 * Holds compile-time version and build constants, with warning CS1591 (missing XML comments on
 * public members) turned off so these undocumented constants compile quietly.
 */
#pragma warning disable 1591

#region Using directives


#endregion Using directives

namespace Jalvador.CommunicationsLibrary
{
    /// <summary>
    /// Being const, these values are baked into every referencing call site at compile time, and
    /// internal keeps them within this assembly.
    /// </summary>
    internal static class VersionInfo
    {
        public const string MPMajorDotMinor = "4.4";

        public const int Major = 2;
        public const int Minor = 4;
        public const int Build = 1;
        public const int Revision = 19435;
        public const bool IsOfficial = true;

        public const int BuildYear = 2020;
        public const int BuildMonth = 2;
        public const int BuildDay = 24;
        public const int BuildHour = 1;
        public const int BuildMinute = 3;
        public const long BuildSecondsSince1970UTC = 1582549412;
    }
}
