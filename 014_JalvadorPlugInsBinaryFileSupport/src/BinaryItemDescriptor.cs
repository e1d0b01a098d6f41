using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.BinaryFileSupport
{
    /// <summary>
    /// Describes the project's binary files: the controller's program type binary, with its file
    /// extension, icon and name, in the controller's memory or on its memory card.
    /// </summary>
    public class BinaryItemDescriptor : FixedSuffixItemDescriptor
    {
        private static readonly string _fileExtWDot = ProgramType_t.binary.GetFileExtension();

        public override IEnumerable<string> Tags => new string[] { "FILES" };

        public override bool IsUnknown => false;

        public BinaryItemDescriptor()
            : base(_fileExtWDot,
                ProgramType_t.binary.IconFromProgramType(),
                ProgramType_t.binary.DescriptionFromProgramType(),
                false,
                BinaryItem.ItemTypeName,
                ProgramType_t.binary,
                ProgramStorage_t.DEFAULT,
                ProjectItemTypeCapabilities.UserCanImport | ProjectItemTypeCapabilities.UserCanRename
                    | ProjectItemTypeCapabilities.UserCanDelete | ProjectItemTypeCapabilities.InternalStorageAllowed
                    | ProjectItemTypeCapabilities.SDCardSorageAllowed | ProjectItemTypeCapabilities.UserCanView
                    | ProjectItemTypeCapabilities.UserCanExport | ProjectItemTypeCapabilities.CanUpload
                    | ProjectItemTypeCapabilities.CanDownload | ProjectItemTypeCapabilities.CanDeleteFromController,
                new[] { _fileExtWDot },
                ProgramType_t.binary.UIGroupFromProgramType())
        {
        }

        public override IProjectItem CreateProjectItem(IProject project, string name, ProgramStorage_t? storage)
        {
            return new BinaryItem(project, name, storage, this);
        }

        public override byte[] GetSerializedItemCRC(string itemName, XmlElement serializedItem, string projectFolder)
        {
            return BinaryItem.GetItemCRC(itemName, serializedItem, projectFolder);
        }

        /// <summary>
        /// The name must not be blank and, with a controller, be one the controller accepts.
        /// </summary>
        public override bool CanBeItemName(IProject project, IItemBase item, string name, out string error)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                error = SharedLibrary.Properties.Localizable.ErrEmptyName;
                return false;
            }
            IController controller = project?.Controller ?? MPSingletons.Controller;
            if (controller != null)
            {
                return controller.CanBeItemName(name, false, out error);
            }
            error = string.Empty;
            return true;
        }

        public override bool CanImport(IProject project, string itemFile, out string error)
        {
            error = null;
            return true;
        }

        public override void OnProjectSynchronized(IProject p)
        {
        }

        public override CheckOnUpload ActionOnUpload => CheckOnUpload.None;
    }
}
