// Stands in for AvalonEdit (ICSharpCode.AvalonEdit.CodeCompletion): base of the popup windows beside the caret.
// It keeps the stretch of text it completes (StartOffset..EndOffset), which follows the typing in the document.
using System;
using System.Windows;
using System.Windows.Input;

using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;

namespace ICSharpCode.AvalonEdit.CodeCompletion
{
    public class CompletionWindowBase : Window
    {
        readonly TextArea textArea;
        readonly TextDocument document;
        readonly bool closeWithTextArea;

        /// <param name="textArea">The text area completed in.</param>
        /// <param name="closeWithTextArea">True: the window also closes when the text area loses the keyboard
        /// focus (if <see cref="CloseOnFocusLost"/>).</param>
        public CompletionWindowBase(TextArea textArea, bool closeWithTextArea)
        {
            if (textArea == null)
                throw new ArgumentNullException("textArea");
            this.textArea = textArea;
            this.closeWithTextArea = closeWithTextArea;
            document = textArea.Document;
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            ShowActivated = false;
            ShowInTaskbar = false;
            Owner = Window.GetWindow(textArea);
            StartOffset = EndOffset = textArea.Caret.Offset;
            if (document != null)
                document.Changed += DocumentChanged;
            if (closeWithTextArea)
                textArea.LostKeyboardFocus += TextAreaLostKeyboardFocus;
        }

        public TextArea TextArea { get { return textArea; } }
        public int StartOffset { get; set; }
        public int EndOffset { get; set; }

        protected virtual bool CloseOnFocusLost { get { return true; } }

        void DocumentChanged(object sender, DocumentChangeEventArgs e)
        {
            StartOffset = e.GetNewOffset(StartOffset, AnchorMovementType.BeforeInsertion);
            EndOffset = Math.Max(StartOffset, e.GetNewOffset(EndOffset, AnchorMovementType.AfterInsertion));
        }

        void TextAreaLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (CloseOnFocusLost && !IsKeyboardFocusWithin)
                Close();
        }

        /// <summary>Stops following the text area; called when the window closes.</summary>
        protected virtual void DetachEvents()
        {
            if (document != null)
                document.Changed -= DocumentChanged;
            if (closeWithTextArea)
                textArea.LostKeyboardFocus -= TextAreaLostKeyboardFocus;
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            DetachEvents();
        }

        /// <summary>Raises the preview event and, when not handled, the event on target; returns whether handled.</summary>
        protected static bool RaiseEventPair(UIElement target, RoutedEvent previewEvent, RoutedEvent @event, RoutedEventArgs args)
        {
            if (target == null)
                throw new ArgumentNullException("target");
            if (args == null)
                throw new ArgumentNullException("args");
            if (previewEvent != null)
            {
                args.RoutedEvent = previewEvent;
                target.RaiseEvent(args);
            }
            if (@event != null && !args.Handled)
            {
                args.RoutedEvent = @event;
                target.RaiseEvent(args);
            }
            return args.Handled;
        }
    }
}
