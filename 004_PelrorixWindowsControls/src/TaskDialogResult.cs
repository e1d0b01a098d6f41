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
		Button3,
		/// <summary>
		/// The window was closed without a button while the button set has no Cancel.
		/// </summary>
		Close,
		/// <summary>
		/// The Files only button of TaskDialogButton.CancelFilesOnly (this build's own value).
		/// </summary>
		FilesOnly,
		Ok = OK,
		/// <summary>
		/// Other names of the custom button results, counted from the first custom button.
		/// </summary>
		OtherButtonBase = Button1,
		First = Button1,
		Second = Button2,
		Choice1 = Button1,
		Choice3 = Button3,
		CommandButton1 = Button1,
		CommandButton2 = Button2,
		CustomButton1 = Button1,
		CustomButton2 = Button2,
		Custom1 = Button1,
		Custom2 = Button2,
		Continue = Button1,
		Info = Button1,
		/// <summary>
		/// The scope tool's name for its first custom button (Go to settings, also the default).
		/// </summary>
		Custom5 = Button1,
		/// <summary>
		/// 049's name for the first custom button of its encrypted-programs question (Remove).
		/// </summary>
		Remove = Button1,
		/// <summary>
		/// 049's names for the choices of its SD-card question, counted after its first custom
		/// button (Retry): Continue and Cancel.
		/// </summary>
		RadioButton1 = Button2,
		RadioButton2 = Button3
	}
}
