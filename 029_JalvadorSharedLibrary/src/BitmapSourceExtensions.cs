using System.Windows.Media.Imaging;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// image.ImageAsBase64() as its callers write it: Base64ToImageExtension.ImageAsBase64 (PNG, Base64).
    /// </summary>
    public static class BitmapSourceExtensions
    {
        public static string ImageAsBase64(this BitmapSource image)
        {
            return Base64ToImageExtension.ImageAsBase64(image);
        }
    }
}
