/*
 * Completion popup for command templates in an AvalonEdit text area. It hosts a
 * CommandTemplateList as its content and re-raises the editor's text input on itself. It watches
 * caret moves to decide whether to close, fall back to a saved state, or let a subclass react
 * through OnCaretPositionChanged. A stack of State snapshots lets a caller PushState before
 * switching the list to another command. PopState later restores the previous command, selected
 * parameter, start position and bracket symbols when the caret leaves the current range.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Editing;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary
{
    /// <summary> Класс окна дополнения шаблонов команд </summary>
    public abstract class CommandTemplateWindow : CompletionWindowBase
    {
        protected CommandTemplateList _commandList;
        /// <summary>
        /// Created lazily by the first PushState and null until then, which is why PopState and
        /// OnClosed test it for null.
        /// </summary>
        private Stack<State> _pushedStates;
        protected List<Span> _parameters = new List<Span>();

        protected CommandTemplateWindow(TextArea textArea)
            : base(textArea, true)
        {
            // The list shows this text when no template variant is left after filtering.
            _commandList = new CommandTemplateList() { EmptyContent = Localizable.StrNoSuitableTemplateMatch };
            _commandList.Margin = new Thickness(2, 2, 2, 2);
            Content = _commandList;
            // With -1 the line check in CaretPositionChanged is off, because it only closes on a
            // line change while StartLine is above zero.
            StartLine = -1;
            CloseAutomatically = true;

            AttachEvents();
            OpenBracketSymbol = '(';
            CloseBracketSymbol = ')';
        }

        /// <summary> Набор задаваемых свойств </summary>
        public CommandTemplateList CommandList
        {
            get { return _commandList; }
        }

        /// <summary> Номер строки начала работы </summary>
        public int StartLine { get; set; }
        /// <summary> Символ открывающей скобки в тексте </summary>
        public char OpenBracketSymbol { get; set; }
        /// <summary> Символ закрывающей скобки в тексте</summary>
        public char CloseBracketSymbol { get; set; }

        #region Attach/detach events

        /// <summary> Присоединение обработчиков события </summary>
        private void AttachEvents()
        {
            // Removing before adding keeps each handler attached once, even if AttachEvents runs
            // more than once.
            TextArea.Caret.PositionChanged -= CaretPositionChanged;
            TextArea.Caret.PositionChanged += CaretPositionChanged;

            TextArea.PreviewTextInput -= textArea_PreviewTextInput;
            TextArea.PreviewTextInput += textArea_PreviewTextInput;
        }

        /// <summary> Открепление обработчиков события </summary>
        protected override void DetachEvents()
        {
            TextArea.Caret.PositionChanged -= CaretPositionChanged;

            TextArea.PreviewTextInput -= textArea_PreviewTextInput;

            base.DetachEvents();
        }

        protected override void OnClosed(System.EventArgs e)
        {
            // Saved states are dropped when the window closes.
            if (_pushedStates != null) _pushedStates.Clear();
            base.OnClosed(e);
        }

        #endregion

        /// <summary> Обработка получения текста из редактора </summary>
        private void textArea_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Raises the input on the window as a preview and bubbling pair with a fresh args
            // object. The editor's event gets the returned handled flag, so input the window
            // consumes is stopped there too.
            e.Handled = RaiseEventPair(this,
                                       PreviewTextInputEvent, TextInputEvent,
                                       new TextCompositionEventArgs(e.Device, e.TextComposition));
        }

        /// <summary> Флаг закрытия окна дополнения 
        /// при удалении всего набранного текста или переходе курсора в другое место </summary>
        public bool CloseAutomatically { get; set; }
        protected override bool CloseOnFocusLost
        {
            // Losing focus closes the window only while automatic closing is on.
            get { return CloseAutomatically; }
        }

        /// <summary> Флаг закрытия окна дополнения 
        /// при перемещении курсора в начало </summary>
        public bool CloseWhenCaretAtBeginning { get; set; }

        /// <summary> Обработка смещения курсора в редакторе </summary>
        protected abstract void OnCaretPositionChanged();

        /// <summary> Изменение позиции курсора в редакторе </summary>
        private void CaretPositionChanged(object sender, System.EventArgs e)
        {
            // A caret on another line closes the window outright, skipping any saved states; this
            // applies only once StartLine is positive.
            if (StartLine > 0 && TextArea.Caret.Line != StartLine)
            {
                Close();
            }
            else
            {

                int offset = TextArea.Caret.Offset;
                if (offset == StartOffset)
                {
                    // Returning to the start offset closes only when both flags are set; otherwise
                    // the window stays open and the subclass is not notified.
                    if (CloseAutomatically && CloseWhenCaretAtBeginning)
                        Close();
                }
                else if (offset < StartOffset || offset > EndOffset)
                {
                    // Outside the range the window falls back to the last pushed state, or closes
                    // if none is left. With StartOffset 10 and EndOffset 15, a caret at 16 lands
                    // here; with CloseAutomatically off, nothing happens.
                    if (CloseAutomatically)
                    {
                        PopStateOrClose();
                    }
                }
                else
                {
                    // The caret is strictly inside the range, so the subclass updates the list,
                    // for example the selected parameter.
                    OnCaretPositionChanged();
                }
            }
        }

        /// <summary> Пересчет выделяемой строки </summary>
        public virtual void RecalculateSelectedParameterIndex()
        {
        }

        #region State handling

        /// <summary> Структура данных состояний </summary>
        protected class State
        {
            public readonly IntellisenseItem Item;
            public readonly int SelectedParameterIndex;
            public readonly bool CloseWhenCaretAtBeginning;
            public readonly int StartOffset;
            public readonly int StartLine;
            public readonly char OpenBracketSymbol;
            public readonly char CloseBracketSymbol;

            /// <summary>
            /// The bracket defaults match the parentheses the window constructor sets.
            /// </summary>
            public State(IntellisenseItem item, int selectedParameterIndex, int startLine, int startOffset,
                         bool closeWhenCaretAtBeginning, char openBracketSymbol = '(', char closeBracketSymbol = ')')
            {
                this.Item = item;
                this.SelectedParameterIndex = selectedParameterIndex;
                this.CloseWhenCaretAtBeginning = closeWhenCaretAtBeginning;
                this.StartOffset = startOffset;
                this.StartLine = startLine;
                this.OpenBracketSymbol = openBracketSymbol;
                this.CloseBracketSymbol = closeBracketSymbol;
            }
        }

        /// <summary> Выполнить запись состояния </summary>
        public void PushState()
        {
            if (_pushedStates == null)
                _pushedStates = new Stack<State>();
            // The snapshot pairs the list's current command and highlighted parameter with the
            // window's start position, closing flag and brackets.
            _pushedStates.Push(new State(CommandList.CommandData, CommandList.SelectedParameterIndex, StartLine,
                                         StartOffset, CloseWhenCaretAtBeginning, OpenBracketSymbol, CloseBracketSymbol));
        }

        /// <summary> Выполнить чтение состояния с удалением </summary>
        protected bool PopState()
        {
            if (_pushedStates != null && _pushedStates.Count > 0)
            {
                State s = _pushedStates.Pop();
                // The CommandData setter also rebinds the list's ItemsSource to the restored
                // command's variants when they differ.
                CommandList.CommandData = s.Item;
                CommandList.SelectedParameterIndex = s.SelectedParameterIndex;
                CloseWhenCaretAtBeginning = s.CloseWhenCaretAtBeginning;
                StartOffset = s.StartOffset;
                StartLine = s.StartLine;
                OpenBracketSymbol = s.OpenBracketSymbol;
                CloseBracketSymbol = s.CloseBracketSymbol;
                // True tells PopStateOrClose that a state was restored, so the window stays open.
                return true;
            }
            return false;
        }

        /// <summary> Закрыть окно дополнения </summary>
        protected void PopStateOrClose()
        {
            if (!PopState())
                Close();
        }
        #endregion
    }
}
