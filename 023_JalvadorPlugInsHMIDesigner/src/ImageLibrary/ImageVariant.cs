/*
 * Describes one image file in the image library as a bindable item: name, category, extension,
 * picked state and the file URI it is loaded from, each raising a change notification only when
 * the value actually changes. The pixel size is read lazily by decoding the image through that URI
 * the first time it is requested, and SizeToString formats it for display.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media.Imaging;
using Jalvador.BaseLib;

namespace Jalvador.PlugIns.HMIDesigner.ImageLibrary
{
    [DebuggerDisplay("ImageVariant, Name = {Name}, CategoryName = {CategoryName}, Size= {PixelSize}")]
    public class ImageVariant : NotifyPropertyChangedBase, INamed
    {
        #region Members & Properties

        string _name;
        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    NotifyPropertyChanged(nameof(Name));
                }
            }
        }

        string _categoryName;
        public string CategoryName
        {
            get { return _categoryName; }
            set
            {
                if (_categoryName != value)
                {
                    _categoryName = value;
                    NotifyPropertyChanged(nameof(CategoryName));
                }
            }
        }

        string _nameExtension;
        public string NameExtension
        {
            get { return _nameExtension; }
            set
            {
                if (_nameExtension != value)
                {
                    _nameExtension = value;
                    NotifyPropertyChanged(nameof(NameExtension));
                }
            }
        }

        /// <summary>
        /// Cached pixel size; stays at its default 0 x 0 until a decode succeeds.
        /// </summary>
        Size _size;
        /// <summary>
        /// Set only after a successful decode, so a failed read leaves it false and the next
        /// PixelSize access tries to decode again.
        /// </summary>
        bool _sizeRead = false;
        public Size PixelSize
        {
            get
            {
                // Decoding creates a BitmapImage from ImageUri; any exception (missing or
                // unreadable file) is swallowed and the getter returns the current cached size, 0
                // x 0 if no decode has succeeded yet.
                if (!_sizeRead)
                {
                    try
                    {
                        var bmImage = new BitmapImage(ImageUri);
                        _size = new Size(bmImage.PixelWidth, bmImage.PixelHeight);
                        _sizeRead = true;
                    }
                    catch
                    {
                        _sizeRead = false;
                    }
                }
                return _size;
            }
        }

        Uri _imageUri;
        public Uri ImageUri
        {
            get { return _imageUri; }
            set
            {
                if (_imageUri != value)
                {
                    _imageUri = value;
                    NotifyPropertyChanged(nameof(ImageUri));
                }
            }
        }

        bool _isPicked;
        public bool IsPicked
        {
            get { return _isPicked; }
            set
            {
                if (_isPicked != value)
                {
                    _isPicked = value;
                    NotifyPropertyChanged(nameof(IsPicked));
                }
            }
        }

        public string File { get; private set; }

        public ImageVariant(string name, string file)
        {
            _name = name;
            File = file;
            ImageUri = new Uri("file:///" + file);
        }

        /// <summary>
        /// Reads PixelSize, which may trigger the lazy decode; a 640 by 480 image gives "640 x
        /// 480", an unreadable file gives "0 x 0".
        /// </summary>
        public static string SizeToString(ImageVariant v)
        {
            return string.Format("{0} x {1}", v.PixelSize.Width, v.PixelSize.Height);
        }


        #endregion
    }

}
