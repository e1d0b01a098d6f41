// Stands in for AvalonEdit (ICSharpCode.AvalonEdit.Editing): the input handlers of a TextArea: the command and
// key bindings that edit the document (undo/redo, cut/copy/paste, Enter).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;

using ICSharpCode.AvalonEdit.Document;

namespace ICSharpCode.AvalonEdit.Editing
{
    public interface ITextAreaInputHandler
    {
        TextArea TextArea { get; }
        void Attach();
        void Detach();
    }

    /// <summary>A set of command and input bindings that is added to the text area while attached.</summary>
    public class TextAreaInputHandler : ITextAreaInputHandler
    {
        readonly TextArea textArea;
        readonly List<CommandBinding> commandBindings = new List<CommandBinding>();
        readonly ObservableCollection<InputBinding> inputBindings = new ObservableCollection<InputBinding>();
        readonly List<ITextAreaInputHandler> nestedInputHandlers = new List<ITextAreaInputHandler>();
        bool attached;

        internal TextAreaInputHandler(TextArea textArea)
        {
            if (textArea == null)
                throw new ArgumentNullException("textArea");
            this.textArea = textArea;
            // bindings added or removed while attached are added to/removed from the text area too
            inputBindings.CollectionChanged += (s, e) =>
            {
                if (!attached)
                    return;
                if (e.OldItems != null)
                    foreach (InputBinding b in e.OldItems)
                        textArea.InputBindings.Remove(b);
                if (e.NewItems != null)
                    foreach (InputBinding b in e.NewItems)
                        textArea.InputBindings.Add(b);
            };
        }

        public TextArea TextArea { get { return textArea; } }
        internal ICollection<CommandBinding> CommandBindings { get { return commandBindings; } }
        public ICollection<InputBinding> InputBindings { get { return inputBindings; } }
        internal ICollection<ITextAreaInputHandler> NestedInputHandlers { get { return nestedInputHandlers; } }

        public virtual void Attach()
        {
            if (attached)
                return;
            attached = true;
            textArea.CommandBindings.AddRange(commandBindings);
            textArea.InputBindings.AddRange(inputBindings);
            foreach (ITextAreaInputHandler handler in nestedInputHandlers)
                handler.Attach();
        }

        public virtual void Detach()
        {
            if (!attached)
                return;
            attached = false;
            foreach (CommandBinding b in commandBindings)
                textArea.CommandBindings.Remove(b);
            foreach (InputBinding b in inputBindings)
                textArea.InputBindings.Remove(b);
            foreach (ITextAreaInputHandler handler in nestedInputHandlers)
                handler.Detach();
        }
    }

    /// <summary>The handler a TextArea starts with: undo/redo here, editing commands in <see cref="Editing"/>.</summary>
    public class TextAreaDefaultInputHandler : TextAreaInputHandler
    {
        readonly TextAreaInputHandler editing;

