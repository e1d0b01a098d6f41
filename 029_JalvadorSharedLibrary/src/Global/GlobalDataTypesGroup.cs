/*
 * Provides the "Data Types" group for the project tree, which has one fixed id and is found or
 * created through GetOrCreate. The constructor adds the group to its manager. When the manager is
 * a project, the group mirrors every groupable item assigned to it by listening to the manager's
 * Groupables collection, and it raises IsVisible again when project items change. Loading from XML
 * only records item ids; LoadContent later resolves those ids into group assignments, and
 * SaveAsXml writes either the live items or the recorded ids depending on whether content has been
 * loaded. Dispose removes the subscriptions.
 */
namespace Jalvador.SharedLibrary.Global
{
    using Jalvador.CommunicationsLibrary;
    using Jalvador.BaseLib;
    using Jalvador.SharedLibrary.Properties;
    using Jalvador.SharedLibrary.Themes;
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Xml;

    #region GlobalDataTypesGroup class

    public class GlobalDataTypesGroup : NotifyPropertyChangedBase, IItemGroup, INamedItemBase, IDisposable
    {
        #region Static constants and methods

        /// <summary>
        /// The first two factory arguments are ignored, so any creation request resolves to the
        /// group with the fixed id for the given project or controller.
        /// </summary>
        public static readonly IItemGroupFactory Factory = new ItemGroupFactoryImpl((i,n,p,c) => GetOrCreate(p,c));

        public static readonly IItemGroupUIFactory UIFactory = new ItemGroupUIFactoryImpl(UpdateDataTypesContextMenu, OpenDataTypesEditor, Localizable.StrDoubleClickToEditDataTypes_, IconSet.DataTypes_16);

        /// <summary>
        /// Registers under the same id and type name that Unregister uses to remove the factories.
        /// </summary>
        public static void Register()
        {
            ItemGroupFactoryRegistry.RegisterFactory(GUID_Group, "Group", Factory);
            ItemGroupUIFactoryRegistry.RegisterFactory(GUID_Group, "Group", UIFactory);
            //GlobalDataTypesGroup is supported as target for drag&drop from tree view of types
            DragDropManager.AddDragDropMapping(typeof(GlobalDataTypesGroup), typeof(DataType));
            //GlobalDataTypesGroup is supported as target for drag&drop of item groups
            DragDropManager.AddDragDropMapping(typeof(GlobalDataTypesGroup), typeof(IItemGroup));

        }

        public static void Unregister()
        {
            ItemGroupFactoryRegistry.UnregisterFactory(GUID_Group, "Group");
            ItemGroupUIFactoryRegistry.UnregisterFactory(GUID_Group, "Group");
        }

        /// <summary>
        /// Return default context menu
        /// </summary>
        /// <param name="menu"></param>
        /// <param name="root"></param>
        /// <param name="group"></param>
        /// <param name="mw"></param>
        /// <returns></returns>
        private static ContextMenu UpdateDataTypesContextMenu(ContextMenu menu, IItemGroup root, IItemGroup group, IMainWindow mw)
        {
            // The root group, or a call with no root, gets the top-level menu; nested groups get
            // the subfolder menu.
            return (group == root || root == null) ? GlobalGroupsResources.Instance(mw).MenuGlobalDataTypes : GlobalGroupsResources.Instance(mw).MenuGlobalDataTypesSubFolder;
        }

        /// <summary>
        /// Opens data types editor.
        /// </summary>
        /// <param name="mw"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        private static bool OpenDataTypesEditor(IMainWindow mw, IItemGroup data)
        {
            // The group argument is not used: this always opens the data types editor window and
            // reports the request as handled.
            mw.OpenToolWindow("tool_GlobalDataTypesEditorControl", true);
            return true;
        }
        #endregion

        #region Constructors and destructors

        private GlobalDataTypesGroup(IGroupManager project)
        {
            _project = project;
            // The group adds itself to the manager on construction, so later GetOrCreate lookups
            // by id find it.
            _project.AddGroup(this);

            IProject ownerProject = project as IProject;
            // Collection tracking is only set up when the manager is also a project, so a
            // controller-only manager gets no subscriptions.
            if (ownerProject != null)
            {
                INotifyCollectionChanged projectItems = ownerProject.Items as INotifyCollectionChanged;
                if (projectItems != null)
                    projectItems.CollectionChanged += OnItemsCollectionChanged;

                //Subscribe on groupable item changes in project
                INotifyCollectionChanged groupables = _project.Groupables as INotifyCollectionChanged;
                if (groupables != null)
                    groupables.CollectionChanged += OnCollectionChanged;
            }
        }

