namespace Pelrorix.Windows.Controls
{
	using System.Diagnostics.CodeAnalysis;


	/// <summary>
	/// Specifies identifiers to indicate the standard sounds that can be played in the
	/// <see cref="TaskDialog"/>.
	/// </summary>
	[SuppressMessage("Design", "CA1027:Mark enums with FlagsAttribute")]
	public enum TaskDialogSound
	{
		/// <summary>
		/// None plays no sound; the other values are the named standard sounds.
		/// </summary>
		None,
		Beep,
		Exclamation,
		Question,
		Hand,
		Asterisk
	}
}
