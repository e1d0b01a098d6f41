/*
 * Builds the content of an add-new-item dialog: the user picks an item descriptor from a tree
 * view, can filter that tree by tags, and can choose a group and a storage location, while name
 * entry and validation are handed to a NameDialog created in the constructor. Selecting a tree
 * node sets ItemDescriptor, whose setter re-syncs the tree selection, group visibility, name
 * validation and the list of offered groups. The same selection records a root-to-node path, and
 * RootItemDescriptor, CanSelectStorage and ItemStorage are all derived from that path. Up and Down
 * keys in the name box walk the visible tree through static sibling and parent helpers. While the
 * dialog is open, controller property changes are observed: an SD-card change refreshes storage,
 * and a synchronization change closes the dialog with a false result.
 */
namespace Jalvador.MotionPerfect
{
    using BaseLib.Native;
    using MotionPerfect.LocalResources;
    using SharedLibrary;
    using SharedLibrary.Extensions;
    using System.Collections.Generic;
    using System.Collections;
    using System.ComponentModel;
    using System.Linq;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Threading;
    using Themes;
    using BaseLib;
    using CommunicationsLibrary;
    using System.Windows.Documents;
    using SharedLibrary.Properties;

    /// <summary>
    /// Interaction logic for ProgramAddControl.xaml
    /// </summary>
    public partial class ProgramAddControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Current selection; only the ItemDescriptor setter assigns it, and that setter runs the
        /// dependent refreshes.
        /// </summary>
        IItemDescriptorBase _itemDescriptor;
        /// <summary>
        /// User's explicit storage choice; null means the ItemStorage getter falls back to the root
        /// descriptor's default.
        /// </summary>
        ProgramStorage_t? _itemStorage;

        string _importedFile;
        bool _canOverwriteExisting;
        bool _isFixedName;
        /// <summary>
        /// User-typed name saved when a fixed-name descriptor is selected, so it can be restored
        /// when switching back to a normal one.
        /// </summary>
        string _oldUnfixedName;
        bool _isImportMode;
        bool _showSubItemTypes;
        bool _showTags;
        IItemGroup _itemGroup;
        string _newGroupName;
        bool _groupSelectMode;
        SelectItemGroupInfo _groupInfo;
        IEnumerable _groups;

        public IProject Project { get; private set; }
        public SharedLibrary.NameDialog NameDialog { get; private set; }

        /// <summary>
        /// Reads and writes go straight to NameDialog, so this is only usable once the constructor
        /// has created it.
        /// </summary>
        public string ItemName
        {
            set { NameDialog.ItemName = value; }
            get { return NameDialog.ItemName; }
        }

        public IItemDescriptorBase ItemDescriptor
        {
            set
            {
                // Re-selecting the same descriptor is a no-op, which stops the tree-selection sync
                // below from re-entering this setter without end.
                if (value != _itemDescriptor)
                {
                    _itemDescriptor = value;
                    NotifyPropertyChanged(nameof(ItemDescriptor));
                    // Order matters: the tree is synced first, then group visibility, name
                    // validation (SingleItem and name rules depend on the descriptor) and the
                    // groups on offer.
                    UpdateItemDescriptorSelection();
                    UpdateGroupVisibility();
                    NameDialog.ValidateName();
                    UpdateAvailableGroups();
                }
            }
            get { return _itemDescriptor; }
        }

        /// <summary>
        /// Descriptors from the tree root down to the selected node; index 0 is the root and feeds
        /// RootItemDescriptor.
        /// </summary>
        List<IItemDescriptorBase> _selectedPath = new List<IItemDescriptorBase>(4);

        public void SelectPath(IList<IItemDescriptorBase> descriptorChain)
        {
            // Stores a copy, so later changes to the caller's list do not affect the path.
            _selectedPath = descriptorChain.ToList();
        }

        public IEnumerable<IItemDescriptorBase> SelectedPath
        {
            get { return _selectedPath; }
        }

        bool _canSelectStorage = true;

        public bool CanSelectStorage
        {
            get
            {
                // HasFlag with the two flags combined is true only when the root descriptor has
                // both bits set, not just either one.
                return _canSelectStorage && null != RootItemDescriptor && RootItemDescriptor.Capabilities.HasFlag(
                    ProjectItemTypeCapabilities.SDCardSorageAllowed |
                    ProjectItemTypeCapabilities.ProjectItemType);
            }
            set
            {
                if (value != _canSelectStorage)
                {
                    _canSelectStorage = value;
                    NotifyPropertyChanged(nameof(CanSelectStorage));
                }
            }
        }

