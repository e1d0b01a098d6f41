/*
 * Switches an Image between a still picture and an animation through three attached properties:
 * IsPlaying, StaticSource and AnimatedSource. A change to any of the three runs the same callback,
 * which reads all three values again. When IsPlaying is true, the animated source goes to
 * WpfAnimatedGif's ImageBehavior. Otherwise the animation is detached and the static source is
 * shown. The order in which the properties are set therefore does not matter.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using WpfAnimatedGif;
 
namespace Jalvador.SharedLibrary
{
    public static class AnimatedImageHelper
    {
        //align with owner class
        private static System.Type MyType = typeof(AnimatedImageHelper);

        // IsPlaying
        [AttachedPropertyBrowsableForType(typeof(Image))]
        public static bool GetIsPlaying(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsPlayingProperty);
        }
        public static void SetIsPlaying(DependencyObject obj, bool value)
        {
            obj.SetValue(IsPlayingProperty, value);
        }
        /// <summary>
        /// Defaults to false, so an image with only sources set shows the static picture.
        /// </summary>
        public static readonly DependencyProperty IsPlayingProperty =
            DependencyProperty.RegisterAttached("IsPlaying",
                typeof(bool),
                MyType,
                new PropertyMetadata(false, OnStateChanged));
 
        // Static
        [AttachedPropertyBrowsableForType(typeof(Image))]
        public static ImageSource GetStaticSource(DependencyObject obj)
        {
            return (ImageSource)obj.GetValue(StaticSourceProperty);
        }

        public static void SetStaticSource(DependencyObject obj, ImageSource value)
        {
            obj.SetValue(StaticSourceProperty, value);
        }
        public static readonly DependencyProperty StaticSourceProperty =
            DependencyProperty.RegisterAttached("StaticSource",
                typeof(ImageSource),
                MyType,
                new PropertyMetadata(null, OnStateChanged));
 
        // Animated
        [AttachedPropertyBrowsableForType(typeof(Image))]
        public static ImageSource GetAnimatedSource(DependencyObject obj)
        {
            return (ImageSource)obj.GetValue(AnimatedSourceProperty);
        }
        public static void SetAnimatedSource(DependencyObject obj, ImageSource value)
        {
            obj.SetValue(AnimatedSourceProperty, value);
        }
        public static readonly DependencyProperty AnimatedSourceProperty =
            DependencyProperty.RegisterAttached("AnimatedSource",
                typeof(ImageSource),
                MyType,
                new PropertyMetadata(null, OnStateChanged));
            
        // CHANGE Handling
        private static void OnStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The explicit cast means these properties may only be attached to an Image; on any
            // other DependencyObject the callback throws InvalidCastException.
            Image myImage = (Image)d;
            if (GetIsPlaying(myImage))
            {
                // The plain Source is cleared before ImageBehavior takes over, so the animated
                // source is supplied only through WpfAnimatedGif.
                myImage.Source = null;
                ImageSource myImageSource = GetAnimatedSource(myImage);
                ImageBehavior.SetAnimatedSource(myImage, myImageSource);
            }
            else
            {
                // The animation is detached first, then the static source is assigned directly, so
                // only one of the two sources is active at a time.
                ImageBehavior.SetAnimatedSource(myImage, null);
                myImage.Source = GetStaticSource(myImage);
            }
        }
    }    
}
