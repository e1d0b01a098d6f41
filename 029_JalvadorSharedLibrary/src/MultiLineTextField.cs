/*
 * Edits text in a one-line box that can open a drop-down for multi-line editing; the parts come
 * from the control template. OnApplyTemplate finds the template's popup and text box and fixes the
 * box to the height of one line. It also updates IsMultiline whenever the text needs several
 * lines. The drop-down state lives in IsDropDownOpen, which this class only clears, on loss of
 * focus in the popup or on Escape. Escape and Return are marked handled while the drop-down is
 * open. The public helpers act on the inner box and do nothing before a template is applied.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Effects;
using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary
{
    public class MultiLineTextField : Control
    {
        /// <summary>
        /// Two-way by default, so a plain binding writes edits back. The default is null.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
                    "Text",                                                 // name of property
                    typeof(string),                                         // Property type
                    typeof(MultiLineTextField),                         // Property owner type
                    new FrameworkPropertyMetadata(                          // PropertyMetadata
                                                    null,                   // Default value
                                                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>   Gets or sets a value indicating whether this object is multiline. </summary>
        ///
        /// <value> True if this object is multiline, false if not. </value>
        ///
        /// ### <param name="value"> True to value. </param>
        public bool IsMultiline
        {
            get
            {
                return (bool)GetValue(IsMultilineProperty);
            }
            set
            {
                // Writes only when the value differs, skipping redundant SetValue calls; Text,
                // MaxDropDownHeight and IsReadOnly do the same.
                if (IsMultiline != value)
                    SetValue(IsMultilineProperty, value.Box());
            }
        }
        public static readonly DependencyProperty IsMultilineProperty = DependencyProperty.Register(
                                                "IsMultiline",
                                                typeof(bool),
                                                typeof(MultiLineTextField),
                                                new FrameworkPropertyMetadata(false)
                                                    );

        /// <summary>
        /// There is no setter, and this class only ever writes false. Other code can still set the
        /// value through the public IsDropDownOpenProperty.
        /// </summary>
        public bool IsDropDownOpen
        {
            get
            {
                return (bool)GetValue(IsDropDownOpenProperty);
            }
        }
        public static readonly DependencyProperty IsDropDownOpenProperty = DependencyProperty.Register(
                                                    "IsDropDownOpen",
                                                    typeof(bool),
                                                    typeof(MultiLineTextField),
                                                    new FrameworkPropertyMetadata(false)
                                                        );

        public double MaxDropDownHeight
        {
            get
            {
                return (double)GetValue(MaxDropDownHeightProperty);
            }
            set
            {
                if (MaxDropDownHeight != value)
                    SetValue(MaxDropDownHeightProperty, value);
            }
        }
        /// <summary>
        /// Defaults to positive infinity.
        /// </summary>
        public static readonly DependencyProperty MaxDropDownHeightProperty = DependencyProperty.Register(
                                                    "MaxDropDownHeight",
                                                    typeof(double),
                                                    typeof(MultiLineTextField),
                                                    new FrameworkPropertyMetadata(double.PositiveInfinity)
                                                    );

        public bool IsReadOnly
        {
            get
            {
                return (bool)GetValue(IsReadOnlyProperty);
            }
            set
            {
                if (IsReadOnly != value)
                    SetValue(IsReadOnlyProperty, value.Box());
            }
        }
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register(
                                                    "IsReadOnly",
                                                    typeof(bool),
                                                    typeof(MultiLineTextField),
                                                    new FrameworkPropertyMetadata(false)
                                                    );

        /// <summary>
        /// Selects the style keyed by this type, whose template is expected to provide PART_Popup
        /// and PART_EditableTextBox.
        /// </summary>
        static MultiLineTextField()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MultiLineTextField),
                new FrameworkPropertyMetadata(typeof(MultiLineTextField)));
        }

        /// <summary>   Gets or sets the text. </summary>
        ///
        /// <value> The text. </value>
        ///
        /// ### <param name="value"> The value. </param>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set
            {
                if (Text != value)
                    SetValue(TextProperty, value);
            }
        }

        private Popup _popup;
        private TextBox _editableTextBox;

        public override void OnApplyTemplate()
        {
            // Both parts are looked up by name. The text box may be absent, but _popup is used
            // below without a check, so templates are expected to contain PART_Popup.
            _popup = GetTemplateChild("PART_Popup") as Popup;
            _editableTextBox = GetTemplateChild("PART_EditableTextBox") as TextBox;

            if (_editableTextBox != null)
            {
                _editableTextBox.TextChanged += (s, a) =>
                {
                    var tb = s as TextBox;
                    // IsMultiline turns true as soon as the inner box needs a second line and
                    // false when the text fits on one again.
                    IsMultiline = (tb.LineCount > 1);
                };
                // Measures one line by formatting a single capital letter in the box's own font,
                // with pixelsPerDip passed as 1.
                FormattedText ft = new FormattedText(
                    "A",
                    System.Globalization.CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight,
                    new Typeface(_editableTextBox.FontFamily, _editableTextBox.FontStyle, _editableTextBox.FontWeight, _editableTextBox.FontStretch),
                    _editableTextBox.FontSize,
                    Brushes.Black,
                    new NumberSubstitution(),
                    1);

                var height = ft.Height + _editableTextBox.Padding.Top + _editableTextBox.Padding.Bottom;
                _editableTextBox.Height = height;
            }
            // Any loss of keyboard focus inside the popup closes the drop-down.
            _popup.LostKeyboardFocus += (s, a) => SetValue(IsDropDownOpenProperty, false);
            _popup.Opened += (s, e) =>
            {
                // PART_MultilineText is resolved by name from the popup's scope each time it
                // opens, and it receives focus if found.
                var textbox = _popup.FindName("PART_MultilineText") as IInputElement;
                if (textbox != null)
                    textbox.Focus();
            };
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            if (IsDropDownOpen)
            {
                // Base handling runs first. Escape then closes the drop-down and returns focus to
                // the one-line box.
                if (e.Key == Key.Escape)
                {
                    e.Handled = true;
                    SetValue(IsDropDownOpenProperty, false);

                    _editableTextBox?.Focus();
                }
                else if (e.Key == Key.Return)
                {
                    // Return is marked handled while the drop-down is open, so it does not bubble
                    // further to ancestors.
                    e.Handled = true;
                }
            }
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);

            if (IsDropDownOpen)
            {
                if (e.Key == Key.Escape)
                {
                    // Key-ups for the same keys are also marked handled, so neither half of the
                    // key press reaches ancestors.
                    e.Handled = true;
                }
                else if (e.Key == Key.Return)
                {
                    e.Handled = true;
                }
            }
        }

        public void InsertTextAtCaret(string text)
        {
            // Assigning SelectedText replaces the current selection, or inserts at the caret when
            // nothing is selected. Null or empty text changes nothing.
            if (_editableTextBox != null && !string.IsNullOrEmpty(text))
                _editableTextBox.SelectedText = text;
        }
        public void Select(int start, int length)
        {
            _editableTextBox?.Select(start, length);
        }

        public void SelectNone()
        {
            // Collapses the selection to its end: start 3 with length 4 leaves the caret at 7 with
            // nothing selected.
            _editableTextBox?.Select(_editableTextBox.SelectionStart + _editableTextBox.SelectionLength, 0);
        }
    }
}