        public ProgramStorage_t? ItemStorage
        {
            set
            {
                if (value != _itemStorage)
                {
                    _itemStorage = value;
                    NotifyPropertyChanged(nameof(ItemStorage));
                }
            }
            get
            {
                // Without an SD card, internal storage is reported whatever was chosen;
                // Controller_PropertyChanged re-raises this property when card presence changes.
                if (!Project.Controller.IsSDCardPresent)
                    return ProgramStorage_t.internalStorage;
                if (_itemStorage.HasValue)
                    return _itemStorage;
                // Fallback chain: explicit choice, then the root descriptor's DefaultStorage, then
                // internal storage when there is no root or no default.
                return RootItemDescriptor?.DefaultStorage ?? ProgramStorage_t.internalStorage;
            }
        }

        public string ImportedFile
        {
            set
            {
                if (value != _importedFile)
                {
                    _importedFile = value;
                    NotifyPropertyChanged(nameof(ImportedFile));
                }
            }
            get { return _importedFile; }
        }

        bool _canChangeItemDescriptor = true;

        public bool CanChangeItemDescriptor
        {
            set
            {
                if (value != _canChangeItemDescriptor)
                {
                    _canChangeItemDescriptor = value;
                    NotifyPropertyChanged(nameof(CanChangeItemDescriptor));
                }
            }
            get { return _canChangeItemDescriptor; }
        }

        public bool CanOverwriteExisting
        {
            set
            {
                if (value != _canOverwriteExisting)
                {
                    _canOverwriteExisting = value;
                    NotifyPropertyChanged(nameof(CanOverwriteExisting));
                }
            }
            get { return _canOverwriteExisting; }
        }

        /// <summary>
        /// TreeViewItem.Selected bubbles through every ancestor TreeViewItem, so the handler works
        /// from OriginalSource to act on the node that was actually selected.
        /// </summary>
        void OnTreeViewItemSelected(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Debug.Assert(e.RoutedEvent == TreeViewItem.SelectedEvent);

            // Select only the nearest item
            var descriptorBase = UIExtensions.GetDataContext<IItemDescriptorBase>(e.OriginalSource);
            // Sources without a descriptor data context are ignored, so the current selection and
            // path stay as they are.
            if (null == descriptorBase)
                return;

            ItemDescriptor = descriptorBase;
            var iFixedNameItem = descriptorBase as FixedNameItemDescriptor;

            var isFixedName = null != iFixedNameItem;
            // Fixed-name descriptors force their own display name into the name box. Example: the
            // user typed "Foo", then selects a fixed item, so "Foo" is kept in _oldUnfixedName;
            // selecting a normal item again brings "Foo" back.
            if (isFixedName)
            {
                // Normal => fixed
                if (!_isFixedName)
                    _oldUnfixedName = NameDialog.ItemName;
                NameDialog.ItemName = iFixedNameItem.FixedDisplayName;
            }
            else
            {
                if (_isFixedName)
                {
                    // fixed => normal
                    NameDialog.ItemName = _oldUnfixedName;
                }
            }

            // Name editing is disabled for fixed names, and validation is reset and re-run for the
            // new descriptor and name.
            NameDialog.EnableNameEdit(!isFixedName);
            NameDialog.InvalidateErrorCheck();
            NameDialog.ValidateName();

            Action action = null;
            if (isFixedName)
            {
                action = () =>
                {
                    __types.Focus();
                };
            }
            else
            {
                action = () =>
                {
                    NameDialog.FocusNameEdit();
                };
            }
            // Focus is posted at Background priority so it is applied after the current selection
            // handling has finished; a fixed name moves focus to the tree, a normal one to the
            // name box.
            Dispatcher.BeginInvoke(action, DispatcherPriority.Background, null);

            // Updated only after the checks above, because those checks need the state of the
            // previous selection.
            _isFixedName = isFixedName;

            _selectedPath.Clear();

            // Walks up the visual tree from the selected element, inserting each TreeViewItem's
            // descriptor at the front, so the finished list runs from root to leaf; the walk stops
            // at the first missing element or missing descriptor.
            for (FrameworkElement curr = (FrameworkElement)e.OriginalSource; curr != null && descriptorBase != null;
                curr = curr.FindVisualParent<TreeViewItem>(), descriptorBase = UIExtensions.GetDataContext<IItemDescriptorBase>(curr))
            {
                _selectedPath.Insert(0, descriptorBase);
            }

            // These three values are derived from _selectedPath and do not notify on their own, so
            // they are raised here after the path is rebuilt.
            NotifyPropertyChanged(nameof(RootItemDescriptor));
            NotifyPropertyChanged(nameof(CanSelectStorage));
            NotifyPropertyChanged(nameof(ItemStorage));
        }

