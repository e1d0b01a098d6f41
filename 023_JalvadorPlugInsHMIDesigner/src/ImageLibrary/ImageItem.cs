/*
 * Represents one library image that can stand for a group of same-named files at different sizes
 * or in different categories. It is itself an ImageVariant. Once a second file of its group
 * appears, the item is listed among its own variants. BuildCategories orders the group by size.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Jalvador.BaseLib;

namespace Jalvador.PlugIns.HMIDesigner.ImageLibrary
{
    public class ImageItem : ImageVariant
    {
        /// <summary>
        /// Null until the first AddVariant call; HasVariants covers both the null and the empty
        /// case.
        /// </summary>
        protected List<ImageVariant> _variants;

        #region Folder : ImageFolder

        /// <summary>
        /// Gets the folder.
        /// </summary>
        /// <value>The folder.</value>
        public ImageFolder Folder { get; set; }
        #endregion

        public ImageItem(string name, string file, ImageFolder folder)
            : base(name, file)
        {
            Folder = folder;
        }

        #region Variants : IEnumerable<ImageVariant>

        /// <summary>
        /// Gets the variants.
        /// </summary>
        /// <value>The Variants.</value>
        public IEnumerable<ImageVariant> Variants
        {
            // Null when no variant was ever added, so callers check HasVariants first, as the
            // browser does.
            get { return _variants; }
        }
        #endregion

        #region HasVariants : bool 

        /// <summary>
        /// Gets a value indicating whether this instance has variants.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance has variants; otherwise, <c>false</c>.
        /// </value>
        public bool HasVariants
        {
            get { return _variants != null && _variants.Count > 0; }
        }
        #endregion

        /// <summary>
        /// Appends without checking for duplicates.
        /// </summary>
        public void AddVariant(ImageVariant v)
        {
            if (_variants == null)
            {
                _variants = new List<ImageVariant>();
            }

            _variants.Add(v);
        }

        /// <summary>
        /// Sorts variants by height, then width, then category, then name, with text compared
        /// ignoring case; with one variant or none, nothing changes. Example in width x height:
        /// 16x16, 32x16 and 16x32 order as 16x16, 32x16, 16x32, because height decides first.
        /// </summary>
        public void BuildCategories()
        {
            if (HasVariants && _variants.Count > 1)
            {
                // Sort by pixelSize and then Category and then by name

                _variants.Sort((x, y) =>
                {
                    if (x.PixelSize.Height > y.PixelSize.Height) // H
                    {
                        return 1;
                    }
                    else if (x.PixelSize.Height < y.PixelSize.Height) // H
                    {
                        return -1;
                    }
                    else if (x.PixelSize.Width > y.PixelSize.Width) //W
                    {
                        return 1;
                    }
                    else if (x.PixelSize.Width < y.PixelSize.Width) //W
                    {
                        return -1;
                    }
                    else
                    {
                        // Within one size, the category decides the order and the name only breaks
                        // a tie; a null category sorts before any text.
                        if (String.Compare(x.CategoryName, y.CategoryName, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            return String.Compare(x.Name, y.Name, StringComparison.OrdinalIgnoreCase);
                        }
                        else
                        {
                            return String.Compare(x.CategoryName, y.CategoryName, StringComparison.OrdinalIgnoreCase);
                        }
                    }
                });
            }
        }
    }
}
