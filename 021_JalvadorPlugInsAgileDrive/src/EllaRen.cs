/*
 * Gathers compile-time constants for the plug-in's version numbers, build kind and build moment,
 * together with the text shown on a splash screen.
 */
namespace Jalvador.PlugIns.AgileDrive
{
   public static class EllaRen
   {
      /// <summary>
      /// Written out separately from Major and Minor, so a version change must update all three by
      /// hand.
      /// </summary>
      public const string MPMajorDotMinor = "5.6";
      public const int Major = 5;
      public const int Minor = 6;
      public const int Build = 1;
      public const int Revision = 32285;

      public const bool IsOfficial = true;

      public const string BuildType = "MajorRelease";

      public const int BuildYear = 2025;
      public const int BuildMonth = 9;
      public const int BuildDay = 11;
      public const int BuildHour = 12;
      public const int BuildMinute = 59;
      public const long BuildSecondsSince1970UTC = 1757591950;

      public const string SplashVersion = "5.6.1";
      public const string SplashBuild   = "Build 32285";
      /// <summary>
      /// Features are separated from each other by doubled newline characters.
      /// </summary>
      public const string SplashFeatures = "Advanced LD editor\n\nUnicode support in IEC programming\n\nAction sub-programs for all IEC languages\n\nGlobal data types and global variables for IEC\n\nST 'execute' block in LD";

      public const string SplashLink = "vendor.example";
      public const string DevBuildWarning = "";
   }
}
