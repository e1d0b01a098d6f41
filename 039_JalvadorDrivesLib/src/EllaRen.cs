using System;
using System.Runtime.CompilerServices;

namespace Jalvador.DrivesLib
{
    /// <summary>
    /// Version and splash-screen constants. The splash strings repeat Major.Minor.Build and
    /// Revision, so they must be changed together with those numbers.
    /// </summary>
    public static class EllaRen
    {      
        public const string MPMajorDotMinor = "5.6";
        public const Int32  Major           = 5;
        public const Int32  Minor           = 6;
        public const Int32  Build           = 1;
        public const Int32  Revision        = 32393;
        public const Boolean IsOfficial     =  true;        
        public const string BuildType       = "MajorRelease";  
        public const Int32 BuildYear        = 2025;  // The year this core build was performed
        public const Int32 BuildMonth       = 9; // The month this core build was performed
        public const Int32 BuildDay         = 11; // The day this core build was performed
        public const Int32 BuildHour        = 12; // The hour  this core build was performed
        public const Int32 BuildMinute      = 59; // The minute this core build was performed
        /// <summary>
        /// Seconds since 1970 UTC. They need to agree with the build date fields above.
        /// </summary>
        public const Int64 BuildSecondsSince1970UTC = 1757591951;   // UTC time build was performed after
        public const string SplashVersion   = "5.6.1";  // What version number is displayed on the splash screen
        public const string SplashBuild     = "Build 32393";
        public const string SplashFeatures  = "Advanced LD editor\n\nUnicode support in IEC programming\n\nAction sub-programs for all IEC languages\n\nGlobal data types and global variables for IEC\n\nST 'execute' block in LD";
        public const string SplashLink      = "vendor.example";
        public const string DevBuildWarning = ""; // Ensure this if 'IsOfficial == true'      
    }
}
