/*
 * Adapts one resolved snippet to AvalonEdit's completion-list interface and performs the insertion
 * when the entry is chosen. Complete hands off to the static ApplySnippet, which can also be
 * called without a list entry. ApplySnippet replaces the typed segment with the snippet code. It
 * then uses the snippet's SelectionStart and SelectionLength to find and select a placeholder
 * inside the inserted text, leaving the caret after it.
 */
using System;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Rendering;

namespace Jalvador.SharedLibrary.TextEditing
{
    using TextSegment = ICSharpCode.AvalonEdit.Document.TextSegment;   // not Jalvador.SharedLibrary.TextSegment

    public class SnippetCompletionData : ICompletionData
    {
        private readonly Snippets.SnippetSource _snippetSource;
        private readonly object _desciption;

        public SnippetCompletionData(Snippets.SnippetSource snippetSource, double priority) : this(snippetSource)
        {
            Priority = priority;
        }

        public SnippetCompletionData(Snippets.SnippetSource snippetSource)
        {
            _snippetSource = snippetSource;
            if (_snippetSource.ToolbarImageKey != null)
            {
                ImageKey = _snippetSource.ToolbarImageKey;
            }

            // The styled description object is built once here and returned each time Description
            // is read.
            _desciption = new TextBlockWithInlineStyling
                {
                    FormattedText = _snippetSource.Description
                };
        }

        protected Snippets.SnippetSource SnipetSpurce => _snippetSource;
        public HighlightingColor Color { get; set; }

        public Brush Foreground
        {
            // Null when no highlighting colour is set, or when that colour has no foreground.
            get { return Color?.Foreground?.GetBrush(null); }
        }

        public System.Windows.ResourceKey ImageKey { get; }

        /// <summary>
        /// The shortcut is the text the completion list matches typed input against, so it also
        /// serves as the snippet's key.
        /// </summary>
        public string Text => _snippetSource.Shortcut;

        public object Content => _snippetSource.Title;

        public object Description => _desciption;

        public double Priority { get; }

        public virtual void Complete(TextArea textArea, ISegment completionSegment, EventArgs insertionRequestEventArgs)
        {
            ApplySnippet(textArea, completionSegment, _snippetSource);
        }

        public string DescriptionText => _snippetSource.Description;

        public static void ApplySnippet(TextArea textArea, ISegment completionSegment, Snippets.SnippetSource snippetSource)
        {
            // The completion segment is copied into a segment so that a selection can be created
            // over exactly the typed text, which the replacement then overwrites.
            TextSegment objTextSegment = new TextSegment();
            objTextSegment.StartOffset = completionSegment.Offset;
            objTextSegment.Length = completionSegment.Length;

            Selection selection = Selection.Create(textArea, objTextSegment);
            textArea.Selection = selection;
            textArea.Selection.ReplaceSelectionWithText(snippetSource.Code);

            if (snippetSource.SelectionLength > 0)
            {
                // The prefix ends at SelectionStart, or is the first SelectionLength characters
                // when SelectionStart is 0. It is used to locate the inserted code in the document
                // and to decide whether the placeholder sits on a later line.
                string shortCut = snippetSource.Code.Substring(0, snippetSource.SelectionStart > 0 ? snippetSource.SelectionStart : snippetSource.SelectionLength);

                DocumentLine line = textArea.Document.GetLineByOffset(completionSegment.Offset);
                if (shortCut.Contains("\n"))
                {
                    var current = line;
                    // Each newline in the prefix moves one line down from the line where insertion
                    // began, reaching the line that holds the placeholder.
                    foreach (var ch in shortCut)
                    {
                        if (ch == '\n')
                            current = current.NextLine;
                    }

                    var text = textArea.Document.GetText(current.Offset, current.Length);
                    var selection1 = snippetSource.Code.Substring(snippetSource.SelectionStart, snippetSource.SelectionLength);
                    // On that line the placeholder text itself is searched for, ignoring case, and
                    // its first match is selected.
                    var indexOf = text.IndexOf(selection1, StringComparison.InvariantCultureIgnoreCase);
                    if (indexOf >= 0)
                    {
                        var nextIndex = current.Offset + indexOf;
                        textArea.Selection = Selection.Create(textArea, nextIndex, nextIndex + snippetSource.SelectionLength);
                        textArea.Caret.Offset = nextIndex + snippetSource.SelectionLength;
                    }
                }
                else
                {
                    var text = textArea.Document.GetText(line.Offset, line.Length);
                    var indexOf = text.IndexOf(shortCut, StringComparison.InvariantCultureIgnoreCase);
                    if (indexOf >= 0)
                    {
                        // Example: Code "IF x THEN", SelectionStart 3, SelectionLength 1; the
                        // prefix "IF " is found at index i of the line, so the selection covers
                        // line.Offset+i+3 to +4, which is "x".
                        var nextIndex = line.Offset + indexOf + snippetSource.SelectionStart;
                        textArea.Selection = Selection.Create(textArea, nextIndex, nextIndex + snippetSource.SelectionLength);
                        textArea.Caret.Offset = nextIndex + snippetSource.SelectionLength;
                    }
                }
            }
        }
    }
}
