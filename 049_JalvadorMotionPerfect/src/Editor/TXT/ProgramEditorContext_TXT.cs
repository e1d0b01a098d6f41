using System;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.TextEditing;

namespace Jalvador.MotionPerfect.Editor.TXT
{
	/// <summary>
	/// Context for plain text files: it does no parsing, highlighting, formatting or commenting,
	/// and every symbol lookup returns nothing. Only line splitting and the sync exit on a rejected
	/// edit do any work.
	/// </summary>
	internal class ProgramEditorContext_TXT : ProgramEditorContext
	{
		#region Children

		/// <summary>
		/// Used for splitting long lines into more lines when sending to the controller
		/// </summary>
		public class LineSplitter_TXT : ILineSplitter
		{
			/// <summary>
			/// Splits on character count alone, using the shared base helper with the provider's
			/// limit, since plain text has no syntax to split on.
			/// </summary>
			public string SplitLongLines(string line, IMaxCharsPerLineProvider maxCharsPerLine, out int lineCount) => ProgramEditorContext.SplitLongLines(line, maxCharsPerLine.MaxCharsPerLine, out lineCount);
		}
		#endregion

		#region Private Variables

		/// <summary>
		/// Used for splitting long lines into mode lines when sending to the controller
		/// </summary>
		private ILineSplitter _lineSplitter;

		/// <summary>
		/// True while switching sync mode due to a rejected patch.
		/// </summary>
		private bool _isExitingSyncMode;
		#endregion

		#region Constructors
		/// <summary>
		/// The splitter is created once here and returned by LineSplitter for the life of the
		/// context.
		/// </summary>
		public ProgramEditorContext_TXT(ProgramEditor editor) : base(editor)
		{
			_lineSplitter = new LineSplitter_TXT();

			// Happens when switching fileType to TXT
			_editor.SyntaxHighlighting = null;
		}
		#endregion

		#region Public Properties
		/// <summary>
		/// Returned as InternalID; must stay the same as the file type ID used to pick this
		/// context.
		/// </summary>
		public static readonly string ID = "txt";
		#endregion

		#region ProgramEditorContext Overrides

		/// <summary>
		/// Breaks the connection between the document and context and allows the context to dispose of any resources
		/// </summary>
		public override void Dispose()
		{
		}

		#region Parsing the text

		/// <summary>Checks a line to see if it is of interest to this editor. If so adds it to the current dictionaries</summary>
		/// <remarks>e.g. If it is an Label the label and its information is added. If it defines a global variable etc.</remarks>
		/// <param name="dl">The document line to parse</param>
		public override void ParseLine(ICSharpCode.AvalonEdit.Document.DocumentLine dl)
		{
			// Intentionally blank
		}

		/// <summary>
		/// Checks the specified line for any unexpected symbols.
		/// </summary>
		/// <param name="dl">The dl.</param>
		public override void CheckLineForUnexpectedSymbols(ICSharpCode.AvalonEdit.Document.DocumentLine dl)
		{
			// Intentionally blank
		}

		/// <summary>Parses the document and raises any events associated with the results</summary>
		public override void ParseDocument(bool checkForUnexpectedSymbols)
		{
			// Intentionally blank
		}


		/// <summary>
		/// Creates a helper class that allows a program section to be manipulated in various ways
		/// </summary>
		/// <returns>Null if this context doesn't support program sections</returns>
		public override IProgramSectionEditHelper CreateProgramSectionEditHelper()
		{
			// Plain text has no program sections, so callers must handle null.
			return null;
		}

