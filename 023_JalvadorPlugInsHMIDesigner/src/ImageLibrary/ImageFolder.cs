/*
 * Builds one folder of the image library from the image files that sit directly inside a
 * directory. Files whose names differ only by trailing size digits (such as 16, 32 or 32x32) or by
 * a bracketed category share a lowercased name template. The first file found for a template
 * becomes an ImageItem in Images, and later files with that template become its variants. Once
 * every file is read, the constructor sorts each item's variants and points each item back at this
 * folder. A directory with no image files gives no folder at all.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Jalvador.BaseLib;

namespace Jalvador.PlugIns.HMIDesigner.ImageLibrary
{
   public class ImageFolder : NotifyPropertyChangedBase, INamed
   {
#region Path : string 

      /// <summary>
      /// Gets the path.
      /// </summary>
      /// <value>The path.</value>
      public string Path { get; private set; }
      #endregion 

      #region Name : string 
      private string _name;

      /// <summary>
      /// Gets the name.
      /// </summary>
      /// <value>The name.</value>
      public string Name
      {
         get { return _name; }
         set
         {
            if (_name != value)
            {
               _name = value;
               NotifyPropertyChanged("Name");
            }
         }
      }
#endregion 

      #region Images : List<ImageItem> 

      private List<ImageItem> _images;

      /// <summary>
      /// Gets the images.
      /// </summary>
      /// <value>The images.</value>
      public List<ImageItem> Images
      {
         get { return _images; }
         set
         {
            if (_images != value)
            {
               _images = value;
               NotifyPropertyChanged("Images");
            }
         }
      }
        #endregion 

      #region Constructors...

        /// <summary>
        /// Sorts each item's variants and sets its Folder, which FromDirectory leaves null when it
        /// creates the items. A null list is accepted and leaves Images null.
        /// </summary>
        public ImageFolder(string name, string path, List<ImageItem> images)
        {
            Images = images;
            Name = name;
            Path = path;

            if (images != null)
            {
                foreach (ImageItem i in images)
                {
                    i.BuildCategories();
                    i.Folder = this;
                }
            }
        }

        /// <summary>
        /// Leaves Name and Images null.
        /// </summary>
        public ImageFolder(string path)
        {
            Path = path;
        }

        private void Clear()
        {
            Images = null;
        }

        /// <summary>
        /// Matches by extension alone, ignoring case: .png, .jpg, .jpeg and .gif.
        /// </summary>
        private static bool IsImageFile(string f)
        {
            if (f.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            else if (f.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            else if (f.EndsWith(".jpeg", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            else if (f.EndsWith(".gif", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns null when the directory is missing or holds no image files, so callers can skip
        /// it. Only files at the top level are read; subdirectories are not searched.
        /// </summary>
        internal static ImageFolder FromDirectory(string directory)
        {
            ImageFolder ret = null;

            if (Directory.Exists(directory))
            {
                // Maps each lowercased name template to the first item created for it, so
                // Icon16.png and ICON32.png end up in one item.
                var imageItemLookup = new Dictionary<string, ImageItem>();

                List<ImageItem> images = null;
                // File order comes from the file system unsorted. It decides which file becomes
                // the item itself, while the order of the variants is set later by
                // BuildCategories.
                foreach (var f in Directory.EnumerateFiles(directory))
                {
                    if (IsImageFile(f))
                    {
                        if (images == null)
                        {
                            images = new List<ImageItem>(128);
                        }

                        var name = System.IO.Path.GetFileNameWithoutExtension(f);

                        string catName;
                        var nameTemplate = GetNameTemplate(name, out catName).ToLower();

                        ImageItem item;

                        if (imageItemLookup.TryGetValue(nameTemplate, out item))
                        {
                            // On the first duplicate the item adds itself as a variant, so
                            // Variants lists every file of the group, including the first one.
                            if (item.HasVariants == false)
                            {
                                item.AddVariant(item);
                            }

                            item.AddVariant(new ImageVariant(name, f) { CategoryName = catName });
                        }
                        else
                        {
                            var imageItem = new ImageItem(name, f, null) { CategoryName = catName };

                            images.Add(imageItem);
                            imageItemLookup.Add(nameTemplate, imageItem);
                        }
                    }
                }

                if (images != null)
                {
                    // The folder is named after the directory's last path segment, with any
                    // extension-like suffix dropped.
                    ret = new ImageFolder(System.IO.Path.GetFileNameWithoutExtension(directory), directory, images);
                }
            }

            return ret;
        }

        /// <summary>
        /// Splits a file name into the template that groups variants and, through variantName, the
        /// text inside [ ]. Trailing digits and digit-x-digit size parts before the bracket (or
        /// before the end) are cut off. Example: Arrow32x32 gives Arrow with no category, and
        /// Arrow32[Dark] gives Arrow with category Dark.
        /// </summary>
        private static string GetNameTemplate(string nameOnly, out string variantName)
        {
            string categoryName = null;
            int categoryStart = nameOnly.IndexOf('[');
            if (categoryStart >= 0)
            {
                var categoryEnd = nameOnly.IndexOf(']');
                // A missing ] means the category runs to the end of the name.
                if (categoryEnd < 0)
                {
                    categoryEnd = nameOnly.Length;
                }

                categoryName = nameOnly.Substring(categoryStart + 1, categoryEnd - categoryStart - 1);
            }
            else
            {
                categoryStart = nameOnly.Length;
            }

            var location = categoryStart;
            // Walks left over digits. An x or X is skipped only when a digit stands to its left,
            // so Box stays Box and does not become Bo.
            while (location > 0)
            {
                char c = nameOnly[location - 1];
                if (char.IsDigit(c))
                {
                    --location;
                }
                else if (location > 1 && char.ToUpper(c) == 'X' && char.IsDigit(nameOnly[location - 2]))
                {
                    location -= 2;
                }
                else
                {
                    break;
                }
            }

            variantName = categoryName;
            // A name made only of size digits with no category, such as 32x32, is kept whole so
            // that it does not get an empty template.
            if (location == 0 && variantName == null)
            {
                // Whole thing Dims
                location = nameOnly.Length;
            }

            if (location != nameOnly.Length)
            {
                // Return withot digits
                return nameOnly.Substring(0, location);
            }
            else
            {
                // just have whole name
                return nameOnly;
            }
        }

        #endregion 
    }
}