        /// <summary>
        /// Set once in the constructor before InitializeComponent, so the setter raises no change
        /// notification.
        /// </summary>
        public bool IsImportMode
        {
            private set { _isImportMode = value; }
            get { return _isImportMode; }
        }

        public bool ShowSubItemTypes
        {
            private set { _showSubItemTypes = value; }
            get { return _showSubItemTypes; }
        }

        public bool ShowTags
        {
            set
            {
                if (_showTags != value)
                {
                    _showTags = value;
                    NotifyPropertyChanged(nameof(ShowTags));
                }
            }
            get { return _showTags; }
        }

        public IEnumerable Descriptors { get; private set; }

        public IEnumerable<Tag> TagDescriptions { get; private set; }

        public IItemGroup ItemGroup
        {
            set
            {
                if (_itemGroup != value)
                {
                    _itemGroup = value;
                    NotifyPropertyChanged(nameof(ItemGroup));
                }
            }
            get { return _itemGroup; }
        }

        public string NewGroupName
        {
            set
            {
                if (_newGroupName != value)
                {
                    _newGroupName = value;
                    NotifyPropertyChanged(nameof(NewGroupName));
                }
            }
            get { return _newGroupName; }
        }

        public bool GroupSelectMode
        {
            set
            {
                if (_groupSelectMode != value)
                {
                    _groupSelectMode = value;
                    NotifyPropertyChanged(nameof(GroupSelectMode));
                }
            }
            get { return _groupSelectMode; }
        }

        public IEnumerable Groups
        {
            private set
            {
                if (_groups != value)
                {
                    _groups = value;
                    NotifyPropertyChanged(nameof(Groups));
                }
            }
            get { return _groups; }
        }

