namespace Jalvador.SharedCode
{
	internal static class VersionInfo
	{
		public const string EngineMajor = "1";
		public const string EngineMinor = "37";
		public const string Build = "1";
		public const string Revision = "2428";
		/// <summary>
		/// Version must stay equal to the four parts above joined with dots; nothing here derives
		/// it from them, so a change to any part needs a matching edit.
		/// </summary>
		public const string Version = "1.37.1.2428";
		// Provide quick access to the int version of EngineMajor/Minor (so it's not replicated in every class)
		public static readonly int EngineMajorInt = int.Parse(VersionInfo.EngineMajor);
		/// <summary>
		/// These parse once at type initialisation; a part that is not a plain integer makes
		/// int.Parse throw, which then surfaces as a TypeInitializationException on the first use
		/// of VersionInfo.
		/// </summary>
		public static readonly int EngineMinorInt = int.Parse(VersionInfo.EngineMinor);
		public static readonly int BuildInt = int.Parse(VersionInfo.Build);
		public static readonly int RevisionInt = int.Parse(VersionInfo.Revision);
	}
}
