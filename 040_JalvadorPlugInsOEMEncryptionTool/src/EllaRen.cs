/*
 * Compile-time version and build constants for the plug-in, plus splash-screen text. Because they
 * are const, any assembly that references them copies the values in when it is compiled, so a
 * change here only reaches those assemblies after they are rebuilt.
 */
namespace Jalvador.PlugIns.OEMEncryptionTool;

public static class EllaRen
{
    public const string
        MPMajorDotMinor = "5.6"; // Added so that we do not need to hard code version nuber in other plugins

    /// <summary>
    /// MPMajorDotMinor and SplashVersion repeat these numbers as text, so a change to Major, Minor
    /// or Build must be copied into them by hand.
    /// </summary>
    public const int
        Major = 5,
        Minor = 6,
        Build = 1,
        Revision = 32143,
        BuildYear = 2025,
        BuildMonth = 9,
        BuildDay = 11,
        BuildHour = 12,
        BuildMinute = 59;

    public const long
        BuildSecondsSince1970UTC = 1757591952L;

    public const bool
        IsOfficial = true;

    public const string
        BuildType = "MajorRelease";

    public const string
        SplashVersion = "5.6.1",
        SplashBuild = "Build 32143",
        SplashFeatures =
            "Advanced LD editor\n\nUnicode support in IEC programming\n\nAction sub-programs for all IEC languages\n\nGlobal data types and global variables for IEC\n\nST 'execute' block in LD",
        SplashLink = "motionvendor.example",
        DevBuildWarning = "";
}