		/// <summary>
		/// Used for auto generation of text based on text in the program
		/// </summary>
		/// <param name="lineNumber">When found this will contain the line the variable was found on</param>
		/// <param name="isLocal">Set to true when the variable is a local to a section</param>
		/// <param name="isArray">Set to true when the variable is also an array</param>
		/// <param name="nameLength">The length of the name of the variable in the text - used for highlighting the area found</param>
		/// <returns>The text for the corresponding definition</returns>
		/// <remarks>This base class is always false as there are no variable definitions in a PCFile</remarks>
		public override string VariableFromSelection(out int lineNumber, out bool isLocal, out bool isArray, out int nameLength)
		{
			// Minus one and null mark that no variable was found; the outputs are set on every
			// call because out parameters must be assigned.
			lineNumber = nameLength = -1;
			isLocal = isArray = false;
			return null;
		}


		/// <summary>
		/// Indicates whether this context knows how to extract labels from a program and replace them with local variables
		/// </summary>
		/// <value>False if the called ConvertLabelsToLocalVariables will always return null</value>
		public override bool CanExtractLabels => false;

		/// <summary>Finds the symbol associated with the text at a give location</summary>
		/// <remarks>The location is not updated if the symbol is not a label,function or variable</remarks>
		/// <param name="selectionOnly">When true only the selected text is considered - otherwise the word at the location is used</param>
		/// <param name="location">The location of interest. If the symbol found is a label this is set to the location of the label definition([GLOBAL VARIABLES] and [STRUCTURES] don't count)</param>
		/// <param name="symbol">Is set to the text of the symbol that was found <c>else</c> it is set to string.Empty</param>
		/// <returns>The label associated with the symbol <c>else</c> null (when the symbol can be found but is not a label or when the symbol can't be found)</returns>
		public override CodeLabel SymbolAtLocation(bool selectionOnly, ref CodeLocation location, out string symbol)
		{
			// Empty symbol with a null label means nothing was found at the location, and the
			// location is left as passed in.
			symbol = string.Empty;
			return null;
		}

		/// <summary>
		/// Figures out if the supplied text will generate code on the end user's controller
		/// </summary>
		/// <param name="lineText">The text to check</param>
		/// <returns>true if the text will generate code <c>else</c> false</returns>
		/// <remarks>This implementation exists to fix issues where a variable had been used a label (and had no user code behind it) and the code failing
		/// to compile...</remarks>
		public override bool WillGenerateCode(string lineText) => false;

		/// <summary>
		/// This language supports line splitting
		/// </summary>
		public override ILineSplitter LineSplitter => _lineSplitter;

		/// <summary>
		/// Returns the ID of the context
		/// </summary>
		/// <value>Returns the string stored as <see cref="ProgramEditorContext.ID" /> of the editor that owns the context (e.g. <c>C</c> or <c>BAS</c> or <c>VR</c> etc)</value>
		public override string InternalID => ID;
		#endregion


		#region Command Handling

		/// <summary>
		/// Formats the program text for the lines in line range.
		/// </summary>
		/// <param name="startLine">The start line.</param>
		/// <param name="lineCount">The line count.</param>
		/// <remarks>If the format can be applied to the start line it is (e.g when the start line contains a command) etc. <para>
		/// If the start line does not directly apply to the command the indenting of the start line is used to format the whole</para></remarks>
		public override void FormatProgramText(int startLine, int lineCount)
		{
			// Intentionally blank
		}

		/// <summary>
		/// Comments out the supplied set of lines
		/// </summary>
		/// <param name="startLine">The line to start at.</param>
		/// <param name="lineCount">The  number of lines to comment</param>
		/// <param name="addComment">if set to <c>true</c> the supplied line range is commented <c>else</c> the commenting is removed</param>
		public override void CommentProgramText(int startLine, int lineCount, bool addComment)
		{
			// Intentionally blank
		}

		/// <summary>
		/// Jumps to the start of the program keyword.
		/// </summary>
		public override void JumpToScopeKeyword()
		{
			// Intentionally blank
		}

		/// <summary>
		/// Shows any help info for the current word
		/// </summary>
		/// <returns>null is returned if no help is found <c>else</c> the help URL is returned</returns>
		/// <remarks>The location requested is the start of the current word</remarks>
		public override string ShowHelp() => null;

