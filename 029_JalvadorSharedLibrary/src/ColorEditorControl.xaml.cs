/*
 * Shows a color as editable text and opens a shared popup color picker when clicked. Color and the
 * private ColorText property feed each other through their change callbacks. A new Color rewrites
 * the text unless the text already parses to that color, and text that parses to a different color
 * updates Color, so each round trip stops after one step. On mouse-up the editor hands its color,
 * recent colors and an apply handler to the popup, and the handler writes the chosen color back.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// A context colored symbol editor with some extra functionality: <see cref="PopupTitleBinding"/>.
    /// </summary>
    public partial class ColorEditorControl : UserControl
    {
        /// <summary>
        /// Color reuses SolidColorBrush.ColorProperty and RecentColors reuses the popup's property
        /// through AddOwner, so neither is registered anew here. The Color metadata makes bindings
        /// two-way by default and routes changes to ColorPropertyChanged.
        /// </summary>
        static ColorEditorControl()
        {
            SolidColorBrush.ColorProperty.AddOwner(typeof(ColorEditorControl),
                new FrameworkPropertyMetadata(default(Color),
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, ColorPropertyChanged));

            ColorEditorPopup.RecentColorsProperty.AddOwner(typeof(ColorEditorControl));
        }

        #region Main properties are Color and ColorText

        /// <summary>
        /// Gets or sets the color.
        /// </summary>
        /// <value>The color.</value>
        public Color Color
        {
            get { return (Color)GetValue(SolidColorBrush.ColorProperty); }
            set { SetValue(SolidColorBrush.ColorProperty, value); }
        }

        /// <summary>
        /// Keeps ColorText in step with Color without overwriting an equivalent spelling. Example:
        /// if the text parses to #FFFF0000 and the new Color is #FFFF0000, the text is left as
        /// typed. If it parses to anything else or not at all, it becomes e.NewValue.ToString(),
        /// such as "#FFFF0000".
        /// </summary>
        private static void ColorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var editor = d as ColorEditorControl;
            string text = editor.ColorText;

            if (!string.IsNullOrWhiteSpace(text))
            {
                // If current FontColorText already matches new color ignore.
                try
                {
                    // Unparsable text throws here, and the empty catch lets control fall through
                    // so the text is replaced.
                    var color = ICSharpCode.SharpDevelop.Widgets.ColorHelper.ColorFromString(text);
                    if (e.NewValue.Equals(color))
                    {
                        return;
                    }
                }
                catch
                {
                }
            }

            // Setting ColorText runs ColorTextPropertyChanged, which parses this text back to the
            // same color and so does not set Color again.
            editor.ColorText = e.NewValue.ToString();
        }

        #endregion

        #region Validation and TextBox support

        private static readonly DependencyProperty ColorTextProperty = DependencyProperty.Register(
            "ColorText", typeof(string), typeof(ColorEditorControl),
            new PropertyMetadata(string.Empty, ColorTextPropertyChanged));

        /// <summary>
        /// Text is valid exactly when ColorFromString returns without throwing. Otherwise the
        /// shared s_vrError result, carrying the localized not-a-color message, is returned.
        /// </summary>
        protected class ColorTextValidationRule : ValidationRule
        {
            private static ColorTextValidationRule s_instance = new ColorTextValidationRule();

            public static ColorTextValidationRule Instance { get { return s_instance; } }

            public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
            {
                try
                {
                    ICSharpCode.SharpDevelop.Widgets.ColorHelper.ColorFromString((string)value);
                    return ValidationResult.ValidResult;
                }
                catch
                {
                    return s_vrError;
                }
            }
        }

        private static readonly ValidationResult s_vrError =
            new ValidationResult(false, Localizable.StrNotAColorRepresentation);

        /// <summary>
        /// Pushes parsed text into Color only when it differs, which ends the loop with
        /// ColorPropertyChanged. Text on which ColorFromString throws is ignored, and Color keeps
        /// its value.
        /// </summary>
        private static void ColorTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var editor = d as ColorEditorControl;

            Color newColor;
            try
            {
                newColor = ICSharpCode.SharpDevelop.Widgets.ColorHelper.ColorFromString((string)e.NewValue);

                if (!newColor.Equals(editor.Color))
                {
                    editor.Color = newColor;
                }
            }
            catch
            {
            }
        }

        protected string ColorText
        {
            get { return (string)GetValue(ColorTextProperty); }
            set { SetValue(ColorTextProperty, value); }
        }

        #endregion

        #region DisplayTextValue property

        /// <summary>
        /// Gets or sets a value indicating whether the readable textual representation of the color value is displayed.
        /// </summary>
        /// <value><c>true</c> if the readable textual representation of the color value is to be displayed; otherwise, <c>false</c>.</value>
        public bool DisplayTextValue
        {
            get { return (bool)GetValue(DisplayTextValueProperty); }
            set { SetValue(DisplayTextValueProperty, value.Box()); }
        }

        public static readonly DependencyProperty DisplayTextValueProperty = DependencyProperty.Register(
            "DisplayTextValue", typeof(bool), typeof(ColorEditorControl),
            new PropertyMetadata(true.Box(), DisplayTextValuePropertyChanged));

        /// <summary>
        /// The callback runs only on a change, so the default of true leaves __Editor with the
        /// visibility it starts with.
        /// </summary>
        private static void DisplayTextValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ColorEditorControl).__Editor.Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
        }

        #endregion

        #region HasHoverBorder property

        /// <summary>
        /// No change callback is attached, and no code in this class reads the value.
        /// </summary>
        public static readonly DependencyProperty HasHoverBorderProperty = DependencyProperty.Register(
            "HasHoverBorder", typeof(bool), typeof(ColorEditorControl),
            new PropertyMetadata(true.Box()));

        public bool HasHoverBorder
        {
            get { return (bool)GetValue(HasHoverBorderProperty); }
            set { SetValue(HasHoverBorderProperty, value.Box()); }
        }

        #endregion

        #region RecentColors property
        /// <summary>
        /// Gets or sets the collection of recent colors.
        /// </summary>
        /// <value>The recent colors.</value>
        public ColorCollection RecentColors
        {
            get { return (ColorCollection)GetValue(ColorEditorPopup.RecentColorsProperty); }
            set { SetValue(ColorEditorPopup.RecentColorsProperty, value); }
        }
        #endregion

        #region PopupTitleBinding property
        /// <summary>
        /// Gets or sets an object which will be used to bind Title property of the <see cref="EditorPopup"/> instance.
        /// </summary>
        /// <value>The popup title binding.</value>
        public System.Windows.Data.BindingBase PopupTitleBinding { get; set; }

        #endregion

        /// <summary>
        /// Runs when the popup applies a color. The target is the editor passed as applyTarget in
        /// OnMouseUp; it receives the color, which is also appended to RecentColors when that
        /// collection is set.
        /// </summary>
        [System.ThreadStatic]//To avoid cross-thread references in different popup instances
        private ColorEditorPopup.ApplySelectedColorHandler OnApplyColor = (ColorEditorPopup sender, Color color, object target) =>
        {
            var editor = (ColorEditorControl)target;

            editor.Color = color;

            if (editor.RecentColors != null)
            {
                editor.RecentColors.Add(color);
            }
        };

        #region ctor
        public ColorEditorControl()
        {
            InitializeComponent();
        }
        #endregion

        #region Popup management
        /// <summary>
        /// One popup per thread, created lazily and shared by every editor on that thread, so each
        /// opening must reload the caller's state into it.
        /// </summary>
        [System.ThreadStatic]//To avoid cross-thread references in different editor instances
        private static ColorEditorPopup _popup;

        /// <summary>
        /// ForceClose runs while the popup still holds the previous handler and target. Then the
        /// new handler, target, anchor, color and recent colors are loaded, IsModified is cleared,
        /// and the popup is opened last. A null onApply throws ArgumentNullException only after
        /// that force-close.
        /// </summary>
        public static ColorEditorPopup OpenColorSelectPopup(UIElement placement, Color color, ColorCollection recentColors, ColorEditorPopup.ApplySelectedColorHandler onApply, object applyTarget)
        {
            if (_popup == null)
                _popup = new ColorEditorPopup();

            _popup.ForceClose(false);

            _popup.OnApply = onApply ?? throw new System.ArgumentNullException("onApply");
            _popup.TargetOnApply = applyTarget;
            _popup.PlacementTarget = placement;
            _popup.Color = color;
            _popup.RecentColors = recentColors;
            _popup.IsModified = false;
            _popup.IsOpen = true;

            return _popup;
        }
        #endregion

        /// <summary>
        /// A release of any mouse button opens the picker for this editor.
        /// </summary>
        protected override void OnMouseUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);

            var popup = OpenColorSelectPopup(this, this.Color, this.RecentColors, OnApplyColor, this);

            // Because the popup is shared, the title is rebound or cleared on every opening;
            // otherwise the previous editor's title binding would remain.
            if (PopupTitleBinding != null)
            {
                popup.SetBinding(EditorPopup.TitleProperty, PopupTitleBinding);
            }
            else
            {
                popup.ClearValue(EditorPopup.TitleProperty);
            }
        }
    }
}
