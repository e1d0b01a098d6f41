// Stands in for AvalonEdit (ICSharpCode.AvalonEdit): the editor control. A plain WPF control that keeps what it
// is given and draws nothing; its text lives in a real TextDocument, edited through its TextArea.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Highlighting;

namespace ICSharpCode.AvalonEdit
{
    public class TextEditor : Control, IWeakEventListener
    {
        readonly TextArea textArea;
        UIElement lineNumberMargin;
        UIElement lineNumberSeparator;

        public TextEditor()
            : this(new TextArea())
        {
        }

        protected TextEditor(TextArea textArea)
        {
            if (textArea == null)
                throw new ArgumentNullException("textArea");
            this.textArea = textArea;
            SetCurrentValue(OptionsProperty, new TextEditorOptions());
            SetCurrentValue(DocumentProperty, new TextDocument());
        }

        public TextArea TextArea { get { return textArea; } }

        #region Document
        static readonly DependencyProperty DocumentProperty =
            DependencyProperty.Register("Document", typeof(TextDocument), typeof(TextEditor),
                new FrameworkPropertyMetadata(null, OnDocumentChanged));

        public TextDocument Document
        {
            get { return (TextDocument)GetValue(DocumentProperty); }
            set { SetValue(DocumentProperty, value); }
        }

