/*
 * Implements a cell that shows its Text read-only and swaps in an editing TextBox on demand. A
 * click, double-click or typed character calls BeginEdit, which sets IsEditing, and the IsEditing
 * callback builds or tears down the TextBox inside a Border, so the TextBox exists only while
 * editing. While the user types, each change runs Validate in warning mode: it raises the
 * Validating routed event and shows a tooltip when a handler sets a message. Enter or losing focus
 * commits through Validate, and Escape restores the old text. Either way IsEditing goes back to
 * false, which releases the TextBox.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary.Properties;
using Jalvador.SharedLibrary.Themes;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Interaction logic for EditableCell.xaml
    /// </summary>
    public partial class EditableCell
    {
        #region Data Members

        /// <summary>
        /// Owner type shared by every dependency property and routed event registration in this
        /// class.
        /// </summary>
        private static readonly Type _myType = typeof(EditableCell);

        /// <summary>
        /// Bound two-way by default, so a committed edit flows back to the bound source; its change
        /// callback raises TextChanged with the old and new values.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), _myType,
                // Indicate a two-way binding so the cell can update the underlying property.
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, TextPropertyChangedCallback));

        /// <summary>
        /// Any change, in either direction, cancels an edit in progress through the change
        /// callback, which calls EndEdit(false).
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(bool), _myType,
                new FrameworkPropertyMetadata(false, IsReadOnlyPropertyChangedCallback));

        /// <summary>
        /// Chooses which mouse gesture starts editing; __contentControl_MouseDown reads it.
        /// </summary>
        public static readonly DependencyProperty EditModeProperty =
            DependencyProperty.Register("EditMode", typeof(EditableCellEditMode), _myType,
                new FrameworkPropertyMetadata(EditableCellEditMode.DoubleClick));

        /// <summary>
        /// Its change callback creates or releases the editing TextBox, so setting IsEditing always
        /// has that side effect.
        /// </summary>
        private static readonly DependencyProperty IsEditingProperty =
            DependencyProperty.Register("IsEditing", typeof(bool), _myType,
                new FrameworkPropertyMetadata(BoxedBool._false, OnIsEditingPropertyChanged));

        public static readonly DependencyProperty TextAlignmentProperty =
            DependencyProperty.Register("TextAlignment", typeof(TextAlignment), _myType, new PropertyMetadata(TextAlignment.Left));

        #endregion

        #region Properties

        public TextAlignment TextAlignment
        {
            get { return (TextAlignment) GetValue(TextAlignmentProperty); }
            set { SetValue(TextAlignmentProperty, value); }
        }

        /// <summary>
        /// One tooltip instance is reused for every validation message; only its content changes
        /// from one message to the next.
        /// </summary>
        private ToolTip _tooltipWrongName = new ToolTip();
        /// <summary>
        /// Shows the prohibited icon next to the message; the message starts null and
        /// ShowNameProblemTooltip fills it in.
        /// </summary>
        private IconAndMessage _tooltipContent = new IconAndMessage(IconSet.ProhibitedIcon24, null);

        #endregion

        #region ctor & dtor

        public EditableCell()
        {
            InitializeComponent();
            DataContextChanged += EditableCell_DataContextChanged;
            //because tooltip not commited when lost focus, have to manually close it
            Unloaded += (o, e) => _tooltipWrongName.IsOpen = false;
            _tooltipWrongName.Content = _tooltipContent;
        }

        private void EditableCell_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            //force the text to update when data context change, this will fix a problem
            //when recently editted cell do not update its value when context changed
            InvalidateProperty(TextProperty);
        }

        #endregion

        #region Public Events

        // This event lets users of the control know that content for the textblock changed.
        public event EditableCell.TextChangedEventHandler TextChanged
        {
            add { AddHandler(EditableCell.TextChangedEvent, value); }
            remove { RemoveHandler(EditableCell.TextChangedEvent, value); }
        }

        /// <summary>
        /// Raised by Validate on every text change and on commit; a handler rejects the text by
        /// setting a non-empty Message.
        /// </summary>
        public event EditableCell.ValidatingEventHandler Validating
        {
            add { AddHandler(EditableCell.ValidatingEvent, value); }
            remove { RemoveHandler(EditableCell.ValidatingEvent, value); }
        }

        #endregion

        #region Public Properties

        public string Text
        {
            get { return (string) GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public bool IsReadOnly
        {
            get { return (bool) GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, BoxedBool.Box (value)); }
        }

        /// <summary>
        /// Raised only after the TextBox has already been created or removed.
        /// </summary>
        public event RoutedEventHandler IsEditingChanged
        {
            add { AddHandler(EditableCell.IsEditingChangedEvent, value); }
            remove { RemoveHandler(EditableCell.IsEditingChangedEvent, value); }
        }


        public bool IsEditing
        {
            get { return (bool) GetValue(IsEditingProperty); }
            set
            {
                SetValue(IsEditingProperty, BoxedBool.Box(value));
            }
        }


        public EditableCellEditMode EditMode
        {
            get { return (EditableCellEditMode) GetValue(EditModeProperty); }
            set { SetValue(EditModeProperty, value); }
        }

        #endregion

        #region Dependency Property Callbacks

        /// <summary>
        /// Skips the event when d is not an EditableCell.
        /// </summary>
        private static void TextPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            EditableCell textControl = d as EditableCell;
            // Raise the TextChanged event.
            if (textControl != null)
                textControl.RaiseEvent(new TextChangedEventArgs(e.OldValue, e.NewValue, textControl));
        }

        private static void IsReadOnlyPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            EditableCell cell = d as EditableCell;
            if (cell != null)
                cell.EndEdit(false);
        }

        /// <summary>
        /// Order matters here: the TextBox is created or released before IsEditingChanged is
        /// raised, so handlers already see the new edit state with the TextBox in place.
        /// </summary>
        private static void OnIsEditingPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            EditableCell cell = sender as EditableCell;

            if (cell.IsEditing)
                cell.CreateTextBox();
            else
                cell.ReleaseTextBox();

            cell.RaiseEvent(new RoutedEventArgs(EditableCell.IsEditingChangedEvent, cell));
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// The message is always replaced, but placement is set and the tooltip opened only when it
        /// is closed, so a tooltip that is already open keeps its position and just shows the new
        /// text.
        /// </summary>
        private void ShowNameProblemTooltip(object message, UIElement element)
        {
            _tooltipContent.Content = message;
            if (!_tooltipWrongName.IsOpen)
            {
                _tooltipWrongName.Placement = PlacementMode.Bottom;
                _tooltipWrongName.PlacementTarget = element;
                _tooltipWrongName.IsOpen = true;
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Does nothing when read-only or already editing. forceText seeds the TextBox with typed
        /// input, and null or empty means edit the current Text instead. Example: forceText "a"
        /// gives text "a", no selection and the caret at 1; an empty forceText with Text "abc"
        /// selects all three characters.
        /// </summary>
        public void BeginEdit(string forceText)
        {
            if (IsReadOnly)
                return;

            if (IsEditing)
                return;
            // Must come before any use of __textBox, because this assignment runs the IsEditing
            // callback that creates the TextBox.
            IsEditing = true;

            if (string.IsNullOrEmpty(forceText))
            {
                __textBox.Text = Text;
            }
            else
            {
                __textBox.Text = forceText;
            }

            // set caret and focus
            if (string.IsNullOrEmpty(forceText))
            {
                if (string.IsNullOrEmpty(Text))
                {
                    __textBox.Select(0, 0);
                    __textBox.CaretIndex = 0; //put caret in front, makes no difference
                }
                else
                {
                    // Put caret at last character position.
                    __textBox.CaretIndex = Text.Length;
                    // Select the whole text.
                    __textBox.Select(0, Text.Length);
                }
            }
            else
            {
                __textBox.Select(0, 0);
                __textBox.CaretIndex = forceText.Length;
            }

            // Focus is what later allows LostFocus to commit the edit.
            __textBox.Focus();

        }

        /// <summary>
        /// With commit true, the text is validated and stored only if no handler reported a
        /// message; with commit false, the tooltip is closed and typed text is discarded. Editing
        /// ends in both cases, so a rejected commit still leaves edit mode with Text unchanged.
        /// </summary>
        public void EndEdit(bool commit)
        {
            if (commit)
            {
                Validate(false);
            }
            else
            {
                _tooltipWrongName.IsOpen = false;
                // Abort. Text goes back to what it was before editing started.
                if (__textBox != null) //not initialized yet
                    __textBox.Text = Text;
            }

            // If IsEditing is already false, the callback does not run, so no TextBox release and
            // no IsEditingChanged event happen.
            IsEditing = false; //updating this so Textblock will be visiable
        }

        private void __textBox_LostFocus(object sender, RoutedEventArgs e)
        {
            EndEdit(true);
        }

        /// <summary>
        /// Wired to both KeyDown and PreviewKeyDown. Enter commits and Escape or Cancel abort;
        /// marking the key handled keeps it from reaching later handlers. Every other key passes
        /// through.
        /// </summary>
        private void __textBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Accept changes.
            if (e.Key == Key.Enter || e.Key == Key.Cancel || e.Key == Key.Escape)
            {
                EndEdit(e.Key == Key.Enter);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Every keystroke or paste validates in warning mode: the tooltip updates, but Text is
        /// left untouched until commit.
        /// </summary>
        private void __textBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            Validate(true);
        }

        public class TextChangedEventArgs : RoutedEventArgs
        {
            public TextChangedEventArgs(object oldValue, object newValue, EditableCell source)
                : base(EditableCell.TextChangedEvent, source)
            {
                OldValue = oldValue;
                NewValue = newValue;
            }

            public object OldValue { get; private set; }

            public object NewValue { get; private set; }
        }

        /// <summary>
        /// Message starts empty, which means accepted. Validate stores its own copy of the text, so
        /// changing Content in a handler does not change what gets committed.
        /// </summary>
        public class CellValidateArgs : RoutedEventArgs
        {
            public CellValidateArgs(string content, EditableCell source)
                : base(EditableCell.ValidatingEvent, source)
            {
                Content = content;
                Message = string.Empty;
            }

            public string Content { get; set; }

            public string Message { get; set; }
        }

        public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs args);
        public delegate void ValidatingEventHandler(object sender, CellValidateArgs args);

        /// <summary>
        /// Direct routing: only handlers attached to this cell receive these events, and they do
        /// not bubble to parents.
        /// </summary>
        public static readonly RoutedEvent TextChangedEvent =
    EventManager.RegisterRoutedEvent("TextChanged",
                                     RoutingStrategy.Direct,
                                     typeof(TextChangedEventHandler),
                                     _myType);

        public static readonly RoutedEvent IsEditingChangedEvent =
            EventManager.RegisterRoutedEvent("IsEditingChanged",
                                             RoutingStrategy.Direct,
                                             typeof(RoutedEventHandler),
                                             _myType);

        public static readonly RoutedEvent ValidatingEvent =
            EventManager.RegisterRoutedEvent("Validating",
                                             RoutingStrategy.Direct,
                                             typeof(ValidatingEventHandler),
                                             _myType);

        #region Visual Tree Creation

        /// <summary>
        /// Detaches all four handlers before dropping the reference, so a later CreateTextBox that
        /// gets the same resource instance does not attach each handler twice. It then removes the
        /// border from __container.
        /// </summary>
        private void ReleaseTextBox()
        {
            if (__textBox != null)
            {
                __textBox.LostFocus -= __textBox_LostFocus;
                __textBox.KeyDown -= __textBox_KeyDown;
                __textBox.PreviewKeyDown -= __textBox_KeyDown;
                __textBox.TextChanged -= __textBox_TextChanged;
                __textBox = null;
            }

            if (__border != null)
            {
                __container.Children.Remove(__border);
                __border = null;
            }
        }

        /// <summary>
        /// Wraps the TextBox taken from the resources in a new Border styled by EditBorderStyle and
        /// adds it to __container. The fields are assigned only after the handlers are attached.
        /// </summary>
        private void CreateTextBox()
        {
            // Create the border that surrounds the TextBox maintaining the size of the cell.
            var border = new Border
            {
                Style = Resources["EditBorderStyle"] as Style
            };

            // Create the TextBox to edit the data in the cell.
            // 
            // NOTE: Don't set the DataContext of the TextBox (such as
            //       textBox.DataContext = this;) because the parent control's
            //       data context will be inherited automatically and this
            //       control doesn't need a separate data context.
            var textBox = Resources["EditTextBox"] as TextBox;

            textBox.LostFocus += __textBox_LostFocus;
            textBox.KeyDown += __textBox_KeyDown;
            textBox.PreviewKeyDown += __textBox_KeyDown; //for Tab key, otherwise not triggered
            textBox.TextChanged += __textBox_TextChanged;
            border.Child = textBox;

            __border = border;
            __container.Children.Add(__border);
            __textBox = textBox;
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so Click mode needs a single left-button click, while
        /// DoubleClick mode accepts a double-click of any button. Handling the event stops it from
        /// going further.
        /// </summary>
        private void __contentControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 1 && EditMode == EditableCellEditMode.Click && e.ChangedButton == MouseButton.Left ||
                (e.ClickCount == 2 && EditMode == EditableCellEditMode.DoubleClick))
            {
                BeginEdit(string.Empty);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Typing into the idle cell starts an edit seeded with the typed characters, so the first
        /// key is not lost. BeginEdit ignores the call when the cell is read-only or already
        /// editing.
        /// </summary>
        private void __contentControl_TextInput(object sender, TextCompositionEventArgs e)
        {
            BeginEdit(e.Text);
        }
        #endregion

        #region Validation Methods

        /// <summary>
        /// onlyDisplayWarning true is the live-typing mode: it shows or closes the tooltip and
        /// never writes Text. false is commit mode: it always closes the tooltip and writes Text
        /// only when the message is empty.
        /// </summary>
        private void Validate(bool onlyDisplayWarning)
        {
            // Only the CR LF pair is stripped; for example "ab\r\ncd" becomes "abcd".
            __textBox.Text = __textBox.Text.Replace("\r\n", ""); //textbox might have line breaker if user paste them

            var content = __textBox.Text;
            bool ok = true;
            CellValidateArgs e = new CellValidateArgs(content, this); //just to init the arguement
            this.RaiseEvent(e); //because the default behavior is doing validation with invalid char in keypress handler, this validation maybe surperfluous

            // Any non-empty Message from a Validating handler means the text is rejected.
            if (!string.IsNullOrEmpty(e.Message))
            {
                ok = false;
                if (onlyDisplayWarning)
                {
                    ShowNameProblemTooltip(e.Message, __textBox);
                }
            }

            if (!onlyDisplayWarning)
            {
                _tooltipWrongName.IsOpen = false;
                if (ok)
                    Text = content;
            }
            else
            {
                if (ok) //only close, not undo the wrong name
                    _tooltipWrongName.IsOpen = false;
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// Both are non-null only while IsEditing is true; CreateTextBox sets them and
        /// ReleaseTextBox clears them.
        /// </summary>
        private Border __border;
        private TextBox __textBox;
    }
}
