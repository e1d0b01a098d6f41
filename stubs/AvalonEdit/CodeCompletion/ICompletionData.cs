// Stands in for AvalonEdit (ICSharpCode.AvalonEdit.CodeCompletion): an entry of a completion list.
using System;

using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;

namespace ICSharpCode.AvalonEdit.CodeCompletion
{
    public interface ICompletionData
    {
        /// <summary>The text the list filters and sorts by.</summary>
        string Text { get; }
        object Content { get; }
        object Description { get; }
        double Priority { get; }

        /// <summary>Puts the entry into the document in place of completionSegment.</summary>
        void Complete(TextArea textArea, ISegment completionSegment, EventArgs insertionRequestEventArgs);
    }
}
