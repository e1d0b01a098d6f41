namespace Pelrorix.Windows.Controls
{
	using System.Diagnostics.CodeAnalysis;


	/// <summary>
	/// Specifies identifiers to indicate the standard and custom icons that can be displayed in the
	/// <see cref="TaskDialog"/>.
	/// </summary>
	[SuppressMessage("Design", "CA1027:Mark enums with FlagsAttribute")]
	public enum TaskDialogIcon
	{
		None,
		Information,
		Question,
		Error,
		Warning,
		/// <summary>
		/// Error has no IconSet entry with its own name.
		/// </summary>
		Shield,
		Info = Information,
		Stop = Error,
		Blank = None
	}
}
