/*
 * Describes the hidden, single GLOBAL_DATA project item tied to ProgramType_t.STATION. The
 * constructor passes its fixed name, the .xml extension, the program-system icon and its
 * capabilities to FixedNameItemDescriptor. The overrides create GlobalDataProjectItem instances,
 * accept only the fixed name, refuse direct import and compute a CRC from the item's file on disk.
 */
using System.Collections.Generic;
using System.IO;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;
using Jalvador.SharedLibrary.Themes;

namespace Jalvador.SharedLibrary.Global
{
    internal class GlobalDataProjectItemDescriptor : FixedNameItemDescriptor
    {
        /// <summary>
        /// Holds the icon key, which is read through imageKeyGLOBAL_DATA.
        /// </summary>
        private static class ImageHolder
        {
            internal static readonly System.Windows.ResourceKey _iconKeyGLOBAL_DATA = IconSet.ProgramSystem_16;
        }

        public const string GLOBAL_DATA = "GLOBAL_DATA";

        private const string _extXML = ".xml";

        public static System.Windows.ResourceKey imageKeyGLOBAL_DATA
        {
            get { return ImageHolder._iconKeyGLOBAL_DATA; }
        }

        public GlobalDataProjectItemDescriptor() :
            base(GLOBAL_DATA,
                 _extXML,
                 imageKeyGLOBAL_DATA,
                 Localizable.StrGlobalData,
                 false,
                 ProgramType_t.STATION.ToString(),
                 ProgramType_t.STATION,
                 ProgramStorage_t.DEFAULT,
                 ProjectItemTypeCapabilities.UserCanCreate |
                 ProjectItemTypeCapabilities.InternalStorageAllowed |
                 ProjectItemTypeCapabilities.SingleItem |
                 ProjectItemTypeCapabilities.ProjectItemType |
                 ProjectItemTypeCapabilities.UserCanEdit |
                 ProjectItemTypeCapabilities.UserCanView |
                 ProjectItemTypeCapabilities.CanUseNativeTextEditor |
                 ProjectItemTypeCapabilities.Hidden,
                 new[] { _extXML },
                 FileTypeDescriptor.UIGroupFromProgramType(ProgramType_t.STATION))
        {
        }

        public override IEnumerable<string> Tags
        {
            get { return new[] { GLOBAL_DATA }; }
        }

        public override CheckOnUpload ActionOnUpload
        {
            get
            {
                return CheckOnUpload.None;
            }
        }

        /// <summary>
        /// Compares with FixedItemName, ignoring case, so 'global_data' is accepted. error is empty
        /// on success; otherwise it is a localized message naming GLOBAL_DATA.
        /// </summary>
        public override bool CanBeItemName(IProject project,
                                           IItemBase item,
                                           string name,
                                           out string error)
        {
            error = string.Empty;
            if (string.Compare(name, FixedItemName, true) == 0)
            {
                return true;
            }
            error = string.Format(Localizable.StrNameShouldBeFixedTo_0_, GLOBAL_DATA);
            return false;
        }

        /// <summary>
        /// Import is refused for every file, with a localized message.
        /// </summary>
        public override bool CanImport(IProject project,
                                       string itemFile,
                                       out string error)
        {
            error = Localizable.StrDirectImportOfGlobalDataFileNotSupported_;
            return false;
        }

        /// <summary>
        /// Name and storage are ignored: the item always gets the fixed GLOBAL_DATA name and
        /// default storage from its own constructor.
        /// </summary>
        public override IProjectItem CreateProjectItem(IProject project,
                                                       string name,
                                                       System.Nullable<ProgramStorage_t> storage)
        {
            return new GlobalDataProjectItem(project, this);
        }

        /// <summary>
        /// The file name comes from GetFileName and is combined with projectFolder, and the CRC is
        /// taken line by line from that file. When the file does not exist, a two-byte zero array
        /// is returned.
        /// </summary>
        public override byte[] GetSerializedItemCRC(string itemName, System.Xml.XmlElement serializedItem, string projectFolder)
        {
            var fileName = GetFileName(itemName);
            var pathName = Path.Combine(projectFolder, fileName);

            if (File.Exists(pathName))
            {
                return ProjectItemBase.GetFileCRCLineByLine(pathName);
            }

            return new byte[2];
        }

        protected override string GetItemTypeFunctionalityPrefix()
        {
            return GLOBAL_DATA;
        }
    }
}