        /// <summary>
        /// Descriptor filtering and tag collection happen before InitializeComponent, so the tree's
        /// bindings see the final Descriptors and TagDescriptions.
        /// </summary>
        public ProgramAddControl(IProject project, bool isImportMode, bool showSubItemTypes, IEnumerable descriptors,
            SelectItemGroupInfo groupInfo, bool showTags, SharedLibrary.NameDialog.NameCheckerDelegate nameCheckerDelegate = null)
        {
            _groupInfo = groupInfo;
            IsImportMode = isImportMode;
            ShowSubItemTypes = showSubItemTypes;

            var controller = project?.Controller;
            IEnumerable descriptorsTmp = null;
            // When the group is fixed (cannot be selected but is given), only descriptors that the
            // controller supports and that the fixed group accepts are offered.
            if (null != _groupInfo &&
                !_groupInfo.CanSelectGroup &&
                null != _groupInfo.ItemGroup)
            {
                descriptorsTmp = (descriptors != null ? descriptors.Cast<IProjectItemDescriptor>() : RegistryProjectItemDescriptors.DescriptorsOfProjectItemTypes(controller))
                    .Where(d => RegistryProjectItemDescriptors.IsSupportedType(d.Type, controller) && _groupInfo.ItemGroup.SupportsItemsOfType(d));
            }
            else
            {
                descriptorsTmp = descriptors ?? RegistryProjectItemDescriptors.DescriptorsOfProjectItemTypes(controller);
            }
            var tmp = new List<IItemDescriptorBase>();
            var tags = new List<string>();
            // Project descriptors are kept only if the user can create them, and only those kept
            // ones contribute tags; other IItemDescriptorBase entries are kept untouched, and
            // anything else is dropped.
            foreach (var d in descriptorsTmp)
            {
                if (d is IProjectItemDescriptor descriptorWithTag)
                {
                    if (descriptorWithTag.IsCapabilityEnabled(ProjectItemTypeCapabilities.UserCanCreate))
                    {
                        tmp.Add(descriptorWithTag);
                        tags.AddRange(descriptorWithTag.Tags);
                    }
                    else { continue; }
                }
                else if (d is IItemDescriptorBase descriptor)
                {
                    tmp.Add(descriptor);
                }
            }

            // Snapshot of the persisted tag filter, taken before any check box changes it; the
            // Closed handler compares against it to decide whether to save.
            var addProrgramFilter = new string[Properties.Settings.Default.AddProgramFilter.Count];
            Properties.Settings.Default.AddProgramFilter.CopyTo(addProrgramFilter, 0);
            // Tags are de-duplicated and start checked only when tags are shown and the saved
            // filter contains them. Example: descriptor tags [A, B, A] with saved filter [B] give
            // Tag A unchecked and Tag B checked.
            TagDescriptions = tags.Distinct().Select(tag => new Tag(tag, showTags && addProrgramFilter.Contains(tag))).ToList();

            Descriptors = tmp;

            // Thrown only after the descriptor work above; a null project also ends up here,
            // because controller is null.
            if (null == controller) throw new ArgumentNullException(nameof(Project.Controller));

            this.Project = project;

            // A caller-supplied checker replaces the default one entirely. The default rejects a
            // second item of a SingleItem descriptor (matched by reference) and otherwise defers
            // to Project.CanBeItemName, which respects CanOverwriteExisting.
            SharedLibrary.NameDialog.NameCheckerDelegate checker = nameCheckerDelegate ?? ((_, name) =>
            {
                var descriptor = ItemDescriptor as IProjectItemDescriptor;
                var descriptorWithCaps = descriptor;
                if (descriptorWithCaps != null)
                {
                    // 2021.12.13 A single instance is required.
                    // No more than one project item with the same Descriptor can exist in one project.
                    if (descriptorWithCaps.Capabilities.IsSet(ProjectItemTypeCapabilities.SingleItem))
                    {
                        if (Project.Items.Any(item => ReferenceEquals(item.Descriptor, ItemDescriptor)))
                            return String.Format(StringTable.StrOnlyOne_PerProject, ItemDescriptor.FriendlyName);
                    }
                }
                return Project.CanBeItemName(name, ItemDescriptor, CanOverwriteExisting);
            });

            NameDialog = new SharedLibrary.NameDialog(this, checker)
            {
                Title = StringTable.TitleAddNewItem,
            };

            // Cleanup on close: normalizes the entered name through the descriptor, detaches the
            // controller handler added below, and writes the group choice back into the caller's
            // SelectItemGroupInfo.
            NameDialog.Closed += (sender, args) =>
            {
                if (null != ItemDescriptor && !string.IsNullOrEmpty(ItemName))
                {
                    ItemName = ItemDescriptor.GetItemName(ItemName);
                }

                Project.Controller.PropertyChanged -= Controller_PropertyChanged;

                if (null != _groupInfo)
                {
                    _groupInfo.ItemGroup = _itemGroup;
                    _groupInfo.NewGroupName = _newGroupName;
                }

                // Saves the settings only when the filter changed: a different count, or a
                // snapshot entry that is now missing. Example: snapshot [A, B] against current [A,
                // C] saves, because B is gone.
                if (addProrgramFilter.Length != Properties.Settings.Default.AddProgramFilter.Count ||
                    addProrgramFilter.Any(pr => !Properties.Settings.Default.AddProgramFilter.Contains(pr)))
                {
                    Properties.Settings.Default.Save();
                }
            };

            // Subscribed here and removed only in the Closed handler above, so the controller
            // keeps a reference to this control until the dialog closes.
            Project.Controller.PropertyChanged += Controller_PropertyChanged;

            // Up and Down in the name box move the tree selection, unless changing the descriptor
            // has been disabled.
            NameDialog.NameTextKeyDown += (sender, args) =>
            {
                if (!CanChangeItemDescriptor)
                    return;
                if (args.Key == Key.Down)
                    SelectNext();
                else if (args.Key == Key.Up)
                    SelectPrev();
            };

            ImportedFile = string.Empty;

            InitializeComponent();

            ShowTags = showTags; // init after InitializeComponent

            // A fixed group is shown as read-only text (or the localized none text) instead of the
            // drop-down; without group info the whole group panel is hidden.
            if (null != _groupInfo)
            {
                ItemGroup = _groupInfo.ItemGroup;
                NewGroupName = _groupInfo.NewGroupName;
                __dpGroupSelect.Visibility = Visibility.Visible;
                if (!_groupInfo.CanSelectGroup)
                {
                    __ddbGroup.Visibility = Visibility.Collapsed;
                    __tbGroup.Visibility = Visibility.Visible;
                    __tbGroup.Text = _groupInfo.ItemGroup == null ? Localizable.Str_lt_None_gt_ : _groupInfo.ItemGroup.DisplayName;
                }
            }
            else
                __dpGroupSelect.Visibility = Visibility.Collapsed;

            // Containers are not generated before load, so the initial selection is made or
            // re-synced to the tree here.
            Loaded += (o, e) =>
            {
                if (null == ItemDescriptor)
                    InitItemDescriptor();
                else
                    UpdateItemDescriptorSelection();
                NotifyPropertyChanged(nameof(ItemName));
            };

            FilterView(__types.ItemsSource);
        }

