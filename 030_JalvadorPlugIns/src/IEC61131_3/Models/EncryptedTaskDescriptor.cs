using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Themes;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    /// <summary>
    /// Descriptor for the encrypted IEC task type. Unlike the plain task it offers no sub-item or
    /// dependency descriptors and cannot have a library dependency, be a child or be a library.
    /// </summary>
    public class EncryptedTaskDescriptor : FixedSuffixItemDescriptor
    {
        /// <summary>
        /// Null unless this instance came from GetTaskDescriptorCreateHiddenTask, which sets it to
        /// true; it is passed unchanged to every task this descriptor creates.
        /// </summary>
        private bool? _createHiddenTask;

        /// <summary>
        ///  Gets the tags.
        /// </summary>
        /// <value>
        /// The tags.
        /// </value>
        public override IEnumerable<string> Tags => new[] { "IEC_61131_3" };

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="EncryptedTaskDescriptor"/> class.
        /// </summary>
        public EncryptedTaskDescriptor()
            : base(EncryptedTask.FixedSuffix, IconSet.ProgramEncryptedIEC, Jalvador.SharedLibrary.Properties.Localizable.StrEncryptedIECTask, false, EncryptedTask.EncryptedIECItemType,
                    CommunicationsLibrary.ProgramType_t.PGM_IEC_PGM_ENCRYPTED, CommunicationsLibrary.ProgramStorage_t.SRAM,
                    ProjectItemTypeCapabilities.All & ~(ProjectItemTypeCapabilities.CanHaveLibraryDependency | ProjectItemTypeCapabilities.CanBeChild | ProjectItemTypeCapabilities.CanBeLibrary),
                    new[] { EncryptedTask.FixedSuffix }, FileTypeDescriptor.UIGroupFromProgramType(CommunicationsLibrary.ProgramType_t.PGM_IEC_PGM_ENCRYPTED), 99.0333012)
        { }

        #endregion

        #region Methods

        #region IItemDescriptor

        /// <summary>
        /// Called when project is synchronized.
        /// </summary>
        /// <param name="p">The synchronized project.</param>
        public override void OnProjectSynchronized(IProject p)
        {
        }

        /// <summary>
        /// Gets the sub item descriptors.
        /// </summary>
        /// <value>
        /// The sub item descriptors.
        /// </value>
        public override IEnumerable<IItemDescriptorBase> SubItemDescriptors => null;

        /// <summary>
        /// Creates the project item.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <param name="name">The name.</param>
        /// <param name="storage">The storage.</param>
        /// <returns></returns>
        public override IProjectItem CreateProjectItem(IProject project, string name, CommunicationsLibrary.ProgramStorage_t? storage)
        {
            // The storage argument is not used here; the task is built from the project, name,
            // this descriptor and the hidden-task flag.
            return new EncryptedTask(project, name, this, _createHiddenTask);
        }

        /// <summary>
        /// Loads the project item.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <param name="name">The name.</param>
        /// <param name="storage">The storage.</param>
        /// <param name="fileToLoadFrom">The file to load from.</param>
        /// <param name="projectItem">The project item.</param>
        /// <returns></returns>
        public override IDisposable LoadProjectItem(IProject project, string name, CommunicationsLibrary.ProgramStorage_t? storage, string fileToLoadFrom, out IProjectItem projectItem)
        {
            // Unlike the plain task descriptor, loading does not suspend global variable events,
            // so the base result is returned as is.
            return base.LoadProjectItem(project, name, storage, fileToLoadFrom, out projectItem);
        }

        /// <summary>
        /// The checksum comes from the item's file on disk, not from the serialized XML, which is
        /// ignored. The file name is built by the registered descriptor instance, not by this one.
        /// </summary>
        private static byte[] GetItemCRC(string itemName, XmlElement serializedItem, string projectFolder)
        {
            var filename = Path.Combine(projectFolder, Services.ServiceManager.GetService<EncryptedTaskDescriptor>().GetFileName(itemName));

            // A missing file gives a two-byte all-zero checksum instead of an exception, so an
            // item that has not been saved yet still gets a value.
            if (File.Exists(filename))
                return IECContainer.GetFileCRC(filename);

            return new byte[2];
        }

        /// <summary>
        /// Gets the serialized item CRC.
        /// </summary>
        /// <param name="serializedItem">The serialized item.</param>
        /// <param name="projectFolder">The project folder.</param>
        /// <returns></returns>
        public override byte[] GetSerializedItemCRC(string itemName, XmlElement serializedItem, string projectFolder)
        {
            return GetItemCRC(itemName, serializedItem, projectFolder);
        }

        /// <summary>
        /// Determines whether the specified name can be an item name.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <param name="item">The item.</param>
        /// <param name="name">The name.</param>
        /// <param name="error">The error.</param>
        /// <returns>
        ///   <c>True</c> if [can be item name] [the specified project]; otherwise, <c>false</c>.
        /// </returns>
        public override bool CanBeItemName(IProject project, IItemBase item, string name, out string error)
        {
            // The name is checked by the shared task and library name rule with no item passed to
            // it, so renaming an item is checked the same way as creating a new one.
            error = Services.ServiceManager.GetService<Services.IECNameGenerator>().ValidateTaskOrLibName(name, null, project);

            // A null or empty error string means the name is accepted.
            return string.IsNullOrEmpty(error);
        }

        /// <summary>
        /// Determines whether it [can import] [the specified project].
        /// </summary>
        /// <param name="project">The project.</param>
        /// <param name="itemFile">The item file.</param>
        /// <param name="error">The error.</param>
        /// <returns>
        ///   <c>True</c> if it [can import] [the specified project]; otherwise, <c>false</c>.
        /// </returns>
        public override bool CanImport(IProject project, string itemFile, out string error)
        {
            // Every file is accepted for import, with no error.
            error = null;

            return true;
        }

        /// <summary>
        /// Gets the dependency descriptors.
        /// </summary>
        /// <value>
        /// The dependency descriptors.
        /// </value>
        public override IEnumerable<IItemDescriptorBase> DependencyTypes => null;

        /// <summary>
        /// Creates the program entry.
        /// </summary>
        /// <param name="projectItem">The project item.</param>
        /// <returns></returns>
        public override ProjectItemEntry CreateProgramEntry(IProjectItem projectItem)
        {
            // Encrypted tasks are downloaded as source, the same as plain tasks.
            return new ProjectItemEntry(projectItem, CommunicationsLibrary.ProgramDownloadType_t.SOURCE);
        }

        /// <summary>
        /// Gets the action on upload.
        /// </summary>
        /// <value>
        /// The action on upload.
        /// </value>
        public override CheckOnUpload ActionOnUpload => CheckOnUpload.UploadCheck;

        /// <summary>
        /// Gets the functionality configuration group name
        /// </summary>
        /// <returns></returns>
        protected override string GetFunctionalityConfigurationGroupName()
        {
            // Shares its configuration group name with the plain task descriptor.
            return Localizable.FunctionalityConfigurationGroupName;
        }

        /// <summary>
        /// Create Encrypted task descriptor with hidden task
        /// </summary>
        /// <returns></returns>
        public EncryptedTaskDescriptor GetTaskDescriptorCreateHiddenTask()
        {
            // Returns a new descriptor instead of changing this one, so the registered descriptor
            // keeps creating tasks that are not hidden.
            return new EncryptedTaskDescriptor
            {
                _createHiddenTask = true
            };
        }

        #endregion

        #endregion
    }
}
