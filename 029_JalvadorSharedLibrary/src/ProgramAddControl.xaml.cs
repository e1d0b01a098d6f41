/*
 * Implements a WPF control that drives an "add new item" dialog. It lets the user pick a project
 * item type from a tag-filtered tree, name the item, choose its storage and, optionally, its item
 * group. The constructor filters and orders the descriptors, builds the tag list from saved
 * settings, and creates the NameDialog that hosts this control. Each change to ItemDescriptor
 * keeps the tree selection, the group panel, the name validation and the group list in sync. The
 * selected tree path decides the storage options. When the dialog closes, the name is finalized,
 * the group choice is copied back to the caller's SelectItemGroupInfo, and changed tag filters are
 * saved.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.IO;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using System.Runtime.CompilerServices;
using System.Linq;
using System.Globalization;
using System.Windows.Data;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.Themes;
using Jalvador.SharedLibrary.Properties;
using Jalvador.SharedLibrary.Themes;
using IconSet = Jalvador.SharedLibrary.Themes.IconSet;


namespace Jalvador.SharedLibrary
{
   /// <summary>
   /// Interaction logic for ProgramAddControl.xaml
   /// </summary>
   ///
   public partial class ProgramAddControl : UserControl, INotifyPropertyChanged
   {
      /// <summary>
      /// Selected descriptor, which can be a sub-item. Its setter runs the dependent refresh steps,
      /// so it should be assigned through the ItemDescriptor property.
      /// </summary>
      private IItemDescriptorBase _itemDescriptor;
      /// <summary>
      /// Explicit storage choice. Null means ItemStorage falls back to the root descriptor's
      /// default storage.
      /// </summary>
      private ProgramStorage_t? _itemStorage;
      private string _importedFile;
      private bool _canOverwriteExisting;
      /// <summary>
      /// True while the selection is a FixedNameItemDescriptor. Together with _oldUnfixedName, it
      /// restores the name the user typed once a non-fixed type is picked again.
      /// </summary>
      private bool _isFixedName;
      private String _oldUnfixedName;

      public IProject Project { get; private set; }
      public NameDialog NameDialog { get; private set; }

      public string ItemName
      {
         get => NameDialog.ItemName;
         set => NameDialog.ItemName = value;
      }

      public IItemDescriptorBase ItemDescriptor
      {
         get => _itemDescriptor;

         set
         {
            if (value != _itemDescriptor)
            {
               // The steps below run in this order: sync the tree selection, show or hide the
               // group panel, revalidate the name (the single-item check depends on the
               // descriptor), then rebuild the group list for the new type.
               _itemDescriptor = value;
               NotifyPropertyChanged();

               UpdateItemDescriptorSelection();
               UpdateGroupVisibility();
               NameDialog.ValidateName();
               UpdateAvailableGroups();
            }
         }
      }

      /// <summary>
      /// Descriptors from the top-level tree item down to the selected item, with the root at index
      /// 0. RootItemDescriptor reads index 0 to decide the storage options.
      /// </summary>
      private List<IItemDescriptorBase> _selectedPath =
         new List<IItemDescriptorBase>(4);

      /// <summary>
      /// Replaces the path with a copy, so later changes to the caller's list do not affect it.
      /// </summary>
      public void SelectPath(IList<IItemDescriptorBase> descriptorChain) =>
         _selectedPath = descriptorChain.ToList();

      public IEnumerable<IItemDescriptorBase> SelectedPath => _selectedPath;


      private bool _canSelectStorage = true;

      public bool CanSelectStorage
      {
         get
         {
            // Storage is selectable only when the root type allows both internal and SD card
            // storage. If either flag is missing, the choice is fixed.
            const ProjectItemTypeCapabilities flags =
               ProjectItemTypeCapabilities.InternalStorageAllowed |
               ProjectItemTypeCapabilities.SDCardSorageAllowed;

            return _canSelectStorage && RootItemDescriptor != null &&
                   (RootItemDescriptor.Capabilities & flags) == flags;
         }
         set
         {
            if (value != _canSelectStorage)
            {
               _canSelectStorage = value;
               NotifyPropertyChanged();
            }
         }
      }

      public ProgramStorage_t? ItemStorage
      {
         get
         {
            // With no SD card present, internal storage is returned no matter what was chosen
            // before, so a stale SD card choice cannot leak into the result.
            if (!Project.Controller.IsSDCardPresent)
            {
               return ProgramStorage_t.PROGRAM_INTERNAL;
            }

            // Precedence is explicit choice, then the root descriptor's DefaultStorage, then
            // internal. With no tree selection yet, the result is internal.
            return _itemStorage ??
                   (RootItemDescriptor != null
                      ? RootItemDescriptor.DefaultStorage
                      : ProgramStorage_t.PROGRAM_INTERNAL);
         }

         set
         {
            if (value != _itemStorage)
            {
               _itemStorage = value;
               NotifyPropertyChanged();
            }
         }
      }

      public string ImportedFile
      {
         get => _importedFile;
         set
         {
            if (value != _importedFile)
            {
               _importedFile = value;
               NotifyPropertyChanged();
            }
         }
      }

      public ProgramAddControl(IProject project, bool isImportMode, bool showSubItemTypes,
            IEnumerable descriptors, SelectItemGroupInfo groupInfo, bool showTags,
            NameDialog.NameCheckerDelegate nameCheckerDelegate = null)
      {
         _groupInfo = groupInfo;
         IsImportMode = isImportMode;
         ShowSubItemTypes = showSubItemTypes;

         var controller = project?.Controller;

         IEnumerable filteredDescriptors = null;
         // When the caller fixes a group the user cannot change, only descriptors of supported
         // types that the group accepts are offered. This branch casts the descriptors to
         // IProjectItemDescriptor.
         if (_groupInfo != null && !_groupInfo.CanSelectGroup && _groupInfo.ItemGroup != null)
         {
            filteredDescriptors = ((IEnumerable<IProjectItemDescriptor>)descriptors ?? RegistryProjectItemDescriptors.DescriptorsOfProjectItemTypes(controller)).
               Where(d =>
                     RegistryProjectItemDescriptors.IsSupportedType(d.Type, controller) &&
                     _groupInfo.ItemGroup.SupportsItemsOfType(d));
         }
         else
         {
            filteredDescriptors = descriptors ?? RegistryProjectItemDescriptors.DescriptorsOfProjectItemTypes(controller);
         }

         var itemsWithOrder = new List<Tuple<IItemDescriptorBase, string>>();
         // Sort slots for icons missing from s_order. The table has 28 entries, so the first
         // unknown icon gets 228, the next 229, and so on, which places them after all known icons
         // in the order they were met.
         int defaultOrder = s_order.Count + 200;
         var tags = new List<string>();

         foreach (var entry in filteredDescriptors)
         {
            var descriptor = entry as IItemDescriptorBase;
            // Only descriptors the user may create and that are not hidden are listed. Tags and
            // UIGroup come only from IProjectItemDescriptor; other descriptors get an empty group.
            if (descriptor != null
                && descriptor.IsCapabilityEnabled(ProjectItemTypeCapabilities.UserCanCreate)
                && !descriptor.IsCapabilityEnabled(ProjectItemTypeCapabilities.Hidden))
            {
               string order = String.Empty;

               var projectItem = descriptor as IProjectItemDescriptor;
               if (projectItem != null)
               {
                  tags.AddRange(projectItem.Tags);
                  order = projectItem.UIGroup;
               }

               int typeOrder = -1;
               if (!s_order.TryGetValue(descriptor.IconKey, out typeOrder))
               {
                  typeOrder = defaultOrder++;
               }
               // The sort key is "{UIGroup}-{char}", with the char being typeOrder plus 'A'. For
               // example, ProgramBASIC (0) in group "X" gives "X-A", and ProgramTEXT (6) gives
               // "X-G", so items sort first by UIGroup, then by the table order.
               itemsWithOrder.Add(Tuple.Create<IItemDescriptorBase, String>(descriptor, String.Format("{0}-{1}", order, (char)(typeOrder + 'A'))));
            }
         }

         // Snapshot of the saved tag filter taken before the user toggles any tag. It pre-selects
         // tags here and is compared against the live settings when the dialog closes.
         string[] addProrgramFilter = new string[SharedLibSettings.Default.AddProgramFilter.Count];
         SharedLibSettings.Default.AddProgramFilter.CopyTo(addProrgramFilter,0);

         // Each distinct tag starts selected only when tags are shown and the tag is in the saved
         // filter. With showTags false, every tag starts unselected, so nothing is filtered.
         TagDescriptions = tags.Distinct().Select(tag =>
                     new Tag(tag, tag, showTags & addProrgramFilter?.Where(pr => pr.Equals(tag)).Any() == true)).ToList();

         // Display names are looked up as localized resources using the "StrKnownTag_" prefix and
         // the tag id.
         var resConverter = new StringToResourceStringConverter()
         {
            ResourceProvider = Localizable.ResourceManager,
            StringIdPrefix = "StrKnownTag_"
         };

         foreach (var t in TagDescriptions)
         {
            t.DisplayName = resConverter.Convert(t.Id, typeof(string), null, CultureInfo.CurrentCulture) as string;
         }

         // Ordinal comparison keeps the character-based order keys exact and independent of
         // culture.
         itemsWithOrder.Sort((a, b) => String.Compare(a.Item2, b.Item2, StringComparison.Ordinal));

         var items = itemsWithOrder.Select(a => a.Item1).ToList();

         Descriptors = items;

         // A null project or a project without a controller is rejected here, after the descriptor
         // list has been built.
         if (controller == null)
            throw new ArgumentNullException(nameof(IProject.Controller));
         Project = project;

         // Default name check: a SingleItem type is refused when the project already holds an item
         // with that descriptor. Otherwise the project decides, taking CanOverwriteExisting into
         // account.
         var fNameChecker = nameCheckerDelegate ?? ((_, name) =>
         {
            if (ItemDescriptor is IProjectItemDescriptor projItemDescr)
            {
               if (projItemDescr.Capabilities.IsSet(ProjectItemTypeCapabilities.SingleItem))
               {
                  if (Project.Items.Any(item => item.Descriptor == ItemDescriptor))
                     return String.Format(Localizable.StrOnlyOne_PerProject, ItemDescriptor.FriendlyName);
               }
            }

            return Project.CanBeItemName(name, ItemDescriptor, CanOverwriteExisting);
         });

         NameDialog = new NameDialog(this, fNameChecker)
         {
            Title = Localizable.TitleAddNewItem
         };
         NameDialog.Closed += (sender, args) =>
         {
            // The typed name is passed through the descriptor's GetItemName, so callers read the
            // final item name from ItemName after closing.
            if (ItemDescriptor != null && !String.IsNullOrEmpty(ItemName))
            {
              ItemName= ItemDescriptor.GetItemName(this.ItemName);
            }
            // Undoes the subscription made below, so the controller does not keep this control
            // alive after the dialog ends.
            Project.Controller.PropertyChanged -= Controller_PropertyChanged;

            if (_groupInfo != null)
            {
               _groupInfo.ItemGroup = _itemGroup;
               _groupInfo.NewGroupName = _newGroupName;
            }

            // Settings are saved only when the tag filter differs from the constructor's snapshot,
            // either in count or in content.
            if (addProrgramFilter.Length != SharedLibSettings.Default.AddProgramFilter.Count ||
                addProrgramFilter.Where(pr => !SharedLibSettings.Default.AddProgramFilter.Contains(pr)).Any())
            { 
               Settings.Default.Save();
            }
         };

         // Reacts to SD card and synchronization changes while the dialog is open (see
         // Controller_PropertyChanged).
         Project.Controller.PropertyChanged += Controller_PropertyChanged;

         // The Up and Down keys in the name box move through the type tree, unless the descriptor
         // has been locked through CanChangeItemDescriptor.
         NameDialog.NameTextKeyDown += (sender, args) =>
         {
            if (!CanChangeItemDescriptor)
               return;

            if (args.Key == Key.Down)
            {
               SelectNext();
            }
            else if (args.Key == Key.Up)
            {
               SelectPrev();
            }
         };

         ImportedFile = string.Empty;
         InitializeComponent();
         ShowTags = showTags;

         // The group panel starts visible when group info is supplied. When the group cannot be
         // changed, the drop-down is swapped for a read-only text showing the group name or
         // "None".
         if (_groupInfo != null)
         {
            ItemGroup = _groupInfo.ItemGroup;
            NewGroupName = _groupInfo.NewGroupName;

            __dpGroupSelect.Visibility = Visibility.Visible;

            if (!_groupInfo.CanSelectGroup)
            {
               __ddbGroup.Visibility = Visibility.Collapsed;
               __tbGroup.Visibility = Visibility.Visible;

               __tbGroup.Text = _groupInfo.ItemGroup == null ?
                  Localizable.Str_lt_None_gt_ : _groupInfo.ItemGroup.DisplayName;
            }
         }
         else
         {
            __dpGroupSelect.Visibility = Visibility.Collapsed;
         }

         // Tree containers exist only after loading, so the initial selection is made here. Either
         // the default descriptor is picked, or a preset ItemDescriptor is highlighted in the
         // tree.
         Loaded += (o, e) =>
         {
            if (ItemDescriptor == null)
            {
               InitItemDescriptor();
            }
            else
            {
               UpdateItemDescriptorSelection();
            }
            NotifyPropertyChanged(nameof(ItemName));
         };

         // Runs after InitializeComponent because the tree exists only then. It applies the tag
         // filter to the initial list.
         FilterView(__types.ItemsSource);
      }

      /// <summary>
      /// Convenience overload that shows sub-item types and lists the descriptors of the
      /// controller's supported types.
      /// </summary>
      public ProgramAddControl(IProject project, bool isImportMode, SelectItemGroupInfo groupInfo, bool showTags,
         NameDialog.NameCheckerDelegate nameCheckerDelegate = null) :
         this(project, isImportMode, true, RegistryProjectItemDescriptors.DescriptorsOfSupportedTypes(project?.Controller), groupInfo, showTags, nameCheckerDelegate)
      {
      }

      public event PropertyChangedEventHandler PropertyChanged;

      protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
      {
         PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
      }

      private bool _canChangeItemDescriptor = true;

      public bool CanChangeItemDescriptor
      {
         get => _canChangeItemDescriptor;

         set
         {
            if (value != _canChangeItemDescriptor)
            {
               _canChangeItemDescriptor = value;
               NotifyPropertyChanged();
            }
         }
      }

      public bool CanOverwriteExisting
      {
         get => _canOverwriteExisting;
         set
         {
            if (value != _canOverwriteExisting)
            {
               _canOverwriteExisting = value;
               NotifyPropertyChanged();
            }
         }
      }

      /// <summary>
      /// Sort rank per icon key, used by the constructor's order key. Icons not listed here are
      /// placed after all listed ones.
      /// </summary>
      private static readonly Dictionary<ResourceKey, int> s_order = new Dictionary<ResourceKey, int>(35)
      {
         [IconSet.ProgramBASIC] = 0,
         [IconSet.ProgramEncryptedBASIC] = 1,

         [IconSet.ProgramBASICLibrary] = 2,
         [IconSet.ProgramEncryptedBASICLibrary] = 3,

         [IconSet.ProgramBASICFastLibrary] = 4,
         [IconSet.ProgramEncryptedBASICFastLibrary] = 5,

         [IconSet.ProgramTEXT] = 6,
         [IconSet.ProgramRecipe] = 7,
         [IconSet.ProgramAlarms] = 8,
         [IconSet.ProgramMC_Config] = 9,
         [IconSet.ProgramROBOT_DEFINITIONS] = 10,
         [IconSet.ProgramROBOT_BASIC] = 11,
         [IconSet.ProgramRobotBASICLibrary] = 12,
         [IconSet.ProgramROBOT] = 13,
         [IconSet.ProgramRobotLibrary] = 14,
         [IconSet.BinaryItem] = 15,
         [IconSet.ProgramGCODE] = 16,
         [IconSet.ProgramEC_EXTEND] = 17,
         [IconSet.ProgramFIFO16] = 18,
         [IconSet.ProgramTemp16] = 19,
         [IconSet.ProgramTempVolatile] = 20,
         [IconSet.ProgramTempText] = 21,

         [IconSet.itemHMIDesign] = 22,
         [IconSet.itemHMILibrary] = 23,

         [IconSet.ProgramIEC] = 24,
         [IconSet.ProgramIECLibrary] = 25,
         [IconSet.Ethercat_16] = 26,
         [IconSet.ProgramPACKAGING_SETUP] = 27,
      };

      /// <summary>
      /// Handles tree selection. It sets the descriptor, manages fixed names and focus, and
      /// rebuilds _selectedPath, which the storage properties depend on.
      /// </summary>
      private void OnTreeViewItemSelected(object sender, RoutedEventArgs e)
      {
         var descriptor = ((FrameworkElement)e.OriginalSource).GetDataContext<IItemDescriptorBase>();
         if (descriptor == null)
            return;
         ItemDescriptor = descriptor;

         var fixedItemDescriptor = descriptor as FixedNameItemDescriptor;
         var isFixedName = fixedItemDescriptor != null;

         // On entering a fixed-name type, the user's own name is saved only if the previous
         // selection was not fixed, so switching between two fixed types keeps the original typed
         // name.
         if (isFixedName)
         {
            if (!_isFixedName)
               _oldUnfixedName = NameDialog.ItemName;
            NameDialog.ItemName = fixedItemDescriptor.FixedDisplayName;
         }
         else if (_isFixedName)
         {
            NameDialog.ItemName = _oldUnfixedName;
         }

         // A fixed name cannot be edited. The error state is reset before revalidating, so the
         // result reflects the new descriptor.
         NameDialog.EnableNameEdit(!isFixedName);
         NameDialog.InvalidateErrorCheck();
         NameDialog.ValidateName();

         Action focusAction;
         if (isFixedName)
            focusAction = () => __types.Focus();
         else
         {
            focusAction = () => NameDialog.FocusNameEdit();
         }

         // Focus moves at Background priority, so it runs after the current selection handling
         // finishes. Fixed names focus the tree; otherwise the name box gets focus.
         Dispatcher.BeginInvoke(focusAction, System.Windows.Threading.DispatcherPriority.Background);
         _isFixedName = isFixedName;

         _selectedPath.Clear();

         // Walks up the visual TreeViewItem ancestors, inserting each data context at the front.
         // This leaves the root at index 0 and the clicked item last.
         var item = (FrameworkElement)e.OriginalSource;
         while (item != null && descriptor != null)
         {
            _selectedPath.Insert(0, descriptor);
            item = item.FindVisualParent<TreeViewItem>();
            descriptor = item?.GetDataContext<IItemDescriptorBase>();
         }

         // The root may have changed, so the properties that derive from it are re-announced.
         NotifyPropertyChanged(nameof(RootItemDescriptor));
         NotifyPropertyChanged(nameof(CanSelectStorage));
         NotifyPropertyChanged(nameof(ItemStorage));
      }

      private bool _isImportMode;

      public bool IsImportMode
      {
         get => _isImportMode;
         private set
         {
            _isImportMode = value;
         }
      }

      private bool _showSubItemTypes;

      public bool ShowSubItemTypes
      {
         get => _showSubItemTypes;
         private set
         {
            _showSubItemTypes = value;
         }
      }

      private bool _showTags;

      public bool ShowTags
      {
         get => _showTags;
         set
         {
            if (_showTags != value)
            {
               _showTags = value;
               NotifyPropertyChanged();
            }
         }
      }

      /// <summary>
      /// Descriptors in sorted order, used as the tree's source.
      /// </summary>
      public IEnumerable Descriptors { get; private set; }

      public IEnumerable<Tag> TagDescriptions { get; private set; }

      /// <summary>
      /// Group choice while the dialog is open. It is copied back to _groupInfo only when the
      /// dialog closes.
      /// </summary>
      private IItemGroup _itemGroup;
      public IItemGroup ItemGroup
      {
         get => _itemGroup;

         set
         {
            if (_itemGroup != value)
            {
               _itemGroup = value;
               NotifyPropertyChanged();
            }
         }
      }

      private string _newGroupName;
      public string NewGroupName
      {
         get => _newGroupName;
         set
         {
            if (_newGroupName != value)
            {
               _newGroupName = value;
               NotifyPropertyChanged();
            }
         }
      }

      /// <summary>
      /// True after a new group name has been entered, false when an existing group or no group is
      /// chosen.
      /// </summary>
      private bool _groupSelectMode;
      public bool GroupSelectMode
      {
         get => _groupSelectMode;
         set
         {
            if (_groupSelectMode != value)
            {
               _groupSelectMode = value;
               NotifyPropertyChanged();
            }
         }
      }

      private SelectItemGroupInfo _groupInfo;

      private IEnumerable _groups;
      public IEnumerable Groups
      {
         get => _groups;
         private set
         {
            if (_groups != value)
            {
               _groups = value;
               NotifyPropertyChanged();
            }
         }
      }

      /// <summary>
      /// Chooses a starting descriptor. Without a saved tag filter, BASIC is picked if listed, else
      /// the first item. With a filter, the first project item carrying any selected tag is picked,
      /// which can be null.
      /// </summary>
      private void InitItemDescriptor()
      {
         const ProgramType_t defaultType = ProgramType_t.PROG_BASIC;
         var defaultDescriptor = RegistryProjectItemDescriptors.GetDescriptorByProgramType(defaultType);

         var items = Descriptors.OfType<IItemDescriptorBase>();

         if (SharedLibSettings.Default.AddProgramFilter.Count == 0)
         {
            ItemDescriptor = items.Contains(defaultDescriptor) ? defaultDescriptor : items.FirstOrDefault();
         }
         else
         {
            var enabledTags = this.TagDescriptions.Where(t => t.IsSelected).Select(t => t.Id);
            ItemDescriptor = items.FirstOrDefault(d => d is IProjectItemDescriptor projectItem && enabledTags.Any(t => projectItem.Tags.Contains(t)));
         }
      }

      /// <summary>
      /// Clears and reassigns the view's filter, then refreshes it, so changes to the tag selection
      /// are re-evaluated on the tree.
      /// </summary>
      protected void FilterView(object source)
      {
         var view = CollectionViewSource.GetDefaultView(source);
         if (view != null)
         {
            view.Filter = null;
            view.Filter = IsProjectItemVisible;
            view.Refresh();
         }
      }

      /// <summary>
      /// With no tag selected, everything is visible. Otherwise a project item needs at least one
      /// selected tag, while other descriptor kinds always pass.
      /// </summary>
      private bool IsProjectItemVisible(object descriptor)
      {
         if (TagDescriptions.All(t => !t.IsSelected))
            return true;

         var selTags = this.TagDescriptions.Where(t => t.IsSelected).Select(t => t.Id);

         if (descriptor is IProjectItemDescriptor projectItemDescriptor && !selTags.Any( t => projectItemDescriptor.Tags.Contains(t)))
            return false;

         return true;
      }

      private void UpdateGroupVisibility()
      {
         // The group panel is shown only for project item types that are not robot programs, and
         // only when the caller supplied group info.
         if ( _groupInfo != null && ItemDescriptor is IProjectItemDescriptor projectDescr && projectDescr.IsProjectItemType() == true &&
            !IsRobotProgramDescriptor)
         {
            __dpGroupSelect.Visibility = Visibility.Visible;
         }
         else
         {
            __dpGroupSelect.Visibility = Visibility.Collapsed;
         }
      }

      private void UpdateAvailableGroups()
      {
         var arr = new List<IItemGroup>();

         // Robot programs use a single group built by the factory, and free group selection is
         // turned off.
         if (IsRobotProgramDescriptor)
         {
            ItemGroup = ItemGroupFactoryRegistry.CreateGroup("5888AAC2-AA0A-4259-B826-0E99306F148C", "RobotProject", null, Project);
            arr.Add(ItemGroup);
            GroupSelectMode = false;
            Groups = arr;
            return;
         }

         // Lists the project groups that accept the current type, merged by the converter with the
         // special entries from the "arrSpecialGroups" resource.
         arr.AddRange(Project.Groups.Where(g => GroupFilter(g)));

         IValueConverter conv = Singleton<Jalvador.SharedLibrary.CompositeCollectionConverter>.Instance;
         Groups = conv.Convert(arr, typeof(IEnumerable), TryFindResource("arrSpecialGroups"), null) as IEnumerable;

         if (ItemGroup == ItemGroupFactoryRegistry.CreateGroup("5888AAC2-AA0A-4259-B826-0E99306F148C", "RobotProject", null, Project))
         {
            ItemGroup = _groupInfo.ItemGroup;
         }
      }

      private bool IsRobotProgramDescriptor
      {
         get
         {
            var projectItemDescriptor = ItemDescriptor as IProjectItemDescriptor;
            return projectItemDescriptor != null && projectItemDescriptor.Type.IsRobotType();
         }
      }

      /// <summary>
      /// With no project item descriptor selected, every group passes the filter.
      /// </summary>
      private bool GroupFilter(IItemGroup group)
      {
         if (ItemDescriptor == null || !(ItemDescriptor is IProjectItemDescriptor))
            return true;

         return group.SupportsItemsOfType(ItemDescriptor as IProjectItemDescriptor);
      }

      //Update selection in tree control on screen
      private void UpdateItemDescriptorSelection()
      {
         // Before the tree has generated its containers, nothing can be selected. The Loaded
         // handler repeats the call once they exist.
         if (__types.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
         {
            return;
         }

         if (!(__types.ItemsSource is CollectionView view))
         {
            return;
         }

         // The chain is enumerated root first. Each step looks up the child container inside the
         // previous one; if a level is not realized, the walk stops and nothing is selected.
         var chain = GetDescriptorChain(view.SourceCollection as IEnumerable<IItemDescriptorBase>, _itemDescriptor);

         ItemsControl itemContainer = __types;
         foreach (var d in chain)
         {
            itemContainer = itemContainer.ItemContainerGenerator.ContainerFromItem(d) as ItemsControl;
            if (itemContainer == null)
               break;
         }

         if (itemContainer is TreeViewItem tvi)
            tvi.IsSelected = true;
      }

      /// <summary>
      /// Returns the path to searchFor as a stack whose top is the root, so enumerating it yields
      /// root to target.
      /// </summary>
      private static Stack<IItemDescriptorBase> GetDescriptorChain(IEnumerable<IItemDescriptorBase> items, IItemDescriptorBase searchFor)
      {
         var chain = new Stack<IItemDescriptorBase>();
         FillDescriptorChain(items, searchFor, chain);

         return chain;
      }

      /// <summary>
      /// Depth-first search over creatable descriptors. The match is pushed first and each ancestor
      /// is pushed while the recursion unwinds. For a tree R, child C, target T, the pushes are T,
      /// C, R, so the stack yields R, C, T. Matches without UserCanCreate are skipped.
      /// </summary>
      private static bool FillDescriptorChain(IEnumerable<IItemDescriptorBase> items, IItemDescriptorBase searchFor, Stack<IItemDescriptorBase> chain)
      {
         bool found = false;
         foreach (var item in items)
         {
            if (item == searchFor)
            {
               if (!item.IsCapabilityEnabled(ProjectItemTypeCapabilities.UserCanCreate))
               {
                  continue;
               }

               found = true;
               chain.Push(item);
               break;
            }

            if (item.SubItemDescriptors != null && item.SubItemDescriptors.Any())
            {
               if (FillDescriptorChain(CreatableDescriptors(item.SubItemDescriptors), searchFor, chain))
               {
                  if (item.IsCapabilityEnabled(ProjectItemTypeCapabilities.UserCanCreate))
                  {
                     chain.Push(item);
                     found = true;
                     break;
                  }
               }
            }
         }

         return found;
      }

      /// <summary>
      /// First entry of the selected tree path, or null before any selection or when that entry is
      /// not a project item descriptor.
      /// </summary>
      private IProjectItemDescriptor RootItemDescriptor
      {
         get
         {
            if (_selectedPath.Count <= 0)
            {
               return null;
            }
            return _selectedPath[0] as IProjectItemDescriptor;
         }
      }

      private void Controller_PropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         switch (e.PropertyName)
         {
            // If the selected type does not allow internal storage, the selection is reset when
            // the SD card state changes. ItemStorage is re-announced because its result depends on
            // the card being present.
            case nameof(IController.IsSDCardPresent):
               if (RootItemDescriptor != null &&
                !RootItemDescriptor.Capabilities.IsSet(ProjectItemTypeCapabilities.InternalStorageAllowed))
               {
                  InitItemDescriptor();
               }
               NotifyPropertyChanged(nameof(ItemStorage));
               break;

            // A change in the controller's synchronization state closes the dialog as cancelled.
            case nameof(IController.IsSynchronized):
               NameDialog.DialogResult = false;
               break;
         }
      }

      #region Group Selection

      /// <summary>
      /// Menu items carry either an IItemGroup or an ItemGroupSpecial value. A group is applied
      /// directly; NewGroup asks for a name checked against the existing groups; NoGroup clears the
      /// choice. Other special values do nothing.
      /// </summary>
      private void OnGroupSelected_Click(object sender, RoutedEventArgs e)
      {
         if (sender is MenuItem item)
         {
            var group = item.DataContext as IItemGroup;
            var special = item.DataContext is ItemGroupSpecial sp ? sp : ItemGroupSpecial.Error;

            if (group == null)
            {
               if (special == ItemGroupSpecial.NewGroup)
               {
                  var dlg = new NameDialog(Localizable.StrEnterGroupName, (s, n) => ItemGroupBase.CheckIfNameIsValid(n, Project.Groups))
                  {
                     CharacterCasing = System.Windows.Controls.CharacterCasing.Normal
                  };

                  dlg.ItemName = NewGroupName;
                  // The new name and GroupSelectMode are updated only when the name dialog is
                  // confirmed.
                  if (MPSingletons.MainWindow.ShowChildDialog(this, dlg, isTopMost: true, location: WindowLocation.MiddleCenter) == true)
                  {
                     NewGroupName = dlg.ItemName;
                     GroupSelectMode = true;
                  }
               }
               else if (special == ItemGroupSpecial.NoGroup)
               {
                  ItemGroup = null;
                  GroupSelectMode = false;
               }
            }
            else
            {
               ItemGroup = group;
               GroupSelectMode = false;
            }
         }
      }

      #endregion

      /// <summary>
      /// Re-filters the tree, then records the tag in the saved filter and picks the first
      /// descriptor matching the selected tags.
      /// </summary>
      private void OnTag_Checked(object sender, RoutedEventArgs e)
      {
         FilterView(__types.ItemsSource);
         if ((sender as CheckBox)?.DataContext is Tag t)
         {
            if (t.IsSelected)
            {
               SharedLibSettings.Default.AddProgramFilter.Add(t.Id);
            }
            else
            {
               SharedLibSettings.Default.AddProgramFilter.Remove(t.Id);
            }
            InitItemDescriptor();
         }
      }

      private void ClearTags_Click(object sender, RoutedEventArgs e)
      {
         foreach (var t in this.TagDescriptions)
         {
            t.IsSelected = false;
         }
      }

      /// <summary>
      /// Keeps only descriptors the user may create. Returns null for a null source.
      /// </summary>
      private static IEnumerable<IItemDescriptorBase> CreatableDescriptors(IEnumerable<IItemDescriptorBase> source)
      {
         return source?.Where(i => i.IsCapabilityEnabled(ProjectItemTypeCapabilities.UserCanCreate));
      }

      /// <summary>
      /// Keyboard Down: moves in depth-first order. It goes to the first creatable child, else the
      /// next sibling, else the parent's next sibling, looking only one level up. At the very end,
      /// the selection stays unchanged.
      /// </summary>
      private void SelectNext()
      {
         var items = GetDataSource();

         if (_itemDescriptor == null)
         {
            ItemDescriptor = items.FirstOrDefault();
            return;
         }

         IItemDescriptorBase newDescriptor = null;
         var current = _itemDescriptor;
         var parentList = LocateParentList(current, items, out var parent);
         newDescriptor = GetNext(current, parentList);

         if (newDescriptor == null)
         {
            if (parent == null)
               return;

            current = parent;
            parentList = LocateParentList(current, items, out parent);
            if (parentList != null)
            {
               newDescriptor = GetNextSibling(current, parentList);
            }
         }

         if (newDescriptor != null)
            ItemDescriptor = newDescriptor;
      }

      /// <summary>
      /// Prefers descending into the first creatable child before moving sideways.
      /// </summary>
      private static IItemDescriptorBase GetNext(IItemDescriptorBase current, List<IItemDescriptorBase> items)
      {
         if (current != null && current.SubItemDescriptors != null && current.SubItemDescriptors.Any())
         {
            // When none of the children is creatable, the next sibling is used instead.
            var first = CreatableDescriptors(current.SubItemDescriptors).FirstOrDefault();
            if (first != null)
               return first;
         }

         return GetNextSibling(current, items);
      }

      /// <summary>
      /// Returns null when current is last in the list. IndexOf returns -1 for an item that is
      /// absent, which yields the first element.
      /// </summary>
      private static IItemDescriptorBase GetNextSibling(IItemDescriptorBase current, List<IItemDescriptorBase> items)
      {
         var idx = items.IndexOf(current) + 1;
         if (idx < items.Count)
            return items[idx];
         return null;
      }

      /// <summary>
      /// Keyboard Up: with nothing selected, it jumps to the deepest last descendant of the last
      /// item. Otherwise GetPrev applies.
      /// </summary>
      private void SelectPrev()
      {
         var items = GetDataSource();

         if (_itemDescriptor == null)
         {
            ItemDescriptor = GetLast(items.LastOrDefault());
            return;
         }

         IItemDescriptorBase newDescriptor = GetPrev(_itemDescriptor, items);
         if (newDescriptor != null)
            ItemDescriptor = newDescriptor;
      }

      /// <summary>
      /// The step before current is the deepest last descendant of the previous sibling or, for a
      /// first child, the parent. At the top of the list, this is null and the selection stays.
      /// </summary>
      private static IItemDescriptorBase GetPrev(IItemDescriptorBase current, List<IItemDescriptorBase> items)
      {
         var parentList = LocateParentList(current, items, out var parent);
         var prev = GetPrevSibling(current, parentList);

         if (prev == null)
            prev = parent;
         else
            prev = GetLast(prev);

         return prev;
      }

      private static IItemDescriptorBase GetPrevSibling(IItemDescriptorBase current, List<IItemDescriptorBase> items)
      {
         var idx = items.IndexOf(current) - 1;
         if (idx >= 0)
            return items[idx];
         return null;
      }

      /// <summary>
      /// Descends through the last creatable child at each level, so a collapsed subtree is entered
      /// at its bottom.
      /// </summary>
      private static IItemDescriptorBase GetLast(IItemDescriptorBase current)
      {
         if (current != null && current.SubItemDescriptors != null && current.SubItemDescriptors.Any())
         {
            var last = CreatableDescriptors(current.SubItemDescriptors).LastOrDefault();
            if (last != null)
               return GetLast(last);
         }
         return current;
      }

      /// <summary>
      /// Copies the items of the filtered view in display order, so navigation skips types hidden
      /// by the tag filter.
      /// </summary>
      private List<IItemDescriptorBase> GetDataSource()
      {
         var source = __types.ItemsSource as CollectionView;

         var dataSource = new List<IItemDescriptorBase>();
         for (int i = 0; i < source.Count; i++)
         {
            dataSource.Add(source.GetItemAt(i) as IItemDescriptorBase);
         }

         return dataSource;
      }

      /// <summary>
      /// Finds the sibling list that contains current, searching creatable sub-items recursively.
      /// The out parameter is the descriptor owning that list, or null when current is at the top
      /// level. The innermost owner is set first and outer levels keep it. Returns null if current
      /// is not found.
      /// </summary>
      private static List<IItemDescriptorBase> LocateParentList(IItemDescriptorBase current, List<IItemDescriptorBase> list, out IItemDescriptorBase parent)
      {
         parent = null;
         if (list.Contains(current))
            return list;

         foreach (var item in list)
         {
            if (item.SubItemDescriptors != null && item.SubItemDescriptors.Any())
            {
               var result = LocateParentList(current, CreatableDescriptors(item.SubItemDescriptors).ToList(), out parent);

               if (result != null)
               {
                  if (parent == null)
                     parent = item;

                  return result;
               }
            }
         }

         return null;
      }
   }
}