        /// <summary>
        /// Convenience overload that always shows sub-item types and offers the descriptors of the
        /// controller's supported types.
        /// </summary>
        public ProgramAddControl(IProject project, bool isImportMode, SelectItemGroupInfo groupInfo, bool showTags, SharedLibrary.NameDialog.NameCheckerDelegate nameCheckerDelegate = null) :
            this(project, isImportMode, true, RegistryProjectItemDescriptors.DescriptorsOfSupportedTypes(project?.Controller), groupInfo, showTags, nameCheckerDelegate)
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every caller in this class passes an explicit nameof, so the CallerMemberName default is
        /// not relied on.
        /// </summary>
        protected void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// With no saved tag filter, the descriptor referenced by NativeProjectItemFactory._cidBAS
        /// is preferred, otherwise the first one; with a filter, the first project descriptor
        /// carrying any checked tag is chosen, which can be null when none matches.
        /// </summary>
        void InitItemDescriptor()
        {
            var items = Descriptors.OfType<IItemDescriptorBase>();
            if (Properties.Settings.Default.AddProgramFilter.Count == 0)
            {
                if (items.Contains(NativeProjectItemFactory._cidBAS))
                    ItemDescriptor = NativeProjectItemFactory._cidBAS;
                else
                    ItemDescriptor = items.FirstOrDefault();
            }
            else
            {
                var enabledTags = TagDescriptions.Where(t => t.IsSelected).Select(t => t.DisplayName);
                ItemDescriptor = items.FirstOrDefault(d => d is IProjectItemDescriptor projectItem && enabledTags.Any(t => projectItem.Tags.Contains(t)));
            }
        }

        protected void FilterView(object source)
        {
            var collectionView = CollectionViewSource.GetDefaultView(source);
            if (collectionView != null)
            {
                // remove filter once to reset PerformanceContext for data bindings in view
                collectionView.Filter = null;
                collectionView.Filter = IsProjectItemVisible;
                collectionView.Refresh();
            }
        }

        /// <summary>
        /// Filter predicate for the tree's default view: with no tags checked everything shows;
        /// otherwise a project descriptor needs at least one checked tag, and non-project
        /// descriptors always show.
        /// </summary>
        bool IsProjectItemVisible(object descriptor)
        {
            if (TagDescriptions.All(t => !t.IsSelected))
                // Not filtered if filter-list is empty
                return true;
            var filtered = TagDescriptions.Where(t => t.IsSelected).Select(t => t.DisplayName);

            if (descriptor is IProjectItemDescriptor projectItemDescriptor && !filtered.Any(t => projectItemDescriptor.Tags.Contains(t)))
                return false;
            return true;
        }

