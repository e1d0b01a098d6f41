using System;
using System.Windows.Media;

using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect.Editor
{
	/// <summary>
	/// Implements AvalonEdit ICompletionData interface to provide the entry for variable completion
	/// </summary>
	internal class VariableCompletionData : ICompletionData
	{
		#region Ctor

		/// <summary>
		/// closeBracket asks Complete to append ")" when the rest of the line has no closing
		/// bracket yet.
		/// </summary>
		public VariableCompletionData(string variableName, Brush color, bool closeBracket)
		{
			_variableName = variableName;
			Foreground = color;
			CloseBracket = closeBracket;
		}

		#endregion

		#region ICompletionData Members

		public System.Windows.ResourceKey ImageKey
		{
			get
			{
				return null;
			}
		}
		public string Text
		{
			get
			{
				return _variableName;
			}
		}
		public object Description
		{
			get
			{
				return null;
			}
		}
		public object Content
		{
			get
			{
				return _variableName;
			}
		}
		public double Priority
		{
			get
			{
				return _priority;
			}
			set
			{
				_priority = value;
			}
		}
		public void Complete(TextArea textArea, ISegment completionSegment, EventArgs insertionRequestEventArgs)
		{
			textArea.Selection = Selection.Create(textArea, completionSegment);
			// Scans from the start of the completion segment to the end of its line. A quote or
			// colon ends the search, and so does a ")" found outside string literals. Only when no
			// ")" turns up is one appended.
			if (CloseBracket)
			{
				bool needsClosure = true;
				var line = textArea.Document.GetLineByOffset(completionSegment.Offset);
				for (int i = completionSegment.Offset; i < line.EndOffset; ++i)
				{
					var letter = textArea.Document.GetCharAt(i);
					// The search stops at a quote or colon, so a ")" that comes after either of
					// them is never seen.
					if (letter == '\'' || letter == ':')
					{
						break;
					}

					if (char.IsWhiteSpace(letter))
					{
						continue;
					}
					else if (letter == '"')
					{
						// Jumps past a string literal so that a ")" inside it is not counted. A
						// result of zero or less ends the scan and leaves needsClosure true.
						i = Parser_BAS.MatchQuotes(textArea.Document, i, line.EndOffset);
						if (i <= 0)
						{
							break;
						}
					}
					else if (letter == ')')
					{
						needsClosure = false;
						break;
					}
				}
				// Example: completing "Ax" in "MOVE(Ax 10" gives "MOVE(Ax 10" with "Ax" replaced
				// by the name plus ")". With "Ax)" already present, only the name is inserted.
				textArea.Selection.ReplaceSelectionWithText(needsClosure ? this.Text + ")" : this.Text);
			}
			else
			{
				textArea.Selection.ReplaceSelectionWithText(this.Text);
			}
		}

		#endregion

		#region Public members

		public Brush Foreground
		{
			get;
			private set;
		}
		public readonly bool CloseBracket;
		/// <summary>
		/// VariableCompletionData Compare method.
		/// </summary>
		/// <remarks>
		/// Performs a case-insensitive string comparison on the text content of objects
		/// a and b typed as ICompletionData.
		/// </remarks>
		/// <param name="a">The a variable as type ICompletionData.</param>
		/// <param name="b">The b variable as type ICompletionData.</param>
		/// <returns>int - Negative integer if the text content of a [less than] b, zero if equal,
		/// positive integer otherwise.</returns>
		static public int Compare(ICompletionData a, ICompletionData b)
		{
			if (null == a)
			{
				throw new ArgumentNullException("a");
			}

			if (null == b)
			{
				throw new ArgumentNullException("b");
			}

			// Note that comparing the label members directly wont work because string
			// comparison is case-sensitive.

			return string.Compare(a.Text, b.Text, StringComparison.InvariantCultureIgnoreCase);
		}

		#endregion

		#region Object Method Overrides

		/// <summary>
		/// Overrides the Object's ToString method. Indicates the fullname of this instance.
		/// </summary>
		/// <exception cref="NullReferenceException">On null label.</exception>
		public override string ToString()
		{
			return _variableName;
		}

		#endregion

		#region Private Members
		//	Declaratoins

		private readonly string	_variableName;
		private double		_priority;

		#endregion
	}
}
