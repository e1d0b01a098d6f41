namespace Jalvador.SharedLibrary
{
    using System.ComponentModel;
    using System.Windows;

    using Jalvador.CommunicationsLibrary;

    /// <summary>
    /// Base for entries containing additional files
    /// </summary>
    public interface IProjectItemBase : INamedItem, INamedItemBase, INotifyPropertyChanged, IGroupableItem
    {
        /// <summary>
        /// True if Type is runnable (corresponding files)
        /// </summary>
        bool IsRunnableType
        {
            get;
        }

        bool IsHidden
        {
            get;
        }

        IProjectItemDescriptor Descriptor
        {
            get;
        }

        /// <summary>
        /// Where the item is kept on the controller; descriptors check it with IsStorageOK.
        /// </summary>
        ProgramStorage_t Storage
        {
            get;
        }
    }
}
