/*
 * Returns a function block's icon, loading it at most once per name and remembering both hits and
 * misses.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Imaging;
using Jalvador.PlugIns.IEC61131_3.NativeAPI;

namespace Jalvador.PlugIns.IEC61131_3.Services
{
    /// <summary>
    /// Function-block icons, keyed by the upper-case name and read from the HWDef\JalvadorIcons
    /// data folder.
    /// </summary>
    internal class JalvadorIconsCache
    {
        public BitmapSource GetIconFor(string functionBlockName)
        {
            var key = functionBlockName.ToUpper();
            // A cached null means no loadable file was found before, so the folder is not searched
            // again for that name.
            if (_images.ContainsKey(key))
                return _images[key];

            // The folder is built from K5IniHelper's data path on first use and reused afterwards.
            if(string.IsNullOrEmpty(_imagesPath))
            {
                var dataPath = K5IniHelper.GetDataPath();
                _imagesPath = Path.Combine(dataPath, "HWDef\\JalvadorIcons");
            }

            // Any extension matches, and Directory.GetFiles throws if the folder does not exist.
            // Files are tried in the order returned; one whose BitmapImage construction throws is
            // skipped for the next.
            var imgFiles = Directory.GetFiles(_imagesPath, $"{key}.*");
            foreach (var imgFile in imgFiles)
            {
                try
                {
                    var bitmap = new BitmapImage(new System.Uri(imgFile, System.UriKind.Absolute));
                    _images[key] = bitmap;
                    return bitmap;
                }
                catch(System.Exception)
                {
                    continue;
                }
            }

            _images[key] = null;
            return null;                       

        }

        private Dictionary<string, BitmapSource> _images = new Dictionary<string, BitmapSource>();
        private string _imagesPath = string.Empty;
    }
}
