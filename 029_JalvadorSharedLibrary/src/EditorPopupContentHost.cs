using System.Windows;
using System.Windows.Controls;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// The template should contain a PART_Header of type EditorPopupHeader; without it Header stays
    /// null.
    /// </summary>
    [TemplatePart(Name = "PART_Header", Type = typeof(EditorPopupHeader))]
    public class EditorPopupContentHost : HeaderedContentControl
    {
        public static readonly DependencyProperty IconKeyProperty =
            DependencyProperty.Register("IconKey", typeof(ResourceKey), typeof(EditorPopupContentHost), new PropertyMetadata(null));

        // Using a DependencyProperty as the backing store for Title.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(object), typeof(EditorPopupContentHost), new PropertyMetadata(null));

        public static readonly DependencyProperty ShowModifiedInTitleProperty =
            DependencyProperty.Register("ShowModifiedInTitle", typeof(bool), typeof(EditorPopupContentHost), new PropertyMetadata(true));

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

        private EditorPopupHeader _header;

        static EditorPopupContentHost()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(EditorPopupContentHost), new FrameworkPropertyMetadata(typeof(EditorPopupContentHost)));
            // Header defaults to null for this type; the template supplies its own header part.
            HeaderedContentControl.HeaderProperty.OverrideMetadata(typeof(EditorPopupContentHost), new FrameworkPropertyMetadata(null));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Header is re-read on every template application, so it follows a template swap and
            // is null until the template is applied.
            var header = this.GetTemplateChild("PART_Header");
            _header = header as EditorPopupHeader;
        }

        public EditorPopupHeader Header
        {
            get { return _header; }
        }
    }
}
