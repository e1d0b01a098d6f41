// Stands in for AvalonEdit (ICSharpCode.AvalonEdit.Editing): the editing surface of a TextEditor. It keeps the
// document, caret, selection, margins, options and input handlers; it draws nothing.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Indentation;
using ICSharpCode.AvalonEdit.Rendering;

namespace ICSharpCode.AvalonEdit.Editing
{
    public class TextArea : Control, IServiceProvider
    {
        readonly TextView textView;
        readonly Caret caret;
        readonly ObservableCollection<UIElement> leftMargins = new ObservableCollection<UIElement>();
        readonly List<TextAreaStackedInputHandler> stackedInputHandlers = new List<TextAreaStackedInputHandler>();
        readonly TextAreaDefaultInputHandler defaultInputHandler;
        ITextAreaInputHandler activeInputHandler;
        TextDocument document;
        TextEditorOptions options;
        Selection selection;
        internal readonly Selection EmptySelection;

        public TextArea()
        {
            textView = new TextView();
            caret = new Caret(this);
            EmptySelection = new EmptySelection(this);
            selection = EmptySelection;
            options = new TextEditorOptions();
            IndentationStrategy = new DefaultIndentationStrategy();
            defaultInputHandler = new TextAreaDefaultInputHandler(this);
            ActiveInputHandler = defaultInputHandler;
            leftMargins.CollectionChanged += OnLeftMarginsChanged;
        }

        // a margin added to the text area gets its text view, and loses it when removed
        void OnLeftMarginsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (object m in e.OldItems)
                    if (m is AbstractMargin && !leftMargins.Contains((UIElement)m))
                        ((AbstractMargin)m).TextView = null;
            foreach (UIElement m in leftMargins)
                if (m is AbstractMargin)
                    ((AbstractMargin)m).TextView = textView;
        }

        public event EventHandler SelectionChanged;

        /// <summary>Raised with the text after it was typed into the document.</summary>
        public event EventHandler<string> TextEntered;

        public TextView TextView { get { return textView; } }
        public Caret Caret { get { return caret; } }
        public ObservableCollection<UIElement> LeftMargins { get { return leftMargins; } }
        public IIndentationStrategy IndentationStrategy { get; set; }
        public TextAreaDefaultInputHandler DefaultInputHandler { get { return defaultInputHandler; } }

        /// <summary>Set by the editor: typing and the editing commands change nothing.</summary>
        internal bool IsReadOnly { get; set; }

        public TextDocument Document
        {
            get { return document; }
            set
            {
                if (document == value)
                    return;
                if (document != null)
                    document.Changed -= OnDocumentChanged;
                document = value;
                if (document != null)
                    document.Changed += OnDocumentChanged;
                textView.Document = value;
                selection = EmptySelection;
                caret.OnDocumentReplaced();
            }
        }

        public TextEditorOptions Options
        {
            get { return options; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                options = value;
            }
        }

        public Selection Selection
        {
            get { return selection; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                if (value.TextArea != this)
                    throw new ArgumentException("The selection belongs to another text area.");
                if (selection != value)
                {
                    selection = value;
                    Raise(SelectionChanged);
                }
            }
        }

        public void ClearSelection()
        {
            Selection = EmptySelection;
        }

        public ITextAreaInputHandler ActiveInputHandler
        {
            get { return activeInputHandler; }
            set
            {
                if (value != null && value.TextArea != this)
                    throw new ArgumentException("The input handler belongs to another text area.");
                if (activeInputHandler == value)
                    return;
                if (activeInputHandler != null)
                    activeInputHandler.Detach();
                activeInputHandler = value;
                if (value != null)
                    value.Attach();
            }
        }

        public void PushStackedInputHandler(TextAreaStackedInputHandler inputHandler)
        {
            if (inputHandler == null)
                throw new ArgumentNullException("inputHandler");
            stackedInputHandlers.Add(inputHandler);
            inputHandler.Attach();
        }

        /// <summary>Typed text goes into the document at the caret (replacing the selection); then TextEntered.</summary>
        protected override void OnTextInput(System.Windows.Input.TextCompositionEventArgs e)
        {
            base.OnTextInput(e);
            if (e.Handled || IsReadOnly || IsControlText(e.Text))
                return;
            e.Handled = true;
            PerformTextInput(e.Text);
        }

        static bool IsControlText(string text)
        {
            return string.IsNullOrEmpty(text) || text == "\x1b" || text == "\b";
        }

        void PerformTextInput(string text)
        {
            if (document == null || string.IsNullOrEmpty(text))
                return;
            selection.ReplaceSelectionWithText(text);
            var handler = TextEntered;
            if (handler != null)
                handler(this, text);
        }

        public virtual object GetService(Type serviceType)
        {
            if (serviceType == null)
                throw new ArgumentNullException("serviceType");
            if (serviceType.IsInstanceOfType(this))
                return this;
            if (serviceType.IsInstanceOfType(textView))
                return textView;
            if (document != null && serviceType.IsInstanceOfType(document))
                return document;
            return textView.Services.GetService(serviceType);
        }

        void OnDocumentChanged(object sender, DocumentChangeEventArgs e)
        {
            caret.OnDocumentChanged(e);
            if (!selection.IsEmpty)
            {
                ISegment s = selection.SurroundingSegment;
                int start = e.GetNewOffset(s.Offset, AnchorMovementType.AfterInsertion);
                int end = Math.Max(start, e.GetNewOffset(s.EndOffset, AnchorMovementType.BeforeInsertion));
                Selection = Selection.Create(this, start, end);
            }
        }

        void Raise(EventHandler handler)
        {
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
