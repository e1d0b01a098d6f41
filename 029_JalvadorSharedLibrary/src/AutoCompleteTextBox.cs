using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Jalvador.BaseLib;
using Jalvador.Themes;

namespace Jalvador.SharedLibrary
{
    public class AutoCompleteTextBox : ComboBox
    {
        public AutoCompleteTextBox()
        {
            // Built-in text search would complete the typed text with the first prefix match and
            // work against the filter.
            IsTextSearchEnabled = false;

            // Recycling reuses containers for other items. That is why the item container rebuilds
            // itself on DataContext changes and is cleared in ClearContainerForItemOverride.
            SetValue(VirtualizingStackPanel.IsVirtualizingProperty, true);
            SetValue(VirtualizingStackPanel.VirtualizationModeProperty, VirtualizationMode.Recycling);

            FrameworkElementFactory itemsPanelFactory = new FrameworkElementFactory(typeof(VirtualizingStackPanel));
            ItemsPanelTemplate template = new ItemsPanelTemplate { VisualTree = itemsPanelFactory };
            this.ItemsPanel = template;

            // The drop-down shows a filtered view over AutoSuggestionList. The filter is
            // re-evaluated only on View.Refresh.
            _itemsSource = new CollectionViewSource { Source = AutoSuggestionList };
            _itemsSource.Filter += ItemsSourceFilter;
            ItemsSource = _itemsSource.View;
        }

        private void ItemsSourceFilter(object sender, FilterEventArgs e)
        {
            string inputString = InputText;

            // InputText is already upper case, so items are compared by their upper-cased
            // ToString(). Example: typing "ab cd" with MatchFirstWordOnly filters on "AB" and
            // keeps "Table". AlwaysVisible entries pass regardless of the text.
            e.Accepted = !EnableFiltering
                ||
                _showAllSuggestions ||
                string.IsNullOrEmpty(inputString) ||
                e.Item.ToString().ToUpper().Contains(inputString) ||
                (e.Item is AutoCompleteDataItem dataItem && dataItem.AlwaysVisible);
        }

        #region REGION Filtering Support

        /// <summary>
        /// This is a plain property, so changing it does not refresh the view. It takes effect on
        /// the next Refresh or container update.
        /// </summary>
        public bool EnableFiltering
        {
            get => _enableFiltering;
            set
            {
                if (_enableFiltering != value)
                {
                    _enableFiltering = value;
                }
            }
        }

        public Style ItemsStyle { get; set; }
        #endregion

        #region REGION Virtual Methods

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            TextBox editingTextBox = FindEditingTextBox();

            if (editingTextBox != null)
            {
                editingTextBox.AutoWordSelection = false;
                editingTextBox.TextChanged += OnTextChanged;
                editingTextBox.LostKeyboardFocus += OnTextBoxLostKeyboardFocus;
                editingTextBox.GotKeyboardFocus += OnTextBoxGotKeyboardFocus;
            }
        }

