/*
 * Lets a string be shown and then edited in place in a WPF text box, with an optional check that
 * reports a problem in a tooltip under the editor. A click puts the control into edit mode unless
 * it is read-only. Return, Escape, Tab or loss of keyboard focus ends it, pushes the editor's
 * binding to its source and closes any error tooltip. Each time the editor is loaded, becomes
 * visible or changes text, InvokeVerifyValue asks the VerifyValue subscribers whether the value is
 * acceptable and stores the answer in HasValue. A Brackets string is split into LeftBracket,
 * RightBracket and an InBrackets flag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Interaction logic for InPlaceEditorControl.xaml
    /// </summary>
    public partial class InPlaceEditorControl : UserControl
    {
        public InPlaceEditorControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Defaults to false. It is read by the IsInEditMode coercion, the click handler,
        /// EndEditMode and activation. It has no change callback, so setting it to true while
        /// already editing does not leave edit mode by itself.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(InPlaceEditorControl),
            new PropertyMetadata(false));

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        /// <summary>
        /// Written by InvokeVerifyValue from the VerifyValue result, and forced to false by
        /// EndEditMode when the binding reports a validation error.
        /// </summary>
        public static readonly DependencyProperty HasValueProperty =
            DependencyProperty.Register("HasValue", typeof(bool), typeof(InPlaceEditorControl));

        public bool HasValue
        {
            get { return (bool)GetValue(HasValueProperty); }
            set { SetValue(HasValueProperty, value); }
        }

        /// <summary>
        /// Binds two-way by default, so a plain binding in markup receives the user's edits without
        /// stating a mode.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(string), typeof(InPlaceEditorControl),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public string Value
        {
            get { return (string)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public static readonly DependencyProperty InvalidValueTextProperty =
            DependencyProperty.Register("InvalidValueText", typeof(object), typeof(InPlaceEditorControl));

        public object InvalidValueText
        {
            get { return GetValue(InvalidValueTextProperty); }
            set { SetValue(InvalidValueTextProperty, value); }
        }

        /// <summary>
        /// Has both a change callback and a coercion callback, so every requested value passes
        /// through CoerceIsInEditMode first.
        /// </summary>
        public static readonly DependencyProperty IsInEditModeProperty =
            DependencyProperty.Register(
                "IsInEditMode",
                typeof(bool),
                typeof(InPlaceEditorControl),
                new PropertyMetadata(false, OnIsInEditModeChanged, CoerceIsInEditMode));

        public bool IsInEditMode
        {
            get { return (bool)GetValue(IsInEditModeProperty); }
            set { SetValue(IsInEditModeProperty, value); }
        }

        /// <summary>
        /// Raised after each effective change of IsInEditMode, whether the control enters or leaves
        /// edit mode.
        /// </summary>
        public event EventHandler IsInEditModeChanged;

        private static void OnIsInEditModeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is InPlaceEditorControl inPlaceControl)
            {
                inPlaceControl.OnIsInEditModeChanged();
            }
        }

        /// <summary>
        /// While IsReadOnly is true, any requested value becomes false. Setting true on a read-only
        /// control therefore leaves it false and raises no change event.
        /// </summary>
        private static object CoerceIsInEditMode(DependencyObject sender, object newValue)
        {
            if (sender is InPlaceEditorControl inPlaceControl)
            {
                return inPlaceControl.IsReadOnly ? false : newValue;
            }

            return newValue;
        }

        private void OnIsInEditModeChanged()
        {
            IsInEditModeChanged?.Invoke(this, EventArgs.Empty);
        }

        // --------------------------------------------------------
        // Square Brackets
        // --------------------------------------------------------

        public static readonly DependencyProperty BracketsProperty =
            DependencyProperty.Register("Brackets", typeof(string), typeof(InPlaceEditorControl), new PropertyMetadata(null, BracketsPropertyChanged));

        /// <summary>
        /// Uses the first character as the left bracket and the second as the right. Any further
        /// characters are ignored. For example, "[]" gives "[" and "]", "(" gives "(" with a null
        /// right bracket, "&lt;&gt;!" gives "&lt;" and "&gt;", and null or "" clears both and sets
        /// InBrackets to false.
        /// </summary>
        private static void BracketsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            InPlaceEditorControl control = d as InPlaceEditorControl;
            string newValue = e.NewValue as string;

            bool inBrackets = !string.IsNullOrEmpty(newValue);
            if (inBrackets)
            {
                control.SetValue(InPlaceEditorControl.LeftBracketProperty, newValue[0].ToString());
                if (newValue.Length > 1)
                {
                    control.SetValue(InPlaceEditorControl.RightBracketProperty, newValue[1].ToString());
                }
                else
                {
                    control.SetValue(InPlaceEditorControl.RightBracketProperty, null);
                }
            }
            else
            {
                control.SetValue(InPlaceEditorControl.LeftBracketProperty, null);
                control.SetValue(InPlaceEditorControl.RightBracketProperty, null);
            }
            control.SetValue(InPlaceEditorControl.InBracketsProperty, inBrackets);
        }

        public string Brackets
        {
            get { return (string)GetValue(BracketsProperty); }
            set { SetValue(BracketsProperty, value); }
        }

        /// <summary>
        /// Derived from Brackets. The wrappers of this property and the two bracket properties
        /// below have only getters, and their values are written through SetValue by
        /// BracketsPropertyChanged.
        /// </summary>
        public static readonly DependencyProperty InBracketsProperty =
            DependencyProperty.Register("InBrackets", typeof(bool), typeof(InPlaceEditorControl), new PropertyMetadata(null));

        public bool InBrackets
        {
            get { return (bool)GetValue(InBracketsProperty); }
        }

        public static readonly DependencyProperty LeftBracketProperty =
            DependencyProperty.Register("LeftBracket", typeof(string), typeof(InPlaceEditorControl), new PropertyMetadata(null, null));

        public string LeftBracket
        {
            get { return (string)GetValue(LeftBracketProperty); }
        }

        public static readonly DependencyProperty RightBracketProperty =
            DependencyProperty.Register("RightBracket", typeof(string), typeof(InPlaceEditorControl), new PropertyMetadata(null, null));

        public string RightBracket
        {
            get { return (string)GetValue(RightBracketProperty); }
        }

        // --------------------------------------------------------
        // Specialized border thickness
        // --------------------------------------------------------

        public static readonly DependencyProperty EditorBorderThicknessProperty =
            DependencyProperty.Register(
                "EditorBorderThickness",
                typeof(Thickness),
                typeof(InPlaceEditorControl),
                new PropertyMetadata(default(Thickness)));

        public Thickness EditorBorderThickness
        {
            get { return (Thickness)GetValue(EditorBorderThicknessProperty); }
            set { SetValue(EditorBorderThicknessProperty, value); }
        }

        // --------------------------------------------------------
        // Value verification
        // --------------------------------------------------------
        public delegate bool VerifyValueHandler(object sender, string value, ref string errorString);

        /// <summary>
        /// Receives the current Value and may set errorString. With several subscribers,
        /// errorString passes through each in turn, and the last handler's return value becomes
        /// HasValue.
        /// </summary>
        public event VerifyValueHandler VerifyValue;

        // --------------------------------------------------------
        // Editor access
        // --------------------------------------------------------
        public TextBox Editor => __Editor;

        // --------------------------------------------------------
        // Event handlers
        // --------------------------------------------------------

        private void InPlaceEditor_Click(object sender, RoutedEventArgs e)
        {
            // This check mirrors the coercion, which would turn the request into false anyway.
            if (!this.IsReadOnly)
                this.IsInEditMode = true;
        }

        /// <summary>
        /// Expects the editor's Text to have a binding, since the expression is used without a null
        /// check. HasValue is only ever cleared here, never set, so a successful update keeps the
        /// last verification result.
        /// </summary>
        private void EndEditMode()
        {
            IsInEditMode = false;

            // A read-only control never writes the editor text back to its source.
            if (!IsReadOnly)
            {
                BindingExpression expression = __Editor.GetBindingExpression(TextBox.TextProperty);
                expression.UpdateSource();
                if (expression.HasError)
                    HasValue = false;
            }

            if (__Editor.ToolTip is ToolTip toolTip)
                toolTip.IsOpen = false;
            __Editor.ToolTip = null;
        }

        private void InPlaceEditor_TextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            EndEditMode();
        }

        private void InPlaceEditor_TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape commits the text exactly as Return and Tab do; nothing is reverted.
            if (e.Key == Key.Return || e.Key == Key.Escape || e.Key == Key.Tab)
            {
                EndEditMode();
            }
        }

        /// <summary>
        /// Selection, focus and verification are queued on the dispatcher so they run after the
        /// current load or visibility notification has finished, rather than inside it.
        /// </summary>
        private void InPlaceEditor_Activate(object sender)
        {
            if (!this.IsReadOnly)
            {
                this.Dispatcher.BeginInvoke(new Action(delegate ()
                {
                    if (sender is TextBox textBox)
                    {
                        textBox.SelectAll();
                        textBox.Focus();
                    }
                    InvokeVerifyValue();
                }));
            }
        }

        private void InPlaceEditor_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                InPlaceEditor_Activate(sender);
            }
        }

        private void InPlaceEditor_TextBox_Loaded(object sender, RoutedEventArgs e)
        {
            InPlaceEditor_Activate(sender);
        }

        /// <summary>
        /// The error text currently shown. It lets InvokeVerifyValue keep an existing tooltip when
        /// the same message comes back.
        /// </summary>
        private string _lastValueErrorMessage;

        private void InPlaceEditor_TextChanged(object sender, TextChangedEventArgs args)
        {
            InvokeVerifyValue();
        }

        /// <summary>
        /// Does nothing, and leaves HasValue alone, when there are no subscribers. Otherwise the
        /// tooltip is rebuilt only when the message changes or no tooltip exists. For example,
        /// getting "too long" twice keeps the first tooltip, and a later null or empty message
        /// closes and removes it.
        /// </summary>
        private void InvokeVerifyValue()
        {
            if (VerifyValue != null)
            {
                ToolTip toolTip = __Editor.ToolTip as ToolTip;

                string errorString = null;
                HasValue = VerifyValue(this, Value, ref errorString);

                if (_lastValueErrorMessage != errorString || toolTip == null)
                {
                    if (!string.IsNullOrEmpty(errorString))
                    {
                        if (toolTip != null)
                        {
                            toolTip.IsOpen = false;
                        }
                        toolTip = new ToolTip
                        {
                            Content = errorString
                        };
                        __Editor.ToolTip = toolTip;
                        toolTip.PlacementTarget = __Editor;
                        toolTip.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                        // Opened only while the editor is visible, so a hidden editor shows no
                        // popup.
                        toolTip.IsOpen = __Editor.IsVisible;
                    }
                    else
                    {
                        if (toolTip != null)
                        {
                            toolTip.IsOpen = false;
                        }
                        __Editor.ToolTip = null;
                    }

                    _lastValueErrorMessage = errorString;
                }

                // Read again because the branch above may have replaced or removed the tooltip. A
                // tooltip that was closed in the meantime is reopened while the editor is visible.
                toolTip = __Editor.ToolTip as ToolTip;
                if (toolTip != null && toolTip.IsOpen == false)
                {
                    toolTip.IsOpen = __Editor.IsVisible;
                }
            }
        }
    }
}
