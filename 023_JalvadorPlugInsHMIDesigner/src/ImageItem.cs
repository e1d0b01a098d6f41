using System;
using System.IO;
using System.Windows;
using System.ComponentModel;
using System.Xml;
using Jalvador.BaseLib;
using static Jalvador.BaseLib.Extensions;
using Jalvador.HMIComponents;
using Jalvador.PlugIns.HMIDesigner.Properties;
using Jalvador.SharedLibrary;
using Jalvador.TGDLib;
using System.Runtime.CompilerServices;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// Image file and associated properties
    /// </summary>
    public class ImageItem: IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Create an Image object to be associated with the specified parent, <see cref="DesignItem"/>
        /// </summary>
        /// <param name="parent">parent <see cref="DesignItem"/>, cannot be null</param>
        public ImageItem(DesignItem parent)
        {
            // Parent is required because FileNameAndPath, GetWarningMsg and both loaders
            // dereference it without checking.
            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }

            _parent = parent;
        }

        /// <summary>
        /// Image loaded from the associated Media File.
        /// </summary>
        public HMIImage Image
        {
            get { return _image; }
            set
            {
                // Assigning the same instance does nothing, so the handler is never attached
                // twice.
                if (!ReferenceEquals(_image, value))
                {
                    if (_image != null)
                    {
                        // Detach from the old image so its later changes no longer recompute this
                        // item's warning.
                        _image.PropertyChanged -= OnImagePropertyChanged;
                    }
                    _image = value;
                    if (_image != null)
                    {
                        _image.PropertyChanged += OnImagePropertyChanged;
                        // A non-null image recomputes WarningMsg at once, because the handler only
                        // reacts to later changes.
                        UpdateStatus();
                    }
                    else
                    {
                        // The "Image" key also serves as the property name, so listeners see this
                        // as a change of Image.
                        NotifyPropertyChanged(_keyImage);
                    }
                }
            }
        }

        /// <summary>
        /// Relative file name and path
        /// </summary>
        public string FileNameAndPath
        {
            get
            {
                // Requires Image to be set; a null Image throws here.
                return _parent.Owner.GetItemFullPathName(Image.FileName);
            }
        }

        /// <summary>
        /// Parent device if <see cref="DesignItem"/>
        /// </summary>
        public DesignItem Device { get { return _parent; } }

        /// <summary>
        /// New items count as in use until told otherwise.
        /// </summary>
        private bool _isInUse = true;

        /// <summary>
        /// Gets or sets indicator if this image has been used by the device.
        /// </summary>
        public bool IsInUse
        {
            get { return _isInUse; }
            set
            {
                if (this._isInUse != value)
                {
                    this._isInUse = value;
                    NotifyPropertyChanged(nameof(IsInUse));
                }
            }
        }
        /// <summary>
        /// Gets or sets signature of the image if any
        /// </summary>
        public string Signature
        {
            get { return _signature; }
            set
            {
                if (value != _signature)
                {
                    _signature = value;
                    NotifyPropertyChanged(_keySignature);
                    // IsEncrypted follows Signature: any non-empty signature marks the image
                    // encrypted and null or "" clears it. Listeners get Signature before
                    // IsEncrypted.
                    IsEncrypted = !String.IsNullOrEmpty(_signature);
                }
            }
        }

        /// <summary>
        /// Gets whether the image is encrypted with a signature
        /// </summary>
        public bool IsEncrypted
        {
            get { return _isEncrypted; }
            // Private so that IsEncrypted can change only through Signature.
            private set
            {
                if (value != _isEncrypted)
                {
                    _isEncrypted = value;
                    NotifyPropertyChanged(nameof(IsEncrypted));
                }
            }
        }

     

        #region private members ...

	    private HMIImage _image;
        private DesignItem _parent;

        private string _signature;

        private bool _isEncrypted;

        /// <summary>
        /// Compared with a strict greater-than, so 128 KB passes and 129 KB warns.
        /// </summary>
        private const int MaxKbImageLimit = 128; //kilo bytes

        #endregion

        #region Public members ...

        /// <summary>
        /// key name for file
        /// </summary>
        public const string _keyFileName = "File";
	    /// <summary>
        /// key name for image
        /// </summary>
        public const string _keyImage = "Image";
        /// <summary>
        /// key name for signature value
        /// </summary>
        public const string _keySignature = "Signature";

        #endregion


        void OnImagePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only these two image properties can change the dimensions or size used for the
            // warning.
            if ((e.PropertyName == "LoadedImage") || (e.PropertyName == "@Parameters"))
            {
                UpdateStatus();
            }
        }

        /// <summary>
        /// Returns at most one message. Exceeding the screen in either dimension wins over the
        /// file-size check, and null means within limits. For example, on an 800x480 screen a
        /// 1024x300 image gives the page-size message even if the file is 200 KB.
        /// </summary>
        public string GetWarningMsg(int imageW, int imageH, long fileInKb, string resKeyAppendix)
        {
            if (imageW > _parent.Device.ScreenSize.Width ||
                imageH > _parent.Device.ScreenSize.Height)
            {
                return String.Format(Localizable.ResourceManager.GetString("StrImageExceedsPageSize", resKeyAppendix, Localizable.Culture),
                    imageW, imageH, _parent.Device.ScreenSize.Width, _parent.Device.ScreenSize.Height);
            }
            if (fileInKb > MaxKbImageLimit)
            {
                return String.Format(Localizable.ResourceManager.GetString("StrImageExceedsSize", resKeyAppendix, Localizable.Culture),
                    fileInKb, MaxKbImageLimit);
            }
            return null;
        }
        
        private void UpdateStatus()
        {
            if (this._image != null)
            {
                // No appendix is passed, so the status uses the plain resource text.
                WarningMsg = GetWarningMsg(_image.Width, _image.Height, _image.FileSizeInKb, null);
            }
            else
            {
                WarningMsg = null;
            }
        }

        string _warningMsg;
        public string WarningMsg
        {
            get { return this._warningMsg; }
            set
            {
                if (value != this._warningMsg)
                {
                    this._warningMsg = value;
                    NotifyPropertyChanged(nameof(WarningMsg));
                }
            }
        }

        #region INotifyPropertyChanged Members ...

        /// <summary>
        /// Clean up resource when this ImageItem object is no longer in use.
        /// </summary>
        public void Dispose()
        {
            
        }

        public event PropertyChangedEventHandler PropertyChanged;
        #region INotifyPropertyChanged Members

        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Save and Load ...
	    /// <summary>
        /// Saves this object to xml.
        /// </summary>
        public void SaveAsXml(IXmlWriter sw)
        {
            sw.WriteStartElement(_keyImage);

            // Requires Image to be set; FileName is written without a null check.
            sw.WriteAttributeString(_keyFileName, Image.FileName);

            // An empty signature is omitted; the loaders turn a missing or empty attribute back
            // into null, so a save and load round-trip keeps IsEncrypted false.
            if (!string.IsNullOrEmpty(Signature))
            {
                sw.WriteAttributeString(_keySignature, Signature);
            }
            
            sw.WriteEndElement();
        }

        /// <summary>
        /// Initializes data of this obj loading from Xml data.
        /// </summary>
        /// <param name="element">XmlElement</param>
        public void LoadFromXml(XmlElement element)
        {
            // GetAttribute returns an empty string for an absent attribute, so a missing File
            // attribute is rejected below as well.
            string filename = element.GetAttribute(_keyFileName);

            if (string.IsNullOrEmpty(filename))
            {
                throw new ApplicationException(Localizable.MsgFileNameCannotBeNullOrEmpty);
            }

            // Image is set before Signature, so the warning is computed before any encryption
            // change is raised.
            Image = Device.Owner.GetOrCreateImageFor(filename);
            string signature = element.GetAttribute(_keySignature);
            Signature = String.IsNullOrEmpty(signature) ? null : signature;
        }

        /// <summary>
        /// Creates and initializes an <see cref="ImageItem"/> from Xml.
        /// </summary>
        /// <param name="parent">Parent Device item</param>
        /// <param name="element">XmlElement</param>
        /// <returns><see cref="ImageItem"/> initialized from Xml.</returns>
        public static ImageItem FromXML(DesignItem parent, XmlElement element)
        {
            // The constructor rejects a null parent before any XML is read.
            ImageItem item = new ImageItem(parent);
            item.LoadFromXml(element);
            return item;
        }

        /// <summary>
        /// Initializes data of this obj loading from Xml data.
        /// </summary>
        public void LoadFromXml(XmlReader reader)
        {
            reader.ReadXmlNode((n, v) =>
                {
                    switch (n)
                    {
                        case _keyFileName:
                            {
                                // The file name is read from the reader, not from the callback
                                // value.
                                string filename = reader.Value;

                                if (string.IsNullOrEmpty(filename))
                                {
                                    throw new ApplicationException(Localizable.MsgFileNameCannotBeNullOrEmpty);
                                }

                                Image = Device.Owner.GetOrCreateImageFor(filename);
                            }
                            break;
                        case _keySignature:
                            Signature = string.IsNullOrEmpty(v) ? null : v;
                            break;
                        default:
                            // Names other than File and Signature are passed back to the reader
                            // instead of being consumed here.
                            return XmlNodeReadResult.Proceed;
                    }
                    return XmlNodeReadResult.Continue;
                }, null);
        }

        /// <summary>
        /// Creates and initializes an <see cref="ImageItem"/> from Xml.
        /// </summary>
        /// <param name="parent">Parent device item</param>
        /// <param name="reader">Xml reader</param>
        /// <returns><see cref="ImageItem"/> initialized from Xml.</returns>
        public static ImageItem FromXML(DesignItem parent, XmlReader reader)
        {
            ImageItem item = new ImageItem(parent);
            item.LoadFromXml(reader);
            return item;
        }
        #endregion
        #endregion

    }
}
