/*
 * Finds a zip pack of what's-new content for one language in a WhatsNew folder beside the
 * assembly, extracts it under the application data folder, and lets AnnouncementList load it from
 * there. The constructor picks the language from the current thread's UI culture and unpacks
 * straight away. If that culture has no pack file, the en-GB pack is used instead. A marker file
 * next to the content folder stores pack details, and extraction is skipped when SimplePackInfo
 * says they match the current pack. ReadContent uses whatever folder the constructor got, which is
 * null when no pack file exists.
 */
namespace Jalvador.MotionPerfect.WhatsNew
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Reflection;
    using System.Threading;

    using ICSharpCode.SharpZipLib.Zip;

    using Jalvador.MotionPerfect.Properties;
    using Jalvador.SharedLibrary;
    using Jalvador.SharedLibrary.Pack;
    using Jalvador.SharedLibrary.WhatsNew;

    public class WhatsNewContentManager
    {  
        #region fields
        ///<summary>
        ///A full unpacked path of the content folder
        /// </summary>
        private string _unpackedContentFolder;

        static string ContentFolder = "Content";
        #endregion

        #region constants
        internal const string PackFileExtension = "twnpck";
        /// <summary>
        /// The {0} slot takes a culture name, so "en-GB" gives "WhatsNew.en-GB.twnpck".
        /// </summary>
        internal const string ContentPackFileTemplate = "WhatsNew.{0}." + PackFileExtension;

        static string WhatsNewFolder = "WhatsNew";
        #endregion

        #region Static Methods

        /// <summary>
        /// PGet content folder fullname, and create it if it does not exist.
        /// </summary>
        /// <returns>full name of unpacked sub folder</returns>
        public static string GetContentFolder()
        {
            // This gives the application data folder plus WhatsNew\Content, and it creates each
            // missing level on the way.
            return GetContentFolder(Path.Combine(WhatsNewFolder, ContentFolder));
        }

        /// <summary>
        /// PGet sub folder fullname, and create it if it does not exist.
        /// If sub folder is null or empty string, then return AppData folder absolute name.
        /// </summary>
        /// <returns>full name of unpacked sub folder</returns>
        internal static string GetContentFolder(string subFolder)
        {
            // The application data folder is created first, then the sub folder below it, so the
            // returned path exists on return; a null or empty subFolder returns the base folder
            // alone.
            string res = AppFolders.s_AppDataAbsFolder;
            if (!Directory.Exists(res))
            {
                Directory.CreateDirectory(res);
            }

            if (!string.IsNullOrEmpty(subFolder))
            {
                res = Path.Combine(res, subFolder);
                if (!Directory.Exists(res))
                {
                    Directory.CreateDirectory(res);
                }
            }

            return res;
        }

        private static string GetPackFileName(string lang)
        {
            // Pack files are read from beside the assembly that holds this type, not from the
            // application data folder where they get unpacked.
            return Path.Combine(
                Path.GetDirectoryName(typeof(WhatsNewContentManager).Assembly.Location),
                WhatsNewFolder,
                string.Format(ContentPackFileTemplate, lang));
        }

        private static string UnpackContent(CultureInfo culture = null)
        {
            // A null culture picks en-GB; for example, "de-DE" falls back to WhatsNew.en-GB.twnpck
            // when WhatsNew.de-DE.twnpck does not exist.
            string lang = culture?.Name ?? "en-GB";
            string packFilename = GetPackFileName(lang);

            if (!File.Exists(packFilename) && lang != "en-GB")
            {
                packFilename = GetPackFileName("en-GB");
            }

            // If even the en-GB pack is missing, null is returned and the content folder is not
            // touched.
            if (File.Exists(packFilename))
            {
                string unpackFolder = GetContentFolder();

                if (!Directory.Exists(unpackFolder))
                {
                    Directory.CreateDirectory(unpackFolder);
                }

                SimplePackInfo newPck = SimplePackInfo.CreateFor(packFilename);
                // The marker file sits next to the content folder, not inside it, for example
                // ...\WhatsNew\Content.unpack.
                string unpackPck = unpackFolder + ".unpack";
                SimplePackInfo currPck = SimplePackInfo.Load(unpackPck);
                // The folder is cleaned and re-extracted only when the new pack info does not
                // match the stored one; the marker is written only after ExtractZip returns.
                if (!newPck.Match(currPck))
                {
                    DirectoryCleanupList.CleanupFolder(unpackFolder);
                    FastZip zip = new FastZip();
                    zip.ExtractZip(packFilename, unpackFolder, null);
                    newPck.Write(unpackPck);
                }

                return unpackFolder;
            }

            return null;
        }

        #endregion
        //==================

        #region constructors

        public WhatsNewContentManager()
        {
            // The language comes from the UI culture of the thread that constructs the manager.
            var uiCulture = Thread.CurrentThread.CurrentUICulture;
            //Unpack the release notes content into content folder
            _unpackedContentFolder = UnpackContent(uiCulture);
        }


        #endregion
        //==================

        #region methods

        public AnnouncementList ReadContent()
        {
            AnnouncementList res = new AnnouncementList();
            List<string> missingFiles;
            // The list of missing files from Load is dropped; the caller only gets the
            // announcements.
            res.Load(_unpackedContentFolder, false, out missingFiles);
            return res;
            
        }

        #endregion
        //==================

    }
}
