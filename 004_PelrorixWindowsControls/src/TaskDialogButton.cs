namespace Pelrorix.Windows.Controls
{
	using System.Diagnostics.CodeAnalysis;


	/// <summary>
	/// Specifies identifiers to indicate the standard and custom buttons that can be displayed in the
	/// <see cref="TaskDialog"/>.
	/// </summary>
	[SuppressMessage("Design", "CA1027:Mark enums with FlagsAttribute")]
	public enum TaskDialogButton
	{
		None,
		OK,
		Cancel,
		/// <summary>
		/// Combined button sets are single values, not flags; OkCancel cannot be built as OK |
		/// Cancel.
		/// </summary>
		OkCancel,
		YesNo,
		YesNoCancel,
		/// <summary>
		/// Custom means the dialog shows its own command buttons instead of a standard set.
		/// </summary>
		Custom,
		/// <summary>
		/// No standard button: the dialog closes through its custom buttons (Button1Text to
		/// Button3Text) or its close box, which gives TaskDialogResult.Close.
		/// </summary>
		Close,
		/// <summary>
		/// A "Files only" button (TaskDialogResult.FilesOnly) and Cancel: the backup restore's
		/// choice to load the backup's files alone (this build's own value).
		/// </summary>
		CancelFilesOnly,
		Ok = OK,
		OKCancel = OkCancel,
		Yes_No = YesNo,
		/// <summary>The IEC plug-in's name for the Yes/No set.</summary>
		Yes = YesNo,
		No = YesNo
	}
}
