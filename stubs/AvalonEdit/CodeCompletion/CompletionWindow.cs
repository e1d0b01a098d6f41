// Stands in for AvalonEdit (ICSharpCode.AvalonEdit.CodeCompletion): the completion window: a CompletionList that
// follows the typing at the caret and puts the chosen entry into the document.
using System;
using System.Windows;
using System.Windows.Input;

using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;

namespace ICSharpCode.AvalonEdit.CodeCompletion
{
    public class CompletionWindow : CompletionWindowBase
    {
        readonly CompletionList completionList = new CompletionList();

        public CompletionWindow(TextArea textArea)
            : base(textArea, true)
        {
            CloseAutomatically = true;
            SizeToContent = SizeToContent.Height;
            MaxHeight = 300;
            Width = 175;
            Content = completionList.ListBox;
            completionList.InsertionRequested += CompletionListInsertionRequested;
            textArea.Caret.PositionChanged += CaretPositionChanged;
        }

        public CompletionList CompletionList { get { return completionList; } }
        public bool CloseAutomatically { get; set; }
        public bool CloseWhenCaretAtBeginning { get; set; }

        protected override bool CloseOnFocusLost { get { return CloseAutomatically; } }

        void CompletionListInsertionRequested(object sender, EventArgs e)
        {
            Close();
            ICompletionData item = completionList.SelectedItem;
            if (item != null)
                item.Complete(TextArea, new AnchorSegment(TextArea.Document, StartOffset, EndOffset - StartOffset), e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (!e.Handled)
                completionList.HandleKey(e);
        }

        void CaretPositionChanged(object sender, EventArgs e)
        {
            int offset = TextArea.Caret.Offset;
            if (offset == StartOffset)
            {
                if (CloseAutomatically && CloseWhenCaretAtBeginning)
                    Close();
                else
                    completionList.SelectItem(string.Empty);
                return;
            }
            if (offset < StartOffset || offset > EndOffset)
            {
                if (CloseAutomatically)
                    Close();
                return;
            }
            TextDocument document = TextArea.Document;
            if (document != null)
                completionList.SelectItem(document.GetText(StartOffset, offset - StartOffset));
        }

        protected override void DetachEvents()
        {
            TextArea.Caret.PositionChanged -= CaretPositionChanged;
            base.DetachEvents();
        }
    }
}