		/// <summary>
		/// Handle BaseObject performing ErrorHandling.Error
		/// </summary>
		/// <param name="ex">The MP exception.</param>
		/// <param name="c">The controller on which an error was detected</param>
		/// <remarks>This implementation removes the controller from program sync</remarks>
		public override void HandleApplyEditsError(Exception ex, IController c)
		{
			// Only a Controller can leave sync. The flag stops re-entry: clearing IsSynchronized
			// can raise another apply error that calls back here, and without the guard that could
			// recurse.
			if (_isExitingSyncMode || !(c is Controller controller))
				return;

			// The finally block resets the flag even if the setter throws, so later rejected edits
			// are still handled.
			try
			{
				_isExitingSyncMode = true;
				// Taking the controller out of sync stops further edits from this file being sent
				// to it after one is rejected.
				controller.IsSynchronized = false;
			}
			finally
			{
				_isExitingSyncMode = false;
			}
		}

		#endregion


		#region Other overrides/events handlers

		/// <summary>
		/// Gets the word text at the location
		/// </summary>
		/// <param name="allowTextInComment">if set to <c>true</c> the caller is fine with any found value being in a comment or not</param>
		/// <param name="location">The location of the word to find. If found the location passed in is returned
		/// (i.e. the word represented by the text returned)</param>
		/// <returns>The word text <c>or</c> null if no word is found</returns>
		public override string GetWordAtLocation(bool allowTextInComment, ref ICSharpCode.AvalonEdit.Document.TextLocation location)
		{
			// Empty location with null means no word is found, since plain text has no word or
			// comment rules here.
			location = ICSharpCode.AvalonEdit.Document.TextLocation.Empty;
			return null;
		}
		#endregion

		#region Program Editing Methods

		/// <summary>
		/// Handles the underlying program display being changed
		/// </summary>
		/// <param name="targetLine">The line to jump to and target when highlighting</param>
		/// <param name="callerLine">The line that called the jump (e.g. deleted a label)</param>
		/// <remarks>
		/// This virtual function exists because in all three cases the meaning of the parameters is different
		/// <list type="bullet">
		/// <item><description>
		/// In the case of the BC editor the caller line is the line of the deleted/renamed label
		/// When a label is deleted or changed the label must be removed from the BC editor
		/// </description>
		/// <para>
		/// When a label is inserted/changes (or loses) line number then the display should jump to that label in the BC editor
		/// </para>
		/// <para>
		/// The parameters are passed as follows:
		/// When label changes (e.g. missing line numbers) target is null and caller is the line number where the label is
		/// When a label is inserted/deleted target is the line number the label is at and the caller is null</para></description></item>
		/// <item><description>
		/// In the case of the VR editor the caller line is the line of the deleted / renamed label
		/// When a label is deleted or changed the label must be removed from any VR the label is referenced in
		/// The parameters are passed as follows:
		/// When label changes (e.g. missing line numbers) target is null and caller is the line number where the label is
		/// When a label is inserted / deleted target is null and the caller is the line number the label is at
		/// </para>
		/// <para>
		/// If a jump is required (e.g. to give user feed back)
		/// the target and caller should be passed to the jump function where the final decision is made</para>
		/// </description></item>
		/// <item><description>When a PC program changes anywhere any current highlight should be dropped since it is invalid</description></item>
		/// </list>
		/// </remarks>
		public override void JumpToPositionRequested(CaretPos targetLine, CodeLocation callerLine)
		{ /* No implementation */ }

		#endregion

		/// <summary>
		/// Gets the alternate editor that exists when the editor is hibernated if there is one
		/// </summary>
		public override IHibernationManager AlternateEditor => null;

		/// <summary>
		/// Checks to see if the supplied position is in a comment or not
		/// </summary>
		/// <param name="pos">The position to check</param>
		/// <returns>true if the supplied position is in a comment <c>else</c> false</returns>
		public override bool IsInComment(int pos) => false;
		#endregion
	}
}