		private void OnItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// IsVisible depends on the types of the project items, so any change to them may
			// change visibility.
			NotifyPropertyChanged("IsVisible");
		}

        /// <summary>
        /// Clear memory on destruct.
        /// </summary>
        public void Dispose()
        {
            // Removes the same two handlers the constructor added, under the same IProject
            // condition.
            if (_project != null)
            {
                //Unsubscribe to changes in groupable items in project
                IProject ownerProject = _project as IProject;
                if (ownerProject != null)
                {
                    INotifyCollectionChanged projectItems = ownerProject.Items as INotifyCollectionChanged;
                    if (projectItems != null)
                        projectItems.CollectionChanged -= OnItemsCollectionChanged;

                    INotifyCollectionChanged groupables = _project.Groupables as INotifyCollectionChanged;
                    if (groupables != null)
                        groupables.CollectionChanged -= OnCollectionChanged;
                }
            }
            _project = null;
            _items.Clear();
        }

        /// <summary>
        /// Handles collection changed manager event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                // A reset rebuilds the list from the manager's own enumeration of the groupables
                // that belong to this group.
                case NotifyCollectionChangedAction.Reset:
                    _items.Clear();
                    _items.BulkAdd(_project.EnumGroupables(this));
                    NotifyPropertyChanged("IsVisible");
                    break;
                case NotifyCollectionChangedAction.Add:
                    foreach (var newItem in e.NewItems)
                    {
                        IGroupableItem item = newItem as IGroupableItem;
                        // Only items already assigned to this group are added, and the Contains
                        // check prevents duplicates.
                        if (item != null && item.Group == this && !_items.Contains(item))
                                _items.Add(item);
                    }
                    NotifyPropertyChanged("IsVisible");
                    break;
                case NotifyCollectionChangedAction.Remove:
                    // Removed items are dropped whatever group they belonged to.
                    foreach (var oldItem in e.OldItems)
                        _items.Remove(oldItem as IGroupableItem);
                    NotifyPropertyChanged("IsVisible");
                    break;
                // Replace and Move actions are not handled.
                default:
                    break;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Finds the data types group in project or controller or creates one.
        /// </summary>
        /// <param name="project"></param>
        /// <param name="controller"></param>
        public static IItemGroup GetOrCreate(IProject project, IController controller = null)
        {
            IItemGroup group = null;
            // The project takes precedence; the controller is only used when the project or its
            // group list is null, and the method returns null when neither one is usable.
            if (project != null && project.Groups != null)
            {
                group = project.Groups.FirstOrDefault(g => g.Id == GUID_Group);
                if (group != null)
                    return group;
                group = new GlobalDataTypesGroup(project as IGroupManager);
            }
            else if (controller != null && controller.Groups != null)
            {
                group = controller.Groups.FirstOrDefault(g => g.Id == GUID_Group);
                if (group != null)
                    return group;
                group = new GlobalDataTypesGroup(controller);
            }
            return group;
        }

        /// <summary>
        /// Writes type group to xml-file stream.
        /// </summary>
        /// <param name="sw"></param>
        public void SaveAsXml(XmlWriter sw)
        {
            sw.WriteStartElement(_keyItems);
            // Before LoadContent has run, the ids recorded from XML are written back, so the
            // references survive a save, producing Items elements that each hold Item children
            // with an Id attribute.
            if (_contentLoaded)
            {
                foreach (var item in _items)
                {
                    sw.WriteStartElement(_keyItem);
                    sw.WriteAttributeString(_keyId, item.Id);
                    sw.WriteEndElement();
                }
            }
            else
            {
                foreach (var s in _loadedItemIds)
                {
                    sw.WriteStartElement(_keyItem);
                    sw.WriteAttributeString(_keyId, s);
                    sw.WriteEndElement();
                }
            }
            sw.WriteEndElement();
        }

        /// <summary>
        /// Loads content if it was not loaded on LoadFromXml
        /// </summary>
        public void LoadContent()
        {
            // Repeated calls have no effect once content is loaded.
            if (_contentLoaded)
                return;
            foreach (var s in _loadedItemIds)
            {
                // Ids that the manager cannot resolve are skipped and are lost once the id set is
                // cleared below.
                var item = _project.FindGroupable(s);
                if (item != null)
                    item.Group = this;
            }
            // The list is rebuilt from the manager after the assignments above, so it includes the
            // items that were just assigned to this group.
            _contentLoaded = true;
            _loadedItemIds.Clear();
            _items.Clear();
            _items.BulkAdd(_project.EnumGroupables(this));
        }

