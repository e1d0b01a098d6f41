using System.IO;
using Jalvador.BaseLib;
using Jalvador.HMIComponents;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// An entry of the image picker: an image of the design, or a file about to be imported into
    /// it (Image null), possibly under another name than its file's.
    /// </summary>
    public class HMIImageHost : NotifyPropertyChangedBase
    {
        private string _fileName;
        private long? _crc32;

        public HMIImageHost(HMIImage image, string filePath)
        {
            Image = image;
            FilePath = filePath;
            _fileName = image != null ? image.FileName : Path.GetFileName(filePath);
        }

        public HMIImage Image { get; private set; }

        /// <summary>
        /// Full path of the image's file.
        /// </summary>
        public string FilePath { get; private set; }

        /// <summary>
        /// The name the image has (or will have) in the design.
        /// </summary>
        public string FileName
        {
            get { return _fileName; }
            set
            {
                if (_fileName != value)
                {
                    _fileName = value;
                    NotifyPropertyChanged();
                    NotifyPropertyChanged(nameof(IsRenamed));
                }
            }
        }

        /// <summary>
        /// The image goes into the design under another name than its file's.
        /// </summary>
        public bool IsRenamed => !string.Equals(_fileName, Path.GetFileName(FilePath), System.StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// CRC32 of the file's content (0 for a missing file).
        /// </summary>
        public long Crc32
        {
            get
            {
                if (!_crc32.HasValue)
                    _crc32 = File.Exists(FilePath) ? ImageTools.GetFileCrc32(FilePath) : 0;
                return _crc32.Value;
            }
        }

        public override string ToString() => _fileName;
    }
}
