namespace Jalvador.SharedLibrary
{
    using System.Windows.Markup;
    using System.Xml;
    using Jalvador.CommunicationsLibrary;

    using System;
    using System.Windows;

    /// <summary>
    /// Root item for executable program
    /// </summary>
    public interface IProjectItem : IItemBase, INamedItem, INamedItemBase, IEncryptableItem, IProjectItemBase, IGroupableItem, INameScope
    {
        /// <summary>
        /// Hides the Descriptor of IProjectItemBase, which declares a member with the same name and
        /// type.
        /// </summary>
        IProjectItemDescriptor Descriptor
        {
            get;
        }

        ProgramType_t Type
        {
            get;
        }

        string ItemType
        {
            get;
        }

        bool IsEditableType
        {
            get;
        }

        bool IsExecutableType
        {
            get;
        }

        IProjectItemRemoteState RemoteState
        {
            get;
            set;
        }

        /// <summary>
        /// SaveAsXml and LoadFromXml are paired: anything written here must be readable by
        /// LoadFromXml.
        /// </summary>
        void SaveAsXml(XmlWriter sw);

        void LoadFromXml(XmlElement element);

        /// <summary>
        /// Creates this instance.
        /// </summary>
        bool CreateContent();

        /// <summary>
        /// Content is loaded separately from the XML metadata, so an item can exist before its
        /// content is read.
        /// </summary>
        void LoadContent();

        /// <summary>
        /// Erases only the content of this instance.
        /// </summary>
        void EraseContent();

        void RenameContent(string newName);

        void CopyContentFrom(IProjectItem source);

        /// <summary>
        /// Handlers can cancel through args, for example when the user declines to close an editor
        /// that has unsaved changes.
        /// </summary>
        void CloseOpenedContentEditors(UserCancelEventArgs args);

        /// <summary>
        /// Without args (null) the check cannot be cancelled.
        /// </summary>
        void PrepareForProjectCheck(UserCancelEventArgs args = null);

        /// <summary>
        /// Saves the content of this instance to the given loation.
        /// </summary>
        /// <param name="path">The path.</param>
        void SaveContentTo(string path, bool contentsOnly = false);

        /// <param name="c">Current controller</param>
        void SynchronizeMetadata(IController c, ProjectItemSyncAction action);

        /// <summary>
        /// Set when the local file differs from what is on the controller and must be sent on the
        /// next upload.
        /// </summary>
        bool FileNeedsUpload
        {
            get; set;
        }
    }
}