        /// <summary>
        /// Reads type group from xml element.
        /// </summary>
        /// <param name="xmlItem"></param>
        public void LoadFromXml(XmlElement xmlItem)
        {
            _loadedItemIds.Clear();
            // Marks content as not loaded, so SaveAsXml writes the recorded ids until LoadContent
            // runs.
            _contentLoaded = false;
            XmlElement ids = null;
            // Only the first direct child named Items is used.
            foreach (var child in xmlItem.ChildNodes)
            {
                XmlElement element = child as XmlElement;
                if (element != null && element.Name == _keyItems)
                {
                    ids = element;
                    break;
                }
            }

            if (ids != null)
            {
                // GetElementsByTagName also matches nested Item elements, not only direct
                // children. Empty ids are skipped, and the hash set drops duplicate ids.
                var xmlItems = ids.GetElementsByTagName(_keyItem);
                foreach (var item in xmlItems)
                {
                    XmlElement xmlReferencedItem = item as XmlElement;
                    if (xmlReferencedItem != null)
                    {
                        var id = xmlReferencedItem.GetAttribute(_keyId);
                        if (!String.IsNullOrEmpty(id))
                            _loadedItemIds.Add(id);
                    }
                }
            }
        }
        #endregion

        #region IItemGroup implementation

        public string Id
        {
            get { return GUID_Group; }
            // The id is fixed, and assigned values are discarded.
            set
            {
            }
        }

        public int SortId
        {
            get { return 100; }
        }

        public string Type
        {
            get { return "Group"; }
        }

        public bool CanBeModified
        {
            get
            {
                return true;
            }
        }

        public bool CanBeDeleted
        {
            get
            {
                return false;
            }
        }

        public bool CanBeRenamed
        {
            get { return false; }
        }

        public string DisplayName
        {
            get { return "Data Types"; }
        }

        public string DecoratedDisplayName
        {
            get { return "Data Types"; }
        }

        public IItemGroup Group
        {
            get
            {
                return _group;
            }
            set
            {
                if (_group != value)
                {
                    _group = value;
                    NotifyPropertyChanged("Group");
                }
            }
        }

        public bool IsSupportedBy(IController controller, out string errorMessage)
        {
            errorMessage = string.Empty;
            return true;
        }

        public bool SupportsItemsOfType(IProjectItemDescriptor descriptor)
        {
            return false;
        }

        public virtual IEnumerable<IGroupableItem> Items
        {
            get { return _items; }
        }

        public IGroupManager Manager
        {
            get { return _project; }
        }

        public void OnItemMoved(IGroupableItem item, bool removed)
        {
            // A removed item is dropped; otherwise the item is added once, with duplicates
            // ignored.
            if (removed)
            {
                _items.Remove(item);
                return;
            }
            if (!_items.Contains(item))
            {
                _items.Add(item);
            }
        }
        public bool IsVisible
        {
            get 
            {
                var proj = _project as IProject;
                // Visible only for a project that contains a BELLADEX or Custom item, or whose
                // global data has any types; a manager that is not a project is never visible.
                return proj != null && (proj.Items.FirstOrDefault(i => i.Type == ProgramType_t.BELLADEX || i.Type == ProgramType_t.Custom) != null || (proj.GlobalData != null && proj.GlobalData.Types.Any()));				
            }
        }

		public string FullName { 
			get 
			{
				if (Group == null)
					return DisplayName;
				// For example, a parent named "Project" gives "Project/Data Types".
				return Group.FullName + "/" + DisplayName; 
			}
		}

		#endregion

		#region Private fields

		private IGroupManager _project;
        private const string GUID_Group = "05971EA8-378F-4318-9082-A36EE95AF15E";
        private const string _keyItems = "Items";
        private const string _keyItem = "Item";
        private const string _keyId = "Id";
        private IItemGroup _group; //ref to IItemGroup
        /// <summary>
        /// Mirrors the groupable items whose Group is this group.
        /// </summary>
        private ObservableCollectionEx<IGroupableItem> _items = new ObservableCollectionEx<IGroupableItem>();
        /// <summary>
        /// Starts as true, so a group that was never loaded from XML saves its live items.
        /// </summary>
        private bool _contentLoaded = true;
        /// <summary>
        /// Holds ids read by LoadFromXml until LoadContent resolves them.
        /// </summary>
        private HashSet<string> _loadedItemIds = new HashSet<string>();
        #endregion
    }
    #endregion
}
