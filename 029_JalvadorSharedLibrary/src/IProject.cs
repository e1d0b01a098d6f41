namespace Jalvador.SharedLibrary
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows;
    using System.Collections.Specialized;
    using System.Collections;
    using Jalvador.CommunicationsLibrary;

    /// <summary>
    /// An open project: its controller, its items, file persistence, package support and change
    /// events.
    /// </summary>
    public interface IProject : IGroupManager, INotifyPropertyChanged
    {
        IController Controller
        {
            get;
        }

        IMainWindow MainWindow
        { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is active.
        /// </summary>
        /// <value><c>true</c> if this instance is active; otherwise, <c>false</c>.</value>
        bool IsProject
        {
            get;
        }

        /// <summary>
        /// lockInfo describes who holds the project on the controller when the result shows it is
        /// loaded there.
        /// </summary>
        bool IsLoadedOnController(out string lockInfo);

        /// <summary>
        /// Gets the file name (path and name) without extension.
        /// </summary>
        /// <value>FileName.</value>
        string FileName
        {
            get;
        }

        /// <summary>
        /// Sets the dirty state of the project.
        /// </summary>
        void SetDirty();

        IEnumerable<IProjectItem> Items
        {
            get;
        }

        /// <summary>
        /// A null storage leaves the choice to the descriptor, which has its own DefaultStorage.
        /// </summary>
        IProjectItem CreateAndAddItem(string name, IProjectItemDescriptor descriptor, ProgramStorage_t? storage = null, SelectItemGroupInfo groupInfo = null);
        void AddItem(IProjectItem item, SelectItemGroupInfo groupInfo);
        void RemoveItem(IProjectItem item, bool deleteLocalFiles = false);
        /// <summary>
        /// The extra flag controls whether project files are rewritten after the removal; the
        /// two-argument overload leaves that choice to the implementation.
        /// </summary>
        void RemoveItem(IProjectItem p, bool deleteLocalFiles, bool updateFiles);
        void RenameItem(IProjectItem item, string newName);

        /// <summary>
        /// Unlike CreateAndAddItem, the storage here is required, so a copy never falls back to a
        /// default.
        /// </summary>
        IProjectItem CopyItem(IProjectItem existingItem, string name, ProgramStorage_t storage, SelectItemGroupInfo groupInfo);

        /// <summary>
        /// Returns the absolute file name of the specified <paramref name="item"/>.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        string GetItemFileAndPath(IProjectItem item);

        void ProtectItem(IProjectItem item, IEncryptionService srvc);
        /// <summary>
        /// Probe for ProtectItem; the out values describe the encrypted item type that protecting
        /// would produce.
        /// </summary>
        bool CanProtectItem(IProjectItem item, out bool needsEncryptionGroup, out ResourceKey encryptedTypeIconKey, out IProjectItemDescriptor encryptedType);

        /// <summary>
        /// Check if item name already present in project
        /// </summary>
        /// <param name="itemName"></param>
        /// <returns></returns>
        bool HasItem(string itemName);

        /// <summary>
        /// Lookup by name that also filters by item type T.
        /// </summary>
        T FindItemByName<T>(string name) where T : class, IProjectItem;

        /// <summary>
        /// Provide arbitrary custom data on the project
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        object GetAttachedObject(string name);
        /// <summary>
        /// Objects stored here are kept by name only and are not saved with the project file.
        /// </summary>
        void SetAttachedObject(string name, object obj);

        // Package support
        string ProductName { get; }

        // Since 1100 : 0 if package is not support.
        int ProductId { get; }

        /// <summary>
        /// Format versions read from the file on disk, which can differ from the version the
        /// running application writes.
        /// </summary>
        uint ProjectFileVersionOnDisk { get; }

        uint ProjectFileVersionMinorOnDisk { get; }

        IMCConfigParameterEditor CreateConfigurationContext();

        event EventHandler Loaded;
        event EventHandler<PackageSupportEventArgs> PackageChanging;
        event EventHandler<PackageSupportEventArgs> PackageChanged;
        event IncludesChangedEventHandler IncludesChanged;
        /// <summary>
        /// Lets callers raise IncludesChanged from outside the project.
        /// </summary>
        void FireIncludesChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs args);

        /// <summary>
        /// Writes only the selected components; assignFileName decides whether the project then
        /// takes this file name as its own.
        /// </summary>
        void SaveContentToFile(string filename, ProjectComponent components, FolderCleanupMode cleanUp = FolderCleanupMode.Minimal, bool assignFileName = false);

        event ProjectItemRenamedEventHandler ProjectItemRenamed;

        event EventHandler<IList> OnProgramsRemoved;

        event EventHandler<IList> OnProgramsAdded;

        GlobalDataManager GlobalData
        {
            get;
        }

        /// <summary>
        /// Returns the project's binding manager.
        /// </summary>
        /// <param name="bindingType">Binding type</param>
        /// <returns>IBindingManager instance of the given type.</returns>
        IBindingManager GetBindingManager(Global.BindingType bindingType);
    }
}