        /// <summary>
        /// The group panel is shown only when group info exists and the selection is a
        /// project-item-type descriptor that is not a robot program.
        /// </summary>
        void UpdateGroupVisibility()
        {
            if (null != _groupInfo &&
                null != ItemDescriptor &&
                ItemDescriptor is IProjectItemDescriptor &&
                (ItemDescriptor as IProjectItemDescriptor).IsProjectItemType() &&
                !IsRobotProgramDescriptor)
                __dpGroupSelect.Visibility = Visibility.Visible;
            else
                __dpGroupSelect.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Robot programs are forced into the robot-program group, which becomes the only choice.
        /// Other descriptors get every project group that accepts them, merged with the special
        /// entries from the "arrSpecialGroups" resource.
        /// </summary>
        void UpdateAvailableGroups()
        {
            var groups = new List<IItemGroup>();
            if (IsRobotProgramDescriptor)
            {
                ItemGroup = ItemGroupRobotPrograms.GetOrCreate(Project);
                groups.Add(ItemGroup);
                GroupSelectMode = false;
                Groups = groups;
            }
            else
            {
                groups.AddRange(Project.Groups.Where(g => GroupFilter(g)));

                var converter = Singleton<CompositeCollectionConverter>.Instance;
                Groups = converter.Convert(groups, typeof(IEnumerable), TryFindResource("arrSpecialGroups"), null) as IEnumerable;

                // If the robot group was forced by an earlier selection, the caller's original
                // group is restored instead.
                if (ItemGroup == ItemGroupRobotPrograms.GetOrCreate(Project))
                    ItemGroup = _groupInfo?.ItemGroup;
            }
        }

        bool IsRobotProgramDescriptor => ItemDescriptor is IProjectItemDescriptor &&
            UserRobotProjectManager.RobotProgramDescriptors.Contains(ItemDescriptor as IProjectItemDescriptor);

        /// <summary>
        /// Non-project descriptors, or no selection at all, accept every group.
        /// </summary>
        bool GroupFilter(IItemGroup group)
        {
            if (null == ItemDescriptor || !(ItemDescriptor is IProjectItemDescriptor))
                return true;

            return group.SupportsItemsOfType(ItemDescriptor as IProjectItemDescriptor);
        }

        /// <summary>
        /// Only runs when the tree's containers exist; until then the Loaded handler performs the
        /// sync. The ancestors are looked up level by level, each inside the previous container.
        /// </summary>
        void UpdateItemDescriptorSelection()
        {
            if (__types.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                return;

            var view = __types.ItemsSource as CollectionView;
            if (null == view)
                return;

            var hierarchy = GetDescriptorChain(view.SourceCollection as IEnumerable<IItemDescriptorBase>, _itemDescriptor);

            ItemsControl container = __types;
            // The root is popped first. Example: for C under A then B, the stack pops A, B, C, so
            // C's container is searched inside B's, which is searched inside A's.
            while (null != hierarchy && hierarchy.Count != 0)
            {
                container = container.ItemContainerGenerator.ContainerFromItem(hierarchy.Pop()) as ItemsControl;
                // A level whose container has not been generated ends the walk with container
                // null, and then nothing is selected.
                if (null == container)
                    break;
            }

            // If the descriptor was not found, container is still the tree itself, not a
            // TreeViewItem, so nothing is selected.
            var treeViewItem = container as TreeViewItem;
            if (null != treeViewItem)
                treeViewItem.IsSelected = true;
        }

        static Stack<IItemDescriptorBase> GetDescriptorChain(IEnumerable<IItemDescriptorBase> items, IItemDescriptorBase searchFor)
        {
            var hierarchy = new Stack<IItemDescriptorBase>();
            FillDescriptorChain(items, searchFor, hierarchy);
            return hierarchy;
        }

        /// <summary>
        /// Depth-first search that pushes the match and then each ancestor as the recursion
        /// unwinds, leaving the root on top. It returns false and pushes nothing when searchFor is
        /// absent.
        /// </summary>
        static bool FillDescriptorChain(IEnumerable<IItemDescriptorBase> items, IItemDescriptorBase searchFor, Stack<IItemDescriptorBase> chain)
        {
            bool found = false;
            foreach (var treeviewItem in items)
            {
                if (treeviewItem == searchFor)
                {
                    found = true;
                    chain.Push(treeviewItem);
                    break;
                }
                else if (treeviewItem.SubItemDescriptors != null && treeviewItem.SubItemDescriptors.Any())
                {
                    if (FillDescriptorChain(treeviewItem.SubItemDescriptors, searchFor, chain))
                    {
                        chain.Push(treeviewItem);
                        found = true;
                        break;
                    }
                }
            }

            return found;
        }

        /// <summary>
        /// Returns null when no path has been recorded or its root is not a project descriptor.
        /// </summary>
        IProjectItemDescriptor RootItemDescriptor
        {
            get
            {
                if (_selectedPath.Count <= 0)
                    return null;
                return _selectedPath[0] as IProjectItemDescriptor;
            }
        }

        void Controller_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(IController.IsSDCardPresent):
                    {
                        // A root descriptor that may not live on the SD card is re-chosen from the
                        // current filter when card presence changes.
                        if ((RootItemDescriptor != null) &&
                            !RootItemDescriptor.Capabilities.IsSet(ProjectItemTypeCapabilities.SDCardSorageAllowed))
                        {
                            // this item always resides in the default storage. So, displayed items may be changed in InitItemDescriptor.
                            InitItemDescriptor();
                        }
                        // The ItemStorage getter depends on IsSDCardPresent, so it is always
                        // re-raised on that change.
                        NotifyPropertyChanged(nameof(ItemStorage));
                    }
                    break;

                case nameof(IController.IsSynchronized):
                    // Setting DialogResult closes the name dialog as cancelled, and its Closed
                    // handler then runs the cleanup.
                    NameDialog.DialogResult = false;
                    break;
            }
        }

