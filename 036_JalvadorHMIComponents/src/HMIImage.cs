using System;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;

namespace Jalvador.HMIComponents
{
    /// <summary>
    /// An image file of a design, as IResourceManager finds, creates and imports them: its file
    /// name (relative to the design's image folder), pixel size and file size.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("HMIImage {FileName}")]
    public class HMIImage : INotifyPropertyChanged
    {
        public string FileName
        {
            get { return _fileName; }
            set { if (_fileName != value) { _fileName = value; NotifyPropertyChanged(); } }
        }

        public int Width
        {
            get { return _width; }
            set { if (_width != value) { _width = value; NotifyPropertyChanged(); } }
        }

        public int Height
        {
            get { return _height; }
            set { if (_height != value) { _height = value; NotifyPropertyChanged(); } }
        }

        public long FileSizeInKb
        {
            get { return _fileSizeInKb; }
            set { if (_fileSizeInKb != value) { _fileSizeInKb = value; NotifyPropertyChanged(); } }
        }

        /// <summary>
        /// The resource manager whose image folder holds the file.
        /// </summary>
        public IResourceManager Owner { get; set; }

        /// <summary>
        /// The image as its file holds it, loaded through the owner on first use (null without
        /// owner or file).
        /// </summary>
        public System.Drawing.Bitmap LoadedImage
        {
            get
            {
                if (_loadedImage == null && Owner != null)
                {
                    long size;
                    _loadedImage = Owner.LoadImage(FileName, out size);
                    if (_loadedImage != null)
                        NotifyPropertyChanged();
                }
                return _loadedImage;
            }
        }

        /// <summary>
        /// A small copy of the image (at most 64 pixels each way) for tooltips and lists.
        /// </summary>
        public System.Drawing.Image ThumbnailImage
        {
            get
            {
                if (_thumbnail == null && LoadedImage != null)
                {
                    var image = LoadedImage;
                    double scale = Math.Min(1.0, 64.0 / Math.Max(1, Math.Max(image.Width, image.Height)));
                    _thumbnail = new System.Drawing.Bitmap(image, Math.Max(1, (int)(image.Width * scale)), Math.Max(1, (int)(image.Height * scale)));
                }
                return _thumbnail;
            }
        }

        /// <summary>
        /// Forgets the loaded image after its file changed.
        /// </summary>
        public void Reload()
        {
            _loadedImage = null;
            _thumbnail = null;
            NotifyPropertyChanged(nameof(LoadedImage));
        }

        /// <summary>
        /// The format a file name's extension names, or null for an extension that is no image
        /// format ("a.GIF" gives Gif).
        /// </summary>
        public static ImageFormat ImageFormatFromExtension(string fileName)
        {
            switch ((System.IO.Path.GetExtension(fileName) ?? string.Empty).ToLowerInvariant())
            {
                case ".bmp": return ImageFormat.Bmp;
                case ".gif": return ImageFormat.Gif;
                case ".jpg":
                case ".jpeg": return ImageFormat.Jpeg;
                case ".png": return ImageFormat.Png;
                case ".ico": return ImageFormat.Icon;
                case ".tif":
                case ".tiff": return ImageFormat.Tiff;
                default: return null;
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        private string _fileName;
        private int _width;
        private int _height;
        private long _fileSizeInKb;
        private System.Drawing.Bitmap _loadedImage;
        private System.Drawing.Image _thumbnail;
    }
}
