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
    }
}
