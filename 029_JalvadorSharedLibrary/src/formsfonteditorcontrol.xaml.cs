/*
 * WPF control that displays a System.Drawing.Font and opens a popup to edit it when its button is
 * clicked. Fonts come from FontCollectionProvider, which defaults to the installed Windows fonts;
 * an inheritable attached FontCollectionSource property is also declared. Each thread gets one
 * FormsFontEditorPopup, created on the first click with that control's collection and reused
 * afterwards. Every click closes the popup, points it at this control, loads the current Font, and
 * sets or clears its title binding before reopening it. FromsFontToTextConverter turns a Font into
 * text through System.Drawing.FontConverter and works one way only.
 */
using System;
using System.CodeDom;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Drawing.Text;
using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Interaction logic for FormsFontEditorControl.xaml
    /// </summary>
    public partial class FormsFontEditorControl : UserControl
    {
        #region Properties

        /// <summary>
        /// Binds two-way by default, so when the popup's ApplyAndClose assigns control.Font, the
        /// new font flows back to the bound source without an explicit Mode.
        /// </summary>
        public static readonly DependencyProperty FontProperty = DependencyProperty.Register(nameof(Font),
            typeof(System.Drawing.Font), typeof(FormsFontEditorControl), new FrameworkPropertyMetadata(null,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public System.Drawing.Font Font { get => (System.Drawing.Font)GetValue(FontProperty); set => SetValue(FontProperty, value); }

        public static readonly DependencyProperty HasHoverBorderProperty = DependencyProperty.Register(nameof(HasHoverBorder),
            typeof(bool), typeof(FormsFontEditorControl), new PropertyMetadata(true));

        public bool HasHoverBorder { get => (bool)GetValue(HasHoverBorderProperty); set => SetValue(HasHoverBorderProperty, value); }

        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register(nameof(IsReadOnly),
            typeof(bool), typeof(FormsFontEditorControl), new PropertyMetadata(false));

        public bool IsReadOnly { get => (bool)GetValue(IsReadOnlyProperty); set => SetValue(IsReadOnlyProperty, value); }

        /// <summary>
        /// Gets or sets the source property provider for popup
        /// </summary>
        public BindingBase PopupTitleBinding { get; set; }

        #endregion


        /// <summary>
        /// The default value is one provider instance shared by every control that leaves this
        /// property unset.
        /// </summary>
        public static readonly DependencyProperty FontCollectionProviderProperty = DependencyProperty
            .Register("FontCollectionProvider", typeof(IFontCollectionProvider), typeof(FormsFontEditorControl),
                new PropertyMetadata(new WindowsInstalledFontCollectionProvider()));

        public IFontCollectionProvider FontCollectionProvider
        {
            get { return (IFontCollectionProvider)GetValue(FontCollectionProviderProperty); }
            set { SetValue(FontCollectionProviderProperty, value); }
        }

        public static IFontCollectionProvider GetFontCollectionSource(UIElement element)
        {
            return (IFontCollectionProvider)element.GetValue(FontCollectionSourceProperty);
        }
        public static void SetFontCollectionSource(UIElement element, IFontCollectionProvider value)
        {
            element.SetValue(FontCollectionSourceProperty, value);
        }

        /// <summary>
        /// The Inherits option lets a value set on an ancestor element reach every descendant.
        /// </summary>
        public static DependencyProperty FontCollectionSourceProperty = DependencyProperty.RegisterAttached("FontCollectionSource",
            typeof(IFontCollectionProvider), typeof(FormsFontEditorControl),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));



        private class WindowsInstalledFontCollectionProvider : IFontCollectionProvider
        {
            public FontCollection GetCollection()
            {
                return new System.Drawing.Text.InstalledFontCollection();
            }
        }
        /// <summary>
        /// ThreadStatic keeps one popup per thread, because WPF elements are tied to the dispatcher
        /// of the thread that created them.
        /// </summary>
        [ThreadStatic]
        private static FormsFontEditorPopup _popup;


        public FormsFontEditorControl()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (IsReadOnly) return;

            if (_popup == null)
            {
                // A null provider falls back to the installed font collection.
                _popup = new FormsFontEditorPopup((FontCollectionProvider != null ? FontCollectionProvider.GetCollection() : new WindowsInstalledFontCollectionProvider().GetCollection()));
            }
            // Closing first lets a popup that is still open for another control reopen at this
            // control.
            _popup.IsOpen = false;
            _popup.PlacementTarget = this;
            _popup.SetFont(Font);
            if (PopupTitleBinding != null)
            {
                _popup.SetBinding(EditorPopup.TitleProperty, PopupTitleBinding);
            }
            else
            {
                // Clearing removes a title binding left over from the control that used the shared
                // popup before.
                _popup.ClearValue(EditorPopup.TitleProperty);
            }
            _popup.IsOpen = true;

        }
    }

    /// <summary>
    /// ValueConverter which converts System.Drawing.Font to string
    /// </summary>
    public class FromsFontToTextConverter : Singleton<FromsFontToTextConverter>,System.Windows.Data.IValueConverter
    {
        System.Drawing.FontConverter _fc = new System.Drawing.FontConverter();
        object System.Windows.Data.IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var font = value as System.Drawing.Font;
            // A null or non-Font value yields UnsetValue, so the binding falls back to its
            // FallbackValue or default.
            if (font == null) return DependencyProperty.UnsetValue;
            return _fc.ConvertToString(font);
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Edited text is never converted back into a Font.
            return Binding.DoNothing;
        }
    }

}
