using ICSharpCode.AvalonEdit.Editing;

namespace Jalvador.SharedLibrary.TextEditing
{
	/// <summary>
	/// The text area of the program editors; drag and drop handlers find their editor through its
	/// DataContext.
	/// </summary>
	public class MPTextArea : TextArea
	{
	}
}
