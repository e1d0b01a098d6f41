using System;
using System.Net.Sockets;

namespace Jalvador.SharedLibrary
{
  /// <summary>
  /// Identifies a version of the application. These changes are requires for
  /// each link or any other info we want to communicate.
  /// </summary>
  public static class EllaRen
  {
    /// <summary>
    /// The desktop uses different folder for each release. This is to prevent
    /// older release from being installed alongside a newer release. Currently
    /// the SETUP.EXE determines if the application is already installed and if so
    /// uses it. But the changes have to be made here.
    /// </summary>
    public const string AppLocalSubFolder = @"BellaDex\MotionPerfectV5.6";
    /// <summary>
    /// This only becomes visible to the user in the message popup stating that
    /// a new version is available through the internet connection
    /// </summary>
    public const string MPMajorDotMinor = "5.6";
    /// <summary>
    /// Version number components. Combined with IsOfficial determine the full version for
    /// recording in metadata.
    /// </summary>
    public const int Major = 5;
    /// <summary>
    /// Together with Major and Build this gives 5.6.1, matching SplashVersion.
    /// </summary>
    public const int Minor = 6;
    public const int Build = 1;
    /// <summary>
    /// SplashBuild must repeat this number, as in "Build 32393".
    /// </summary>
    public const int Revision = 32393;
    /// <summary>
    /// Combined with the version parts, this determines the full version recorded in metadata.
    /// </summary>
    public const bool IsOfficial = true;
    public const string BuildType = "MajorRelease";
    
    /// <summary>
    /// Date of build.
    /// </summary>
    public const int BuildYear = 2025;
    public const int BuildMonth = 09;
    public const int BuildDay = 11;
    public const int BuildHour = 12;
    public const int BuildMinute = 59;
    /// <summary>
    /// The build time in seconds since the Unix epoch. Keep it consistent with the build date
    /// fields above.
    /// </summary>
    public const long BuildSecondsSince1970UTC = 1757591945;
    
    /// <summary>
    /// Version information parts of the Splash Screen
    /// </summary>
    public const string SplashVersion = "5.6.1";
    public const string SplashBuild = "Build 32393";
    /// <summary>
    /// Line breaks are embedded as "\n", so each feature appears as its own paragraph.
    /// </summary>
    public const string SplashFeatures = "Advanced LD editor\n\nUnicode support in IEC programming\n\nAction sub-programs for all IEC languages\n\nGlobal data types and global variables for IEC\n\nST 'execute' block in LD";
    public const string SplashLink = "belladex.com";

    /// <summary>
    /// Warning message to display on the splash screen if the software is
    /// a pre-release dev build
    /// </summary>
    public const string DevBuildWarning = "";

  }
}
