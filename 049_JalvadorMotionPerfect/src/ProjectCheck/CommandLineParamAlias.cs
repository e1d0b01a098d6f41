namespace Jalvador.MotionPerfect.ProjectCheck
{
	using System.Windows;
	using System.Windows.Controls;

	/// <summary>
	/// A command line parameter alias and its description.
	/// </summary>
	public class CommandLineParamAlias
	{
		/// <summary>
		/// Text inserted into the compare arguments when this alias is chosen.
		/// </summary>
		public string Alias { get; set; }

		public string Description { get; set; }
	}
}
