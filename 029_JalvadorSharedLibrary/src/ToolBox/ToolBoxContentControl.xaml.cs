/*
 * Shows toolbox categories and their components in a WPF control, and stores per-editor tab and
 * group layouts as XML through the nested ToolBoxContentConfig. Assigning Categories attaches a
 * listener that keeps only one category active, binds the list, and, if Config is set, runs
 * LoadConfig to rebuild the tabs. QuickFind stores the latest filter and applies it later, at
 * application-idle priority, through DeferredQuickFind. That method pushes the filter to every
 * category, then activates each matching category while pumping the dispatcher. The info panel
 * text follows the selected component, and the info expander's row height is remembered between
 * collapse and expand.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Linq;
using Jalvador.SharedLibrary.Properties;
using System.Xml.XPath;
namespace Jalvador.SharedLibrary.ToolBox
{
    /// <summary>
    /// Interaction logic for ToolBoxContentControl.xaml
    /// </summary>
    public partial class ToolBoxContentControl : UserControl, INotifyPropertyChanged, IQuickFindTarget, IHelp
    {
        /// <summary>
        /// Abstract base class for persisting the state of the toolbox.
        ///
        /// </summary>
        public abstract class ToolBoxContentConfig
        {
            /// <summary>
            /// Name of the ToolBoc state definition XElement that is stored in the string returned by the ConfigString property.
            /// </summary>
            private const string _keyToolBoxContentSettings = "ToolBoxContentSettings";
            /// <summary>
            /// Name of the section containing state for the editor.
            /// </summary>
            private const string _keyEditor = "Editor";
            /// <summary>
            /// Name of the section containing state a toolbox tab.
            /// </summary>
            private const string _keyTab = "Tab";
            /// <summary>
            /// Name of the section containing state for a group.
            /// </summary>
            private const string _keyGroup = "Group";
            /// <summary>
            /// Name of the GroupMode attribute specifying the interpretation of components in the group.
            /// </summary>
            private const string _keyGroupMode = "GroupMode";
            /// <summary>
            /// Value of the GroupMode attribute meaning the components are excluded from the toolbox.
            /// </summary>
            private const string _keyExclude = "Exclude";
            /// <summary>
            /// Value of the GroupMode attribute meaning the components are part of the favorites of an editor.
            /// </summary>
            private const string _keyFavorites = "Favorites";
            /// <summary>
            /// Name of the Name attribute.
            /// </summary>
            private const string _keyName = "Name";
            /// <summary>
            /// Name of the section containing state for a component.
            /// </summary>
            private const string _keyComponent = "Component";
            /// <summary>
            /// Name of the Id attribute associated with a tab/group/component.
            /// </summary>
            private const string _keyId = "Id";
            /// <summary>
            ///  Unique id of the editor section to be updated. Must be non-NULL.
            /// </summary>
            private string _settingsSectionId;

            /// <summary>
            /// Holds the whole XML document shared by every editor section. SaveConfig reads it and
            /// writes it back, and LoadConfig only reads it. Derived classes decide where the
            /// string is stored.
            /// </summary>
            public abstract string ConfigString { get; set; }
            /// <summary>
            /// SaveConfig calls this right after assigning ConfigString, so an implementation can
            /// persist the string it has just been given.
            /// </summary>
            protected abstract void CommitChanges();
            /// <summary>
            /// Creates an instance of the class.
            /// </summary>
            /// <param name="settingsSectionId">Identifies the section inside the config that this instance must update. Must a valid, non-NULL indentifier.</param>
            public ToolBoxContentConfig(string settingsSectionId)
            {
                // The id picks the Editor element to read or replace, so a null or empty id is
                // rejected with ArgumentException at construction.
                if (string.IsNullOrEmpty(settingsSectionId))
                    throw new ArgumentException("settingsSectionId");
                _settingsSectionId = settingsSectionId;
            }

            /// <summary>
            /// Serializes the state of the control to the ConfigString and CommitChanges is called when done.
            /// </summary>
            /// <param name="control">Control that contains the state to saveSettings</param>
            public virtual void SaveConfig(ToolBoxContentControl control)
            {
                // The stored document is read first so that Editor sections belonging to other
                // section ids are kept; only the section matching this id is rebuilt.
                string settings = ConfigString;
                XElement root = null;
                XElement element = null;
                // With no stored text, a fresh root is created and element stays null, so a new
                // Editor element is appended below.
                if (String.IsNullOrEmpty(settings))
                    root = new XElement(XName.Get(_keyToolBoxContentSettings));
                else
                {
                    // XElement.Parse throws on malformed text, and nothing in this method catches
                    // it.
                    root = XElement.Parse(settings);
                    // Selects the direct child Editor whose Id attribute equals the section id;
                    // for id X the path is ./Editor[@Id='X'].
                    element = root.XPathSelectElement("./" + _keyEditor + "[@" + _keyId + "='" + _settingsSectionId + "']");
                }
                if (element == null)
                {
                    element = new XElement(XName.Get(_keyEditor));
                    root.Add(element);
                }
                // RemoveAll drops both the child elements and the attributes, so the section is
                // replaced rather than merged, and the Id attribute must be added again on the
                // next line.
                element.RemoveAll();
                element.Add(new XAttribute(XName.Get(_keyId), _settingsSectionId));

                // Each tab becomes one Tab element, written in the control's tab order.
                foreach (Tab tab in control._tabs)
                {
                    XElement elementTab = new XElement(XName.Get(_keyTab));
                    element.Add(elementTab);
                    string groupMode = null;
                    // A tab with a null Id is the default tab that LoadConfig creates. For it only
                    // hidden components are written, in Exclude groups, and it gets no Id
                    // attribute. Named tabs get an Id and list all of their components.
                    if (tab.Id == null)
                        groupMode = _keyExclude;
                    else
                        elementTab.Add(new XAttribute(XName.Get(_keyId), tab.Id));

                    foreach (ToolBoxCategory category in tab.Categories)
                    {
                        if (groupMode != null)
                        {
                            // An Exclude group is written only when at least one component of the
                            // category is hidden. Fully visible categories leave no entry and stay
                            // visible after loading.
                            if (category.Components.Any(c => c.IsVisible == false))
                            {
                                XElement groupElement = new XElement(XName.Get(_keyGroup),
                                    new XAttribute(XName.Get(_keyId), category.Name),
                                    new XAttribute(XName.Get(_keyGroupMode), groupMode));
                                elementTab.Add(groupElement);
                                foreach (IToolBoxComponent cs in category.Components)
                                {
                                    if (cs.IsVisible == false)
                                    {
                                        // Components are identified by Keyword, which is also the
                                        // key LoadConfig uses to find them again.
                                        groupElement.Add(new XElement(XName.Get(_keyComponent), new XAttribute(XName.Get(_keyId), cs.Keyword)));
                                    }
                                }
                            }
                        }
                        else if (category.Components.Count > 0)
                        {
                            // For a named tab, each non-empty category becomes a Group without
                            // GroupMode that lists every component in order. LoadConfig rebuilds
                            // the category from these keywords, and empty categories are not
                            // written.
                            XElement groupElement = new XElement(XName.Get(_keyGroup), new XAttribute(XName.Get(_keyId), category.Name));
                            elementTab.Add(groupElement);
                            foreach (IToolBoxComponent cs in category.Components)
                            {
                                groupElement.Add(new XElement(XName.Get(_keyComponent), new XAttribute(XName.Get(_keyId), cs.Keyword)));
                            }
                        }
                    }


                }

                // The full document, including the other editors' sections, is written back before
                // CommitChanges runs.
                ConfigString = root.ToString();
                CommitChanges();
            }
            /// <summary>
            /// Loads the state of the specified control.
            /// </summary>
            /// <param name="control">Control to load state for</param>
            /// <remarks>
            /// Note that default state is stored in the control.
            /// </remarks>
            public virtual void LoadConfig(ToolBoxContentControl control)
            {
                // An existing tab collection is reused and cleared rather than replaced. The field
                // is set to null during the rebuild and restored at the end by direct assignment,
                // which skips the Tabs setter, so no Tabs change notification is raised.
                ObservableCollectionEx<Tab> dstTabs = control._tabs;
                control._tabs = null;

                if (dstTabs == null)
                    dstTabs = new ObservableCollectionEx<Tab>();
                dstTabs.Clear();
                // The default tab always comes first. It has no Name and no Id, and it shares the
                // control's Categories collection; SaveConfig treats its null Id as the Exclude
                // case.
                dstTabs.Add(new Tab() { Categories = control.Categories });

                string settings = ConfigString;

                // A null or empty config leaves only the default tab.
                if (!string.IsNullOrEmpty(settings))
                {
                    Dictionary<string, IToolBoxComponent> indexedComponents = null;
                    XElement root = XElement.Parse(settings);
                    if (root != null)
                    {
                        // Uses the same path as SaveConfig. If there is no section for this id,
                        // only the default tab remains.
                        XElement element = root.XPathSelectElement("./" + _keyEditor + "[@" + _keyId + "='" + _settingsSectionId + "']");
                        if (element != null)
                        {
                            foreach (XElement elementTab in element.XPathSelectElements("./" + _keyTab))
                            {
                                // A Tab element with a missing or empty Id maps to the default tab
                                // at index 0. Any other value creates a new tab whose Name and Id
                                // both equal that value.
                                string grpName = elementTab.GetAttributeValueOrDefault(XName.Get(_keyId), string.Empty);
                                bool isDefault = string.IsNullOrEmpty(grpName);
                                Tab tab;
                                if (isDefault)
                                {
                                    tab = dstTabs[0];
                                    tab.Name = Localizable.StrAll;
                                    tab.Categories = control.Categories;
                                }
                                else
                                {
                                    // A named tab starts with its own empty category collection.
                                    // Only non-Exclude groups below fill it.
                                    tab = new Tab() { Name = grpName, Id = grpName, Categories = new ObservableCollectionEx<ToolBoxCategory>() };
                                    dstTabs.Add(tab);
                                }

                                foreach (XElement elementGroup in elementTab.XPathSelectElements("./" + _keyGroup))
                                {
                                    // GroupMode Exclude hides components inside an existing
                                    // category of this tab. Any other value, or a missing one,
                                    // builds a new category from the listed keywords.
                                    string groupMode = elementGroup.GetAttributeValueOrDefault(XName.Get(_keyGroupMode), string.Empty);
                                    string catName = elementGroup.GetAttributeValueOrDefault(XName.Get(_keyId), string.Empty);
                                    if (groupMode == _keyExclude)
                                    {
                                        // The category is matched by Name. A group that names no
                                        // existing category is ignored.
                                        ToolBoxCategory category = tab.Categories.FirstOrDefault(x => (x.Name == catName));
                                        if (category != null)
                                        {
                                            // cnt counts components not yet hidden by this group.
                                            // If a category has 3 components and the group lists
                                            // all 3, cnt reaches 0 and the category is hidden. If
                                            // it lists 2, cnt ends at 1 and the category stays
                                            // visible.
                                            int cnt = category.Components.Count;

                                            foreach (XElement elementComponent in elementGroup.XPathSelectElements("./" + _keyComponent))
                                            {
                                                string componentId = elementComponent.GetAttributeValueOrDefault(XName.Get(_keyId), string.Empty);
                                                // Keywords that match no component in the category
                                                // are ignored and do not decrease cnt.
                                                IToolBoxComponent component = category.Components.FirstOrDefault(x => (x.Keyword == componentId));
                                                if (component != null)
                                                {
                                                    component.IsVisible = false;
                                                    cnt--;
                                                }
                                            }
                                            if (cnt == 0)
                                                category.IsVisible = false;
                                        }
                                    }
                                    else
                                    {
                                        // The keyword index is built at most once per load, and
                                        // only when a non-Exclude group appears. It covers all
                                        // components of control.Categories, and if two components
                                        // share a keyword, the later one wins.
                                        if (indexedComponents == null)
                                        {
                                            indexedComponents = new Dictionary<string, IToolBoxComponent>();
                                            foreach (IToolBoxComponent component in control.Categories.SelectMany(category => category.Components))
                                                indexedComponents[component.Keyword] = component;
                                        }

                                        // The category is built from the component objects taken
                                        // from the index. The components are not recreated from
                                        // the XML.
                                        ToolBoxCategory category2 = new ToolBoxCategory(catName, new ObservableCollectionEx<IToolBoxComponent>());
                                        foreach (XElement elementComponent in elementGroup.XPathSelectElements("./" + _keyComponent))
                                        {
                                            string ComponentId = elementComponent.GetAttributeValueOrDefault(XName.Get(_keyId), string.Empty);
                                            IToolBoxComponent component;
                                            // TryGetValue leaves component null for an unknown
                                            // keyword, so keywords that no longer exist are
                                            // dropped without error.
                                            indexedComponents.TryGetValue(ComponentId, out component);
                                            if (component != null)
                                                category2.Components.Add(component);
                                        }
                                        // A group whose keywords resolve to no known component
                                        // adds no category to the tab.
                                        if (category2.Components.Count > 0)
                                            tab.Categories.Add(category2);
                                    }
                                }
                            }
                        }
                    }
                }
                // Assigned to the field directly, so the Tabs property raises no change
                // notification here.
                control._tabs = dstTabs;
            }
        }
        /// <summary>
        /// Template selector class that uses an outside template selector for the items and internal definitions for the category templates.
        /// </summary>
        public class DefaultContentSelector : DataTemplateSelector
        {
            /// <summary>
            /// Template selector for the item types, that is queried first. If none is specified or not selector return any templates then this selector returns the default templates.
            /// </summary>
            public DataTemplateSelector ParentSelector { get; set; }

            /// <summary>
            /// Template used for the display of a toolbox item.
            /// </summary>
            public DataTemplate TemplateComponent { get; set; }

            /// <summary>
            /// Template used for the display of a toolbox category.
            /// </summary>
            public DataTemplate TemplateCategory { get; set; }

            /// <summary>
            /// ParentSelector is asked first, and any non-null template it returns wins. Otherwise
            /// components get TemplateComponent, categories get TemplateCategory, and any other
            /// item gets null.
            /// </summary>
            public override DataTemplate SelectTemplate(object item, DependencyObject container)
            {
                if (ParentSelector != null)
                {
                    DataTemplate t = ParentSelector.SelectTemplate(item, container);
                    if (t != null)
                        return t;
                }

                if (item is IToolBoxComponent)
                    return TemplateComponent;
                if (item is ToolBoxCategory)
                    return TemplateCategory;
                return null;
            }
        }
        /// <summary>
        /// The Categories setter calls LoadConfig only if Config is already set at that moment.
        /// Assigning Config later does not reload.
        /// </summary>
        public ToolBoxContentConfig Config { get; set; }


        private IFindReplaceTextParams _filter;
        private bool _allowDrag;
        private bool _showInfoPanel;
        private bool _showToolSettingsButton;
        private bool _showDetails;
        private string _detailedInfo;
        /// <summary>
        /// Kept in step with Categories by the Categories setter, so that only one category is
        /// active at a time.
        /// </summary>
        private CategoriesListener _categoriesListener = new CategoriesListener();
        private string _launchHelpText;
        private DragDropHelper _dragDropHelper;
        /// <summary>
        /// Filled by ToolBoxContentConfig.LoadConfig, which the enclosing class lets write this
        /// private field.
        /// </summary>
        private ObservableCollectionEx<Tab> _tabs;
        /// <summary>
        /// Class to attach event listeners on the ToolBoxCategories items. This class cannot reside in the model, because it is context-dependent.
        /// </summary>
        private class CategoriesListener
        {
            /// <summary>
            /// The collection currently subscribed to. Attach compares it by reference.
            /// </summary>
            private ObservableCollectionEx<ToolBoxCategory> _categories;
            /// <summary>
            /// Attaches/detaches from the list of cateories.
            /// </summary>
            /// <param name="categories">List of categories to attach to. Can be NULL, which acts as a detach operation.</param>
            internal void Attach(ObservableCollectionEx<ToolBoxCategory> categories)
            {
                // Passing the same collection again does nothing, so handlers are never attached
                // twice.
                if (_categories != categories)
                {
                    if (_categories != null)
                    {
                        // Handlers come off the old collection and its items before the new one is
                        // taken, so old categories stop affecting the active state.
                        foreach (ToolBoxCategory c in _categories)
                            c.PropertyChanged -= category_PropertyChanged;
                        _categories.CollectionChanging -= OnCollectionChanging;
                    }
                    _categories = categories;
                    if (_categories != null)
                    {
                        foreach (ToolBoxCategory c in _categories)
                            c.PropertyChanged += category_PropertyChanged;
                        _categories.CollectionChanging += OnCollectionChanging;
                    }
                }
            }

            /// <summary>
            /// Keeps the per-item subscriptions in step with adds and removes, using StartIndex and
            /// Count to index _categories. Other actions do nothing here.
            /// </summary>
            private void OnCollectionChanging(object sender, NotifyCollectionChangingEventArgs args)
            {
                switch (args.Action)
                {
                    case NotifyCollectionChangingAction.Add:
                        for (int i = 0; i < args.Count; i++)
                            _categories[args.StartIndex + i].PropertyChanged += category_PropertyChanged;
                        break;
                    case NotifyCollectionChangingAction.Remove:
                        for (int i = 0; i < args.Count; i++)
                            _categories[args.StartIndex + i].PropertyChanged -= category_PropertyChanged;
                        break;
                }
            }

            /// <summary>
            /// When a category turns active, every other category is set inactive. Those changes
            /// raise IsActive again but with false, so the loop does not cascade.
            /// </summary>
            private void category_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == "IsActive")
                {
                    ToolBoxCategory category = sender as ToolBoxCategory;
                    if (category != null)
                    {
                        if (category.IsActive)
                        {
                            foreach (ToolBoxCategory c in _categories)
                            {
                                if (c != category)
                                    c.IsActive = false;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// DragDropHelper is created before InitializeComponent. ShowDetails comes from saved
        /// settings. The template selector is built after InitializeComponent because it reads this
        /// control's resources.
        /// </summary>
        public ToolBoxContentControl()
        {
            _dragDropHelper = new DragDropHelper(this);
            InitializeComponent();
            this.AllowDrop = true;
            this.AllowDrag = true;
            this.ShowDetails = SharedLibSettings.Default.ShowDetails;
            this.ItemTemplateSelector = new DefaultContentSelector()
            {
                TemplateComponent = this.Resources["ItemContentTemplate"] as DataTemplate,
                TemplateCategory = this.Resources["CategoryHeaderTemplate"] as DataTemplate
            };
        }

        /// <summary>
        /// Constructs the control and ads the lowest priority data template selector.
        /// </summary>
        /// <param name="customCategoryExtensionTemplateSelector">Custom DataTemplate selector for custom category extension.</param>
        public ToolBoxContentControl(DataTemplateSelector customCategoryExtensionTemplateSelector)
            : this()
        {
            // The custom selector goes into ParentSelector, so it is asked before the built-in
            // templates.
            this.ItemTemplateSelector.ParentSelector = customCategoryExtensionTemplateSelector;
        }


        /// <summary>
        /// Gets/sets the currentltly active search/replace filter.
        /// </summary>
        public IFindReplaceTextParams Filter
        {
            // The setter is private and is used only by DeferredQuickFind in the code shown.
            get { return _filter; }
            private set
            {
                if (_filter != value)
                {
                    _filter = value;
                    // hasVisibleItems ends true if any category reports filtered components after
                    // receiving the filter.
                    bool hasVisibleItems = false;
                    if (Categories != null)
                    {
                        foreach (ToolBoxCategory category in Categories)
                        {
                            category.Filter = value;
                            // Each category receives the filter first. The OR stops reading
                            // HasFilteredComponents once one category has returned true.
                            hasVisibleItems = hasVisibleItems || category.HasFilteredComponents;
                        }
                    }
                    NotifyPropertyChanged("Filter");
                    RefreshDetailedInfo(hasVisibleItems);
                }
            }
        }

        /// <summary>
        /// Sets DetailedInfo to the description of the first selected component that belongs to a
        /// category with filtered components and either has no filter or matches it. In every other
        /// case it sets an empty string.
        /// </summary>
        private void RefreshDetailedInfo(bool hasVisibleItems)
        {
            if (!hasVisibleItems || (Categories == null))
            {
                this.DetailedInfo = String.Empty;
                return;
            }
            for (int catIndex = 0; catIndex < Categories.Count; catIndex++)
            {
                ToolBoxCategory category = Categories[catIndex];
                if (category.HasFilteredComponents)
                {
                    for (int compIndex = 0; compIndex < category.Components.Count; compIndex++)
                    {
                        IToolBoxComponent component = category.Components[compIndex];
                        if (component.IsSelected)
                        {
                            if ((component.Filter == null) || component.MatchesFilter)
                            {
                                DetailedInfo = component.Description;
                                return;
                            }
                        }
                    }
                }
            }
            DetailedInfo = String.Empty;
        }

        public ObservableCollectionEx<ToolBoxCategory> Categories
        {
            // Categories is stored only as the list's ItemsSource. The getter returns null if
            // ItemsSource is not this collection type.
            get { return this.__listCategories.ItemsSource as ObservableCollectionEx<ToolBoxCategory>; }
            set
            {
                // The listener is attached before binding. A null value detaches it.
                _categoriesListener.Attach(value);
                this.__listCategories.ItemsSource = value;

                // LoadConfig rebuilds the tabs from the new categories. It runs only when both the
                // value and Config are non-null.
                if ((value != null) && (Config != null))
                    Config.LoadConfig(this);

                // Passes true so that the search for a selected component's description always
                // runs after a reassignment.
                this.RefreshDetailedInfo(true);
            }
        }

        /// <summary>
        /// Gets/Sets the event listener to subscribe to the chooser events.
        /// </summary>
        public ToolBoxComponentListener ComponentListener { get; set; }

        public bool AllowDrag
        {
            get { return _allowDrag; }
            set
            {
                if (value != _allowDrag)
                {
                    _allowDrag = value;
                    NotifyPropertyChanged("AllowDrag");
                }
            }
        }
        /// <summary>
        /// Gets/sets whether the info panel is visible.
        /// </summary>
        public bool ShowInfoPanel
        {
            get { return _showInfoPanel; }
            set
            {
                if (value != _showInfoPanel)
                {
                    _showInfoPanel = value;
                    NotifyPropertyChanged("ShowInfoPanel");
                }
            }
        }

        public bool ShowToolSettingsButton
        {
            get { return _showToolSettingsButton; }
            set
            {
                if (value != _showToolSettingsButton)
                {
                    _showToolSettingsButton = value;
                    NotifyPropertyChanged("ShowToolSettingsButton");
                }
            }
        }

        public bool ShowDetails
        {
            get { return _showDetails; }
            set
            {
                if (_showDetails != value)
                {
                    _showDetails = value;
                    NotifyPropertyChanged("ShowDetails");
                }
            }
        }

        /// <summary>
        /// Gets/Sets the detailed information text.
        /// </summary>
        public string DetailedInfo
        {
            get { return _detailedInfo; }
            set
            {
                if (_detailedInfo != value)
                {
                    _detailedInfo = value;
                    NotifyPropertyChanged("DetailedInfo");
                }
            }
        }

        public string LaunchHelpText
        {
            get { return _launchHelpText; }
            set
            {
                if (_launchHelpText != value)
                {
                    _launchHelpText = value;
                    NotifyPropertyChanged("LaunchHelpText");
                }
            }
        }

        /// <summary>
        /// Provides the 'move' cursor to use during drag operations
        /// </summary>
        public static Cursor MoveCursor
        {
            get
            {
                try
                {
                    // The cursor is loaded again on every access. Any exception falls back to the
                    // arrow cursor.
                    return CursorLoader.LoadCursorFromResource(Themes.IconSet.Cursor_Move, null);
                }
                catch (Exception)
                {
                    return Cursors.Arrow;
                }
            }
        }

        public ContextMenu ToolBoxItemContextMenu { get; set; }

        public DefaultContentSelector ItemTemplateSelector { get; private set; }

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the caller's name when no argument is given. The setters here
        /// pass explicit names.
        /// </summary>
        protected void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] String propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        public void OnClosed()
        {
            // The setting is written and saved only when it differs from the stored value.
            if (SharedLibSettings.Default.ShowDetails != ShowDetails)
            {
                SharedLibSettings.Default.ShowDetails = this.ShowDetails;
                SharedLibSettings.Default.Save();
            }
        }
        private void ToggleButton_Click(object sender, RoutedEventArgs e)
        {
            SetActiveButtonChanged(sender as ToggleButton);
        }

        private void ToggleButton_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            SetActiveButtonChanged(sender as ToggleButton);
        }

        /// <summary>
        /// Both clicking and keyboard focus check the button. The info text is updated only while
        /// the info panel is shown, and a DataContext that is not a component gives null.
        /// </summary>
        private void SetActiveButtonChanged(ToggleButton button)
        {
            if (button != null)
            {
                button.IsChecked = true;
                if (ShowInfoPanel)
                    DetailedInfo = (button.DataContext as IToolBoxComponent)?.Description;
            }
        }

        private void ToggleButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Drag handling runs only while AllowDrag is true. The helper receives the pressed
            // element and the mouse event.
            if (AllowDrag)
                _dragDropHelper.OnMouseDown(sender as FrameworkElement, e);
        }

        private void ToggleButton_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (AllowDrag)
                _dragDropHelper.OnMouseMove(sender as FrameworkElement, e);
        }

        public void OnLaunchHelp(object sender, EventArgs e)
        {
            // Uses HelpKeyword below, which is null unless exactly one component is selected.
            HelpRegistry.Instance.LaunchHelp(HelpKeyword);
        }

        public ObservableCollectionEx<Tab> Tabs
        {
            get { return _tabs; }
            set
            {
                if (value != _tabs)
                {
                    _tabs = value;
                    NotifyPropertyChanged("Tabs");
                }
            }
        }

        private void SettingsButton_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Plain data with no change notification. A null Id marks the default tab, which
        /// SaveConfig and LoadConfig both rely on.
        /// </summary>
        public class Tab
        {
            public string Name { get; set; }
            public string Id { get; set; }
            public ObservableCollectionEx<ToolBoxCategory> Categories { get; set; }
        }

        public string HelpKeyword
        {
            get
            {
                try
                {
                    // SingleOrDefault throws when more than one component is selected. SelectMany
                    // throws when Categories is null, and the cast throws if the component is not
                    // IHelp. The catch turns each of these cases into null.
                    IToolBoxComponent component = this.Categories.SelectMany(category => category.Components).SingleOrDefault(c => c.IsSelected);
                    if (component == null)
                        return null;
                    return ((IHelp)component).HelpKeyword;
                }
                catch (Exception)
                {
                    return null;
                }
            }

        }

        /// <summary>
        /// Remembers the category that was active before a search started, so it can be restored
        /// once the filter is cleared.
        /// </summary>
        private ToolBoxCategory _previousActiveCategory;
        private void DeferredQuickFind()
        {
            // The pending filter is taken and cleared first, so a QuickFind call made from now on
            // schedules a new run.
            IFindReplaceTextParams f = _quickFindDeferredFilter;
            _quickFindDeferredFilter = null;
            if (f != null)
            {
                // The active category is recorded only once per search session, while no earlier
                // value is held.
                if (_previousActiveCategory == null && Categories != null)
                {
                    foreach (ToolBoxCategory category in Categories)
                    {
                        if (category.IsActive)
                        {
                            _previousActiveCategory = category;
                            break;
                        }
                    }
                }
            }
            // A null filter clears the filter from every category.
            this.Filter = f;

            // If no filter is specified then the layout doesn't change. Also, the event
            // SizedChanged is not called. This will cause the next loop to wait forever.
            // To avoid this, this code checks whether the layout changes at all (which is the
            // only case where filtering changes anything)
            if (Filter != null)
            {
                if (Categories != null)
                {
                    foreach (ToolBoxCategory category in Categories)
                    {
                        if (category.HasFilteredComponents)
                        {
                            // Each matching category is activated in turn. The listener
                            // deactivates the others, so the last matching category ends up
                            // active.
                            category.IsActive = true;
                            // The nested frame pumps the dispatcher until application idle, which
                            // lets layout and queued work run. A new QuickFind can run inside this
                            // pump.
                            DispatcherFrame df = new DispatcherFrame();
                            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                            {
                                df.Continue = false;
                            }), DispatcherPriority.ApplicationIdle);
                            Dispatcher.PushFrame(df);
                            // If a nested run has replaced the filter during the pump, the search
                            // strings differ and this run stops so it does not overwrite the newer
                            // result.
                            if (f.SearchString != (Filter != null ? Filter.SearchString : null))
                                return;
                        }
                    }
                }
            }
            else if (_previousActiveCategory != null)
            {
                // When the filter is cleared, all categories are deactivated and the remembered
                // category is active again. The remembered value is then reset for the next
                // search.
                if (Categories != null)
                {
                    foreach (ToolBoxCategory category in Categories)
                        category.IsActive = false;
                }
                _previousActiveCategory.IsActive = true;
                _previousActiveCategory = null;
            }
        }

        private IFindReplaceTextParams _quickFindDeferredFilter;

        /// <summary>
        /// Calls are coalesced. While a run is pending, only the stored filter is replaced, so the
        /// last filter wins and a single dispatcher call stays queued.
        /// </summary>
        public void QuickFind(IFindReplaceTextParams p)
        {
            if (_quickFindDeferredFilter != null)
            {
                _quickFindDeferredFilter = p;
                return;
            }
            _quickFindDeferredFilter = p;
            Dispatcher.BeginInvoke(new Action(DeferredQuickFind), DispatcherPriority.ApplicationIdle);
        }

        private void __expandableInfoPanel_IsExpandedChanged(object sender, EventArgs e)
        {
            UdateExpanderSize(sender as ExpandableInfoPanel);
        }

        /// <summary>
        /// -1 means no row height has been remembered yet.
        /// </summary>
        double _expanderRowHeight = -1;
        /// <summary>
        /// Expanding uses the remembered height, or a third of the grid height the first time; a
        /// 600-high grid gives a 200-high row. If the grid has not been measured (ActualHeight 0),
        /// the row is Auto until SizeChanged fires.
        /// </summary>
        private void UdateExpanderSize(ExpandableInfoPanel expander)
        {
            int idx = Grid.GetRow(expander);
            var rowDef = this.__gridContent.RowDefinitions[idx];
            if (expander.IsExpanded)
            {
                if (_expanderRowHeight == -1)
                {
                    if (this.__gridContent.ActualHeight == 0)
                    {
                        this.__gridContent.SizeChanged += this.sizeChangeHandler;
                    }
                    else
                    {
                        _expanderRowHeight = this.__gridContent.ActualHeight / 3;
                    }
                }

                rowDef.Height = (_expanderRowHeight != -1) ? new GridLength(_expanderRowHeight) : GridLength.Auto;
                this.__expandableInfoPanel.ExpandedHeight = double.NaN;
            }
            else
            {
                // Collapsing stores the row's current actual height, so expanding again restores
                // the size the row had.
                _expanderRowHeight = rowDef.ActualHeight;
                rowDef.Height = GridLength.Auto;
            }

        }

        /// <summary>
        /// Runs once: it unsubscribes first, then recomputes now that the grid has a height.
        /// </summary>
        private void sizeChangeHandler(object sender, EventArgs e)
        {
            this.__gridContent.SizeChanged -= this.sizeChangeHandler;
            UdateExpanderSize(__expandableInfoPanel);
        }
    }
}
