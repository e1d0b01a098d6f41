namespace Jalvador.HMIComponents
{
    /// <summary>
    /// Contains information about Jalvador versions.
    /// </summary>
    public static class EllaRen
    {
        /// <summary>
        /// The major and minor number of version, delimited by a full stop.
        /// </summary>
        public const string MPMajorDotMinor = "5.6";

        /// <summary>
        /// The major number of version.  This would be incremented with
        /// front-end development.  Most readers will get the 'Revision'
        /// number from the next level down in the class hierarchy.
        /// </summary>
        public const int Major          = 5;

        /// <summary>
        /// The minor number of version.
        /// </summary>
        public const int Minor          = 6;

        /// <summary>
        /// The build number of version.  Will be seen as 'DESM' revision.
        /// </summary>
        public const int Build          = 1;

        /// <summary>
        /// The revision number of version.  This is the SVN build number.
        /// </summary>
        public const int Revision       = 32143;

        /// <summary>
        /// Whether this version is an official release (i.e. PreAlpha, Alpha, Beta or 
        /// production) or not (i.e. whether built by an individual or control system).
        /// </summary>
        public const bool IsOfficial = true;

        /// <summary>
        /// This value indicates the actual build type determined by who created the DLL.  Valid values are:
        /// <para><list type="bullet">
        /// <item>Design</item>
        /// <item>Pre_Alpha</item>
        /// <item>Alpha</item>
        /// <item>Beta</item>
        /// <item>MajorRelease</item>
        /// <item>MinorRelease</item>
        /// <item>Released</item>
        /// </list>
        /// </para>
        /// </summary>
        public const string BuildType = "MajorRelease";

        /// <summary>
        /// The year in which the DLL was built.
        /// </summary>
        public const int BuildYear =  2025;

        /// <summary>
        /// The month in which the DLL was built.
        /// </summary>
        public const int BuildMonth     = 9;

        /// <summary>
        /// The day within the month, in which the DLL was built.
        /// </summary>
        public const int BuildDay       = 11;

        /// <summary>
        /// The hour within the day in which the DLL was built.
        /// </summary>
        public const int BuildHour      = 12;

        /// <summary>
        /// The minute within the hour in which the DLL was built.
        /// </summary>
        public const int BuildMinute    = 59;

        /// <summary>
        /// The number of UTC seconds since the unix epoch indicating when 
        /// this build of the DLL was compiled.  It is left open to the 
        /// end user to determine the timezone/daylight-savings time offset, 
        /// but UTC remains recognisable worldwide.
        /// </summary>
        public const long BuildSecondsSince1970UTC = 1757591955;

        /// <summary>
        /// Splash screen version string.
        /// </summary>
        public const string SplashVersion = "5.6.1";

        /// <summary>
        /// Splash screen build string.
        /// </summary>
        public const string SplashBuild = "Build 32143";

        /// <summary>
        /// Splash screen features string.
        /// </summary>
        public const string SplashFeatures = "Advanced LD editor" + 
                                             "\n\n" + 
                                             "Unicode support in IEC programming" +
                                             "\n\n" +
                                             "Action sub-programs for all IEC languages" +
                                             "\n\n" +
                                             "Global data types and global variables for IEC" +
                                             "\n\n" +
                                             "ST 'execute' block in LD";

        /// <summary>
        /// Splash screen link string.
        /// </summary>
        public const string SplashLink = "vendor.example";

        /// <summary>
        /// Splash screen dev build comment.
        /// </summary>
        public const string DevBuildWarning = "";
    }
}
