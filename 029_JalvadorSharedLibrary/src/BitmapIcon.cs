using System;
using System.Windows.Media.Imaging;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// A bitmap named by a URI (a pack URI of an assembly's image or a file), handed to WPF as an image source.
    /// </summary>
    public class BitmapIcon
    {
        public Uri UriSource { get; set; }

        /// <summary>
        /// The image UriSource names, loaded on each read; null while no source is set.
        /// </summary>
        public BitmapSource WPFBitmap
        {
            get { return UriSource == null ? null : new BitmapImage(UriSource); }
        }
    }
}
