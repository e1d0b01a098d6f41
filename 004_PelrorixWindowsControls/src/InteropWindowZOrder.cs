namespace Pelrorix.Windows.Controls
{
	using System.Diagnostics.CodeAnalysis;


	/// <summary>
	/// Specifies the desired Z order for the window.
	/// </summary>
	[SuppressMessage("Design", "CA1027:Mark enums with FlagsAttribute")]
	public enum InteropWindowZOrder
	{
		/// <summary>
		/// Order of values matters to anything that stores or casts them as integers.
		/// </summary>
		Top,
		TopMost,
		NoTopMost,
		Bottom
	}
}
