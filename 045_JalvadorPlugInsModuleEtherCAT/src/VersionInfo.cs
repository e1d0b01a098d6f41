using System;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    /// <summary>
    /// Stores a number of string constants that define this particular 
    /// build/revision of the MP code base. 
    /// </summary>
    internal static class VersionInfo
    {
        // 'In development' builds are for internal use only; it should not be used for release.



        // Version Info - strings

        internal const string MPMajorDotMinor = "4.4";     // This string is useful for display (eg, "MP v3.3 User Manual")

        // Specific Build/Revision numbers   (ie x.x.177.1234)
        internal const Int32 Major = 2;
        /// <summary>
        /// These parts form Major.Minor.Build.Revision. The display string MPMajorDotMinor is kept
        /// separately and does not follow Major and Minor.
        /// </summary>
        internal const Int32 Minor = 4;
        internal const Int32 Build = 1;
        internal const Int32 Revision = 19472;   // There is no guarantee this will be contiguous.
        // Date/Time when version was built.  
        // This is intended to be changed just before building a specific version, 
        // ie - it is just an artifact. 
        internal const Boolean IsOfficial = true; // Please set 'True' before releasing, any prereleases of build should be false.
        /// <summary>
        /// These are the build timestamp fields. The hour is 0 to 23.
        /// </summary>
        internal const Int32 BuildYear = 2020; //The compiler appears to need fully specified value
        internal const Int32 BuildMonth = 2;
        internal const Int32 BuildDay = 24;
        internal const Int32 BuildHour = 1; // Note this is 24 hour, no am/pm suffix, e.g. 8pm = 20. Can be up to 23 (not 24)
        internal const Int32 BuildMinute = 3;

        /// <summary>
        /// This is the build time as Unix seconds in UTC, kept separately from the broken-down
        /// fields above.
        /// </summary>
        internal const Int64 BuildSecondsSince1970UTC = 1582549412;
    }
}
