using System;

namespace Jalvador.TGDLib
{
    /// <summary>
    /// Helper for displaying version in the HMI.
    /// </summary>
    public static class EllaRen
    {
        // Copy from MP-VC's AssemblyInfo.cs file.
        public const string MPMajorDotMinor = "5.6";
        // Reserve Major Version of 1 for possibility in the future of distributing the HMI separately from MP.
        public const int Major = 5;
        public const int Minor = 6;
        public const int Build = 1;
        /// <summary>
        /// Shown in SplashBuild but not otherwise used.
        /// </summary>
        public const int Revision = 32381; // Ignore this value - at present not in use.
        public const bool IsOfficial = true;
        public const string BuildType = "MajorRelease";
        public const int BuildYear = 2025;
        public const int BuildMonth = 9;
        public const int BuildDay = 11;
        public const int BuildHour = 12;
        public const int BuildMinute = 59;
        /// <summary>
        /// Should stay consistent with the Build date and time fields, read as UTC.
        /// </summary>
        public const long BuildSecondsSince1970UTC = 1757591959L;

        // Localization is no longer applied to this string, to produce a SplashVersion.
        public const string SplashVersion = "5.6.1";
        /// <summary>
        /// Repeats Revision as text; update both together.
        /// </summary>
        public const string SplashBuild = "Build 32381";
        /// <summary>
        /// Newline pairs set blank-line spacing between feature lines on the splash screen.
        /// </summary>
        public const string SplashFeatures =
            "Advanced LD editor\n\n" +
            "Unicode support in IEC programming\n\n" +
            "Action sub-programs for all IEC languages\n\n" +
            "Global data types and global variables for IEC\n\n" +
            "ST 'execute' block in LD";
        public const string SplashLink = "www.vendor.example";

        /// <summary>
        /// Used by ReleaseForm and HMI SplashScreen to identify HMI version and link to changes made 
        /// during the update.
        /// In the case of BuildType = Development. Need to cater for MC2Plus as always lives on dev branch, 
        /// whereas there may be separate branches for a release in MP e.g. there are patches related to MP only.
        /// </summary>
        public const string DevBuildWarning =
            (BuildType == "Development") ?
            "!! This build was developed by J. Developer, based upon MP_UIDev_SVN Revision 32068, but is targeted for TMC and all Controllers. QA Sign-off date TBA. !!"
            : "";
    }
}
