// Stand-in for WpfAnimatedGif's ImageBehavior (not served): the AnimatedSource attached property of an
// Image. Setting it shows the source (its first frame) in the Image; frames are not animated here.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WpfAnimatedGif
{
    public static class ImageBehavior
    {
        public static readonly DependencyProperty AnimatedSourceProperty =
            DependencyProperty.RegisterAttached("AnimatedSource",
                typeof(ImageSource),
                typeof(ImageBehavior),
                new PropertyMetadata(null, OnAnimatedSourceChanged));

        [AttachedPropertyBrowsableForType(typeof(Image))]
        public static ImageSource GetAnimatedSource(Image obj)
        {
            return (ImageSource)obj.GetValue(AnimatedSourceProperty);
        }

        public static void SetAnimatedSource(Image obj, ImageSource value)
        {
            obj.SetValue(AnimatedSourceProperty, value);
        }

        private static void OnAnimatedSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var image = d as Image;
            if (image == null)
                return;

            // Clearing the animated source leaves the Image's own Source to its owner, as the
            // library does.
            var source = e.NewValue as ImageSource;
            if (source != null)
                image.Source = source;
            else if (ReferenceEquals(image.Source, e.OldValue))
                image.Source = null;
        }
    }
}
