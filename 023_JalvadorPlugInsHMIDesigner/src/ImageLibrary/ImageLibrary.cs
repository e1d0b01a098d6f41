/*
 * Holds the image folders found under one root directory and lists their images. Load scans the
 * root's immediate subdirectories through ImageFolder.FromDirectory, and EnumerateImages then
 * walks the loaded folders.
 */
using System.Collections.Generic;
using System.IO;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.HMIDesigner.ImageLibrary
{
    public class ImageLibrary : NotifyPropertyChangedBase
    {   
        #region Folders : List<ImageFolder>

        private List<ImageFolder> _folders;

        /// <summary>
        /// Gets the folders.
        /// </summary>
        /// <value>The folders.</value>
        public List<ImageFolder> Folders
        {
            get { return _folders; }
            set
            {
                if (_folders != value)
                {
                    _folders = value;
                    NotifyPropertyChanged("Folders");
                }
            }
        }
        #endregion

        #region Constructor/Destructor...
        public ImageLibrary()
        {
        }
        #endregion 

        #region Functions ...

        /// <summary>
        /// Does nothing when path does not exist, keeping any earlier Folders. Otherwise the list
        /// is built in the field, and one change notification is sent once it is full.
        /// Subdirectories without images are left out.
        /// </summary>
        public void Load(string path)
        {
            if (Directory.Exists(path))
            {
                _folders = new List<ImageFolder>();

                foreach (var d in Directory.EnumerateDirectories(path))
                {
                    var f = ImageFolder.FromDirectory(d);
                    if (f != null)
                    {
                        _folders.Add(f);
                    }
                }

                NotifyPropertyChanged("Folders");
            }
        }

        #endregion

        /// <summary>
        /// Lazily yields the top-level items of each folder in folder order; variants are not
        /// listed separately. Yields nothing before Load.
        /// </summary>
        public IEnumerable<ImageItem> EnumerateImages()
        {
            if (_folders != null)
            {
                foreach(var folder in _folders)
                {
                    foreach(var image in folder.Images)
                    {
                        yield return image;
                    }
                }
            }
        }
    }
}
