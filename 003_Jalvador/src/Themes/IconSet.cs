namespace Jalvador.Themes
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    /// <summary>
    /// Base of every assembly's icon key list. A derived IconSet declares its icons as public
    /// static ResKey fields; a key is the resource key of the icon's image in the skin
    /// dictionaries (SwitchDPI puts the image for the current DPI there).
    /// </summary>
    public class IconSet
    {
        /// <summary>
        /// The key of one icon: its name, the IconSet type that owns it (which also names the
        /// assembly its image files are in), its logical size, and its image files, each with
        /// the lowest screen DPI it is meant for. Two keys are equal when owner and name are.
        /// </summary>
        public class ResKey : ComponentResourceKey
        {
            private readonly int _width;
            private readonly int _height;
            private readonly Tuple<int, string>[] _images;

            public ResKey(string name, Type owner, int width, int height, params Tuple<int, string>[] images)
                : base(owner, name)
            {
                _width = width;
                _height = height;
                _images = images ?? new Tuple<int, string>[0];
            }

            internal string Name => (string)ResourceId;

            internal Size RenderSize => new Size(_width, _height);

            /// <summary>
            /// The file meant for dpi: the one with the highest DPI not above dpi, or the first
            /// file when dpi is below them all. Null when the key has no file.
            /// </summary>
            internal string FileForDpi(int dpi)
            {
                Tuple<int, string> best = null;
                foreach (Tuple<int, string> image in _images)
                {
                    if (image.Item1 <= dpi && (best == null || image.Item1 > best.Item1))
                        best = image;
                }
                return (best ?? _images.FirstOrDefault())?.Item2;
            }
        }

        /// <summary>
        /// The icon each image was made for, so GetRenderSize can give the icon's logical size.
        /// </summary>
        private static readonly ConditionalWeakTable<ImageSource, ResKey> s_imageKeys = new ConditionalWeakTable<ImageSource, ResKey>();

        /// <summary>
        /// The key named id among the static keys of iconSetType, or null.
        /// </summary>
        protected static ResourceKey FindKeyById(Type iconSetType, string id)
        {
            return GetKeys(iconSetType).FirstOrDefault(k => k.Name == id);
        }

        /// <summary>
        /// The logical size of an icon image made by SwitchDPI (its key's width and height), or
        /// Size.Empty for any other image.
        /// </summary>
        public static Size GetRenderSize(ImageSource image)
        {
            if (image != null && s_imageKeys.TryGetValue(image, out ResKey key))
                return key.RenderSize;
            return Size.Empty;
        }

        /// <summary>
        /// Puts into dictionary, under each key of iconSetType, the image of that icon meant for
        /// dpi. An image that cannot be loaded leaves the entry as it was.
        /// </summary>
        public static void SwitchDPI(Type iconSetType, ResourceDictionary dictionary, int dpi)
        {
            if (iconSetType == null)
                throw new ArgumentNullException(nameof(iconSetType));
            if (dictionary == null)
                throw new ArgumentNullException(nameof(dictionary));

            foreach (ResKey key in GetKeys(iconSetType))
            {
                ImageSource image = LoadImage(key, key.FileForDpi(dpi));
                if (image != null)
                    dictionary[key] = image;
            }
        }

        private static IEnumerable<ResKey> GetKeys(Type iconSetType)
        {
            return iconSetType.GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)
                .Where(f => typeof(ResKey).IsAssignableFrom(f.FieldType))
                .Select(f => (ResKey)f.GetValue(null))
                .Where(k => k != null);
        }

        /// <summary>
        /// Loads file from the Images folder of the assembly that holds the key's owner type;
        /// .svg files through SvgImageSource, others as bitmaps.
        /// </summary>
        private static ImageSource LoadImage(ResKey key, string file)
        {
            if (string.IsNullOrEmpty(file))
                return null;

            string uri = string.Format("pack://application:,,,/{0};component/Images/{1}", key.TypeInTargetAssembly.Assembly.GetName().Name, file);
            ImageSource image;
            try
            {
                if (file.EndsWith(".svg", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".svgz", StringComparison.OrdinalIgnoreCase))
                {
                    image = new SvgImageSource().FromUri(uri);
                }
                else
                {
                    var bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    bitmap.UriSource = new Uri(uri, UriKind.Absolute);
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    bitmap.EndInit();
                    bitmap.Freeze();
                    image = bitmap;
                }
            }
            catch (Exception)
            {
                return null;
            }

            if (image != null)
                s_imageKeys.Add(image, key);
            return image;
        }
    }
}
