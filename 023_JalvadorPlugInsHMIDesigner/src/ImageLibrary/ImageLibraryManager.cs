/*
 * Provides the standard image library, which ships as a zip pack next to the assembly and is
 * extracted into a data folder. The shared Instance unpacks the pack when it is created. StdLib
 * then loads that folder on first use and caches the result.
 */
using System.IO;
using System.Reflection;
using ICSharpCode.SharpZipLib.Zip;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Pack;

namespace Jalvador.PlugIns.HMIDesigner.ImageLibrary
{
    public class ImageLibraryManager
    {
        private static string ImageLibFolder = "ImageLib";

        private static string StdImageLib = "StdLib";

        internal const string LibraryPackFileExtension = "tlbpck";

        internal const string StdLibraryPackFile = "HmiImageStdLib." + LibraryPackFileExtension;

        public static string GetStdLibFolder()
        {
            return RootItem.GetDataPath(Path.Combine(ImageLibFolder, StdImageLib));
        }

        /// <summary>
        /// Returns the data folder, or null when the pack file is missing. It extracts only when
        /// the info made for the pack does not match the info saved in a marker file. The folder is
        /// emptied first, and the marker is written only after extraction, so an interrupted run
        /// leaves a mismatch and the next run extracts again.
        /// </summary>
        private static string UnpackStdLibrary()
        {
            string origPackPath = Path.Combine(Path.GetDirectoryName(typeof(ImageLibrary).Assembly.Location), ImageLibFolder, StdImageLib, StdLibraryPackFile);

            if (File.Exists(origPackPath))
            {
                var destPath = GetStdLibFolder();

                if (!Directory.Exists(destPath))
                {
                    Directory.CreateDirectory(destPath);
                }

                var correctUnpackInfo = SimplePackInfo.CreateFor(origPackPath);

                // The marker path is the folder path plus .unpack, so the marker lies outside the
                // folder that gets emptied.
                var currUnpackInfoPath = destPath + ".unpack";

                var currUnpackInfo = SimplePackInfo.Load(currUnpackInfoPath);

                if (!correctUnpackInfo.Match(currUnpackInfo))
                {
                    DirectoryCleanupList.CleanupFolder(destPath);

                    var zp = new FastZip();
                    zp.ExtractZip(origPackPath, destPath, null);

                    correctUnpackInfo.Write(currUnpackInfoPath);
                }

                return destPath;
            }

            return null;
        }

        /// <summary>
        /// Created once, on first use of the class, which runs the unpack step.
        /// </summary>
        public static ImageLibraryManager Instance { get; } = new ImageLibraryManager();

        private string _unpackedStdLibFolder;

        public ImageLibraryManager()
        {
            _unpackedStdLibFolder = UnpackStdLibrary();
        }

        private ImageLibrary _stdLib;

        /// <summary>
        /// Null when no pack was found; otherwise it is loaded once from the data folder and then
        /// reused.
        /// </summary>
        public ImageLibrary StdLib
        {
            get
            {
                if(_unpackedStdLibFolder == null)
                {
                    return null;
                }

                if (_stdLib == null)
                {
                    _stdLib = new ImageLibrary();
                    _stdLib.Load(GetStdLibFolder());
                }
                return _stdLib;
            }
        }
    }
}
