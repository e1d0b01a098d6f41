namespace Jalvador.SharedLibrary
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Markup;
    using System.Xml;
    using System.Windows;
    using Jalvador.CommunicationsLibrary;


    /// <summary>
    /// Describes a single project item
    /// </summary>
    public interface IProjectItemDescriptor : IItemDescriptorBase
    {
        string ItemType
        {
            get;
        }

        ProgramType_t Type
        {
            get;
        }

        ProgramStorage_t DefaultStorage
        {
            get;
        }

        IEnumerable<string> Tags
        {
            get;
        }

        /// <summary>
        /// Both checks accept null, so a caller can match on type or storage alone.
        /// </summary>
        bool IsTypeOK(ProgramType_t? type);

        bool IsStorageOK(ProgramStorage_t? storage);

        /// <summary>
        /// Gets the version of the OS where this descriptor was introduced to the firmware. 
        /// The descriptor cannot be used on a SW version lower than the OS version returned by this property.
        /// </summary>
        /// <remarks>
        /// Returns <c>null</c> when the descriptor has no requirement of a minimum SW version.
        /// </remarks>
        double? MinimumFirmwareVersionSupported
        {
            get;
        }

        /// <summary>
        /// Creates new non-loaded content
        /// </summary>
        /// <param name="project"></param>
        /// <param name="name"></param>
        /// <param name="storage"></param>
        /// <returns></returns>
        IProjectItem CreateProjectItem(IProject project, string name, ProgramStorage_t? storage);

        /// <summary>
        /// Creates new content 
        /// </summary>
        /// <param name="project"></param>
        /// <param name="name"></param>
        /// <param name="storage"></param>
        /// <param name="fileToLoadFrom"></param>
        /// <param name="projectItem"></param>
        /// <returns>Disposable container for file stream in case loading from non-project files</returns>
        IDisposable LoadProjectItem(IProject project, string name, ProgramStorage_t? storage, string fileToLoadFrom, out IProjectItem projectItem);

        bool IsDescriptorOfItem(string name, ProgramType_t? type, ProgramStorage_t? storage);

        /// <summary>
        /// Order in which descriptors are tried when several could match the same item.
        /// </summary>
        uint SearchOrder { get; }

        /// <summary>
        /// Computes a checksum from the serialized item and its files under projectFolder, so
        /// changes can be detected without loading the item.
        /// </summary>
        byte[] GetSerializedItemCRC(string itemName, XmlElement serializedItem, string projectFolder);

        CheckOnUpload ActionOnUpload { get; }

        void OnProjectSynchronized(IProject p);

        ProjectItemEntry CreateProgramEntry(IProjectItem projectItem);

        bool IsUnknown
        {
            get;
        }

        string UIGroup
        {
            get;
        }
    }
}