        void OnGroupSelected_Click(object sender, RoutedEventArgs e)
        {
            var item = sender as MenuItem;
            if (null != item)
            {
                var group = item.DataContext as IItemGroup;
                // Menu entries carry either an IItemGroup or an ItemGroupSpecial value; any other
                // data context is given -1 cast to the enum as its special value.
                var special = item.DataContext is ItemGroupSpecial ? (ItemGroupSpecial)item.DataContext : (ItemGroupSpecial)(-1);

                if (group != null)
                {
                    ItemGroup = group;
                    GroupSelectMode = false;
                }
                else if (special == ItemGroupSpecial.CreateNewGroup)
                {
                    // The new name is checked against the project's existing groups and pre-filled
                    // with any earlier pending name.
                    var nameDialog = new SharedLibrary.NameDialog(StringTable.StrEnterGroupName,
                        (s, n) => ItemGroupNormal.CheckIfNameIsValid(n, Project.Groups))
                    {
                        CharacterCasing = CharacterCasing.Normal,
                    };
                    nameDialog.ItemName = NewGroupName;

                    // Only an accepted dialog stores the name, and it sets GroupSelectMode true;
                    // choosing an existing group or no group sets it false.
                    if (MainWindow.Instance.ShowChildDialog(this, nameDialog, isTopLevelDialog: true, location: WindowLocation.CenterVisible) == true)
                    {
                        NewGroupName = nameDialog.ItemName;
                        GroupSelectMode = true;
                    }
                }
                else if (special == ItemGroupSpecial.NoGroup)
                {
                    ItemGroup = null;
                    GroupSelectMode = false;
                }
            }
        }

        /// <summary>
        /// Re-applies the tree filter, mirrors the check box into the persisted filter list, then
        /// re-picks the descriptor against the updated tags.
        /// </summary>
        void OnTag_Checked(object sender, RoutedEventArgs e)
        {
            FilterView(__types.ItemsSource);
            if ((sender as CheckBox)?.DataContext is Tag tag)
            {
                if (tag.IsSelected)
                    Properties.Settings.Default.AddProgramFilter.Add(tag.DisplayName);
                else
                    Properties.Settings.Default.AddProgramFilter.Remove(tag.DisplayName);
                InitItemDescriptor();
            }
        }

        private void ClearTags_Click(object sender, RoutedEventArgs e)
        {
            foreach (var tag in TagDescriptions)
                tag.IsSelected = false;
        }

        /// <summary>
        /// Works on the view's top-level items in view order, so top-level entries hidden by the
        /// tag filter are skipped; sub-items come straight from SubItemDescriptors.
        /// </summary>
        void SelectNext()
        {
            var items = GetDataSource();

            if (null == _itemDescriptor)
            {
                ItemDescriptor = items.FirstOrDefault();
            }
            else
            {
                IItemDescriptorBase descriptor = null;

                IItemDescriptorBase parent;
                var list = LocateParentList(_itemDescriptor, items, out parent);
                var current = _itemDescriptor;
                // Goes into the first child when there is one, otherwise to the next sibling.
                descriptor = GetNext(current, list);

                // try to get it on the level above
                if (null == descriptor)
                {
                    if (parent == null)
                        return;
                    current = parent;
                    list = LocateParentList(current, items, out parent);
                    if (null != list)
                        descriptor = GetNextSibling(current, list);
                }

                if (null != descriptor)
                    ItemDescriptor = descriptor;
            }
        }

