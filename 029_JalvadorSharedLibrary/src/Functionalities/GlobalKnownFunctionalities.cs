/*
 * Holds identifier strings as compile-time constants, grouped into nested static classes so
 * callers can reach each one by a qualified path instead of retyping the literal. The top-level
 * identifiers carry dotted prefixes such as Controller., Project. and MP. The Debug.Breakpoints
 * identifiers are built at compile time by joining private prefix constants. FindAndReplace holds
 * one functionality id and four keys that share no prefix.
 */
namespace Jalvador.SharedLibrary.Functionalities
{
	/// <summary>
	/// Because these are const, their values are copied into every calling assembly at compile
	/// time, so changing a value means rebuilding those callers.
	/// </summary>
	public static class GlobalKnownFunctionalities
	{
    public const string MotoinStop = "Controller.MotionStop";
    public const string StopAllPrograms = "Controller.StopAllPrograms";
    public const string DrivesEnabled = "Controller.DrivesEnabled";
    public const string ResetMC = "Controller.ResetMC";
    public const string SetAutoRunPrograms = "Controller.SetAutoRunPrograms";
    public const string RunAutorunPrograms = "Controller.RunAutorunPrograms";
    public const string AddPackageToProject = "Project.AddPackage";
    public const string DeletePackageFromProject = "Project.DeletePackage";
    public const string UpdateProjectPackages = "Project.UpdatePackages";
    public const string ImportPackageToProject = "Project.ImportPackage";
    public const string ManagePackages = "MP.ManagePackages";
    public const string CreateTemplate = "MP.CreateTemplate";
    public const string ManageTemplates = "MP.ManageTemplates";

		public static class Debug
		{
			private const string MPDebug = "MP.Debug";

			public static class Breakpoints
			{
        /// <summary>
        /// MPDebug is joined to "Breakpoint" with no separator, so Toggle resolves to
        /// "MP.DebugBreakpoint.Toggle". Changing either prefix changes every id below it.
        /// </summary>
        private const string MPBreakpoints = MPDebug + "Breakpoint";

        public const string Toggle = MPBreakpoints + ".Toggle";
        public const string Delete = MPBreakpoints + ".Delete";
        public const string Enable_Disable = MPBreakpoints + ".Enable_Disable";
        public const string Manager = MPBreakpoints + ".Manager";
      }
		}

		public static class FindAndReplace
		{
			public const string FunctionalityId = "FindAndReplace";
			public const string QuickFindFunctionalityKey = "QuickFind";
			public const string QuickReplaceFunctionalityKey = "QuickReplace";
			public const string FindInProjectFunctionalityKey = "FindInProject";
			public const string ReplaceInProjectFunctionalityKey = "ReplaceInProject";
		}
	}
}
