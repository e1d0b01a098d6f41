/*
 * Holds build identification as compile-time constants, so any referencing assembly copies these
 * values in when it is built and must be rebuilt to see a change.
 */
namespace Jalvador.PlugIns.OscilloscopeTool {
    public static class EllaRen {
        /// <summary>
        /// Repeats Major and Minor as text, and nothing ties the two together, so edit both at
        /// once.
        /// </summary>
        public const string MPMajorDotMinor= "5.6";
        public const int Major=5;
        public const int Minor=6;
        public const int Build=1;
        public const int Revision=32087;
        public const bool IsOfficial= true;
        public const string BuildType= "MajorRelease";
        public const int BuildYear = 2025;
        public const int BuildMonth = 9;
        public const int BuildDay = 11;
        public const int BuildHour = 12;
        public const int BuildMinute= 59;
        public const long BuildSecondsSince1970UTC= 1757591952;
        /// <summary>
        /// Spells out Major.Minor.Build as text, also kept in step by hand.
        /// </summary>
        public const string SplashVersion= "5.6.1";
        public const string SplashBuild= "Build 32087";
        /// <summary>
        /// Feature entries are separated by blank lines.
        /// </summary>
        public const string SplashFeatures= "Advanced LD editor\n\nUnicode support in IEC programming\n\nAction sub-programs for all IEC languages\n\nGlobal data types and global variables for IEC\n\nST 'execute' block in LD";
        public const string SplashLink= "vendor.example";
        public const string DevBuildWarning = @"";
    }
}
