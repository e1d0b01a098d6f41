/*
 * Defines a headered content control for editor popups. It is drawn by a theme style keyed by its
 * type and exposes title, icon, modified marker, tooltip, help link, lock and pin values as
 * dependency properties for that template to bind to. The static constructor sets the default
 * style key and sets the inherited Header default to null. After the template is applied, the
 * PART_Header element is kept and returned by Header.
 */
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.SharedLibrary
{
    [TemplatePart(Name = "PART_Header", Type = typeof(EditorPopupHeader))]
    public class EditorPopupContentHost : HeaderedContentControl
    {
        /// <summary>
        /// Holds a resource key for the icon rather than an image; null by default.
        /// </summary>
        public static readonly DependencyProperty IconKeyProperty =
            DependencyProperty.Register("IconKey", typeof(ResourceKey), typeof(EditorPopupContentHost), new PropertyMetadata(null));

        // Using a DependencyProperty as the backing store for Title.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(object), typeof(EditorPopupContentHost), new PropertyMetadata(null));

        /// <summary>
        /// Defaults to true, so the modified state is shown unless a caller turns it off.
        /// </summary>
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

        /// <summary>The header's icon, tooltip text and images, whether it links to help, and the
        /// popup's lock and pin states that the header shows.</summary>
        public static readonly DependencyProperty HeaderIconProperty =
            DependencyProperty.Register("HeaderIcon", typeof(System.Windows.Media.ImageSource), typeof(EditorPopupContentHost), new PropertyMetadata(null));
        public static readonly DependencyProperty TooltipTextProperty =
            DependencyProperty.Register("TooltipText", typeof(string), typeof(EditorPopupContentHost), new PropertyMetadata(null));
        public static readonly DependencyProperty TooltipImagesProperty =
            DependencyProperty.Register("TooltipImages", typeof(System.Collections.IEnumerable), typeof(EditorPopupContentHost), new PropertyMetadata(null));
        /// <summary>
        /// HelpLinkAllowed, IsLocked and IsPinVisible all default to false, so the help link, lock
        /// state and pin are off until set.
        /// </summary>
        public static readonly DependencyProperty HelpLinkAllowedProperty =
            DependencyProperty.Register("HelpLinkAllowed", typeof(bool), typeof(EditorPopupContentHost), new PropertyMetadata(false));
        public static readonly DependencyProperty IsLockedProperty =
            DependencyProperty.Register("IsLocked", typeof(bool), typeof(EditorPopupContentHost), new PropertyMetadata(false));
        public static readonly DependencyProperty IsPinVisibleProperty =
            DependencyProperty.Register("IsPinVisible", typeof(bool), typeof(EditorPopupContentHost), new PropertyMetadata(false));

        public System.Windows.Media.ImageSource HeaderIcon { get { return (System.Windows.Media.ImageSource)GetValue(HeaderIconProperty); } set { SetValue(HeaderIconProperty, value); } }
        public string TooltipText { get { return (string)GetValue(TooltipTextProperty); } set { SetValue(TooltipTextProperty, value); } }
        public System.Collections.IEnumerable TooltipImages { get { return (System.Collections.IEnumerable)GetValue(TooltipImagesProperty); } set { SetValue(TooltipImagesProperty, value); } }
        public bool HelpLinkAllowed { get { return (bool)GetValue(HelpLinkAllowedProperty); } set { SetValue(HelpLinkAllowedProperty, value); } }
        public bool IsLocked { get { return (bool)GetValue(IsLockedProperty); } set { SetValue(IsLockedProperty, value); } }
        public bool IsPinVisible { get { return (bool)GetValue(IsPinVisibleProperty); } set { SetValue(IsPinVisibleProperty, value); } }

        private EditorPopupHeader _header;

        /// <summary>
        /// The DefaultStyleKey override makes the control look up a style keyed by its own type, so
        /// the theme resources must provide one for it. The Header metadata override sets the
        /// default of Header to null for this type.
        /// </summary>
        static EditorPopupContentHost()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(EditorPopupContentHost), new FrameworkPropertyMetadata(typeof(EditorPopupContentHost)));
            HeaderedContentControl.HeaderProperty.OverrideMetadata(typeof(EditorPopupContentHost), new FrameworkPropertyMetadata(null));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // GetTemplateChild returns null when the template has no PART_Header, and the as-cast
            // gives null when the part is not an EditorPopupHeader.
            var header = this.GetTemplateChild("PART_Header");
            _header = header as EditorPopupHeader;
        }

        /// <summary>
        /// Hides the inherited HeaderedContentControl.Header when accessed through this type and
        /// returns the template part instead. It is null before OnApplyTemplate runs.
        /// </summary>
        public EditorPopupHeader Header
        {
            get { return _header; }
        }
    }
}
