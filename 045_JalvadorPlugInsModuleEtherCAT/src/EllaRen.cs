using System;


namespace Jalvador.PlugIns.ModuleEtherCAT
{
	/// <summary>
	/// Stores the version info.
	/// </summary>
	public static class EllaRen
	{
		// Format: major.minor
		public const string MPMajorDotMinor = "5.6";

		public const int Major = 5;
		public const int Minor = 6;
		public const int Build = 1;
		public const int Revision = 32376;

		public const bool IsOfficial = true;
		public const string BuildType = "MajorRelease";

		public const int BuildYear = 2025;
		public const int BuildMonth = 9;
		public const int BuildDay = 11;
		public const int BuildHour = 12;
		public const int BuildMinute = 59;
		/// <summary>
		/// Seconds since 1970 UTC for the build time stored in the fields above.
		/// </summary>
		public const long BuildSecondsSince1970UTC = 1757591950;

		// data for the splash screen..
		public static readonly string SplashVersion = EllaRen.MPMajorDotMinor + "." + EllaRen.Build;
		public static readonly string SplashBuild = "Build " + EllaRen.Revision;
		public const string SplashFeatures = "Advanced LD editor\n\nUnicode support in IEC programming\n\nAction sub-programs for all IEC languages\n\nGlobal data types and global variables for IEC\n\nST 'execute' block in LD";
		public const string SplashLink = "motion-vendor.example";

		public const string DevBuildWarning = "";
	}

	[Flags]
	[System.Xml.Serialization.XmlType(Namespace = "belladex:device:ethercat:vendors_and_products")]
	public enum TemplateOptions_e
	{
		/// <summary>
		/// Flags may be combined; Drive and Encoder use separate bits.
		/// </summary>
		None = 0,

		Drive = 0x01,
		Encoder = 0x02,

		HasPSU = 0x04,
		/// <summary>
		/// Slice uses its own bit, separate from HasPSU.
		/// </summary>
		Slice = 0x08,
		/// <summary>Another name the axes use for Encoder.</summary>
		EncoderMode = Encoder,
	}
}