        private void OnTextBoxGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Navigation mode ends when the text box regains focus or when the list closes.
            _userIsNavigatingList = false;
        }

        protected override void OnDropDownClosed(EventArgs e)
        {
            base.OnDropDownClosed(e);
            _userIsNavigatingList = false;
        }

        /// <summary>
        ///     Handles SelectionChanged events to prevent AutoCompleteTextBox
        ///     from firing events while it is updating suggestions list.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            if (!_ignoreSelectionChangeEvents)
            {
                base.OnSelectionChanged(e);
            }
            else
            {
                e.Handled = true;
            }
        }

        /// <summary>
        ///     Creates or identifies the element that is used to display the given item.
        /// </summary>
        /// <returns></returns>
        protected override DependencyObject GetContainerForItemOverride()
        {
            // Each container keeps a reference to this box so it can read InputText and ItemsStyle
            // whenever its item changes.
            return new AutoCompleteComboBoxItem(this);
        }

        /// <summary>
        ///     Determines if the specified item is (or is eligible to be) its own
        ///     container.
        /// </summary>
        /// <param name="item">The item to check.</param>
        /// <returns></returns>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return (item is AutoCompleteComboBoxItem);
        }

        /// <summary>
        ///     Undoes the effects of the PrepareContainerForItemOverride method.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="item"></param>
        protected override void ClearContainerForItemOverride(
            DependencyObject element,
            object item)
        {
            (element as AutoCompleteComboBoxItem).Clear();
        }

        /// <summary>
        ///     Prepares the specified element to display the specified item.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="item"></param>
        protected override void PrepareContainerForItemOverride(
            DependencyObject element,
            object item)
        {
            (element as AutoCompleteComboBoxItem).DataContext = item;
        }
        #endregion

        #region AutoSuggestionSource Property

        /// <summary>
        ///     Identifies the AutoSuggestionSource dependency property.
        /// </summary>
        public static readonly DependencyProperty AutoSuggestionSourceProperty =
            DependencyProperty.Register("AutoSuggestionSource",
                typeof(IEnumerable<object>),
                typeof(AutoCompleteTextBox),
                new FrameworkPropertyMetadata(OnAutoSuggesionSourceChanged));

        /// <summary>
        ///     Gets or sets the source collection for the autosuggestion list.
        /// </summary>
        public IEnumerable<object> AutoSuggestionSource
        {
            get => (IEnumerable<object>)GetValue(AutoSuggestionSourceProperty);
            set => SetValue(AutoSuggestionSourceProperty, value);
        }

        private static void OnAutoSuggesionSourceChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            AutoCompleteTextBox ctrl = sender as AutoCompleteTextBox;
            if (ctrl != null)
            {
                // Assigning a source replaces the whole list. Changes made inside the source
                // collection afterwards are not copied.
                ctrl.AutoSuggestionList.Clear();

                if (ctrl.AutoSuggestionSource != null)
                {
                    foreach (var item in ctrl.AutoSuggestionSource)
                    {
                        ctrl.AutoSuggestionList.Add(item);
                    }
                }
            }
        }

        #endregion

        #region MatchFirstWordOnly Property

        /// <summary>
        ///     Identifies the MatchFirstWordOnly dependency property.
        /// </summary>
        public static readonly DependencyProperty MatchFirstWordOnlyProperty =
            DependencyProperty.Register("MatchFirstWordOnly",
                typeof(bool),
                typeof(AutoCompleteTextBox),
                new FrameworkPropertyMetadata(BoxedBool.True));

        /// <summary>
        ///     Gets or sets whether to match only the input text up until the
        ///     first word break (typically a space) or to include it. You should
        ///     set this property to false if you are planning to support multiple
        ///     autocompletion within the same text box.
        /// </summary>
        /// <remarks>
        ///     This property supports the logic for filtering items in the item
        ///     source collection based on the input text typed by the user.
        /// </remarks>
        public bool MatchFirstWordOnly
        {
            get => (bool)GetValue(MatchFirstWordOnlyProperty);
            set => SetValue(MatchFirstWordOnlyProperty, value ? BoxedBool.True : BoxedBool.False);
        }

        #endregion

        #region Computed Properties

        /// <summary>
        ///     Gets the text that is being used to filter the items in the
        ///     item source collection.
        /// </summary>
        /// <remarks>
        ///     This property relies on the MatchFirstWordOnly property in order
        ///     to calculate its value.
        /// </remarks>
        public string InputText
        {
            get
            {
                TextBox textBox = FindEditingTextBox();
                if (textBox == null) return string.Empty;
                if (string.IsNullOrEmpty(textBox.Text)) return string.Empty;

                string inputString = textBox.Text.ToUpper();

                if (MatchFirstWordOnly)
                {
                    // Find the first word break and remove the remaining
                    // part of the input string from the filtering input.
                    int index = inputString.IndexOfAny(wordBreaks);
                    // A break at position 0 is not cut, so "(ab cd" filters on "(AB CD", while
                    // "foo bar" filters on "FOO".
                    if (index > 0)
                    {
                        inputString = inputString.Substring(0, index);
                    }
                }

                return inputString.Trim();
            }
        }

        #endregion

        #region AutoComboBoxItem Class

        private class AutoCompleteComboBoxItem : ComboBoxItem
        {
            public AutoCompleteComboBoxItem(AutoCompleteTextBox comboBox)
            {
                _comboBox = comboBox;
                BuildContent();
                DataContextChanged += AutoCompleteComboBoxItem_DataContextChanged;
                Style = _comboBox.ItemsStyle;
            }

            private void BuildContent()
            {
                Grid mainGrid = new Grid();
                mainGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
                mainGrid.ColumnDefinitions.Add(new ColumnDefinition());
                mainGrid.Children.Add(_image);
                Grid.SetColumn(_image, 0);
                mainGrid.Children.Add(_textContent);
                Grid.SetColumn(_textContent, 1);

                Content = mainGrid;
                HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
            }

            private void AutoCompleteComboBoxItem_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
            {
                // Recycled containers receive a new DataContext, and this rebuilds the image and
                // the highlighted text for it.
                if (DataContext is AutoCompleteDataItem dataItem)
                {
                    ImageHelper.SetSourceResourceKey(_image, dataItem.Image);

                    #region REGION Image Binding

                    Binding visibilityImageBinding = new Binding("Image") { Source = DataContext};
                    visibilityImageBinding.Converter = NullConverter.NullToCollapsed;
                    BindingOperations.SetBinding(_image, Image.VisibilityProperty, visibilityImageBinding);
                    #endregion

                    /// REMARK: we should not change style bindings from outside
                    if (!BindingOperations.IsDataBound(this, IsEnabledProperty))
                    {
                        #region Enable button Mechanism

                        Binding isEnableButtonMechanism = new Binding("Enable");
                        BindingOperations.SetBinding(this, IsEnabledProperty, isEnableButtonMechanism);

                        Binding isEnableTextBlockMechanism = new Binding("Enable");
                        BindingOperations.SetBinding(_textContent, IsEnabledProperty, isEnableTextBlockMechanism); // REMARK: Trigger results more consistent than DataTrigger and equal amount of code
                        #region  Disable Style
                        Style newStyle = new Style();

                        // The existing style is merged into a new one so its setters survive, and
                        // the new style is sealed before use. The trigger grays and italicizes
                        // disabled entries.
                        if (_textContent.Style != null)
                            MultiStyleMethods.Merge(newStyle, _textContent.Style);

                        Trigger trigger = new Trigger
                        {
                            Property = TextBlock.IsEnabledProperty,
                            Value = false
                        };

                        trigger.Setters.Add(new Setter(TextBlock.ForegroundProperty, System.Windows.SystemColors.GrayTextBrush));
                        trigger.Setters.Add(new Setter(TextBlock.FontStyleProperty, FontStyles.Italic));


                        newStyle.Triggers.Add(trigger);
                        newStyle.Seal();
                        _textContent.Style = newStyle;
                        #endregion
                        #endregion

                        if (Content is FrameworkElement contentFrameworkElement)
                        {
                            Binding toolTipBinding = new Binding("ToolTip");
                            BindingOperations.SetBinding(contentFrameworkElement, ToolTipProperty, toolTipBinding);
                            // Disabled entries still show their tooltip.
                            ToolTipService.SetShowOnDisabled(contentFrameworkElement, true);
                        }
                    }
                }
                else
                {
                    // Items that are not AutoCompleteDataItem show no image.
                    _image.Visibility = Visibility.Collapsed;
                }

                UpdateContent();
            }

            public void Clear()
            {
                // Setting DataContext to null raises DataContextChanged, which ends in
                // UpdateContent with empty text.
                DataContext = null;
                _textContent.Inlines.Clear();
            }

            private void UpdateContent()
            {
                // The style is re-read on every update so a changed ItemsStyle reaches recycled
                // containers.
                Style = _comboBox.ItemsStyle;

                string text = DataContext != null ? DataContext.ToString() : string.Empty;

                if (string.IsNullOrEmpty(text))
                {
                    _textContent.Inlines.Clear();
                    return;
                }

                if (_comboBox.EnableFiltering)
                {
                    string inputText = _comboBox.InputText;

                    // Only the first occurrence is highlighted. Empty input gives index 0 and
                    // length 0, which UpdateTextBlock renders as plain text.
                    int index = text.ToUpper().IndexOf(inputText);

                    if (index >= 0)
                    {
                        int length = inputText.Length;
                        UpdateTextBlock(text, index, length);
                    }
                    else
                    {
                        UpdateTextBlock(text, -1, 0);
                    }
                }
                else
                {
                    UpdateTextBlock(text, -1, 0);
                }
            }

            private void UpdateTextBlock(
                string text,
                int boldStartAt,
                int boldLength)
            {
                _textContent.Inlines.Clear();
                // Example: "Table" with start 1 and length 2 gives "T", a bold blue "ab", then
                // "le". The leading and trailing runs are omitted when they would be empty.
                if (boldStartAt >= 0 && boldLength > 0)
                {
                    if (boldStartAt > 0)
                    {
                        _textContent.Inlines.Add(new Run
                        {
                            Text = text.Substring(0, boldStartAt)
                        });
                    }

                    _textContent.Inlines.Add(new Run
                    {
                        Text = text.Substring(boldStartAt, boldLength),
                        FontWeight = FontWeights.Bold,
                        Foreground = new SolidColorBrush(Colors.RoyalBlue)
                    });

                    if (boldStartAt + boldLength < text.Length)
                    {
                        _textContent.Inlines.Add(new Run
                        {
                            Text = text.Substring(boldStartAt + boldLength)
                        });
                    }
                }
                else
                {
                    _textContent.Inlines.Add(new Run
                    {
                        Text = text
                    });
                }
            }

            private AutoCompleteTextBox _comboBox;
            private TextBlock _textContent = new TextBlock();
            private AlignedImage _image = new AlignedImage() { Margin = new Thickness(0, 0, 8, 0) };

        }
        #endregion
        #region AutoCompleteDataItem Class

        public class AutoCompleteDataItem
        {
            /// <summary>///
            /// The text
            /// </summary>
            public string Text { get; }
            public bool Enable { get; }
            public IconSet.ResKey Image { get; }
            public string ToolTip { get; }
            /// <summary>
            /// Whether is visible even if SearchFiltering is enable
            /// </summary>
            public bool AlwaysVisible { get; }

            public AutoCompleteDataItem(string text, bool enable = true, IconSet.ResKey image = null, string toolTip = null, bool alwaysVisible = false)
            { 
                Text = text; Enable = enable; Image = image; ToolTip = toolTip; AlwaysVisible = alwaysVisible;
            }

            public override string ToString()
            {
                return Text;
            }
        }

        public ObservableCollection<object> AutoSuggestionList { get; } = new ObservableCollection<object>();
        #endregion

        #region PRIVATE REGION

        #region Private Methods

        private void OnTextBoxLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            /// <summary>
            /// When the text box loses the keyboard focus and the newly focused item is the popup, then we should not close it,
            /// but, fake a selection, as if the user is using key up/down to navigate through it.
            /// This way, we will preserve the desired behavior of using key up/down to navigate through the list, without affecting
            /// the mouse behavior.
            /// </summary>

            if (e.NewFocus is System.Windows.Controls.Primitives.Popup)
            {
                // The navigating flag stops OnTextChanged from refiltering while focus is in the
                // popup.
                _userIsNavigatingList = true;
                TextBox textBox = FindEditingTextBox();
                /// select all the portions of text that are not highlighted to follow the behavior of Excel
                if (textBox != null)
                {
                    textBox.SelectAll();
                    textBox.CaretIndex = textBox.Text.Length;
                }
            }
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // While navigating, the text follows the highlighted entry, and refiltering on that
            // change would cut the list down to that entry. Nothing is filtered while the list is
            // closed; OnDropDownOpened handles that.
            if (!_userIsNavigatingList && IsDropDownOpen)
            {
                UpdateSuggestions(false);
            }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // _userTyping stays true for every key except F4. The F4 branch clears it, so the
            // drop-down the base class opens for F4 shows every suggestion in OnDropDownOpened.
            _userTyping = true;

            try // We use a try..finally to restore the _userTyping variable value
            {
                if (e.Key == Key.Tab || e.Key == Key.Return)
                {
                    // Tab and Return only close the list. Escape also clears the selection.
                    IsDropDownOpen = false;
                }
                else if (e.Key == Key.Escape)
                {
                    IsDropDownOpen = false;
                    SelectedIndex = -1;
                }
                else if (e.Key == Key.Down || e.Key == Key.Up)
                {
                    // The key is marked handled so it does not go on to normal KeyDown processing.
                    // The first press opens the list and selects the first entry when none is
                    // selected.
                    e.Handled = true;

                    _userIsNavigatingList = true;
                    IsDropDownOpen = true;
                    if (SelectedIndex < 0)
                        SelectedIndex = 0;
                }
                else if (e.Key == Key.F4)
                {
                    // Manually disable auto-filtering on F4 which triggers the dropdown
                    _userTyping = false;
                }
                else
                {
                    // Any other key counts as typing, so the next text change refilters.
                    _userIsNavigatingList = false;
                }
            }
            finally
            {
                // The base handler runs while _userTyping is still set, so a drop-down it opens
                // counts as typing and keeps the filtered list. The flag is cleared afterwards
                // even if a branch throws.
                base.OnPreviewKeyDown(e);
                _userTyping = false;
            }
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);

            /// Some key events exhibit inconsistent behaviors when another element
            /// is focused besides of the TextBox one. Therefore, we will be emulating the
            /// same behavior that is triggered when the TextBox has focused, throughout the following code
            if (e.Key == Key.Up ||
                e.Key == Key.Down ||
                e.Key == Key.Tab ||
                e.Key == Key.Return ||
                e.Key == Key.Escape ||
                e.Key == Key.Cancel)
            {
                /// We already have handled these keys in the previous preview function
                /// for the TextBox, so we just return here
                e.Handled = true;
            }
            else
            {
                _userTyping = true;
                // OnPreviewKeyDown has already cleared _userTyping, so it is set again here. That
                // way OnDropDownOpened keeps the filter instead of showing all entries.
                IsDropDownOpen = true;
                _userTyping = false;
            }
        }
        #endregion

        #region Private Helpers

        private TextBox FindEditingTextBox()
        {
            // Returns null before the template is applied, and every caller checks for that.
            return GetTemplateChild("PART_EditableTextBox") as System.Windows.Controls.TextBox;
        }

        /// <summary>
        /// _selectionStart and _caretIndex stay at -1 until the first call. RestoreCaret runs only
        /// after a StoreCaret in the same update.
        /// </summary>
        private void StoreCaret()
        {
            TextBox editingTextBox = FindEditingTextBox();
            if (editingTextBox != null)
            {
                _selectionStart = editingTextBox.SelectionStart;
                _selectionLength = editingTextBox.SelectionLength;
                _caretIndex = editingTextBox.CaretIndex;
            }
        }

        private void RestoreCaret()
        {
            TextBox editingTextBox = FindEditingTextBox();
            if (editingTextBox != null)
            {
                editingTextBox.SelectionStart = _selectionStart;
                editingTextBox.SelectionLength = _selectionLength;
                editingTextBox.CaretIndex = _caretIndex;
            }
        }

        public void ForceInputText(string inputText)
        {
            if (IsReadOnly)
                return;

            TextBox tb = FindEditingTextBox();
            if (tb != null)
            {
                _deselectAllOnDropDownOpen = true;
                // Both are set so ComboBox.Text and the text box agree immediately.
                Text = tb.Text = inputText;

                // Deferred, so clearing SelectedIndex and placing the caret happen after work
                // already queued by the text change.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    SelectedIndex = -1;
                    tb.CaretIndex = tb.Text.Length;
                    tb.Focus();
                }));
            }
        }
        #endregion

        #region Internal Methods

        protected override void OnDropDownOpened(EventArgs e)
        {
            base.OnDropDownOpened(e);

            if (IsReadOnly)
            {
                // Read-only boxes never show the list; it is closed as soon as it opens.
                IsDropDownOpen = false;
                return;
            }

            // After ForceInputText, the first opening puts the caret at the end with nothing
            // selected. This happens once only.
            if (_deselectAllOnDropDownOpen)
            {
                _deselectAllOnDropDownOpen = false;

                TextBox tb = FindEditingTextBox();
                if (tb != null)
                {
                    tb.Select(tb.Text.Length, 0);
                    tb.CaretIndex = tb.Text.Length;
                }
            }

            /// if user is not typing, this drop down was opened to show all the options, so prepare them to display
            if (!_userTyping)
            {
                // The filter accepts everything only during this Refresh. Resetting the flag right
                // after means the next refresh filters again. Selection changes caused by items
                // reappearing are swallowed.
                _showAllSuggestions = true;
                _ignoreSelectionChangeEvents = true;
                _itemsSource.View.Refresh();
                _ignoreSelectionChangeEvents = false;
                _showAllSuggestions = false;
            }
            else
            {
                // Text typed while the list was closed was not filtered yet.
                UpdateSuggestions(false, true);
            }
        }

        /// <summary>
        ///     Updates suggestions in the suggestion list.
        /// </summary>
        public void UpdateSuggestions(bool force, bool dontChangeOpenState = false)
        {
            if (IsReadOnly)
                return;

            if (_isUpdatingSuggestions)
                return;

            // avoid reentrancy
            _isUpdatingSuggestions = true;

            /// Avoid regenerating the same options if the user is moving over the options
            try
            {
                TextBox editingTextBox = FindEditingTextBox();

                if (editingTextBox != null)
                {
                    editingTextBox.AutoWordSelection = false;

                    bool selectionRefreshHandle = false;
                    if (force || !_userIsNavigatingList)
                    {
                        // The list is refiltered only when the text box has no selection, is
                        // empty, or the list is empty. With text selected, as after
                        // OnTextBoxLostKeyboardFocus calls SelectAll, the current list is left as
                        // it is.
                        if (editingTextBox.SelectionLength == 0 || editingTextBox.Text.Length == 0
                            || Items.Count == 0)
                        {
                            _ignoreSelectionChangeEvents = true;
                            selectionRefreshHandle = true;
                            // Refresh can move the selection and change the text box, so caret and
                            // selection are saved here and put back below, after any drop-down
                            // opening.
                            StoreCaret();
                            _itemsSource.View.Refresh();
                            _ignoreSelectionChangeEvents = false;
                        }
                    }
                    // The list opens only on forced updates that have items and did not ask to
                    // keep the open state. OnTextChanged passes force false, so typing never opens
                    // it from here.
                    if (HasItems && force && !dontChangeOpenState)
                    {IsDropDownOpen = true;}

                    if (selectionRefreshHandle)
                    {
                        RestoreCaret();
                        editingTextBox.Focus();
                    }
                }
            }
            finally
            {
                _isUpdatingSuggestions = false;
            }
        }
        #endregion

        #region Private Fields

        /// <summary>Key: When false, the user just typed a character in the input box and all should be updated to refresh the current shown options.
        /// On the contrary, while using key up/down is trying to select an item in the combo box.</summary>
        private bool _userIsNavigatingList;
        /// <summary>True, whenever the user is pressing a key to type text in the TextBox</summary>
        private bool _userTyping;

        private bool _showAllSuggestions;

        private bool _enableFiltering = true;

        /// making these values used in more than one function
        private int _selectionLength ;
        /// making these values used in more than one function
        private int _selectionStart = -1;
        /// making these values used in more than one function
        private int _caretIndex = -1;


        /// making these values used in more than one function
        private bool _ignoreSelectionChangeEvents;
        /// making these values used in more than one function
        private bool _isUpdatingSuggestions;

        /// making these values used in more than one function
        private CollectionViewSource _itemsSource;

        /// <summary>
        ///     Characters that terminate the first word.
        /// </summary>
        private static readonly char[] wordBreaks = new char[] { '(', ' ' };

        private bool _deselectAllOnDropDownOpen;

        #endregion PRIVATE REGION Fields
        #endregion

        /// <summary>
        ///     Updates suggestions as UpdateSuggestions(force) does; animate says whether the drop-down
        ///     slides open or appears at once.
        /// </summary>
        public void UpdateSuggestions(bool forceUpdate, bool animate, bool dontChangeOpenState = false)
        {
            if (GetTemplateChild("PART_Popup") is System.Windows.Controls.Primitives.Popup popup)
                popup.PopupAnimation = animate ? System.Windows.Controls.Primitives.PopupAnimation.Slide : System.Windows.Controls.Primitives.PopupAnimation.None;
            UpdateSuggestions(forceUpdate, dontChangeOpenState);
        }
    }
}
