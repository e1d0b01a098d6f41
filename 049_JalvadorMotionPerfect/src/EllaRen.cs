namespace Jalvador.MotionPerfect
{
	/// <summary>
	/// Build and versioning information.
	/// </summary>
	public static class EllaRen
	{
		public const int Major = 5;
		public const int Minor = 6;
		// The above are explicitly duplicated in the project (jconfig.txt); if they change change there too
		public const string MPMajorDotMinor = "5.6";      // "5.6" (old in AboutDialog)
		public const int Build = 1;
		/// <summary>
		/// Revision is the fourth part of FileVersion and the number in SplashBuild, so the three
		/// must change together.
		/// </summary>
		public const int Revision = 32404;                              // From CI/CD, or on build machine = COMPILE_YEAR_LASTTWO + COMPILE_DAYOFYEAR
		public const bool IsOfficial = true;                            // True if on CI Build machine producing an actual release
		public const string BuildType = "MajorRelease";                 // String description to display to user
		/// <summary>
		/// Must stay blank for official builds because install upgrades automatically.
		/// </summary>
		public const string NameSuffix = "";                            // Blank if IsOfficial, or some symbol if not e.g. '+'
																		// NameSuffix is required because on install it does an upgrade automatically. It must be set to a blank.
		public const string AssemblyVersion = "5.6.1.0";                         // "5.6.1.0" for assemblies
		/// <summary>
		/// Built from Major, Minor, Build and Revision: 5.6.1.32404.
		/// </summary>
		public const string FileVersion = "5.6.1.32404";                   // "5.6.1.32404"

		public const string TitleVersion = "5.6.1";                                   // String for main window title e.g. "5.6.1"
		public const string SplashVersion = "5.6.1";                                  // String for splash screen e.g. "5.6.1"
		public const string SplashBuild = "Build 32404";                                                        // String for splash screen e.g. "Build 14374"
		/// <summary>
		/// Each "\n\n" leaves a blank line between features on the splash.
		/// </summary>
		public const string SplashFeatures = "Advanced LD editor\n\nUnicode support in IEC programming\n\nAction sub-programs for all IEC languages\n\nGlobal data types and global variables for IEC\n\nST 'execute' block in LD";				// Filter from Release Notes when new features-list is available.
		public const string SplashLink = "vendor.example";
		/// <summary>
		/// An empty warning means DrawText skips the development build banner.
		/// </summary>
		public const string DevBuildWarning = "";            // Blank if build is ok for usage, or warning of unsuitable nature and version info.

		// These define the last time the build was created. They are useful to examine, for example, to detect that 
		// a build on a perforce submit is the same as one on the build machine, or to check that a 'fix' is in the build
		// The version number is not very helpful for this purpose.
		// They are set from this file (e.g. by an automated build)
		// The build time should be in UTC. The elements are set using synchronised helper functions.
		public const int BuildYear = 2025;
		public const int BuildMonth = 9;
		public const int BuildDay = 11;
		public const int BuildHour = 12;
		public const int BuildMinute = 59;
		/// <summary>
		/// Seconds since 1970 in UTC; should match the date and time fields above.
		/// </summary>
		public const long BuildSecondsSince1970UTC =  1757591985;

		// The application level mutex that prevents multiple apps of the same version running at the same time
		public const string AppSingletonMutexName = "mutex_MPv5_6_AppSingleton";

		// The mutex id for the process that writes to the active log file
		public const string LogMutexName = "mutex_MPv5_6_AppLog";
	}


}
