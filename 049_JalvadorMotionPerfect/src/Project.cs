using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Windows;
using System.Xml;

using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Global;
using Jalvador.SharedLibrary.Properties;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary.Global.Binding;
using Jalvador.SharedLibrary.MC_CONFIG;
using Jalvador.MotionPerfect.LocalResources;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// The program's project: a folder with one project file (<c>&lt;folder&gt;\&lt;folder&gt;.mpv3prj</c>, XML)
    /// listing the items and their groups, the items' files beside it, and the project's backups in its
    /// Backup folder. Items link to the controller's remote states of the same name and type.
    /// </summary>
    public class Project : NotifyPropertyChangedBase, IProject, IDisposable
    {
        /// <summary>
        /// Decides what happens when one item of the project file fails to load.
        /// </summary>
        public abstract class ProjectLoadFailureHandler
        {
            /// <summary>
            /// Set when the handler changed the project while resolving a failure.
            /// </summary>
            public bool ProjectModified { get; internal set; }

            /// <summary>
            /// The controller the items must be supported by (null: the project's own).
            /// </summary>
            public virtual IController TargetController
            {
                get { return null; }
            }

            /// <summary>
            /// Returns <c>true</c> when the problem is resolved (the item is then left out);
            /// throws OperationCanceledException to cancel the load.
            /// </summary>
            public abstract bool ProjectItemLoadFailureHandler(Project project, string itemName, ProgramType_t type, string failureMessage);

            /// <summary>
            /// For an item of unknown type, or one the target controller does not support (then allowLoading): returns <c>true</c>
            /// when the load goes on; removeProjectItem leaves the item out, else it is kept when allowed.
            /// </summary>
            public abstract bool ProjectItemUnsupportedHandler(Project project, string itemName, string itemType, string message, bool allowLoading, out bool removeProjectItem);

            /// <summary>
            /// For a package group that failed to load: <c>true</c> drops the package from the project, <c>false</c> fails the load.
            /// </summary>
            public abstract bool PackageDamagedHandler(Project project, ItemGroupPackage package);
        }

        private const uint s_version = 3;
        private const uint s_versionMinor = 0;
        private const string s_keyProject = "Project";
        private const string s_keyItems = "Items";
        private const string s_keyItem = "Item";
        private const string s_keyGroups = "Groups";
        private const string s_keyGroup = "Group";
        // the older format's sections of tool-window and remote-device data (this build's own names)
        private const string s_keyItemContents = "ItemContents";
        private const string s_keyRemoteContents = "RemoteContents";
        private const string s_lockFileName = ".lock";

        /// <summary>
        /// The attributes that the project itself writes for every item; an item keeps the others it read.
        /// </summary>
        public static readonly string[] StdProjectItemAttributeNames = new string[]
        {
            "Name", "Type", "Storage", "FileName", "Id", "GroupId", "Autorun", "IsAutorun", "RunOnProcess"
        };

        private readonly ObservableCollectionEx<IProjectItem> _programs = new ObservableCollectionEx<IProjectItem>();
        private readonly ObservableCollectionEx<IItemGroup> _groups = new ObservableCollectionEx<IItemGroup>();
        // the items and the groups together (the groups listen to it)
        private readonly ObservableCollectionEx<IGroupableItem> _groupables = new ObservableCollectionEx<IGroupableItem>();
        private readonly Dictionary<string, object> _attachedObjects = new Dictionary<string, object>();
        private readonly Dictionary<BindingType, IBindingManager> _bindingManagers = new Dictionary<BindingType, IBindingManager>();
        private readonly ProjectBackupCollection _backups = new ProjectBackupCollection();
        private string _fileName = string.Empty;
        private bool _isDirty;
        private bool _isSaving;
        private bool _dirtyWhileSaving;
        private uint _version;
        private uint _versionMin;
        private int _purgeDeferCount;
        private bool _lockedOnController;
        private GlobalDataManager _globalData;
        private FileStream _folderLocker;
        private Controller _controller;

        public Project()
        {
            _programs.CollectionChanged += Programs_CollectionChanged;
            _groups.CollectionChanged += (s, e) => SyncGroupables(e);
        }

        #region properties

        public Controller Controller
        {
            get { return _controller; }
            set
            {
                if (_controller == value)
                    return;
                _controller = value;
                NotifyPropertyChanged("Controller");
            }
        }
        IController IProject.Controller => Controller;

        public MainWindow MainWindow => MainWindow.Instance;
        IMainWindow IProject.MainWindow => MainWindow;

        /// <summary>
        /// A project counts as one only while it has a file.
        /// </summary>
        public bool IsProject => !string.IsNullOrEmpty(_fileName);

        public string FileName => _fileName;

        public string FriendlyName => FriendlyNameFromPath(_fileName);

        public bool IsDirty
        {
            get { return _isDirty; }
            set
            {
                if (_isDirty == value)
                    return;
                _isDirty = value;
                NotifyPropertyChanged("IsDirty");
            }
        }

        /// <summary>
        /// The version of the program that wrote the project file (the running one for a new project).
        /// </summary>
        public Version SoftwareVersion { get; private set; } = typeof(Project).Assembly.GetName().Version;

        public IEnumerable<IProjectItem> Items => _programs;

        public ProjectBackupCollection Backups => _backups;

        /// <summary>
        /// The tool windows' data an old-format project brought with it (its ItemContents section;
        /// the current format keeps them beside the project file, in its .mpv3ic file).
        /// </summary>
        public XmlRegistry ImportedToolContents { get; } = new XmlRegistry();

        /// <summary>
        /// The remote devices' data an old-format project brought with it (its RemoteContents
        /// section; the current format's are in the .mpv3rc file).
        /// </summary>
        public XmlRegistry ImportedRemoteContents { get; } = new XmlRegistry();

        public string ProductName => Controller != null ? Controller.ProductName : string.Empty;
        public int ProductId => Controller != null ? Controller.ProductId : 0;
        public uint ProjectFileVersionOnDisk => _version;
        public uint ProjectFileVersionMinorOnDisk => _versionMin;

        public GlobalDataManager GlobalData
        {
            get
            {
                if (_globalData == null)
                    _globalData = new GlobalDataManager(this);
                return _globalData;
            }
        }

        #endregion

        #region events

        public event EventHandler Loaded;
        public event EventHandler<PackageSupportEventArgs> PackageChanging;
        public event EventHandler<PackageSupportEventArgs> PackageChanged;
        public event IncludesChangedEventHandler IncludesChanged;
        public event ProjectItemRenamedEventHandler ProjectItemRenamed;
        public event EventHandler<IList> OnProgramsRemoved;
        public event EventHandler<IList> OnProgramsAdded;
        /// <summary>
        /// Raised when items move between groups or groups come and go.
        /// </summary>
        public event EventHandler GroupingChanged;

        private void SyncGroupables(NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                _groupables.Clear();
                foreach (var item in _programs)
                    _groupables.Add(item);
                foreach (var group in _groups)
                    _groupables.Add(group);
                return;
            }
            if (e.OldItems != null)
            {
                foreach (IGroupableItem item in e.OldItems)
                    _groupables.Remove(item);
            }
            if (e.NewItems != null)
            {
                foreach (IGroupableItem item in e.NewItems)
                    _groupables.Add(item);
            }
        }

        private void Programs_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            SyncGroupables(e);
            if (e.NewItems != null && OnProgramsAdded != null)
                OnProgramsAdded(this, e.NewItems);
            if (e.OldItems != null && OnProgramsRemoved != null)
                OnProgramsRemoved(this, e.OldItems);
        }

        public void FireIncludesChanged(NotifyCollectionChangedEventArgs args)
        {
            if (IncludesChanged != null)
                IncludesChanged(this, args);
        }

        public void RaisePackageChanging(PackageSupportEventArgs.Actions action, string packageId)
        {
            if (PackageChanging != null)
                PackageChanging(this, new PackageSupportEventArgs(action, packageId));
        }

        /// <summary>
        /// Tells the Loaded subscribers that the project is complete (one built from the controller).
        /// </summary>
        public void FireLoaded()
        {
            if (Loaded != null)
                Loaded(this, EventArgs.Empty);
        }

        public void RaisePackageChanged(PackageSupportEventArgs.Actions action, string packageId)
        {
            if (PackageChanged != null)
                PackageChanged(this, new PackageSupportEventArgs(action, packageId));
        }

        private void RaiseGroupingChanged()
        {
            if (GroupingChanged != null)
                GroupingChanged(this, EventArgs.Empty);
        }

        #endregion

        #region state

        /// <summary>
        /// Marks the project changed since its last save; while it is being saved, the mark is set after the save.
        /// </summary>
        public void SetDirty()
        {
            if (_isSaving)
                _dirtyWhileSaving = true;
            else
                IsDirty = true;
        }

        private void StoreFileName(string fileName)
        {
            _fileName = fileName ?? string.Empty;
            NotifyPropertyChanged("FileName");
            NotifyPropertyChanged("FriendlyName");
            NotifyPropertyChanged("IsProject");
        }

        /// <summary>
        /// Empties the project: no items, groups, backups or file.
        /// </summary>
        public void Reset()
        {
            ClearPrograms();
            foreach (var group in _groups.ToList())
                group.Dispose();
            _groups.Clear();
            _backups.Clear();
            _attachedObjects.Clear();
            _bindingManagers.Clear();
            if (_globalData != null)
            {
                _globalData.Dispose();
                _globalData = null;
            }
            ReleaseProjectFolderLocker();
            _version = 0;
            _versionMin = 0;
            SoftwareVersion = typeof(Project).Assembly.GetName().Version;
            StoreFileName(string.Empty);
            IsDirty = false;
        }

        public void ClearPrograms()
        {
            List<IProjectItem> removed = _programs.ToList();
            foreach (var program in removed)
            {
                program.CloseOpenedContentEditors(null);
                program.Dispose();
            }
            _programs.Clear();
            // Clear tells of no single items, so the removed ones are named here
            if (removed.Count > 0 && OnProgramsRemoved != null)
                OnProgramsRemoved(this, removed);
        }

        public void Dispose()
        {
            Reset();
        }

        /// <summary>
        /// hasChanges tells whether there is anything unsaved; a project being saved cannot be closed.
        /// </summary>
        public bool CanBeClosed(out bool hasChanges)
        {
            hasChanges = IsProject && IsDirty;
            return !_isSaving;
        }

        #endregion

        #region items

        public IProjectItem CreateAndAddItem(string name, IProjectItemDescriptor descriptor, ProgramStorage_t? storage = null, SelectItemGroupInfo groupInfo = null)
        {
            IProjectItem item = CreateProjectItem(name, descriptor, storage, Controller);
            AddItem(item, groupInfo);
            return item;
        }

        /// <summary>
        /// Creates the item with the descriptor of its program type; addedByUser runs the item's
        /// handling of a new user item, and without linkRemoteState it stays untied to the
        /// controller's copy of that name.
        /// </summary>
        public IProjectItem CreateAndAddItem(string name, ProgramType_t type, ProgramStorage_t? storage = null, SelectItemGroupInfo groupInfo = null, bool addedByUser = false, bool linkRemoteState = true)
        {
            IProjectItem item = CreateAndAddItem(name, RegistryProjectItemDescriptors.GetDescriptorByProgramType(type, name), storage, groupInfo);
            if (!linkRemoteState)
                item.RemoteState = null;
            if (addedByUser)
                item.OnAddedByUser(MainWindow?.Window, ItemOrigin.New);
            return item;
        }

        public void CheckCanCreateProjectItem(string name, IProjectItemDescriptor descriptor, ProgramStorage_t? storage, IController targetController)
        {
            if (descriptor == null)
                throw new ArgumentNullException("descriptor");
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException("name");
            if (FindItemByName<IProjectItem>(name) != null)
                throw new ApplicationException(Localizable.ErrProgramWithSuchNameExists);
            if (!descriptor.IsDescriptorOfItem(name, descriptor.Type, storage))
                throw new ApplicationException(string.Format(StringTable.StrCannotCreateProjectItemOfType_0_WithName_1_, descriptor.ItemType, name));
            if (RegistryProjectItemDescriptors.IsNameReserved(name, descriptor))
                throw new ApplicationException(string.Format(Localizable.StrName_0_ReservedForDifferentTypeOfItem, name));
            if (targetController != null && !RegistryProjectItemDescriptors.IsSupportedType(descriptor.Type, targetController))
                throw new ProjectItemNotSupportedByControllerException(name, descriptor.FriendlyName);
            ItemDescriptor.ThrowOnSingletoneCheck(descriptor, this);
        }

        /// <summary>
        /// Returns null when <paramref name="name"/> can name a new item of the descriptor's type, else the reason why not;
        /// with canOverwriteExisting an item of the same name and type does not count.
        /// </summary>
        public string CanBeItemName(string name, IProjectItemDescriptor descriptor, bool canOverwriteExisting = false)
        {
            if (string.IsNullOrWhiteSpace(name))
                return Localizable.ErrEmptyName;
            if (descriptor == null)
                return null;
            string itemName = descriptor.GetItemName(name);
            string error;
            if (!descriptor.CanBeItemName(this, null, itemName, out error))
                return error;
            if (RegistryProjectItemDescriptors.IsNameReserved(itemName, descriptor))
                return string.Format(Localizable.StrName_0_ReservedForDifferentTypeOfItem, name);
            IProjectItem existing = FindItemByName<IProjectItem>(itemName);
            if (existing != null && !(canOverwriteExisting && existing.Descriptor == descriptor))
                return Localizable.ErrProgramWithSuchNameExists;
            return null;
        }

        private IProjectItem CreateProjectItem(string name, IProjectItemDescriptor descriptor, ProgramStorage_t? storage, IController targetController)
        {
            CheckCanCreateProjectItem(name, descriptor, storage, targetController);
            IProjectItem item = descriptor.CreateProjectItem(this, name, storage);
            if (item == null)
                throw new ApplicationException(string.Format(StringTable.StrCannotCreateProjectItemOfType_0_, descriptor.ItemType));
            return item;
        }

        public void AddItem(IProjectItem item, SelectItemGroupInfo groupInfo)
        {
            if (item == null)
                throw new ArgumentNullException("item");
            CancelableOperation.ExecuteInUIContext(delegate
            {
                if (!_programs.Contains(item))
                    _programs.Add(item);
                if (groupInfo != null && groupInfo.ItemGroup != null)
                    item.Group = groupInfo.ItemGroup;
                LinkRemoteState(item);
            }, 500);
            SetDirty();
        }

        /// <summary>
        /// Takes the controller's values into the project (its product name and id come from the
        /// controller it is tied to) and links the items to the controller's items.
        /// </summary>
        /// <summary>
        /// Takes the controller and links the items to its remote states; true when that changed anything.
        /// </summary>
        public bool ControllerToProjectValues(Controller controller)
        {
            bool changed = Controller != controller;
            Controller = controller;
            foreach (var item in _programs)
                changed |= LinkRemoteState(item);
            IsDirty = true;
            return changed;
        }

        private bool LinkRemoteState(IProjectItem item)
        {
            if (Controller == null)
                return false;
            IProjectItemRemoteState remoteState = Controller.RemoteStates.FirstOrDefault<RemoteStateBase>(
                rs => string.Compare(rs.ItemName, item.ItemName, true) == 0 && rs.Type == item.Type) as IProjectItemRemoteState;
            bool changed = item.RemoteState != remoteState;
            item.RemoteState = remoteState;
            return changed;
        }

        public void RemoveItem(IProjectItem item, bool deleteLocalFiles)
        {
            RemoveItem(item, deleteLocalFiles, true);
        }

        public void RemoveItem(IProjectItem item, bool deleteLocalFiles, bool updateFiles)
        {
            if (item == null)
                throw new ArgumentNullException("item");
            if (!_programs.Contains(item))
                throw new InvalidOperationException(StringTable.StrRemovingItemThatDoesNotBelongToTheProject);
            CancelableOperation.ExecuteInUIContext(delegate
            {
                item.OnDelete();
                item.CloseOpenedContentEditors(null);
                string fileAndPath = GetItemFileAndPath(item);
                if (deleteLocalFiles)
                    item.EraseContent();
                item.Group = null;
                _programs.Remove(item);
                item.Dispose();
                if (deleteLocalFiles && !string.IsNullOrEmpty(fileAndPath) && File.Exists(fileAndPath))
                    File.Delete(fileAndPath);
            }, 500);
            SetDirty();
        }

        /// <summary>
        /// Removes the items from the project only: their files stay.
        /// </summary>
        public void RemoveItems(IEnumerable<IProjectItem> items)
        {
            foreach (var item in items.ToList())
                RemoveItem(item, false, false);
        }

        public void RenameItem(IProjectItem item, string newName)
        {
            if (item == null)
                throw new ArgumentNullException("item");
            if (!_programs.Contains(item))
                throw new InvalidOperationException(StringTable.StrRenamingItemThatDoesNotBelongToTheProject);
            if (item.Descriptor is FixedNameItemDescriptor)
                throw new InvalidOperationException(StringTable.StrRenamingProjectItemWithFixedName);
            string newItemName = item.Descriptor.GetItemName(newName);
            if (newItemName == item.ItemName)
                return;
            IProjectItem existing = FindItemByName<IProjectItem>(newItemName);
            if (existing != null && existing != item)
                throw new ApplicationException(StringTable.StrItemWithSuchNameAlreadyExistInTheProject);
            if (RegistryProjectItemDescriptors.IsNameReserved(newItemName, item.Descriptor))
                throw new ApplicationException(string.Format(Localizable.StrName_0_ReservedForDifferentTypeOfItem, newName));

            string oldName = item.ItemName;
            item.RenameContent(newItemName);
            SetDirty();
            if (ProjectItemRenamed != null)
                ProjectItemRenamed(this, new ProjectItemRenamedEventArgs(item, oldName));
        }

        public IProjectItem CopyItem(IProjectItem existingItem, string name, ProgramStorage_t storage, SelectItemGroupInfo groupInfo)
        {
            IProjectItemDescriptor descriptor = existingItem.Descriptor;
            IProjectItem newItem = CreateProjectItem(descriptor.GetItemName(name), descriptor, storage, Controller);
            newItem.CopyContentFrom(existingItem);
            AddItem(newItem, groupInfo);
            return newItem;
        }

        /// <summary>
        /// The item's file in the project folder (empty while the project has no file).
        /// </summary>
        public string GetItemFileAndPath(IProjectItem item)
        {
            string folder = FolderFromFile(FileName);
            return string.IsNullOrEmpty(folder) ? string.Empty : Path.Combine(folder, item?.FileName ?? string.Empty);
        }

        /// <summary>
        /// The full path of a file of the given name in the project folder.
        /// </summary>
        public string GetProgramFullPath(string fileName)
        {
            string folder = FolderFromFile(FileName);
            return string.IsNullOrEmpty(folder) ? fileName : Path.Combine(folder, fileName);
        }

        public void ProtectItem(IProjectItem item, IEncryptionService srvc)
        {
            bool needsEncryptionGroup;
            ResourceKey icon;
            IProjectItemDescriptor encryptedType;
            if (!CanProtectItem(item, out needsEncryptionGroup, out icon, out encryptedType))
                throw new InvalidOperationException();
            // an item type whose plug-in installed an encryptor is protected by it
            IProjectItemEncryptor encryptor = App.ProjectItemEncryptors.FindEncryptorFor(item);
            if (encryptor != null)
            {
                encryptor.Encrypt(item, srvc);
                return;
            }
            string name = item.ItemName;
            ProgramStorage_t storage = item.Storage;
            IItemGroup group = item.Group;
            string source = GetItemFileAndPath(item);
            string target = GetProgramFullPath(encryptedType.GetFileName(name));
            uint crc = 0;
            srvc.Encrypt(source, target, ref crc, false);
            RemoveItem(item, true);
            IProjectItem encrypted = CreateAndAddItem(name, encryptedType, storage, new SelectItemGroupInfo(false, group));
            encrypted.EncryptionCRC = (ushort)crc;
            if (needsEncryptionGroup)
                encrypted.EncryptionGroup = srvc.EncryptionGroup;
            encrypted.LoadContent();
        }

        public bool CanProtectItem(IProjectItem item, out bool needsEncryptionGroup, out ResourceKey encryptedTypeIconKey, out IProjectItemDescriptor encryptedType)
        {
            needsEncryptionGroup = false;
            encryptedTypeIconKey = null;
            encryptedType = null;
            if (item == null || item.Type.IsEncrypted())
                return false;
            IProjectItemEncryptor encryptor = App.ProjectItemEncryptors.FindEncryptorFor(item);
            if (encryptor != null)
            {
                encryptedType = encryptor.OutputType;
                encryptedTypeIconKey = encryptor.OutputTypeIconKey;
                needsEncryptionGroup = encryptor.NeedsEncryptionGroup;
                return true;
            }
            // the encrypted kind of a type is named "encrypted<Type>" (basic: encryptedBasic)
            string typeName = item.Type.ToString();
            ProgramType_t encryptedProgramType;
            if (!Enum.TryParse("encrypted" + char.ToUpperInvariant(typeName[0]) + typeName.Substring(1), out encryptedProgramType))
                return false;
            encryptedType = RegistryProjectItemDescriptors.GetDescriptorByProgramType(encryptedProgramType, item.ItemName);
            if (encryptedType == null)
                return false;
            encryptedTypeIconKey = encryptedType.IconKey;
            // a library is included by other programs: its encrypted text must go through the encryption group
            needsEncryptionGroup = typeName.EndsWith("Library", StringComparison.Ordinal);
            return true;
        }

        /// <summary>
        /// The number of encrypted items in the project.
        /// </summary>
        public int GetEncryptedProgramCount()
        {
            return _programs.Count(p => p.Type.IsEncrypted());
        }

        public bool HasItem(string itemName)
        {
            return FindItemByName<IProjectItem>(itemName) != null;
        }

        public T FindItemByName<T>(string name) where T : class, IProjectItem
        {
            return _programs.FirstOrDefault(p => string.Compare(p.ItemName, name, true) == 0) as T;
        }

        /// <summary>
        /// The programs that include the program of the given name.
        /// </summary>
        public List<IProjectItem> GetIncludersOf(string name)
        {
            return _programs.OfType<Program>()
                .Where(p => p.Includes != null && p.Includes.Any(i => string.Compare(i.IncludedProgram, name, true) == 0))
                .Cast<IProjectItem>().ToList();
        }

        #endregion

        #region groups

        public IEnumerable<IGroupableItem> Groupables => _groupables;

        public IEnumerable<IItemGroup> Groups => _groups;

        public void AddGroupable(IGroupableItem item)
        {
            IProjectItem projectItem = item as IProjectItem;
            if (projectItem != null)
                AddItem(projectItem, null);
            else if (item is IItemGroup)
                AddGroup((IItemGroup)item);
        }

        public void RemoveGroupable(IGroupableItem item)
        {
            IProjectItem projectItem = item as IProjectItem;
            if (projectItem != null)
                RemoveItem(projectItem, false);
            else if (item is IItemGroup)
                RemoveGroup((IItemGroup)item, false);
        }

        public IGroupableItem FindGroupable(string id)
        {
            return Groupables.FirstOrDefault(g => g.Id == id);
        }

        public IEnumerable<IGroupableItem> EnumGroupables(IItemGroup owner)
        {
            return Groupables.Where(g => g.Group == owner);
        }

        public void AddGroup(IItemGroup group)
        {
            if (group == null)
                throw new ArgumentNullException("group");
            if (_groups.Contains(group))
                return;
            _groups.Add(group);
            SetDirty();
            RaiseGroupingChanged();
        }

        public void RemoveGroup(IItemGroup group)
        {
            RemoveGroup(group, false);
        }

        /// <summary>
        /// Removes the group and its child groups; its items are removed too with deletePrograms, else they leave the group.
        /// </summary>
        public void RemoveGroup(IItemGroup group, bool deletePrograms)
        {
            if (group == null || !_groups.Contains(group))
                return;
            foreach (var child in EnumGroupables(group).ToList())
            {
                if (child is IItemGroup)
                    RemoveGroup((IItemGroup)child, deletePrograms);
                else if (deletePrograms && child is IProjectItem)
                    RemoveItem((IProjectItem)child, true);
                else
                    child.Group = group.Group;
            }
            _groups.Remove(group);
            group.Dispose();
            SetDirty();
            RaiseGroupingChanged();
        }

        public IItemGroup CreateChild(IItemGroup parent, string name)
        {
            IItemGroup group = ItemGroupNormal.Factory.CreateGroup(Guid.NewGuid().ToString(), name, this, Controller);
            group.Group = parent;
            AddGroup(group);
            return group;
        }

        /// <summary>
        /// Returns this project's group with the id (or the full name) of the given group, making a copy of it when there is none.
        /// </summary>
        public IItemGroup GetOrCreateGroup(IItemGroup group)
        {
            IItemGroup result = _groups.FirstOrDefault(g => g.Id == group.Id) ?? _groups.FirstOrDefault(g => g.FullName == group.FullName);
            if (result != null)
                return result;
            IItemGroup parent = group.Group != null ? GetOrCreateGroup(group.Group) : null;
            result = ItemGroupFactoryRegistry.CreateGroup(group.Id, group.Type, group.DisplayName, this, Controller);
            if (result == null)
                throw new ApplicationException(group.DisplayName);
            result.Group = parent;
            AddGroup(result);
            return result;
        }

        /// <summary>
        /// Empty groups are purged when the returned object is disposed (at once with force, else when the last defer ends).
        /// </summary>
        public IDisposable DefferPurgeGroups(bool force)
        {
            _purgeDeferCount++;
            return new DisposableAction(() =>
            {
                _purgeDeferCount--;
                if (force || _purgeDeferCount == 0)
                    PurgeGroups();
            });
        }

        private void PurgeGroups()
        {
            bool removed = true;
            while (removed)
            {
                removed = false;
                foreach (var group in _groups.Where(g => g.CanBeDeleted && !EnumGroupables(g).Any()).ToList())
                {
                    _groups.Remove(group);
                    group.Dispose();
                    removed = true;
                }
            }
        }

        private sealed class DisposableAction : IDisposable
        {
            private Action _action;
            public DisposableAction(Action action) { _action = action; }
            public void Dispose()
            {
                Action a = _action;
                _action = null;
                if (a != null)
                    a();
            }
        }

        #endregion

        #region attached objects, bindings, configuration

        public object GetAttachedObject(string name)
        {
            object obj;
            return _attachedObjects.TryGetValue(name, out obj) ? obj : null;
        }

        public void SetAttachedObject(string name, object obj)
        {
            if (obj == null)
                _attachedObjects.Remove(name);
            else
                _attachedObjects[name] = obj;
        }

        public IBindingManager GetBindingManager(BindingType bindingType)
        {
            IBindingManager manager;
            if (!_bindingManagers.TryGetValue(bindingType, out manager))
            {
                manager = new BindingManager(bindingType, this, null);
                _bindingManagers[bindingType] = manager;
            }
            return manager;
        }

        public IMCConfigParameterEditor CreateConfigurationContext()
        {
            return new MCConfigParameterEditor(this);
        }

        #endregion

        #region controller lock

        /// <summary>
        /// A project locked on the controller (LockProject) is held there by this user.
        /// </summary>
        public bool IsLoadedOnController(out string lockInfo)
        {
            lockInfo = _lockedOnController ? (Environment.UserDomainName + "|" + Environment.UserName) : string.Empty;
            return _lockedOnController;
        }

        public void LockProject(bool lockProject)
        {
            if (lockProject && Controller == null)
                throw new InvalidOperationException();
            _lockedOnController = lockProject;
        }

        /// <summary>
        /// True when the project of the given file is the one held on the controller; controllerProjectFile names that project's file.
        /// </summary>
        public static bool IsProjectLoadedOnController(string projectFile, out string controllerProjectFile)
        {
            controllerProjectFile = string.Empty;
            Project current = MainWindow.Instance != null ? MainWindow.Instance.Project as Project : null;
            string lockInfo;
            if (current == null || !current.IsLoadedOnController(out lockInfo))
                return false;
            controllerProjectFile = current.FileName;
            return string.Compare(Path.GetFullPath(projectFile), Path.GetFullPath(current.FileName), true) == 0;
        }

        #endregion

        #region folder lock

        private void AcquireProjectFolderLocker()
        {
            ReleaseProjectFolderLocker();
            string folder = FolderFromFile(FileName);
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                return;
            try
            {
                string lockFile = Path.Combine(folder, s_lockFileName);
                _folderLocker = new FileStream(lockFile, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None, 1, FileOptions.DeleteOnClose);
                File.SetAttributes(lockFile, FileAttributes.Hidden);
            }
            catch (IOException)
            {
                // held by another instance: the project still opens
                _folderLocker = null;
            }
            catch (UnauthorizedAccessException)
            {
                _folderLocker = null;
            }
        }

        /// <summary>
        /// Lets go of the project folder (so it can be moved or deleted).
        /// </summary>
        public void ReleaseProjectFolderLocker()
        {
            if (_folderLocker != null)
            {
                _folderLocker.Dispose();
                _folderLocker = null;
            }
        }

        /// <summary>
        /// While the returned object lives, the folder of <paramref name="fileName"/> is not held by this project.
        /// </summary>
        public IDisposable SuspendProjectLock(string fileName)
        {
            if (_folderLocker == null || string.Compare(FolderFromFile(fileName), FolderFromFile(FileName), true) != 0)
                return null;
            ReleaseProjectFolderLocker();
            return new DisposableAction(AcquireProjectFolderLocker);
        }

        #endregion

        #region load

        public void LoadFromFile(string projectPath, ProjectComponent componentsToLoad, ProjectLoadFailureHandler failureHandler)
        {
            try
            {
                Reset();
                XmlDocument doc = new XmlDocument();
                doc.Load(projectPath);
                StoreFileName(projectPath);
                LoadFromXml(doc.DocumentElement, failureHandler);
                if ((componentsToLoad & ProjectComponent.ItemsContent) != 0)
                {
                    foreach (var item in _programs.ToList())
                        item.LoadContent();
                }
                if ((componentsToLoad & ProjectComponent.Backups) != 0)
                    LoadBackups();
                IsDirty = false;
                AcquireProjectFolderLocker();
                if (Loaded != null)
                    Loaded(this, EventArgs.Empty);
            }
            catch (OperationCanceledException)
            {
                Reset();
                throw;
            }
            catch (ProjectLoadException)
            {
                Reset();
                throw;
            }
            catch (Exception ex)
            {
                Reset();
                throw new ProjectLoadException(ex.Message, ex);
            }
        }

        private void LoadFromXml(XmlElement element, ProjectLoadFailureHandler failureHandler)
        {
            if (element == null || element.Name != s_keyProject)
                throw new ProjectLoadException(Localizable.ErrUnexpectedXmlContent);
            uint version, versionMinor;
            if (!uint.TryParse(element.GetAttribute("Version"), out version))
                version = 0;
            if (!uint.TryParse(element.GetAttribute("VersionMinor"), out versionMinor))
                versionMinor = 0;
            if (version > s_version)
                throw new ProjectLoadException(StringTable.StrWarningProjectWasCreatedWithMoreRecent);
            _version = version;
            _versionMin = versionMinor;
            Version softwareVersion;
            if (Version.TryParse(element.GetAttribute("SoftwareVersion"), out softwareVersion))
                SoftwareVersion = softwareVersion;

            // groups first, so the items find theirs
            foreach (XmlElement groupsElement in element.ChildNodes.OfType<XmlElement>().Where(e => e.Name == s_keyGroups))
            {
                var parents = new Dictionary<IItemGroup, string>();
                foreach (XmlElement groupElement in groupsElement.ChildNodes.OfType<XmlElement>().Where(e => e.Name == s_keyGroup))
                {
                    IItemGroup group = ItemGroupFactoryRegistry.CreateGroup(groupElement.GetAttribute("Id"), groupElement.GetAttribute("Type"), groupElement.GetAttribute("Name"), this, Controller);
                    if (group == null)
                        continue;
                    try
                    {
                        group.LoadFromXml(groupElement);
                    }
                    catch (Exception ex) when (!(ex is OperationCanceledException) && group is ItemGroupPackage)
                    {
                        if (failureHandler == null || !failureHandler.PackageDamagedHandler(this, (ItemGroupPackage)group))
                            throw new ProjectLoadException(ex.Message, ex);
                        failureHandler.ProjectModified = true;
                        group.Dispose();
                        continue;
                    }
                    _groups.Add(group);
                    parents[group] = groupElement.GetAttribute("GroupId");
                }
                foreach (var pair in parents.Where(p => !string.IsNullOrEmpty(p.Value)))
                    pair.Key.Group = _groups.FirstOrDefault(g => g.Id == pair.Value);
            }
            foreach (XmlElement itemsElement in element.ChildNodes.OfType<XmlElement>().Where(e => e.Name == s_keyItems))
            {
                foreach (XmlElement itemElement in itemsElement.ChildNodes.OfType<XmlElement>().Where(e => e.Name == s_keyItem))
                    LoadItemFromXml(itemElement, failureHandler);
            }
            // a group lists its members by id: they are found now that the items exist
            foreach (var group in _groups.ToList())
                group.LoadContent();
            ReadImportedContents(element, s_keyItemContents, ImportedToolContents);
            ReadImportedContents(element, s_keyRemoteContents, ImportedRemoteContents);
        }

        /// <summary>
        /// Reads one section of the older format, an XmlRegistry's Contents element in an element of
        /// the project, into the registry (which stays empty when the project has no such section).
        /// </summary>
        private static void ReadImportedContents(XmlElement project, string sectionName, XmlRegistry registry)
        {
            registry.Reset();
            XmlElement contents = project.ChildNodes.OfType<XmlElement>().Where(e => e.Name == sectionName)
                .SelectMany(e => e.ChildNodes.OfType<XmlElement>()).FirstOrDefault();
            if (contents == null)
                return;
            using (var reader = new XmlNodeReader(contents))
            {
                reader.MoveToContent();
                registry.ReadFrom(reader);
            }
        }

        private void LoadItemFromXml(XmlElement element, ProjectLoadFailureHandler failureHandler)
        {
            string name = element.GetAttribute("Name");
            string type = element.GetAttribute("Type");
            ProgramStorage_t? storage = null;
            string strStorage = element.GetAttribute("Storage");
            if (!string.IsNullOrEmpty(strStorage) && Enum.IsDefined(typeof(ProgramStorage_t), strStorage))
                storage = (ProgramStorage_t)Enum.Parse(typeof(ProgramStorage_t), strStorage);
            try
            {
                IController target = (failureHandler != null ? failureHandler.TargetController : null) ?? Controller;
                IProjectItemDescriptor descriptor = RegistryProjectItemDescriptors.GetDescriptorByType(type, name, null, storage);
                bool supported = descriptor != null && (target == null || RegistryProjectItemDescriptors.IsSupportedType(descriptor.Type, target));
                if (!supported)
                {
                    bool removeItem;
                    if (failureHandler == null || !failureHandler.ProjectItemUnsupportedHandler(this, name, type, null, descriptor != null, out removeItem))
                    {
                        if (descriptor == null)
                            throw new ProjectItemUnknownTypeException(name, type);
                        throw new ProjectItemNotSupportedByControllerException(name, descriptor.FriendlyName);
                    }
                    if (removeItem || descriptor == null)
                    {
                        failureHandler.ProjectModified = true;
                        return;
                    }
                    target = null;
                }
                IProjectItem item = CreateProjectItem(name, descriptor, storage, target);
                string id = element.GetAttribute("Id");
                if (!string.IsNullOrEmpty(id))
                    item.Id = id;
                IRunnableItem runnable = item as IRunnableItem;
                if (runnable != null)
                {
                    int value;
                    if (item.Type.IsAutoRunnableType())
                    {
                        runnable.AutorunProcess = int.TryParse(element.GetAttribute("Autorun"), out value) ? value : 0;
                        bool isAutorun;
                        runnable.IsAutorun = bool.TryParse(element.GetAttribute("IsAutorun"), out isAutorun) ? isAutorun : runnable.AutorunProcess != 0;
                    }
                    runnable.ProcessAffinity = int.TryParse(element.GetAttribute("RunOnProcess"), out value) ? value : -1;
                }
                item.LoadFromXml(element);
                _programs.Add(item);
                string groupId = element.GetAttribute("GroupId");
                if (!string.IsNullOrEmpty(groupId))
                    item.Group = _groups.FirstOrDefault(g => g.Id == groupId);
                LinkRemoteState(item);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                ProgramType_t programType;
                if (!Enum.TryParse(type, out programType))
                    programType = default(ProgramType_t);
                if (failureHandler == null || !failureHandler.ProjectItemLoadFailureHandler(this, name, programType, ex.Message))
                    throw new ProjectLoadException(ex.Message, ex);
                failureHandler.ProjectModified = true;
            }
        }

        /// <summary>
        /// Rereads the backups from the project's Backup folder.
        /// </summary>
        public void ReadBackupList()
        {
            _backups.Clear();
            LoadBackups();
        }

        private void LoadBackups()
        {
            string backupsFolder = ProjectBackup.GetBackupsFolderPath(this);
            if (!Directory.Exists(backupsFolder))
                return;
            foreach (string folder in Directory.GetDirectories(backupsFolder))
            {
                try
                {
                    _backups.Add(ProjectBackup.ReadFromFolder(this, folder));
                }
                catch (ApplicationException ex)
                {
                    Logger.LogMessage(LogMessageType.Warning, ex.Message, ex);
                }
            }
        }

        #endregion

        #region save

        public void SaveContentToFile(string filename, ProjectComponent components, FolderCleanupMode cleanUp, bool assignFileName)
        {
            _isSaving = true;
            try
            {
                CreateProjectFolder(filename, cleanUp);
                string folder = FolderFromFile(filename);
                if ((components & ProjectComponent.ProjectFile) != 0)
                {
                    using (var sw = new XmlTextWriter(filename, Encoding.UTF8))
                    {
                        sw.Formatting = Formatting.Indented;
                        sw.Indentation = 4;
                        sw.WriteStartDocument();
                        SaveAsXml(sw);
                        sw.WriteEndDocument();
                    }
                }
                if ((components & ProjectComponent.ItemsContent) != 0)
                {
                    foreach (var item in _programs)
                        item.SaveContentTo(folder, false);
                }
                if (cleanUp == FolderCleanupMode.RemoveUnattechedFiles)
                {
                    // files of items no longer in the project go; the project file, the lock and the
                    // project's desktop layout, items contents and user settings beside it stay
                    var attached = new HashSet<string>(_programs.Select(item => item.FileName), StringComparer.OrdinalIgnoreCase)
                    {
                        Path.GetFileName(filename), s_lockFileName,
                        Path.GetFileName(Path.ChangeExtension(filename, AppExtensions.s_extDesktopLayoutFile)),
                        Path.GetFileName(Path.ChangeExtension(filename, AppExtensions.s_extItemContentsFile)),
                        Path.GetFileName(Path.ChangeExtension(filename, AppExtensions.s_extUserFile)),
                    };
                    foreach (string file in Directory.GetFiles(folder))
                    {
                        if (!attached.Contains(Path.GetFileName(file)))
                            File.Delete(file);
                    }
                }
                if (assignFileName && string.Compare(filename, FileName, true) != 0)
                {
                    StoreFileName(filename);
                    AcquireProjectFolderLocker();
                }
                if (assignFileName)
                    IsDirty = false;
            }
            finally
            {
                _isSaving = false;
                if (_dirtyWhileSaving)
                {
                    _dirtyWhileSaving = false;
                    IsDirty = true;
                }
            }
        }

        /// <summary>
        /// Writes a copy of the project into <paramref name="folder"/>; the project keeps its own file.
        /// </summary>
        public void SaveContentToFolder(string folder, ProjectComponent components, FolderCleanupMode cleanUp = FolderCleanupMode.None)
        {
            string file = FileFromFolder(folder);
            SaveContentToFile(file, components, cleanUp, false);
            if ((components & ProjectComponent.ItemsContent) == 0)
                return;
            // items that are not loaded keep their files: copy them
            string source = FolderFromFile(FileName);
            if (string.IsNullOrEmpty(source) || string.Compare(Path.GetFullPath(source), Path.GetFullPath(folder), true) == 0)
                return;
            foreach (var item in _programs)
            {
                string src = Path.Combine(source, item.FileName);
                string dst = Path.Combine(folder, item.FileName);
                if (File.Exists(src) && !File.Exists(dst))
                    File.Copy(src, dst);
            }
        }

        private void SaveAsXml(XmlWriter sw)
        {
            sw.WriteStartElement(s_keyProject);
            sw.WriteAttributeString("Version", s_version.ToString());
            sw.WriteAttributeString("VersionMinor", s_versionMinor.ToString());
            sw.WriteAttributeString("SoftwareVersion", typeof(Project).Assembly.GetName().Version.ToString());

            sw.WriteStartElement(s_keyGroups);
            foreach (var group in _groups)
            {
                sw.WriteStartElement(s_keyGroup);
                sw.WriteAttributeString("Id", group.Id);
                sw.WriteAttributeString("Type", group.Type);
                sw.WriteAttributeString("Name", group.DisplayName);
                if (group.Group != null)
                    sw.WriteAttributeString("GroupId", group.Group.Id);
                group.SaveAsXml(sw);
                sw.WriteEndElement();
            }
            sw.WriteEndElement();

            sw.WriteStartElement(s_keyItems);
            foreach (var item in _programs.OrderBy(p => p.ItemName, StringComparer.OrdinalIgnoreCase))
            {
                sw.WriteStartElement(s_keyItem);
                SaveItemAsXml_Latest(sw, item);
                sw.WriteEndElement();
            }
            sw.WriteEndElement();
            sw.WriteEndElement();
            sw.Flush();
        }

        /// <summary>
        /// Writes the attributes of one item element in the current format (the element itself is the caller's).
        /// </summary>
        public static void SaveItemAsXml_Latest(XmlWriter sw, IProjectItem item)
        {
            sw.WriteAttributeString("Name", item.ItemName);
            sw.WriteAttributeString("Type", item.Descriptor.ItemType);
            sw.WriteAttributeString("Storage", item.Storage.ToString());
            sw.WriteAttributeString("FileName", item.FileName);
            if (!string.IsNullOrEmpty(item.Id))
                sw.WriteAttributeString("Id", item.Id);
            if (item.Group != null)
                sw.WriteAttributeString("GroupId", item.Group.Id);
            IRunnableItem runnable = item as IRunnableItem;
            if (runnable != null)
            {
                if (item.Type.IsAutoRunnableType())
                {
                    sw.WriteAttributeString("Autorun", runnable.AutorunProcess.ToString());
                    sw.WriteAttributeString("IsAutorun", runnable.IsAutorun.ToString());
                }
                sw.WriteAttributeString("RunOnProcess", runnable.ProcessAffinity.ToString());
            }
            item.SaveAsXml(sw);
        }

        /// <summary>
        /// Writes the project's item list in the older text project format (one "name,type,storage" line per item).
        /// </summary>
        public void SaveToPRJ(string prjFile)
        {
            string folder = Path.GetDirectoryName(prjFile);
            using (var writer = new StreamWriter(prjFile, false, Encoding.ASCII))
            {
                foreach (var item in _programs.OrderBy(p => p.ItemName, StringComparer.OrdinalIgnoreCase))
                {
                    writer.WriteLine("{0},{1},{2}", item.ItemName, item.Type, item.Storage);
                    string src = GetItemFileAndPath(item);
                    string dst = Path.Combine(folder, item.FileName);
                    if (File.Exists(src) && string.Compare(Path.GetFullPath(src), Path.GetFullPath(dst), true) != 0)
                        File.Copy(src, dst, true);
                }
            }
        }

        /// <summary>
        /// Packs the project folder into a ZIP archive (the Backup folder only with includeBackups).
        /// </summary>
        public void SaveToZIP(string zipFile, bool includeBackups)
        {
            string folder = FolderFromFile(FileName);
            if (File.Exists(zipFile))
                File.Delete(zipFile);
            string backups = Path.GetFullPath(ProjectBackup.GetBackupsFolderPath(folder));
            using (ZipArchive archive = ZipFile.Open(zipFile, ZipArchiveMode.Create))
            {
                foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
                {
                    string full = Path.GetFullPath(file);
                    if (Path.GetFileName(full) == s_lockFileName)
                        continue;
                    if (!includeBackups && full.StartsWith(backups + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                        continue;
                    archive.CreateEntryFromFile(full, full.Substring(folder.Length).TrimStart(Path.DirectorySeparatorChar).Replace(Path.DirectorySeparatorChar, '/'));
                }
            }
        }

        #endregion

        #region backups

        /// <summary>
        /// Backs the project up (null when it could not); throwOnError turns a failure into an exception.
        /// </summary>
        public ProjectBackup CreateBackup(string note, bool userInvoked, bool throwOnError)
        {
            ProjectBackup backup = ProjectBackup.BackupProject(this, note, userInvoked);
            if (backup == null)
            {
                if (throwOnError && IsProject)
                    throw new ApplicationException(string.Format(StringTable.StrCannotCreateBackup_0_, note));
                return null;
            }
            _backups.Add(backup);
            LimitBackups();
            return backup;
        }

        /// <summary>
        /// Keeps no more automatic backups than the settings allow (the oldest go first; the user's own stay).
        /// </summary>
        public void LimitBackups()
        {
            if (!IsProject)
                return;
            ProjectBackup.LimitBackups(ProjectBackup.GetBackupsFolderPath(this), "auto-");
            foreach (var backup in _backups.Where(b => !Directory.Exists(b.GetBackupFolderPath())).ToList())
                _backups.Remove(backup);
        }

        public void RemoveBackup(ProjectBackup backup, bool throwOnError)
        {
            if (!ProjectBackup.DeleteBackup(backup.GetBackupFolderPath()) && throwOnError)
                throw new ApplicationException(StringTable.StrCannotCopyFolderContent);
            _backups.Remove(backup);
        }

        public void RemoveBackups(IEnumerable<ProjectBackup> backups, ICommunicationsContext oc)
        {
            foreach (var backup in backups.ToList())
            {
                if (oc != null && oc.Cancel)
                    throw new OperationCanceledException();
                RemoveBackup(backup, false);
            }
        }

        public void RemoveAllBackups(ICommunicationsContext oc)
        {
            RemoveBackups(_backups, oc);
        }

        #endregion

        #region static helpers

        /// <summary>
        /// The project file in a project folder: the folder's name with the current project extension.
        /// </summary>
        public static string FileFromFolder(string folderName)
        {
            return FileFromFolder(folderName, AppExtensions.s_extProj3File);
        }

        public static string FileFromFolder(string folderName, string extension)
        {
            string name = Path.GetFileName(folderName.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
            return Path.Combine(folderName, name + extension);
        }

        /// <summary>
        /// The folder of a project file (empty for no file).
        /// </summary>
        public static string FolderFromFile(string projectFile)
        {
            return string.IsNullOrEmpty(projectFile) ? string.Empty : Path.GetDirectoryName(projectFile);
        }

        public static string FriendlyNameFromPath(string projectPath)
        {
            return string.IsNullOrEmpty(projectPath) ? string.Empty : Path.GetFileNameWithoutExtension(projectPath);
        }

        /// <summary>
        /// Makes the folder of a project file, cleaned up as cleanUp says.
        /// </summary>
        public static void CreateProjectFolder(string projectFile, FolderCleanupMode cleanUp)
        {
            string folder = FolderFromFile(projectFile);
            if (string.IsNullOrEmpty(folder))
                throw new ArgumentException("projectFile");
            if (Directory.Exists(folder))
                CleanUpProjectFolder(folder, cleanUp);
            else
                Directory.CreateDirectory(folder);
        }

        /// <summary>
        /// None keeps everything, Minimal removes the folder's files, WipeOut its sub-folders (backups too) as well.
        /// </summary>
        public static void CleanUpProjectFolder(string folder, FolderCleanupMode cleanUp)
        {
            if (cleanUp == FolderCleanupMode.None || cleanUp == FolderCleanupMode.RemoveUnattechedFiles || !Directory.Exists(folder))
                return;
            foreach (string file in Directory.GetFiles(folder))
            {
                if (Path.GetFileName(file) == s_lockFileName)
                    continue;
                File.SetAttributes(file, FileAttributes.Normal);
                File.Delete(file);
            }
            if (cleanUp != FolderCleanupMode.WipeOut)
                return;
            foreach (string dir in Directory.GetDirectories(folder))
                Directory.Delete(dir, true);
        }

        /// <summary>
        /// Copies the folder's files (filter says which to take, null all); fileCopied hears of each copied file.
        /// Returns false when a file could not be copied.
        /// </summary>
        public static bool CopyDirectory(string source, string target, bool recursive, bool overwrite, Func<string, bool> filter, Action<string> fileCopied)
        {
            bool result = true;
            Directory.CreateDirectory(target);
            foreach (string file in Directory.GetFiles(source))
            {
                if (filter != null && !filter(file))
                    continue;
                try
                {
                    string dst = Path.Combine(target, Path.GetFileName(file));
                    File.Copy(file, dst, overwrite);
                    if (fileCopied != null)
                        fileCopied(dst);
                }
                catch (IOException)
                {
                    result = false;
                }
                catch (UnauthorizedAccessException)
                {
                    result = false;
                }
            }
            if (recursive)
            {
                foreach (string dir in Directory.GetDirectories(source))
                {
                    if (filter != null && !filter(dir))
                        continue;
                    result &= CopyDirectory(dir, Path.Combine(target, Path.GetFileName(dir)), true, overwrite, filter, fileCopied);
                }
            }
            return result;
        }

        /// <summary>
        /// CRC-16 (CCITT) of a project file's content (0 when there is no file).
        /// </summary>
        public static ushort GetProjectCRC(string projectFile)
        {
            if (!File.Exists(projectFile))
                return 0;
            ushort crc = 0xFFFF;
            foreach (byte b in File.ReadAllBytes(projectFile))
            {
                crc ^= (ushort)(b << 8);
                for (int i = 0; i < 8; i++)
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
            }
            return crc;
        }

        #endregion

        public override string ToString()
        {
            return FriendlyName;
        }
    }
}
