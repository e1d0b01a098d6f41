/*
 * Defines an editor popup host with the same title, icon and modified-state properties as
 * EditorPopupContentHost, plus settings for an apply button and a cancel button. Each button has a
 * visibility and a tooltip held in a dependency property, which the control template binds to. The
 * static constructor sets a default style key for this type and a null Header default.
 * OnApplyTemplate keeps the PART_Header element for the Header property.
 */
using Jalvador.SharedLibrary.Properties;
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.SharedLibrary
{
    [TemplatePart(Name = "PART_Header", Type = typeof(EditorPopupHeader))]
    public class EditorPopupContentWithCustomizableButtonsHost : HeaderedContentControl
    {
        /// <summary>
        /// Holds a resource key for the icon, not an image; null by default.
        /// </summary>
        public static readonly DependencyProperty IconKeyProperty =
            DependencyProperty.Register("IconKey", typeof(ResourceKey), typeof(EditorPopupContentWithCustomizableButtonsHost), new PropertyMetadata(null));

        // Using a DependencyProperty as the backing store for Title.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(object), typeof(EditorPopupContentWithCustomizableButtonsHost), new PropertyMetadata(null));

        /// <summary>
        /// Defaults to true, so the modified state appears in the title unless turned off.
        /// </summary>
        public static readonly DependencyProperty ShowModifiedInTitleProperty =
            DependencyProperty.Register("ShowModifiedInTitle", typeof(bool), typeof(EditorPopupContentWithCustomizableButtonsHost), new PropertyMetadata(true));

        /// <summary>
        /// Both buttons default to Visible, so a caller sets Hidden or Collapsed to take one away.
        /// </summary>
        public static readonly DependencyProperty ApplyButtonVisibilityProperty =
            DependencyProperty.Register("ApplyButtonVisibility", typeof(Visibility), typeof(EditorPopupContentWithCustomizableButtonsHost), new UIPropertyMetadata(Visibility.Visible));

        public static readonly DependencyProperty CancelButtonVisibilityProperty =
            DependencyProperty.Register("CancelButtonVisibility", typeof(Visibility), typeof(EditorPopupContentWithCustomizableButtonsHost), new UIPropertyMetadata(Visibility.Visible));

        /// <summary>
        /// The default text is read from Localizable once, when this static field is initialized,
        /// so later culture changes do not alter the registered default.
        /// </summary>
        public static readonly DependencyProperty ApplyButtonToolTipProperty =
            DependencyProperty.Register("ApplyButtonToolTip", typeof(string), typeof(EditorPopupContentWithCustomizableButtonsHost), new UIPropertyMetadata(Localizable.StrClickToApply));

        public static readonly DependencyProperty CancelButtonToolTipProperty =
            DependencyProperty.Register("CancelButtonToolTip", typeof(string), typeof(EditorPopupContentWithCustomizableButtonsHost), new UIPropertyMetadata(Localizable.StrClickToApply));

        /// <summary>The icon that will be displayed, the icon key.</summary>
        public ResourceKey IconKey
        {
            get { return (ResourceKey)this.GetValue(IconKeyProperty); }
            set { this.SetValue(IconKeyProperty, value); }
        }

        /// <summary>Gets or sets the Title of the popup.</summary>
        public object Title
        {
            get { return this.GetValue(TitleProperty); }
            set { this.SetValue(TitleProperty, value); }
        }

        /// <summary>Gets or sets whether the modified state is shown in the title.</summary>
        public bool ShowModifiedInTitle
        {
            get { return (bool)this.GetValue(ShowModifiedInTitleProperty); }
            set { this.SetValue(ShowModifiedInTitleProperty, value); }
        }

        public Visibility ApplyButtonVisibility
        {
            get { return (Visibility)this.GetValue(ApplyButtonVisibilityProperty); }
            set { this.SetValue(ApplyButtonVisibilityProperty, value); }
        }

        public Visibility CancelButtonVisibility
        {
            get { return (Visibility)this.GetValue(CancelButtonVisibilityProperty); }
            set { this.SetValue(CancelButtonVisibilityProperty, value); }
        }

        public string ApplyButtonToolTip
        {
            get { return (string)this.GetValue(ApplyButtonToolTipProperty); }
            set { this.SetValue(ApplyButtonToolTipProperty, value); }
        }

        public string CancelButtonToolTip
        {
            get { return (string)this.GetValue(CancelButtonToolTipProperty); }
            set { this.SetValue(CancelButtonToolTipProperty, value); }
        }

        private EditorPopupHeader _header;

        /// <summary>
        /// The style key override means the theme must supply a style for this exact type; Header
        /// defaults to null here.
        /// </summary>
        static EditorPopupContentWithCustomizableButtonsHost()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(EditorPopupContentWithCustomizableButtonsHost), new FrameworkPropertyMetadata(typeof(EditorPopupContentWithCustomizableButtonsHost)));
            HeaderedContentControl.HeaderProperty.OverrideMetadata(typeof(EditorPopupContentWithCustomizableButtonsHost), new FrameworkPropertyMetadata(null));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The result is null when the template has no PART_Header or the part is not an
            // EditorPopupHeader.
            var header = this.GetTemplateChild("PART_Header");
            _header = header as EditorPopupHeader;


        }

        /// <summary>
        /// Hides the inherited Header when accessed through this type and returns the template
        /// part; it is null until the template is applied.
        /// </summary>
        public EditorPopupHeader Header
        {
            get { return _header; }
        }
    }
}
