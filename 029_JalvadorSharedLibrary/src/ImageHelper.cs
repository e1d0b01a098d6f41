using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Images kept in the skin's resources under icon keys: the image the current skin and DPI
    /// give for a key, or an Image that follows the key when the skin changes.
    /// </summary>
    public static class ImageHelper
    {
        /// <summary>
        /// Looks the key up from the element (when given) and otherwise from the application;
        /// null when the key is unknown or names no image.
        /// </summary>
        public static ImageSource LoadCurrentImageFromResources(object resourceKey, FrameworkElement element = null)
        {
            if (resourceKey == null)
                return null;
            object resource = element != null ? element.TryFindResource(resourceKey) : null;
            if (resource == null && Application.Current != null)
                resource = Application.Current.TryFindResource(resourceKey);
            return resource as ImageSource;
        }

        /// <summary>
        /// The image shows the resource of the key and follows it when the skin changes.
        /// </summary>
        public static void SetSourceResourceKey(Image image, object resourceKey)
        {
            if (image == null)
                return;
            if (resourceKey == null)
                image.ClearValue(Image.SourceProperty);
            else
                image.SetResourceReference(Image.SourceProperty, resourceKey);
        }
    }
}