        static IItemDescriptorBase GetNext(IItemDescriptorBase current, List<IItemDescriptorBase> items)
        {
            if (null != current && null != current.SubItemDescriptors && current.SubItemDescriptors.Any())
            {
                return current.SubItemDescriptors.First();
            }

            return GetNextSibling(current, items);
        }

        static IItemDescriptorBase GetNextSibling(IItemDescriptorBase current, List<IItemDescriptorBase> items)
        {
            // A current not in the list gives IndexOf -1, so index 0 and the first item are
            // returned.
            int idx = items.IndexOf(current) + 1;
            if (idx < items.Count)
                return items[idx];

            return null;
        }

        void SelectPrev()
        {
            var items = GetDataSource();

            // With nothing selected, Up starts from the deepest last descendant of the last
            // top-level item.
            if (null == _itemDescriptor)
            {
                ItemDescriptor = GetLast(items.LastOrDefault());
            }
            else
            {
                var descriptor = GetPrev(_itemDescriptor, items);
                if (null != descriptor)
                    ItemDescriptor = descriptor;
            }
        }

        /// <summary>
        /// Moves to the previous sibling's deepest last descendant, or to the parent when there is
        /// no previous sibling. Example: with [A holding (A1, A2), B], Up on B selects A2 and Up on
        /// A1 selects A; at the top level the parent is null and the selection stays.
        /// </summary>
        static IItemDescriptorBase GetPrev(IItemDescriptorBase current, List<IItemDescriptorBase> items)
        {
            IItemDescriptorBase parent;
            var list = LocateParentList(current, items, out parent);

            IItemDescriptorBase ret = GetPrevSibling(current, list);
            if (null == ret)
            {
                ret = parent;
            }
            else
            {
                ret = GetLast(ret);
            }
            return ret;
        }

        static IItemDescriptorBase GetPrevSibling(IItemDescriptorBase current, List<IItemDescriptorBase> items)
        {
            // Both a first item (0 - 1) and an absent one (-1 - 1) give a negative index, and so
            // null.
            int idx = items.IndexOf(current) - 1;
            if (idx >= 0)
                return items[idx];

            return null;
        }

        /// <summary>
        /// Follows the last child down until it reaches an item without children.
        /// </summary>
        static IItemDescriptorBase GetLast(IItemDescriptorBase current)
        {
            if (null != current && null != current.SubItemDescriptors && current.SubItemDescriptors.Any())
            {
                return GetLast(current.SubItemDescriptors.Last());
            }

            return current;
        }

        /// <summary>
        /// Copies the items of the tree's current view into a flat list so that IndexOf and
        /// indexing work on them.
        /// </summary>
        List<IItemDescriptorBase> GetDataSource()
        {
            var view = __types.ItemsSource as CollectionView;
            var items = new List<IItemDescriptorBase>();
            for (int i = 0; i < view.Count; i++)
            {
                items.Add(view.GetItemAt(i) as IItemDescriptorBase);
            }

            return items;
        }

        /// <summary>
        /// Returns the sibling list that contains current, together with its owning item as parent
        /// (null at the top level). Each nested list is a fresh copy made with ToList.
        /// </summary>
        static List<IItemDescriptorBase> LocateParentList(IItemDescriptorBase current, List<IItemDescriptorBase> list, out IItemDescriptorBase parent)
        {
            parent = null;

            if (list.Contains(current))
                return list;

            foreach (var item in list)
            {
                if (item.SubItemDescriptors != null && item.SubItemDescriptors.Any())
                {
                    // The nested call resets parent to null, so a direct hit one level down gets
                    // this item as parent, while a deeper hit keeps the parent that the deeper
                    // call set.
                    var descriptors = LocateParentList(current, item.SubItemDescriptors.ToList(), out parent);
                    if (null != descriptors)
                    {
                        if (null == parent)
                            parent = item;
                        return descriptors;
                    }
                }
            }

            // Null when current appears at no level of the tree.
            return null;
        }
    }
}
