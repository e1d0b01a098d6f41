/*
 * Models a folder node in the project tree, which may map to a folder record in the project
 * database. Children live in an observable collection exposed as ProjectItems through a sorted
 * CollectionViewSource that leaves out external and hidden items. Database records are created
 * lazily: Create first creates each missing ancestor, and ItemID 65535 marks a folder without a
 * record. Renames, removal and child creation update the database and mark the container dirty.
 * Drag and drop go to a drop manager built from the supported item types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.ComponentModel;
using System.Collections;
using Jalvador.PlugIns.IEC61131_3.NativeAPI;
using System.Collections.ObjectModel;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary;
using Jalvador.Themes;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    public class VirtualFolder : IECObject, IDragDropTarget
    {
        public VirtualFolder(IECContainer project,
            string systemName,
            string displayName,
            ResourceKey iconKey,
            VirtualFolder parent,
            VirtualFolderItemType folderType,
            IEnumerable<Type> supportedTypes,
            uint itemId,
            bool isHidden = false)
            : base(project, itemId, parent, folderType)
        {
            // This sets only the base flag; the overridden getter may still hide the folder when
            // all its children are external.
            IsHidden = isHidden;
            _supportedTypes = supportedTypes;
            // The drop manager gets the same supported types that Add enforces.
            _dropDownManager = new VirtualFolderDropDownManager(project, supportedTypes);
            // Sort keys apply in order: folder type first, then item type, then display name.
            _cvs.SortDescriptions.Add(new SortDescription("FolderType", ListSortDirection.Ascending));
            _cvs.SortDescriptions.Add(new SortDescription("ItemType", ListSortDirection.Ascending));
            _cvs.SortDescriptions.Add(new SortDescription("DisplayName", ListSortDirection.Ascending));
            // The filter is attached before the source is set, so the view excludes external and
            // hidden items from the start.
            _cvs.Filter += OnCollectionFilter;
            _cvs.Source = _items;
            _displayName = displayName;
            _systemName = systemName;
            IconKey = iconKey;
            Descriptor = new FolderDescriptor(iconKey);
        }

        /// <summary>
        /// Gives every folder the same fixed behaviour: any name is accepted, any descriptor may be
        /// a child, names pass through unchanged, import is always refused and the capabilities are
        /// a fixed set.
        /// </summary>
        private class FolderDescriptor : IItemDescriptorBase
        {
            public FolderDescriptor(ResourceKey iconKey)
            {
                IconKey = iconKey;
            }

            public ResourceKey IconKey { get; }
            public string FriendlyName { get { return "Folder"; } }
            public IEnumerable<IItemDescriptorBase> SubItemDescriptors { get { return null; } }
            public IEnumerable<string> FileExtensions { get { return null; } }
            public IEnumerable<IItemDescriptorBase> DependencyTypes { get { return null; } }
            public bool CanBeItemName(
              IProject project,
              IItemBase item,
              string name,
              out string error)
            {
                error = string.Empty;
                return true;
            }
            public bool CanBeParentOf(IItemDescriptorBase d)
            {
                return true;
            }
            public bool CanImport(IProject project, string itemFile, out string error)
            {
                error = string.Empty;
                return false;
            }

            public string GetDisplayName(string name)
            {
                return name;
            }

            public string GetFileName(string name)
            {
                return name;
            }

            public string GetItemName(string name)
            {
                return name;
            }

            public ProjectItemTypeCapabilities Capabilities
            {
                get
                {
                    return (ProjectItemTypeCapabilities.UserCanRename |
                        ProjectItemTypeCapabilities.UserCanDelete |
                        ProjectItemTypeCapabilities.HasOperations |
                        ProjectItemTypeCapabilities.CanBeSaved |
                        ProjectItemTypeCapabilities.SupportsIndices);
                }
            }

            public bool IsCapabilityEnabled(
              ProjectItemTypeCapabilities capability)
            {
                return Capabilities.IsSet(capability);
            }
        }

        public IItemDescriptorBase Descriptor { get; }

        public bool CanHaveChildren
        {
            get
            {
                // Only these five folder types may hold subfolders, and CreateChild throws for any
                // other type.
                return (FolderType == VirtualFolderItemType.Folder ||
                    FolderType == VirtualFolderItemType.UserFolder ||
                    FolderType == VirtualFolderItemType.FolderSubPrograms ||
                    FolderType == VirtualFolderItemType.FolderUDFBs ||
                    FolderType == VirtualFolderItemType.FolderDataTypes);
            }
        }
        public VirtualFolder CreateChild(string name)
        {
            if (!CanHaveChildren)
            {
                throw new InvalidOperationException(
                    string.Format(Localizable.StrFolder_0_CanNotHaveSub_folders_, FullPath));
            }
            // Makes sure this folder has a database record first, so its ItemID is a real parent
            // ID for the new record.
            Create();
            uint id = DBSrv.CreateFolder(Container.DbClient,
                Container.ProjectID,
                this.ItemID,
                name);

            // The database returns 0 when the folder could not be created.
            if (id == 0)
            {
                throw new ApplicationException(
                    string.Format(Localizable.StrCanNotCreateFolder_0_, name));
            }
            // New children are always user folders, the only type that IsSupportRename allows to
            // be renamed.
            VirtualFolder folder = Container.CreateFolderObject(name, this, VirtualFolderItemType.UserFolder, id);
            Container.SetDirty("VirtualFolder.CreateChild");
            // Raises a change notice each time, even if the flag was already true.
            UserCreatedChild = true;

            return folder;
        }

        public bool UserCreatedChild
        {
            get
            {
                return _userCreatedChild;
            }
            private set
            {
                _userCreatedChild = value;
                NotifyPropertyChanged("UserCreatedChild");
            }
        }

        public override void RemoveFromProject()
        {
            bool IsAlreadyCreated;
            // Removes children from a snapshot, since each removal may change this folder's
            // collection during the loop.
            foreach (IECObject item in ProjectItems.OfType<IECObject>().ToList())
            {
                item.RemoveFromProject();
            }
            // Both values depend on Folder, so they are captured before it is set to null.
            // Afterwards IsRoot would read true and IsCreated false.
            bool IsFolderRoot = IsRoot;
            IsAlreadyCreated = IsCreated;
            Folder = null;
            if (!IsFolderRoot && IsAlreadyCreated)
            {
                DBSrv.DeleteFolder(
                    Container.DbClient,
                    Container.ProjectID,
                    this.ItemID);
                // 65535 marks the folder as having no database record, so IsCreated reads false
                // from now on.
                ItemID = 65535;
                Container.SetDirty("VirtualFolder.RemoveFromProject");
            }
            base.RemoveFromProject();
        }

        public bool IsCreated
        {
            get
            {
                // A root never counts as created, since it has no parent folder.
                return (Folder != null &&
                    ItemID != 65535);
            }
        }
        public bool IsRoot
        {
            get
            {
                return Folder == null;
            }
        }

        public void Create()
        {
            // Root folders and folders that already have a record are left as they are.
            if (!IsRoot && !IsCreated)
            {
                // The recursion creates every missing ancestor first, so the parent ID passed
                // below is valid. For a folder two levels under the root, the upper folder is
                // created, then this one.
                Folder.Create();
                uint id = DBSrv.CreateFolder(Container.DbClient,
                    Container.ProjectID,
                    Folder == null ? 0 : Folder.ItemID,
                    FolderName);

                if (id == 0)
                {
                    throw new ApplicationException(
                        string.Format(Localizable.StrCanNotCreateFolder_0_, FullPath));
                }

                // Stores the folder type name as a comment on the new record.
                DBSrv.SetComment(
                    Container.DbClient,
                    Container.ProjectID,
                    id,
                    1u,
                    this.FolderType.ToString());

                ItemID = id;
                Container.SetDirty("VirtualFolder.Create");
            }
        }

        public VirtualFolder FindChild(string path)
        {
            if (!string.IsNullOrEmpty(path))
            {
                // Tests if current
                if (string.Compare(path, FullPath, true) == 0)
                {
                    return this;
                }
                // Search in sub folders
                foreach (VirtualFolder subFolder in this.ProjectItems.OfType<VirtualFolder>())
                {
                    VirtualFolder result = subFolder.FindChild(path);
                    if (result != null)
                    {
                        return result;
                    }
                }
            }
            return null;
        }

        public string FullPath
        {
            get
            {
                // The root's path is a single backslash, and each level appends its folder name
                // and a backslash: folder "Lib" under the root gives "\Lib\".
                if (Folder == null)
                {
                    return @"\";
                }
                return Folder.FullPath + FolderName + @"\";
            }
        }

        public string FolderName
        {
            get
            {
                // A system name, when set, wins over the display name, so renaming such a folder
                // does not change its path.
                if (!string.IsNullOrEmpty(_systemName))
                {
                    return _systemName;
                }
                return DisplayName;
            }
        }

        public static VirtualFolder FromContext(object element, VirtualFolder backup)
        {
            // A folder bound to the element is used directly, and any other project item yields
            // its parent folder. Anything else, including an item with no folder, falls back to
            // backup.
            if (element is FrameworkElement fe)
            {
                if (fe.DataContext is VirtualFolder vf)
                {
                    return vf;
                }
                else if (fe.DataContext is IECObject item)
                {
                    if (item.Folder != null)
                    {
                        return item.Folder;
                    }
                }
            }
            return backup;
        }
        public void OnCollectionFilter(object sender, FilterEventArgs e)
        {
            // Items that are not IECObject, are external or are hidden stay in the collection but
            // are left out of ProjectItems.
            e.Accepted = (e.Item is IECObject item && !item.IsExternal && !item.IsHidden) ? true : false;
        }

        public void Add(IECObject item)
        {
            if (item != null)
            {
                // A null type list accepts any item; otherwise the item must be an instance of at
                // least one listed type.
                if (_supportedTypes != null)
                {
                    if (_supportedTypes.FirstOrDefault(t => t.IsInstanceOfType(item)) == null)
                    {
                        throw new InvalidOperationException(
                            string.Format(Localizable.StrCanNotAdd_0_ToFolder_1_, item.DisplayName, FullPath));
                    }
                }
                _items.Add(item);
                // Subscribes so that renames or type changes re-sort the view; Remove
                // unsubscribes.
                item.PropertyChanged += OnItemPropertyChanged;
                RefreshProjectItems();
            }
        }

        void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Only changes to the sort keys FolderType and DisplayName trigger a refresh.
                case "FolderType":
                case "DisplayName":
                    RefreshProjectItems();
                    break;
            }
        }
        public void Remove(IECObject item)
        {
            if (item != null)
            {
                item.PropertyChanged -= OnItemPropertyChanged;
                _items.Remove(item);
                RefreshProjectItems();
            }
        }
        public IEnumerable ProjectItems 
        {
            // Null after disposal, because OnDispose drops the view source.
            get { return _cvs?.View; }
        }
        public ResourceKey IconKey { get; private set; }

        public override string DisplayName
        {
            get { return _displayName; }
            set
            {
                // Folders that CanRename rejects throw before anything changes.
                if (!CanRename)
                {
                    throw new InvalidOperationException("Can not rename system folder.");
                }
                if (_displayName != value)
                {
                    // A folder without a database record is renamed only in memory, and the
                    // container is not marked dirty.
                    if (!IsRoot && IsCreated)
                    {
                        uint err = DBSrv.RenameFolder(
                            Container.DbClient,
                            Container.ProjectID,
                            ItemID,
                            value);

                        // A non-zero code aborts with the database message and leaves the old name
                        // in place.
                        if (err != 0)
                        {
                            throw new ApplicationException(
                                string.Format(Localizable.StrFailedToRenameFolder_0_, PtrToString.PtrToStringUnicode(DBSrv.GetMessage(err))));
                        }
                        Container.SetDirty("VirtualFolder.DisplayName");
                    }
                    _displayName = value;
                    NotifyPropertyChanged("DisplayName");
                }
            }
        }

        public override bool IsHidden
        {
            get
            {
                if (base.IsHidden)
                {
                    return true;
                }
                // An empty folder stays visible, while a folder whose every item is external is
                // hidden.
                if (!_items.Any())
                {
                    return false;
                }
                foreach (var item in _items)
                {
                    if (!item.IsExternal)
                    {
                        return false;
                    }
                }
                return true;
            }
            protected set
            {
                base.IsHidden = value;
            }
        }

        #region IECObject

        public override bool IsSupportRename
        {
            get
            {
                return (FolderType == VirtualFolderItemType.UserFolder);
            }
        }

        public override bool CanRename
        {
            get
            {
                return base.CanRename && IsSupportRename;
            }
        }
        public override bool IsLocked
        {
            get { return false; }
            set { }
        }

        public override string ItemType
        {
            get { return @"Folder"; }
        }

        public override void Rename(FrameworkElement sender)
        {
            if (!CanRename)
            {
                MPErrorReport.DisplayWarning(Window.GetWindow(MainWindow as DependencyObject),
                    Localizable.TitleCanNotRenameFolder,
                    Localizable.StrCanNotRenameSystemFolder_);
                return;
            }

            // Renaming is refused while the container is not editable, with a warning instead of
            // an exception.
            if (!Container.IsEditable)
            {
                MPErrorReport.DisplayWarning(Window.GetWindow(MainWindow as DependencyObject),
                    Localizable.TitleCanNotRenameFolder,
                    Localizable.IECRunningCantRenameProgram);
                return;
            }

            string str = RenameDlg.ShowRenameDlg(
                sender,
                DisplayName,
                (s, n) =>
                {
                    // Each proposed name is validated together with the parent folder. An error is
                    // shown as a tooltip, and returning false rejects that name.
                    string error = Services.ServiceManager.GetService<Services.IECNameGenerator>()
                                    .ValidateNewFolderName(n, Folder);
                    if (!string.IsNullOrEmpty(error))
                    {
                        s.ShowNameProblemTooltip(error);
                        return false;
                    }

                    return true;
                },
                MainWindow,
                WindowLocation.Cursor);
            try
            {
                // Failures from the setter, such as a database rename error, are reported to the
                // user instead of being thrown.
                DisplayName = str;
            }
            catch (Exception err)
            {
                MPErrorReport.ReportError(Window.GetWindow(MainWindow as DependencyObject),
                    Localizable.TitleError, err);
            }
        }
        #endregion

        public void RefreshProjectItems()
        {
            if (_cvs != null && _cvs.View != null)
            {
                // Re-applies sort and filter, then notifies bindings that ProjectItems changed.
                _cvs.View.Refresh();
                NotifyPropertyChanged("ProjectItems");
            }
            if (_items != null)
            {
                // Recurses through every child folder in the collection, including ones the view
                // hides.
                foreach (VirtualFolder folder in _items.OfType<VirtualFolder>())
                {
                    folder.RefreshProjectItems();
                }
            }
        }

        public override void DoDragOver(DragEventArgs e)
        {
            // Without a drop manager the drag shows no allowed effect.
            if (_dropDownManager != null)
            {
                _dropDownManager.DoDragOver(e, this);
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
        }

        public override void DoDrop(DragEventArgs e)
        {
            if (_dropDownManager != null)
            {
                _dropDownManager.DoDrop(e, this);
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
        }

        protected override void OnDispose(bool isDisposing)
        {
            // Clearing the view source first makes ProjectItems null and lets RefreshProjectItems
            // skip the view.
            _cvs = null;
            if (isDisposing)
            {
                if (_items != null)
                {
                    // Subfolders are disposed from a snapshot before the collection is emptied;
                    // other items are not disposed here.
                    foreach (VirtualFolder folder in _items.OfType<VirtualFolder>().ToList())
                    {
                        folder.Dispose();
                    }
                    _items.Clear();
                }
            }
            _items = null;
            _dropDownManager = null;
            base.OnDispose(isDisposing);
        }
        private IFolderDropDownManager _dropDownManager;
        private IEnumerable<Type> _supportedTypes;
        private string _displayName;
        private string _systemName;
        private CollectionViewSource _cvs = new CollectionViewSource();
        private ObservableCollection<IECObject> _items = new ObservableCollection<IECObject>();
        private bool _userCreatedChild;
    }
}
