using System;
using System.Windows.Media;

using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Highlighting;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect.Editor
{
	/// <summary>
	/// Implements AvalonEdit ICompletionData interface to provide label completion
	/// </summary>
	internal class LabelCompletionData : ICompletionData
	{
		#region Ctor

		/// <summary>
		/// Holds the label by reference; Text, Content and ToString all read its Name, so a null
		/// label fails on first use.
		/// </summary>
		public LabelCompletionData(CodeLabel label)
		{
			_label = label;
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
				return _label.Name;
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
				return _label.Name;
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
			// Selecting the completion segment first makes the replace overwrite the typed prefix
			// instead of inserting beside it.
			textArea.Selection = Selection.Create(textArea, completionSegment);
			textArea.Selection.ReplaceSelectionWithText(this.Text);
		}

		#endregion

		#region Public members

		public HighlightingColor Color
		{
			get;
			set;
		}
		public Brush Foreground
		{
			get
			{
				// No highlighting colour was assigned, so the list falls back to its default
				// foreground.
				if (Color == null)
					return null;

				return Color.Foreground.GetBrush(null);
			}
		}
		/// <summary>
		/// LabelCompletionData Compare method.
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
			// Both arguments are checked so a sort over a list holding a null entry fails with a
			// named argument rather than a null dereference inside string.Compare.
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
			// Throws NullReferenceException if the label passed to the constructor was null.
			return _label.Name;
		}

		#endregion

		#region Private Members
		//	Declaratoins

		private readonly CodeLabel _label;
		private double _priority;

		#endregion
	}
}
