namespace Pelrorix.Windows.Controls
{
	using System.Diagnostics.CodeAnalysis;


	/// <summary>
	/// Specifies identifiers to indicate the return values of a <see cref="TaskDialog"/>.
	/// </summary>
	[SuppressMessage("Design", "CA1027:Mark enums with FlagsAttribute")]
	public enum TaskDialogResult
	{
		None,
		OK,
		Cancel,
		Yes,
		No,
		/// <summary>
		/// Returned when a custom button bound to the matching TaskDialogCommands command is
		/// chosen.
		/// </summary>
		Button1,
		Button2,
		Button3
	}
}
