using System;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;

namespace Jalvador.MotionPerfect.Editor
{
	internal class ItemCompletionData : ICompletionData
	{
		private string _item;
		private double _priority;

		public System.Windows.ResourceKey ImageKey => null;

		/// <summary>
		/// Gets the text to be inserted into the document.
		/// </summary>
		public string Text => _item;

		/// <summary>
		/// Gets the description for this completion data.
		/// </summary>
		public object Description { get; }

		/// <summary>
		/// Gets the content for this completion data.
		/// </summary>
		public object Content => _item;

		/// <summary>
		/// Gets the priority of this completion data.
		/// </summary>
		public double Priority
		{
			get => _priority;
			set => _priority = value;
		}

		/// <summary>
		/// Completes the current word int the editor.
		/// </summary>
		/// <param name="textArea">TextArea the for completion.</param>
		/// <param name="completionSegment">Completion segment for item.</param>
		/// <param name="insertionRequestEventArgs">Event args to complete.</param>
		public void Complete(TextArea textArea, ISegment completionSegment,
			EventArgs insertionRequestEventArgs)
		{
			// Selecting the segment first makes the text replace exactly the completion segment.
			textArea.Selection = Selection.Create(textArea, completionSegment);
			textArea.Selection.ReplaceSelectionWithText(Text);
		}
		/// <summary>
		/// Leaves Description null.
		/// </summary>
		public ItemCompletionData(string function, Brush color) : this(function, null, color)
		{
		}
		public ItemCompletionData(string function, string description, Brush color)
		{
			_item = function;
			Foreground = color;
			Description = description;
		}

		public Brush Foreground { get; private set; }

		#region Static functions

		/// <summary>
		/// Matches the Comparison&lt;ICompletionData&gt; shape, so it can sort completion lists.
		/// The comparison is invariant and ignores case, so "Move" and "MOVE" compare equal. A null
		/// entry throws.
		/// </summary>
		public static int Compare(ICompletionData a, ICompletionData b)
		{
			if (a == null)
				throw new ArgumentNullException(nameof(a));
			if (b == null)
				throw new ArgumentNullException(nameof(b));

			return string.Compare(a.Text, b.Text, StringComparison.InvariantCultureIgnoreCase);
		}
		#endregion

		/// <summary>
		/// Returns the same text that Complete inserts.
		/// </summary>
		public override string ToString()
		{
			return _item;
		}
	}
}
