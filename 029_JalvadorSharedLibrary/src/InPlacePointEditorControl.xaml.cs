/*
 * Edits a System.Drawing.Point in place through a text box whose Text is bound in code to Value
 * using PointToStringConverter, with conversion exceptions turned into validation errors. Entering
 * edit mode records the current Value. Escape restores that value unless ApplyOnEscape is set,
 * while Return, Tab and loss of focus commit the text. Changing UpdateSourceTrigger rebuilds the
 * binding with the new trigger. Verification and the error tooltip work as in the string editor,
 * except that HasValue becomes true when nobody subscribes to VerifyValue.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Jalvador.SharedLibrary
{
    public partial class InPlacePointEditorControl : UserControl
    {
        public InPlacePointEditorControl()
        {
            InitializeComponent();

            // setup the binding

            Binding valueBinding = new Binding("Value")
            {
                UpdateSourceTrigger = this.UpdateSourceTrigger,
                ValidatesOnExceptions = true,
                NotifyOnValidationError = true,
                Converter = new PointToStringConverter(),
                Source = this
            };
            // UpdateSourceTrigger is read at construction, when it usually still holds its Default
            // value; later changes go through UpdateSourceTriggerChanged. Because
            // ValidatesOnExceptions is set, text the converter cannot turn back into a Point
            // becomes a validation error, which EndEditMode sees through HasError.
            __Editor.SetBinding(TextBox.TextProperty, valueBinding);
        }

        public static readonly DependencyProperty HasValueProperty =
            DependencyProperty.Register("HasValue", typeof(bool), typeof(InPlacePointEditorControl));

        public bool HasValue
        {
            get { return (bool)GetValue(HasValueProperty); }
            set { SetValue(HasValueProperty, value); }
        }

        /// <summary>
        /// Defaults to (0, 0) and binds two-way by default.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(System.Drawing.Point), typeof(InPlacePointEditorControl),
            new FrameworkPropertyMetadata(new System.Drawing.Point(0, 0), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public System.Drawing.Point Value
        {
            get { return (System.Drawing.Point)GetValue(ValueProperty); }
            set
            {
                SetValue(ValueProperty, value);
            }
        }

        public static readonly DependencyProperty InvalidValueTextProperty =
            DependencyProperty.Register("InvalidValueText", typeof(string), typeof(InPlacePointEditorControl));

        public string InvalidValueText
        {
            get { return (string)GetValue(InvalidValueTextProperty); }
            set { SetValue(InvalidValueTextProperty, value); }
        }

        /// <summary>
        /// The Value captured when edit mode last turned on, and null until the first time. It is
        /// not cleared when editing ends.
        /// </summary>
        private System.Drawing.Point? _originalValue = null;

        public static readonly DependencyProperty IsInEditModeProperty =
            DependencyProperty.Register("IsInEditMode", typeof(bool), typeof(InPlacePointEditorControl),
            new PropertyMetadata(false, IsInEditModeChanged));

        /// <summary>
        /// Only the switch to true records a snapshot. This control has no read-only property and
        /// no coercion, so any request to edit succeeds.
        /// </summary>
        private static void IsInEditModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var inPlaceEditor = (d as InPlacePointEditorControl);

            if ((bool)e.NewValue)
                inPlaceEditor._originalValue = inPlaceEditor.Value;
        }

        public bool IsInEditMode
        {
            get { return (bool)GetValue(IsInEditModeProperty); }
            set { SetValue(IsInEditModeProperty, value); }
        }

        public static readonly DependencyProperty UpdateSourceTriggerProperty =
            DependencyProperty.Register("UpdateSourceTrigger",
                            typeof(UpdateSourceTrigger),
                            typeof(InPlacePointEditorControl),
                            new PropertyMetadata(UpdateSourceTrigger.Default, new PropertyChangedCallback(UpdateSourceTriggerChanged)));

        /// <summary>
        /// A binding cannot be modified once it is in use, so a new one is built that copies the
        /// validation flags and converter from the old one. If the editor has no binding, nothing
        /// changes.
        /// </summary>
        private static void UpdateSourceTriggerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (InPlacePointEditorControl)d;
            BindingExpression expression = control.__Editor.GetBindingExpression(TextBox.TextProperty);
            if (expression != null)
            {
                Binding oldBinding = expression.ParentBinding;
                control.__Editor.SetBinding(TextBox.TextProperty, new Binding("Value")
                {
                    UpdateSourceTrigger = (UpdateSourceTrigger)e.NewValue,
                    ValidatesOnExceptions = oldBinding.ValidatesOnExceptions,
                    NotifyOnValidationError = oldBinding.NotifyOnValidationError,
                    Converter = oldBinding.Converter,
                    Source = control
                });
            }
        }

        public UpdateSourceTrigger UpdateSourceTrigger
        {
            get { return (UpdateSourceTrigger)GetValue(UpdateSourceTriggerProperty); }
            set { SetValue(UpdateSourceTriggerProperty, value); }
        }

        public static readonly DependencyProperty EditorBorderThicknessProperty =
            DependencyProperty.Register(
                "EditorBorderThickness",
                typeof(Thickness),
                typeof(InPlacePointEditorControl),
                new PropertyMetadata(default(Thickness)));

        public Thickness EditorBorderThickness
        {
            get { return (Thickness)GetValue(EditorBorderThicknessProperty); }
            set { SetValue(EditorBorderThicknessProperty, value); }
        }

        public TextBox Editor => __Editor;

        /// <summary>
        /// A plain property, so it cannot be bound or styled. At its default of false, Escape
        /// reverts instead of committing.
        /// </summary>
        public bool ApplyOnEscape { get; set; }

        // --------------------------------------------------------
        // Value verification
        // --------------------------------------------------------
        public delegate bool VerifyValueHandler(object sender, System.Drawing.Point value, ref string errorString);

        /// <summary>
        /// Receives the bound Point rather than the raw text. With several subscribers, the last
        /// handler's return value is stored in HasValue.
        /// </summary>
        public event VerifyValueHandler VerifyValue;

        private void Editable_Click(object sender, RoutedEventArgs e)
        {
            this.IsInEditMode = true;
        }

        /// <summary>
        /// Unlike the string editor, this always pushes the text to the source. It relies on the
        /// binding set in the constructor or rebuilt in UpdateSourceTriggerChanged.
        /// </summary>
        private void EndEditMode()
        {
            IsInEditMode = false;

            BindingExpression expression = __Editor.GetBindingExpression(TextBox.TextProperty);
            expression.UpdateSource();
            if (expression.HasError)
                HasValue = false;

            if (__Editor.ToolTip is ToolTip toolTip)
                toolTip.IsOpen = false;
            __Editor.ToolTip = null;
        }

        private void Editable_TextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            EndEditMode();
        }

        private void Editable_TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape counts as a commit key only when ApplyOnEscape is true; otherwise it falls to
            // the revert branch below.
            if (e.Key == Key.Return || (ApplyOnEscape && e.Key == Key.Escape) || e.Key == Key.Tab)
            {
                EndEditMode();
            }
            else if (e.Key == Key.Escape && !ApplyOnEscape)
            {
                // Writes the snapshot back into the text through the binding's own converter using
                // the invariant culture, and EndEditMode then pushes that text to Value. For
                // example, if editing began at (3, 4) and the user typed "10,20", Escape returns
                // Value to (3, 4). With no snapshot, Escape just commits the current text.
                if (_originalValue != null)
                {
                    BindingExpression expression = __Editor.GetBindingExpression(TextBox.TextProperty);
                    if (expression != null && expression.ParentBinding.Converter != null)
                    {
                        __Editor.SetValue(TextBox.TextProperty, expression.ParentBinding.Converter.Convert(_originalValue, typeof(System.Drawing.Point), null, System.Globalization.CultureInfo.InvariantCulture));
                    }
                }
                EndEditMode();
            }
        }

        /// <summary>
        /// Runs even with no edit mode check, and is queued on the dispatcher so selection and
        /// focus happen after the loading or visibility notification has finished.
        /// </summary>
        private void Editable_Activate(object sender)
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

        private void Editable_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                Editable_Activate(sender);
            }
        }

        private void Editable_TextBox_Loaded(object sender, RoutedEventArgs e)
        {
            Editable_Activate(sender);
        }

        /// <summary>
        /// The error text currently shown, compared against each new result to avoid rebuilding an
        /// unchanged tooltip.
        /// </summary>
        private string _lastValueErrorMessage;

        private void Editable_TextChanged(object sender, TextChangedEventArgs args)
        {
            InvokeVerifyValue();
        }

        /// <summary>
        /// Rebuilds the tooltip only when the message changes or none exists. An empty or null
        /// message closes and removes it.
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
                        // Opened only while the editor is visible.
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

                // Read again because the branch above may have replaced or removed it. A tooltip
                // closed in the meantime is reopened while the editor is visible.
                toolTip = __Editor.ToolTip as ToolTip;
                if (toolTip != null && toolTip.IsOpen == false)
                {
                    toolTip.IsOpen = __Editor.IsVisible;
                    return;
                }
            }
            else
            {
                //default behavior, value is always has value.
                HasValue = true;
            }
        }
    }
}
