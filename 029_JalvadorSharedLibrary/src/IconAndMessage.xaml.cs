/*
 * Stack panel that pairs an icon, chosen by resource key, with a message; EditableCell uses it as
 * its tooltip content. Content and ImageKey are dependency properties, so they can be bound and
 * styled.
 */
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.SharedLibrary
{
    public partial class IconAndMessage : StackPanel
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(IconAndMessage));
        public static readonly DependencyProperty ImageKeyProperty = DependencyProperty.Register("ImageKey", typeof(ResourceKey), typeof(IconAndMessage));

        public IconAndMessage()
        {
            InitializeComponent();
        }

        public IconAndMessage(ResourceKey imageKey, object message)
            : this()
        {
            Content = message;
            ImageKey = imageKey;
        }

        public IconAndMessage(ResourceKey imageKey, Thickness imageMargin, object message)
            : this()
        {
            Content = message;
            ImageKey = imageKey;
            ImageMargin = imageMargin;
        }

        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        public ResourceKey ImageKey
        {
            get { return (ResourceKey)GetValue(ImageKeyProperty); }
            set { SetValue(ImageKeyProperty, value); }
        }

        /// <summary>
        /// Set only by the three-argument constructor, with no change notification; the other
        /// constructors leave it at a zero Thickness.
        /// </summary>
        public Thickness ImageMargin { get; private set; }
    }
}