        static void OnDocumentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TextEditor)d).OnDocumentChanged((TextDocument)e.OldValue, (TextDocument)e.NewValue);
        }

        void OnDocumentChanged(TextDocument oldValue, TextDocument newValue)
        {
            if (oldValue != null)
            {
                oldValue.TextChanged -= DocumentTextChanged;
                oldValue.UndoStack.PropertyChanged -= UndoStackPropertyChanged;
            }
            textArea.Document = newValue;
            if (newValue != null)
            {
                newValue.TextChanged += DocumentTextChanged;
                newValue.UndoStack.PropertyChanged += UndoStackPropertyChanged;
            }
            UpdateHighlighter();
            OnTextChanged(EventArgs.Empty);
        }

        void DocumentTextChanged(object sender, EventArgs e)
        {
            OnTextChanged(e);
        }

        void UndoStackPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsOriginalFile")
                SetCurrentValue(IsModifiedProperty, !((UndoStack)sender).IsOriginalFile);
        }

        /// <summary>Handles the weak events the editor listens to; it listens to none itself.</summary>
        protected virtual bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            return false;
        }

        bool IWeakEventListener.ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            return ReceiveWeakEvent(managerType, sender, e);
        }
        #endregion

        #region Text
        public event EventHandler TextChanged;

        protected virtual void OnTextChanged(EventArgs e)
        {
            var handler = TextChanged;
            if (handler != null)
                handler(this, e);
        }

        TextDocument GetDocument()
        {
            TextDocument document = Document;
            if (document == null)
                throw new InvalidOperationException("The editor has no document.");
            return document;
        }

        /// <summary>Replaces the whole text; the caret goes to the start and the change cannot be undone.</summary>
        public string Text
        {
            get
            {
                TextDocument document = Document;
                return document != null ? document.Text : string.Empty;
            }
            set
            {
                TextDocument document = GetDocument();
                document.Text = value ?? string.Empty;
                CaretOffset = 0;
                document.UndoStack.ClearAll();
            }
        }

        public int LineCount
        {
            get
            {
                TextDocument document = Document;
                return document != null ? document.LineCount : 1;
            }
        }

        public void BeginChange()
        {
            GetDocument().BeginUpdate();
        }

        public void EndChange()
        {
            GetDocument().EndUpdate();
        }

        public void Clear()
        {
            Text = string.Empty;
        }
        #endregion

        #region Options and highlighting
        static readonly DependencyProperty OptionsProperty =
            DependencyProperty.Register("Options", typeof(TextEditorOptions), typeof(TextEditor),
                new FrameworkPropertyMetadata(null, OnOptionsChanged));

        public TextEditorOptions Options
        {
            get { return (TextEditorOptions)GetValue(OptionsProperty); }
            set { SetValue(OptionsProperty, value); }
        }

        static void OnOptionsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var editor = (TextEditor)d;
            if (editor.textArea != null && e.NewValue != null)
                editor.textArea.Options = (TextEditorOptions)e.NewValue;
        }

        static readonly DependencyProperty SyntaxHighlightingProperty =
            DependencyProperty.Register("SyntaxHighlighting", typeof(IHighlightingDefinition), typeof(TextEditor),
                new FrameworkPropertyMetadata(null, OnSyntaxHighlightingChanged));

        public IHighlightingDefinition SyntaxHighlighting
        {
            get { return (IHighlightingDefinition)GetValue(SyntaxHighlightingProperty); }
            set { SetValue(SyntaxHighlightingProperty, value); }
        }

        static void OnSyntaxHighlightingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TextEditor)d).UpdateHighlighter();
        }

        // the highlighter of the document is offered as a service of the text view
        void UpdateHighlighter()
        {
            var services = textArea.TextView.Services;
            services.RemoveService(typeof(IHighlighter));
            services.RemoveService(typeof(DocumentHighlighter));
            if (Document != null && SyntaxHighlighting != null)
            {
                var highlighter = new DocumentHighlighter(Document, SyntaxHighlighting);
                services.AddService(typeof(IHighlighter), highlighter);
                services.AddService(typeof(DocumentHighlighter), highlighter);
            }
        }
        #endregion

        #region IsReadOnly, IsModified
        static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(TextEditor),
                new FrameworkPropertyMetadata(false, (d, e) => ((TextEditor)d).textArea.IsReadOnly = (bool)e.NewValue));

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        static readonly DependencyProperty IsModifiedProperty =
            DependencyProperty.Register("IsModified", typeof(bool), typeof(TextEditor),
                new FrameworkPropertyMetadata(false, OnIsModifiedChanged));

        /// <summary>True once the text differs from what was last marked as saved; setting false marks it saved.</summary>
        public bool IsModified
        {
            get { return (bool)GetValue(IsModifiedProperty); }
            set { SetValue(IsModifiedProperty, value); }
        }

        static void OnIsModifiedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TextDocument document = ((TextEditor)d).Document;
            if (document != null && !(bool)e.NewValue && !document.UndoStack.IsOriginalFile)
                document.UndoStack.MarkAsOriginalFile();
        }
        #endregion

        #region Line numbers
        public static readonly DependencyProperty ShowLineNumbersProperty =
            DependencyProperty.Register("ShowLineNumbers", typeof(bool), typeof(TextEditor),
                new FrameworkPropertyMetadata(false, OnShowLineNumbersChanged));

        public bool ShowLineNumbers
        {
            get { return (bool)GetValue(ShowLineNumbersProperty); }
            set { SetValue(ShowLineNumbersProperty, value); }
        }

        static void OnShowLineNumbersChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var editor = (TextEditor)d;
            var margins = editor.textArea.LeftMargins;
            if ((bool)e.NewValue)
            {
                if (editor.lineNumberMargin == null)
                {
                    editor.lineNumberMargin = new LineNumberMargin();
                    editor.lineNumberSeparator = DottedLineMargin.Create();
                }
                margins.Insert(0, editor.lineNumberMargin);
                margins.Insert(1, editor.lineNumberSeparator);
            }
            else if (editor.lineNumberMargin != null)
            {
                margins.Remove(editor.lineNumberMargin);
                margins.Remove(editor.lineNumberSeparator);
            }
        }

        static readonly DependencyProperty LineNumbersForegroundProperty =
            DependencyProperty.Register("LineNumbersForeground", typeof(Brush), typeof(TextEditor),
                new FrameworkPropertyMetadata(Brushes.Gray));

        public Brush LineNumbersForeground
        {
            get { return (Brush)GetValue(LineNumbersForegroundProperty); }
            set { SetValue(LineNumbersForegroundProperty, value); }
        }
        #endregion

        #region Document features
        // The project's own additions to its editor build: the margins that show features of the whole
        // document, and whether they are shown (a derived editor may narrow it).
        public System.Collections.Generic.IEnumerable<UIElement> DocumentFeatures { get; set; }

        public virtual Visibility DocumentFeaturesVisibility { get; set; } = Visibility.Visible;
        #endregion

        #region Caret and selection
        public int CaretOffset
        {
            get { return textArea.Caret.Offset; }
            set { textArea.Caret.Offset = value; }
        }

        public int SelectionStart
        {
            get
            {
                Selection selection = textArea.Selection;
                return selection.IsEmpty ? textArea.Caret.Offset : selection.SurroundingSegment.Offset;
            }
            set { Select(value, SelectionLength); }
        }

        public int SelectionLength
        {
            get { return textArea.Selection.Length; }
            set { Select(SelectionStart, value); }
        }

        public string SelectedText
        {
            get { return textArea.Selection.GetText(); }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                int start = SelectionStart;
                textArea.Selection.ReplaceSelectionWithText(value);
                Select(start, value.Length);
            }
        }

        public void Select(int start, int length)
        {
            int documentLength = Document != null ? Document.TextLength : 0;
            if (start < 0 || start > documentLength)
                throw new ArgumentOutOfRangeException("start", start, "Value must be between 0 and " + documentLength);
            if (length < 0 || start + length > documentLength)
                throw new ArgumentOutOfRangeException("length", length, "Value must be between 0 and " + (documentLength - start));
            textArea.Selection = Selection.Create(textArea, start, start + length);
            textArea.Caret.Offset = start + length;
        }

        public void SelectAll()
        {
            Select(0, Document != null ? Document.TextLength : 0);
        }
        #endregion

        #region Commands
        public bool CanUndo { get { return Document != null && Document.UndoStack.CanUndo; } }
        public bool CanRedo { get { return Document != null && Document.UndoStack.CanRedo; } }

        public bool Undo()
        {
            return Execute(ApplicationCommands.Undo);
        }

        public bool Redo()
        {
            return Execute(ApplicationCommands.Redo);
        }

        public void Copy()
        {
            Execute(ApplicationCommands.Copy);
        }

        public void Cut()
        {
            Execute(ApplicationCommands.Cut);
        }

        public void Paste()
        {
            Execute(ApplicationCommands.Paste);
        }

        bool Execute(RoutedUICommand command)
        {
            if (!command.CanExecute(null, textArea))
                return false;
            command.Execute(null, textArea);
            return true;
        }
        #endregion

        #region Scrolling (the position is kept; nothing is drawn)
        public double VerticalOffset { get { return textArea.TextView.VerticalOffset; } }

        public void ScrollToLine(int line)
        {
            ScrollTo(line, -1);
        }

        public void ScrollTo(int line, int column)
        {
            double y = Math.Max(0, line - 1) * textArea.TextView.DefaultLineHeight;
            double x = column > 0 ? (column - 1) * textArea.TextView.WideSpaceWidth : textArea.TextView.HorizontalOffset;
            textArea.TextView.SetScrollOffset(new Vector(x, y));
        }

        public TextViewPosition? GetPositionFromPoint(Point point)
        {
            return textArea.TextView.GetPosition(new Point(point.X + textArea.TextView.HorizontalOffset, point.Y + VerticalOffset));
        }
        #endregion

        #region Mouse hover (raised by the text view when the mouse rests; never here)
        static readonly RoutedEvent MouseHoverEvent =
            EventManager.RegisterRoutedEvent("MouseHover", RoutingStrategy.Bubble, typeof(MouseEventHandler), typeof(TextEditor));

        static readonly RoutedEvent MouseHoverStoppedEvent =
            EventManager.RegisterRoutedEvent("MouseHoverStopped", RoutingStrategy.Bubble, typeof(MouseEventHandler), typeof(TextEditor));

        public event MouseEventHandler MouseHover
        {
            add { AddHandler(MouseHoverEvent, value); }
            remove { RemoveHandler(MouseHoverEvent, value); }
        }

        public event MouseEventHandler MouseHoverStopped
        {
            add { AddHandler(MouseHoverStoppedEvent, value); }
            remove { RemoveHandler(MouseHoverStoppedEvent, value); }
        }
        #endregion
    }
}
