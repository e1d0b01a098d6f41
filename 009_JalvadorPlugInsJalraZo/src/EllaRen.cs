namespace Jalvador.PlugIns.JalraZo
{
    /* Note: To prevent waste of repository space, please avoid adding any comments to this file. */

    /// <summary>Version information of current build</summary>
    public static class EllaRen
    {
        /// <summary>
		/// This version (nickname) is for PlugInManager only to quickly compare versions, it must be synchronized
		/// with <see cref="Major"/> and <see cref="Minor"/> constants, please keep it updated.
		/// </summary>
		public const string MPMajorDotMinor = "5.6";
        /// <summary>
        /// Must stay in step with MPMajorDotMinor, so that Major 5 and Minor 6 give "5.6".
        /// </summary>
        public const int Major = 5;
        public const int Minor = 6;
        /// <summary>
        /// SplashVersion "5.6.1" is Major.Minor.Build.
        /// </summary>
        public const int Build = 1;
        /// <summary>
        /// SplashBuild shows this same number, so the two must change together.
        /// </summary>
        public const int Revision = 32183;
        public const bool IsOfficial = true;

        /// <summary>Possible values: CI, Daily, MajorRelease, MinorRelease.</summary>
        public const string BuildType = "MajorRelease";

        /// <summary>
        /// These date fields describe the same build moment as BuildSecondsSince1970UTC and should
        /// be updated together with it.
        /// </summary>
        public const int BuildYear = 2025;
        public const int BuildMonth = 9;
        public const int BuildDay = 11;
        public const int BuildHour = 12;
        public const int BuildMinute = 59;
        public const long BuildSecondsSince1970UTC = 1757591950L;

        #region Splash screen *IMMEDIATE RELEASE* info
        /// <summary>Visible MP version</summary>
        public const string SplashVersion = "5.6.1";

        /// <summary>Visible sub-version or leave empty</summary>
        public const string SplashBuild = "Build 32183";

        /// <summary>Features listed on the splash screen, separated by empty lines</summary>
        public const string SplashFeatures = "Advanced LD editor\n\nUnicode support in IEC programming\n\nAction sub-programs for all IEC languages\n\nGlobal data types and global variables for IEC\n\nST 'execute' block in LD";
        #endregion

        #region Static config info
        /// <summary>
        /// URL pointing to known valid Motion Perfect update repository
        /// </summary>
        public const string SplashLink = "vendor-updates.example";

        /// <summary>
        /// Warning of a build marked for development only, it is shown in title bar in that way to remind user when program was closed by mistake
        /// </summary>
        public const string DevBuildWarning = "";
        #endregion
    }
}
