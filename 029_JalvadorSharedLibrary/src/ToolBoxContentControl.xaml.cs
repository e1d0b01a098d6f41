/*
 * Hosts a WPF panel that lists toolbox components grouped into categories, with a quick-find
 * filter, a details area that shows the selected component's description, drag support for the
 * component buttons, and per-component visibility saved as XML in SharedLibSettings. Setting
 * Categories binds the list and attaches a listener that keeps at most one category active at a
 * time. QuickFind only queues a filter and schedules DeferredQuickFind at ApplicationIdle
 * priority; that method assigns Filter, which pushes the filter into every category and refreshes
 * DetailedInfo. SetComponentsVisibility reads the saved visibility XML and SettingsButton_Click
 * writes it, while OnClosed saves the ShowDetails choice.
 */
using ICSharpCode.AvalonEdit;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Linq;
using System.Xml.XPath;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary
{
    public partial class ToolBoxContentControl : UserControl, System.ComponentModel.INotifyPropertyChanged, IQuickFindTarget, IHelp
    {
        /// <summary>
        /// Keeps the categories mutually exclusive on IsActive: when one category turns active,
        /// every other category in the collection is switched off. It subscribes only to the
        /// categories present in the collection when it is constructed.
        /// </summary>
        private class CategoriesListener
        {
            private ObservableCollectionEx<ToolBoxCategory> _categories;
            internal CategoriesListener(ObservableCollectionEx<ToolBoxCategory> categories)
            {
                _categories = categories;
                if (_categories != null)
                {
                    foreach(ToolBoxCategory category in _categories)
                    {
                        category.PropertyChanged += category_PropertyChanged;
                    }
                }
            }
            private void category_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
            {
                if (e.PropertyName == "IsActive")
                {
                    ToolBoxCategory newActive = sender as ToolBoxCategory;
                    // Only activation is handled. Switching the others off raises further IsActive
                    // notifications with IsActive false, and those are ignored here, so the
                    // handler does not recurse.
                    if (newActive != null && newActive.IsActive)
                    {
                        foreach (ToolBoxCategory category in _categories)
                        {
                            if (category != newActive)
                            {
                                category.IsActive = false;
                            }
                        }
                    }
                }
            }
        }
        public ToolBoxContentControl()
        {
            // The drag helper is created before InitializeComponent and before AllowDrag is set,
            // so it already exists when the button preview handlers first call it.
            _dragDropHelper = new DragDropHelper(this);
            this.InitializeComponent();
            this.AllowDrop = true;
            this.AllowDrag = true;
            // Loaded from the saved settings; OnClosed writes it back only if the user changed it.
            ShowDetails = SharedLibSettings.Default.ShowDetails;
        }
        private DragDropHelper _dragDropHelper;
        private CategoriesListener _categoriesListener;
        private IFindReplaceTextParams _filter;
        public IFindReplaceTextParams Filter
        {
            get { return _filter; }
            // Pushes the new filter into every category and notes whether any category still has
            // matching components. For example, if only one of two categories has matches, visible
            // becomes true and the details are looked up again; if neither does, the details are
            // cleared.
            private set
            {
                if(_filter != value)
                {
                    _filter = value;
                    bool visible = false;
                    if (Categories != null)
                    {
                        foreach (var category in Categories)
                        {
                            category.Filter = value;
                            visible = visible || category.HasFilteredComponents;
                        }
                    }
                    NotifyPropertyChanged("Filter");
                    RefreshDetailedInfo(visible);
                }
            }
        }
        /// <summary>
        /// Scans the categories in order and shows the description of the first selected component
        /// that sits in a category with filtered components and either has no filter or matches it.
        /// If no component qualifies, or hasVisibleItems is false, DetailedInfo becomes empty.
        /// </summary>
        private void RefreshDetailedInfo(bool hasVisibleItems)
        {
            if(hasVisibleItems && Categories != null)
            {
                for(int index = 0; index < Categories.Count; index++)
                {
                    var category = Categories[index];
                    if (category.HasFilteredComponents)
                    {
                        for (int componentIndex = 0; componentIndex < category.Components.Count; componentIndex++)
                        {
                            var component = category.Components[componentIndex];
                            if (component.IsSelected)
                            {
                                if(component.Filter == null || component.MatchesFilter)
                                {
                                    DetailedInfo = component.Description;
                                    return;
                                }
                            }
                        }
                    }
                }
                DetailedInfo = string.Empty;
            }
            else
            {
                DetailedInfo = string.Empty;
            }
        }
        public ObservableCollectionEx<ToolBoxCategory> Categories
        {
            // There is no separate backing field: the list's ItemsSource is the store, so the
            // getter returns null when ItemsSource holds some other collection type.
            get { return __listCategories.ItemsSource as ObservableCollectionEx<ToolBoxCategory>; }
            set
            {
                // A new listener is built for every assigned collection, so the
                // one-active-category rule applies to the collection that is now shown.
                _categoriesListener = new CategoriesListener(value);
                __listCategories.ItemsSource = value;
                // Passing true makes the details area show the description of the currently
                // selected component in the new collection.
                RefreshDetailedInfo(true);
            }
        }

        public ToolBoxComponentListener ComponentListener { get; set; }

        bool _allowDrag;
        public bool AllowDrag
        {
            get { return _allowDrag; }
            set
            {
                if (value != _allowDrag)
                {
                    _allowDrag = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        bool _showInfoPanel;
        public bool ShowInfoPanel
        {
            get { return _showInfoPanel; }
            set
            {
                if (value != _showInfoPanel)
                {
                    _showInfoPanel = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        bool _showToolSettingsButton;
        public bool ShowToolSettingsButton
        {
            get { return _showToolSettingsButton; }
            set
            {
                if (value != _showToolSettingsButton)
                {
                    _showToolSettingsButton = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        bool _showDetails;
        public bool ShowDetails
        {
            get { return _showDetails; }
            set
            {
                if (_showDetails != value)
                {
                    _showDetails = value;
                    this.NotifyPropertyChanged();
                }
            }
        }
        string _detailedInfo;
        public string DetailedInfo
        {
            get { return _detailedInfo; }
            set
            {
                if (_detailedInfo != value)
                {
                    _detailedInfo = value;
                    this.NotifyPropertyChanged();
                }
            }
        }
        string _launchHelpText;
        public string LaunchHelpText
        {
            get { return _launchHelpText; }
            set
            {
                if (_launchHelpText != value)
                {
                    _launchHelpText = value;
                    this.NotifyPropertyChanged();
                }
            }

        }

        /// <summary>
        /// The cursor is loaded from resources on each get, and Arrow is returned if loading
        /// throws.
        /// </summary>
        public static System.Windows.Input.Cursor MoveCursor
        {
            get
            {
                try
                {
                    return CursorLoader.LoadCursorFromResource(Themes.IconSet.Cursor_Move, null);
                }
                catch (Exception)
                {
                    return System.Windows.Input.Cursors.Arrow;
                }
            }
        }
        public System.Windows.Controls.ContextMenu ToolBoxItemContextMenu { get; set; }


        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the name of the calling property, so setters can call this
        /// without arguments.
        /// </summary>
        protected void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName]string propertyName = "")
        {
            if (PropertyChanged != null)
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        const string _keyToolBoxContentSettings = "ToolBoxContentSettings";
        const string _keyComponent = "Component";
        const string _keyName = "Name";
        /// <summary>
        /// The saved XML lists hidden components by Name. A component is visible exactly when no
        /// entry matches its Keyword. With no saved settings, every component is visible.
        /// </summary>
        public void SetComponentsVisibility(ObservableCollectionEx<ToolBoxCategory> categories)
        {
            // When the setting is null or empty, an empty root element is used, so no XPath lookup
            // below finds an entry and every component becomes visible.
            var toolBoxContentSettings = string.IsNullOrEmpty(SharedLibSettings.Default.ToolBoxContentSettings)
                ? new XElement(_keyToolBoxContentSettings)
                : XElement.Parse(SharedLibSettings.Default.ToolBoxContentSettings);
            foreach (IToolBoxComponent tool in categories.SelectMany((category) => { return category.Components; }))
            {
                // The Keyword is inserted as-is between single quotes; for a keyword Timer the
                // query is //Component[@Name='Timer'] and matches at any depth.
                string xpath = "//" + _keyComponent + "[@" + _keyName + "='" + tool.Keyword + "']";
                XElement matchingEntry = toolBoxContentSettings.XPathSelectElement(xpath);
                tool.IsVisible = matchingEntry == null;
            }
            // Each category's IsVisible is tri-state: true when all its components are visible,
            // null when only some are, and false when none are. A category with no components gets
            // true, because All is true for an empty sequence.
            foreach(var category in categories)
            {
                if(category.Components.All(component => component.IsVisible))
                {
                    category.IsVisible = true;
                }
                else if(category.Components.Any(component => component.IsVisible))
                {
                    category.IsVisible = null;
                }
                else
                {
                    category.IsVisible = false;
                }
            }
        }

        public void OnClosed()
        {
            // Only writes and saves when the value differs from the stored one, so closing without
            // a change does not touch the settings file.
            if (SharedLibSettings.Default.ShowDetails != ShowDetails)
            {
                SharedLibSettings.Default.ShowDetails = ShowDetails;
                SharedLibSettings.Default.Save();
            }
        }
        private void ToggleButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            SetActiveButtonChanged(sender as ToggleButton);
        }
        private void ToggleButton_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            SetActiveButtonChanged(sender as ToggleButton);
        }
        /// <summary>
        /// Both clicking a button and moving keyboard focus onto it check it, so tabbing through
        /// the buttons also changes the selection. The details text is replaced only when the info
        /// panel is shown; a DataContext that is not a component gives null.
        /// </summary>
        private void SetActiveButtonChanged(ToggleButton button)
        {
            if (button != null)
            {
                button.IsChecked = true;
                if(ShowInfoPanel)
                {
                    DetailedInfo = (button.DataContext as IToolBoxComponent)?.Description;
                }
            }
        }

        /// <summary>
        /// Preview events let the drag helper see the mouse before the toggle button handles it.
        /// Nothing is passed on when AllowDrag is false.
        /// </summary>
        private void ToggleButton_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if(this.AllowDrag)
            {
                _dragDropHelper.OnMouseDown(sender as FrameworkElement, e);
            }
        }

        private void ToggleButton_PreviewMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if(this.AllowDrag)
            {
                _dragDropHelper.OnMouseMove(sender as FrameworkElement, e);
            }
        }

        public void OnLaunchHelp(object sender, EventArgs e)
        {
            HelpRegistry.Instance.LaunchHelp(HelpKeyword);
        }

        private void SettingsButton_Click(object sender, RoutedEventArgs e)
        {
            // The settings popup is opened through the dispatcher, so it runs after the click has
            // been handled rather than inside the button's click handler.
            Dispatcher.BeginInvoke(new Action(()=>
            {
                if (ToolBoxContentControlSettings.ShowToolBoxContentControlSettings(sender as FrameworkElement, Categories))
                {
                    var components = Categories.SelectMany(category => category.Components).ToList();

                    // Rebuilds the whole saved document from the current state, with one Component
                    // entry named by Keyword for each hidden component, which is the format
                    // SetComponentsVisibility reads.
                    var toolBoxContentSettings = new XElement(_keyToolBoxContentSettings,
                        from component in components
                        where !component.IsVisible
                        select new XElement(_keyComponent, new XAttribute(_keyName, component.Keyword)));
                    var visibleComponents = components.Where(component => component.IsVisible).ToList();
                    // Only a visible selected component may supply the description, so hiding the
                    // selected component clears the details.
                    DetailedInfo = visibleComponents.FirstOrDefault(component => component.IsSelected)?.Description;
                    SharedLibSettings.Default.ToolBoxContentSettings = toolBoxContentSettings.ToString();
                    SharedLibSettings.Default.Save();
                    IFindReplaceTextParams filter = Filter;
                    if(filter != null)
                    {
                        // The Filter setter does nothing when given the same value, so it is
                        // cleared first and then set again through DeferredQuickFind. That makes
                        // every category re-evaluate its matches against the new visibility.
                        Filter = null;
                        _quickFindDeferredFilter = filter;
                        DeferredQuickFind();
                    }
                }
                else
                {
                    // When the dialog returns false, each IsVisible is reset from the saved
                    // settings.
                    SetComponentsVisibility(Categories);
                }
            }));
        }

        public string HelpKeyword
        {
            get
            {
                try
                {
                    // Returns null when nothing is selected. It also returns null if an exception
                    // is thrown, for example when Categories is null or SingleOrDefault finds more
                    // than one selected component.
                    var components = Categories.SelectMany(category => category.Components);
                    var selectedComponent = components.SingleOrDefault(component => component.IsSelected);
                    if(selectedComponent == null)
                    {
                        return null;
                    }
                    return selectedComponent.HelpKeyword;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Holds the category that was active before filtering started, so it can be reactivated
        /// once the filter is cleared.
        /// </summary>
        ToolBoxCategory _previousActiveCategory;
        /// <summary>
        /// Holds the filter that is waiting to be applied. While it is non-null, a
        /// DeferredQuickFind run is already queued.
        /// </summary>
        IFindReplaceTextParams _quickFindDeferredFilter;
        private void DeferredQuickFind()
        {
            // The pending filter is taken and cleared first, so a QuickFind call that arrives
            // during the dispatcher pumping below queues a new run instead of being dropped.
            var filter = _quickFindDeferredFilter;
            _quickFindDeferredFilter = null;
            // The active category is recorded only when a filter starts and none has been recorded
            // yet, so changing the search text again keeps the category from before any filtering.
            if (filter != null && _previousActiveCategory == null && Categories != null)
            {
                foreach (var category in Categories)
                {
                    if (category.IsActive)
                    {
                        _previousActiveCategory = category;
                        break;
                    }
                }
            }
            Filter = filter;
            if (Filter != null)
            {
                if (Categories != null)
                {
                    foreach (var category in Categories)
                    {
                        if (category.HasFilteredComponents)
                        {
                            // Each matching category is activated in turn, and the listener
                            // switches the others off, so the last matching category ends up
                            // active unless the loop stops early.
                            category.IsActive = true;
                            DispatcherFrame df = new DispatcherFrame();
                            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(()=>
                            {
                                df.Continue = false;
                            }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
                            // A nested dispatcher frame runs until ApplicationIdle so the newly
                            // active category can render before the next one is activated. Queued
                            // work, including another DeferredQuickFind, can run inside this
                            // frame.
                            System.Windows.Threading.Dispatcher.PushFrame(df);
                            // If a nested run has applied a different search string during the
                            // pump, this loop stops so it does not act on an outdated filter.
                            if (filter.SearchString != Filter?.SearchString)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            else if (_previousActiveCategory != null)
            {
                if (Categories != null)
                {
                    foreach (var category in Categories)
                    {
                        category.IsActive = false;
                    }
                }
                // When the filter is cleared, all categories are switched off and the category
                // recorded earlier is reactivated; the record is then reset for the next search.
                _previousActiveCategory.IsActive = true;
                _previousActiveCategory = null;
            }
        }

        /// <summary>
        /// Combines rapid calls into one run. While a non-null filter is pending, a call only
        /// replaces it; for example, typing a, ab and abc quickly leads to one DeferredQuickFind
        /// that uses abc.
        /// </summary>
        public void QuickFind(IFindReplaceTextParams p)
        {
            var filter = _quickFindDeferredFilter;
            if (filter != null)
            {
                _quickFindDeferredFilter = p;
                return;
            }
            _quickFindDeferredFilter = p;
            this.Dispatcher.BeginInvoke(new Action(DeferredQuickFind), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }

        /// <summary>
        /// A value of -1 means no expanded height has been worked out or remembered yet.
        /// </summary>
        double _expanderRowHeight = -1;

        private void __expandableInfoPanel_IsExpandedChanged(object sender, EventArgs e)
        {
            UdateExpanderSize(sender as ExpandableInfoPanel);
        }

        /// <summary>
        /// On the first expansion the row gets a third of the grid's height, so a 600-pixel grid
        /// gives a 200-pixel row. If the grid has not been laid out yet (ActualHeight 0), the row
        /// stays Auto until SizeChanged fires. On collapse the row's current height is stored, so
        /// the next expansion restores it.
        /// </summary>
        private void UdateExpanderSize(ExpandableInfoPanel expander)
        {
            int rowIndex = Grid.GetRow(expander);
            var row = __gridContent.RowDefinitions[rowIndex];
            if (expander.IsExpanded)
            {
                if (_expanderRowHeight == -1)
                {
                    if (__gridContent.ActualHeight == 0)
                    {
                        __gridContent.SizeChanged += sizeChangeHandler;
                    }
                    else
                    {
                        _expanderRowHeight = __gridContent.ActualHeight/3;
                    }
                }
                row.Height = _expanderRowHeight != -1 ? new System.Windows.GridLength(_expanderRowHeight) : System.Windows.GridLength.Auto;
                __expandableInfoPanel.ExpandedHeight = double.NaN;
            }
            else
            {
                _expanderRowHeight = row.ActualHeight;
                row.Height = System.Windows.GridLength.Auto;
            }
        }
        private void sizeChangeHandler(object sender, EventArgs e)
        {
            // The handler runs only once: it unsubscribes itself and repeats the sizing now that
            // the grid has a real height.
            __gridContent.SizeChanged -= sizeChangeHandler;
            UdateExpanderSize(this.__expandableInfoPanel);
        }
    }
}