        internal TextAreaDefaultInputHandler(TextArea textArea)
            : base(textArea)
        {
            editing = CreateEditingHandler(textArea);
            NestedInputHandlers.Add(editing);
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Undo, ExecuteUndo, CanExecuteUndo));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Redo, ExecuteRedo, CanExecuteRedo));
        }

        public TextAreaInputHandler Editing { get { return editing; } }

        UndoStack GetUndoStack()
        {
            TextDocument doc = TextArea.Document;
            return doc == null ? null : doc.UndoStack;
        }

        void ExecuteUndo(object sender, ExecutedRoutedEventArgs e)
        {
            UndoStack undoStack = GetUndoStack();
            if (undoStack != null && undoStack.CanUndo)
                undoStack.Undo();
            e.Handled = true;
        }

        void CanExecuteUndo(object sender, CanExecuteRoutedEventArgs e)
        {
            UndoStack undoStack = GetUndoStack();
            e.Handled = true;
            e.CanExecute = undoStack != null && undoStack.CanUndo;
        }

        void ExecuteRedo(object sender, ExecutedRoutedEventArgs e)
        {
            UndoStack undoStack = GetUndoStack();
            if (undoStack != null && undoStack.CanRedo)
                undoStack.Redo();
            e.Handled = true;
        }

        void CanExecuteRedo(object sender, CanExecuteRoutedEventArgs e)
        {
            UndoStack undoStack = GetUndoStack();
            e.Handled = true;
            e.CanExecute = undoStack != null && undoStack.CanRedo;
        }

        #region editing commands (static handlers: the text area is the sender)
        static TextAreaInputHandler CreateEditingHandler(TextArea textArea)
        {
            var handler = new TextAreaInputHandler(textArea);
            handler.CommandBindings.Add(new CommandBinding(ApplicationCommands.Cut, OnCut, CanCutOrCopy));
            handler.CommandBindings.Add(new CommandBinding(ApplicationCommands.Copy, OnCopy, CanCutOrCopy));
            handler.CommandBindings.Add(new CommandBinding(ApplicationCommands.Paste, OnPaste, CanPaste));
            handler.CommandBindings.Add(new CommandBinding(EditingCommands.EnterParagraphBreak, OnEnter, CanEdit));
            handler.InputBindings.Add(new KeyBinding(EditingCommands.EnterParagraphBreak, Key.Return, ModifierKeys.None));
            return handler;
        }

        static TextArea GetTextArea(object sender)
        {
            return sender as TextArea;
        }

        static void CanEdit(object sender, CanExecuteRoutedEventArgs e)
        {
            TextArea textArea = GetTextArea(sender);
            e.Handled = true;
            e.CanExecute = textArea != null && textArea.Document != null && !textArea.IsReadOnly;
        }

        static void CanCutOrCopy(object sender, CanExecuteRoutedEventArgs e)
        {
            TextArea textArea = GetTextArea(sender);
            e.Handled = true;
            e.CanExecute = textArea != null && textArea.Document != null && !textArea.Selection.IsEmpty
                && (e.Command != ApplicationCommands.Cut || !textArea.IsReadOnly);
        }

        static void CanPaste(object sender, CanExecuteRoutedEventArgs e)
        {
            TextArea textArea = GetTextArea(sender);
            e.Handled = true;
            e.CanExecute = textArea != null && textArea.Document != null && !textArea.IsReadOnly && Clipboard.ContainsText();
        }

        static void OnCopy(object sender, ExecutedRoutedEventArgs e)
        {
            TextArea textArea = GetTextArea(sender);
            if (textArea != null && !textArea.Selection.IsEmpty)
                Clipboard.SetText(textArea.Selection.GetText());
            e.Handled = true;
        }

        static void OnCut(object sender, ExecutedRoutedEventArgs e)
        {
            TextArea textArea = GetTextArea(sender);
            if (textArea != null && textArea.Document != null && !textArea.IsReadOnly && !textArea.Selection.IsEmpty)
            {
                Clipboard.SetText(textArea.Selection.GetText());
                textArea.Selection.ReplaceSelectionWithText(string.Empty);
            }
            e.Handled = true;
        }

        static void OnPaste(object sender, ExecutedRoutedEventArgs e)
        {
            TextArea textArea = GetTextArea(sender);
            if (textArea != null && textArea.Document != null && !textArea.IsReadOnly && Clipboard.ContainsText())
                textArea.Selection.ReplaceSelectionWithText(Clipboard.GetText());
            e.Handled = true;
        }

        static void OnEnter(object sender, ExecutedRoutedEventArgs e)
        {
            TextArea textArea = GetTextArea(sender);
            if (textArea != null && textArea.Document != null && !textArea.IsReadOnly)
            {
                TextDocument doc = textArea.Document;
                DocumentLine line = doc.GetLineByOffset(textArea.Caret.Offset);
                string newLine = line.DelimiterLength > 0 ? doc.GetText(line.EndOffset, line.DelimiterLength) : Environment.NewLine;
                textArea.Selection.ReplaceSelectionWithText(newLine);
                if (textArea.IndentationStrategy != null)
                    textArea.IndentationStrategy.IndentLine(doc, doc.GetLineByOffset(textArea.Caret.Offset));
            }
            e.Handled = true;
        }
        #endregion
    }

    /// <summary>An input handler laid over the active one; it sees keys first.</summary>
    public abstract class TextAreaStackedInputHandler : ITextAreaInputHandler
    {
        readonly TextArea textArea;

        protected TextAreaStackedInputHandler(TextArea textArea)
        {
            if (textArea == null)
                throw new ArgumentNullException("textArea");
            this.textArea = textArea;
        }

        public TextArea TextArea { get { return textArea; } }

        public virtual void Attach()
        {
        }

        public virtual void Detach()
        {
        }
    }
}
