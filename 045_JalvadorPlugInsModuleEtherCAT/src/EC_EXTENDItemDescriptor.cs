using System;
using System.Collections.Generic;
using Jalvador.SharedLibrary;
using ProgramType_t = Jalvador.CommunicationsLibrary.ProgramType_t;
using ProgramStorage_t = Jalvador.CommunicationsLibrary.ProgramStorage_t;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    /// <summary>
    /// Describes the project's one EC_EXTEND item: the EtherCAT profiles, vendors and slave
    /// configurations that extend what the controller knows of EtherCAT devices, an XML text
    /// program (EC_EXTEND.txt) stored in the controller's FLASH, edited in the guided editor (its
    /// default) or as text, tagged CONFIG.
    /// </summary>
    internal class EC_EXTENDItemDescriptor : FixedNameItemDescriptor
    {
        public const string nameEC_EXTEND = "EC_EXTEND";

        private const string _extTXT = ".txt";

        private static readonly EC_EXTENDItemDescriptor _instance = new EC_EXTENDItemDescriptor();

        public static ItemDescriptor Instance => _instance;

        public override IEnumerable<string> Tags => new[] { "CONFIG" };

        /// <summary>
        /// What the item offers: editing (as text or guided, with overlays in the text editor and
        /// edits the guided editor can send to the controller), viewing, import, export and
        /// merging of profile files, copying, consolidating duplicated entries, up- and download.
        /// </summary>
        private static ProjectItemTypeCapabilities GenerateItemCapabilitiesBitMask()
        {
            return ProjectItemTypeCapabilities.InternalStorageAllowed
                | ProjectItemTypeCapabilities.SingleItem
                | ProjectItemTypeCapabilities.ProjectItemType
                | ProjectItemTypeCapabilities.UserCanImport
                | ProjectItemTypeCapabilities.UserCanExport
                | ProjectItemTypeCapabilities.UserCanDelete
                | ProjectItemTypeCapabilities.UserCanEdit
                | ProjectItemTypeCapabilities.UserCanView
                | ProjectItemTypeCapabilities.CanUseNativeTextEditor
                | ProjectItemTypeCapabilities.CanUpload
                | ProjectItemTypeCapabilities.CanDownload
                | ProjectItemTypeCapabilities.CanHaveOverlays
                | ProjectItemTypeCapabilities.DragDropToController
                | ProjectItemTypeCapabilities.WriteFile
                | ProjectItemTypeCapabilities.ProjectExport2
                | ProjectItemTypeCapabilities.Convert
                | ProjectItemTypeCapabilities.Copy;
        }

        public EC_EXTENDItemDescriptor() :
            base(nameEC_EXTEND, _extTXT, SharedLibrary.Themes.IconSet.ProgramEC_EXTEND, "EtherCAT extension (EC_EXTEND)",
                false, ProgramType_t.textFile.ToString(), ProgramType_t.textFile, ProgramStorage_t.FLASH, GenerateItemCapabilitiesBitMask(),
                new[] { _extTXT }, FileTypeDescriptor.UIGroupFromProgramType(ProgramType_t.textFile))
        {
            // Only the fixed name (without suffix) can name the item.
            FixedItemName = GetNameNoSuffix(nameEC_EXTEND);
        }

        public override IProjectItem CreateProjectItem(IProject project, string name, ProgramStorage_t? storage)
        {
            return new EC_EXTENDItem(project, name, storage);
        }

        public override byte[] GetSerializedItemCRC(string itemName, System.Xml.XmlElement serializedItem, string projectFolder)
        {
            return EC_EXTENDItem.GetItemCRC(itemName, serializedItem, projectFolder);
        }

        public override bool CanBeItemName(IProject project, IItemBase item, string name, out string error)
        {
            // Any casing of the fixed name; nothing else.
            error = string.Empty;
            if (string.Compare(name, FixedItemName, StringComparison.OrdinalIgnoreCase) == 0)
                return true;
            error = string.Format(SharedLibrary.Properties.Localizable.StrNameShouldBeFixedTo_0_, nameEC_EXTEND);
            return false;
        }

        public override bool CanImport(IProject project, string itemFile, out string error)
        {
            error = null;
            return true;
        }

        protected override string GetItemTypeFunctionalityPrefix()
        {
            return nameEC_EXTEND;
        }

        public override CheckOnUpload ActionOnUpload => CheckOnUpload.DoNothing;
    }
}
