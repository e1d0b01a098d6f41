using System.Reflection;

// This attributes have to be adjusted every time you build an official version.
// The format should be Major.Minor.Build.0[BuildSuffix] for the assembly version.
[assembly: AssemblyFileVersion("5.6.1.32183")]
[assembly: AssemblyVersion("5.6.1.0")]

namespace Jalvador.PlugIns.Visualization3D
{
    /// Contains generic version info needed anytime, regardless of build environment or profile
    public static class EllaRen
    {
        //Human readable version numbers
        public const string MPMajorDotMinor = "5.6";

        //Human readable version numbers
        public const int Major = 5;
        public const int Minor = 6;
        public const int Build = 1;
        public const int Revision = 32183;        //Must match Assembly info revision

        /// <summary>If true, this is an official build with incremented build number.
        /// This data will be used for official builds only and has to be adjusted manually!</summary>
        public const bool IsOfficial = true;

        /// <summary>Major type of build, typically 'MajorRelease', 'MinorRelease' or 'TestBuild'.
        /// This data will be used for official builds only and has to be adjusted manually!</summary>
        public const string BuildType = "MajorRelease";
        
        //Time the build has been started
        public const int BuildYear = 2025;
        public const int BuildMonth = 9;
        public const int BuildDay = 11;
        public const int BuildHour = 12;
        public const int BuildMinute = 59;
        public const long BuildSecondsSince1970UTC = 1757591951;

        /// <summary>TaskDialog SplashVersion string. If null, the SplashVersion section will be removed from the Splashscreen.</summary>
        public const string SplashVersion = "5.6.1";
        public const string SplashBuild = "Build 32183";

        /// <summary>The TaskDialog SplashFeatures section gets built out of the information given here.
        /// Set to null to remove it. Multiple Features are separated by one blank line. Non text lists must be transformedfor TD!</summary>
        /// <example>Enhanced ToolTips for CAD-RoboStudio\n\nAutomatic CTB refresh\n\nScreenPoint.Jalvador_add_line_number();\n\Watch.Jalvador_insert_line...\n\for fast action scripts</example>
        public const string SplashFeatures = "Advanced LD editor\n\nUnicode support in IEC programming\n\nAction sub-programs for all IEC languages\n\nGlobal data types and global variables for IEC\n\nST 'execute' block in LD";

        /// <summary>The TaskDialog SplashLink section gets built out of the information given here.
        /// Set to null to remove it.</summary>
        public const string SplashLink = "vendor.example";
        
        /// <summary> Will be appended on title and splashscreen for dev builds. Empty for official. </summary>
        public const string DevBuildWarning = "";
    }
}
