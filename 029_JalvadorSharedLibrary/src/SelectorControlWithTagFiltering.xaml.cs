/*
 * Shows a filterable list of user items next to an optional list of tag check boxes. User items
 * and tags are each wrapped in Item objects, and a dictionary maps every user item to its wrapper.
 * Checking a tag calls EnumerateItemsOfTag and raises a per-item counter for each item of that
 * tag; unchecking lowers it. Visibility combines that counter with a name match from
 * SearchItemName, using the pattern last given to QuickFind. Most changes restart a
 * DispatcherTimer, so several quick changes produce a single FilterItems pass. That pass sets each
 * wrapper's IsVisible and refreshes the list's default collection view.
 */
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Threading;
using System;

using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary
{
    public partial class SelectorControlWithTagFiltering : UserControl, INotifyPropertyChanged, IQuickFindTarget
    {
        public SelectorControlWithTagFiltering()
        {
            InitializeComponent();

            // The timer starts with the field's initial value of 300 ms; later changes to the
            // delay are applied in DeferredRefresh.
            _filterRunTimer = new DispatcherTimer { Interval = new TimeSpan(0, 0, 0, 0, _deferredRefreshTimeMilliseconds) };
            _filterRunTimer.Tick += (s, e) =>
                                    {
                                        // Stopping on the first tick makes every Start produce
                                        // exactly one filter run.
                                        _filterRunTimer.Stop();

                                        // Filter items if control is constructed
                                        if (__itemList != null)
                                        {
                                            // Filtering waits until __itemList exists, because
                                            // FilterItems refreshes that element's ItemsSource
                                            // view.
                                            FilterItems(_lastSearchPattern, _lastStringComparison);
                                        }
                                    };
        }

        #region Properties / Dependency properties

        /// <summary>
        /// Show / hide tags (ListBox for tags and list of items)
        /// </summary>
        public bool ShowTags
        {
            get { return _showTags; }
            set
            {
                if (_showTags != value)
                {
                    _showTags = value;
                    NotifyPropertyChanged(nameof(ShowTags));
                }
            }
        }

        private bool _showTags;

        /// <summary>
        /// Items source.
        /// </summary>
        public IEnumerable Items
        {
            get { return _items; }
            set
            {
                // Only a different reference rebuilds the wrappers. Adding to or removing from the
                // same collection in place is not picked up.
                if (!ReferenceEquals(_items, value))
                {
                    var old = _items;
                    _items = value;
                    OnItemsChanged(old);
                    NotifyPropertyChanged(nameof(Items));
                }
            }
        }
        private IEnumerable _items;

        /// <summary>
        /// Lets SelectTag find the wrapper for each user object returned by EnumerateItemsOfTag.
        /// Keys use the objects' own Equals and GetHashCode; when two items are equal, the later
        /// wrapper wins.
        /// </summary>
        private Dictionary<object, Item> _itemsUserToModelMap = new Dictionary<object, Item>();

        private void OnItemsChanged(IEnumerable old)
        {
            // All old wrappers are discarded. The new ones start visible with a counter of 0.
            _itemsUserToModelMap.Clear();

            if (Items == null)
                InternalItems = null;
            else
            {
                // The items are copied into a list once, so later enumeration does not re-read the
                // caller's collection.
                var ret = Items.Cast<object>().Select(t => new Item(t)).ToList();
                InternalItems = ret;
                foreach (var item in ret)
                    _itemsUserToModelMap[item.Source] = item;
            }
        }

        /// <summary>
        /// Tags source dependency property.
        /// </summary>
        public IEnumerable Tags
        {
            get { return (IEnumerable)GetValue(TagsProperty); }
            set { SetValue(TagsProperty, value); }
        }

        /// <summary>
        /// Dependency property registration.
        /// </summary>
        public static readonly DependencyProperty TagsProperty =
            DependencyProperty.Register("Tags", typeof(IEnumerable), typeof(SelectorControlWithTagFiltering), new PropertyMetadata(null, OnTagsChanged));

        private static void OnTagsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (SelectorControlWithTagFiltering)d;
            // Without tags, the tag panel is hidden through ShowTags.
            if (e.NewValue == null)
            {
                control.InternalTags = null;
                control.ShowTags = false;
            }
            else
            {
                var tags = (IEnumerable)e.NewValue;
                // Tags are wrapped like items, so each tag check box can bind to IsSelected.
                control.InternalTags = tags.Cast<object>().Select(t => new Item(t)).ToList();
                control.ShowTags = true;
            }
        }

        /// <summary>
        /// Internal dependency property for items visible in tags list box.
        /// </summary>
        private IEnumerable<Item> InternalTags
        {
            get { return (IEnumerable<Item>)GetValue(InternalTagsProperty); }
            set { SetValue(InternalTagsProperty, value); }
        }

        /// <summary>
        /// Dependency property registration.
        /// </summary>
        public static readonly DependencyProperty InternalTagsProperty =
            DependencyProperty.Register("InternalTags", typeof(IEnumerable<Item>), typeof(SelectorControlWithTagFiltering), 
                                       new PropertyMetadata(null, OnInternalTagsChanged));

        /// <summary>
        /// A new tag list invalidates every counter, so all counters go back to 0 and the current
        /// SelectedTags list is emptied in place.
        /// </summary>
        private static void OnInternalTagsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (SelectorControlWithTagFiltering)d;

            // Refresh item counters (only when new tags given)
            if (control.InternalItems != null)
            {
                foreach (var item in control.InternalItems)
                    item.MyGroupSelected = 0;
            }
            // Clear mutates the caller's list without going through the setter, so
            // OnSelectedTagsChanged does not run here.
            control.SelectedTags?.Clear();
        }

        /// <summary>
        /// Internal dependency property for visible items in list.
        /// </summary>
        private IEnumerable<Item> InternalItems
        {
            get { return (IEnumerable<Item>)GetValue(InternalItemsProperty); }
            set { SetValue(InternalItemsProperty, value); }
        }

        /// <summary>
        /// Dependency property registration.
        /// </summary>
        public static readonly DependencyProperty InternalItemsProperty =
            DependencyProperty.Register("InternalItems", typeof(IEnumerable<Item>), typeof(SelectorControlWithTagFiltering), new PropertyMetadata(null));

        /// <summary>
        /// Assigning a different list re-syncs the tag check boxes and counters with it. SelectTag
        /// later adds to and removes from this same list instance.
        /// </summary>
        public IList<object> SelectedTags
        {
            get { return _selectedTags; }
            set
            {
                if (!ReferenceEquals(_selectedTags, value))
                {
                    var old = _selectedTags;
                    _selectedTags = value;
                    OnSelectedTagsChanged(old);
                    NotifyPropertyChanged(nameof(SelectedTags));
                }
            }
        }

        private IList<object> _selectedTags;

        /// <summary>
        /// Runs in three steps: uncheck tags missing from the new list, zero every counter, then
        /// re-apply each selected tag. Finally, the list is filtered immediately if it exists.
        /// </summary>
        private void OnSelectedTagsChanged(IList<object> old)
        {
            if (InternalTags != null)
            {
                foreach (var t in InternalTags)
                    if (t.IsSelected && (SelectedTags == null || !SelectedTags.Any(s => s == t.Source)))
                        t.IsSelected = false;
            }

            foreach (var item in InternalItems)
                item.MyGroupSelected = 0;

            // While this flag is set, RefreshView skips refreshing the view during the counter
            // rebuild.
            _filterViewDisabled = true;
            if ((SelectedTags != null) && (InternalTags != null))
            {
                foreach (var tag in SelectedTags)
                {
                    var tagItem = InternalTags.FirstOrDefault(x => x.Source == tag);
                    if (tagItem != null)
                    {
                        // A tag that was already checked has its just-zeroed counters re-added
                        // through SelectTag; that tag is already in the list, so nothing is added
                        // twice. For an unchecked tag, only IsSelected is set here, leaving the
                        // counter update to whatever reacts to the check box, such as
                        // OnTag_Checked.
                        if (tagItem.IsSelected)
                            SelectTag(tag, true);
                        else
                            tagItem.IsSelected = true;
                    }
                }
            }
            _filterViewDisabled = false;

            // The list is refreshed at once instead of through the timer.
            if (__itemList != null)
                FilterItems(_lastSearchPattern, _lastStringComparison);
        }

        public DataTemplate DataTemplateHeaderByName
        {
            get { return (DataTemplate)GetValue(DataTemplateHeaderByNameProperty); }
            set { SetValue(DataTemplateHeaderByNameProperty, value); }
        }

        /// <summary>
        /// Dependency property registration.
        /// </summary>
        public static readonly DependencyProperty DataTemplateHeaderByNameProperty =
            DependencyProperty.Register("DataTemplateHeaderByName", typeof(DataTemplate), typeof(SelectorControlWithTagFiltering), new PropertyMetadata(null));

        public DataTemplate DataTemplateHeaderByTag
        {
            get { return _dataTemplateHeaderByTag; }
            set
            {
                if (!ReferenceEquals(_dataTemplateHeaderByTag, value))
                {
                    _dataTemplateHeaderByTag = value;
                    NotifyPropertyChanged(nameof(DataTemplateHeaderByTag));
                }
            }
        }

        private DataTemplate _dataTemplateHeaderByTag;

        public DataTemplate DataTemplateTagItem
        {
            get { return (DataTemplate)GetValue(DataTemplateTagItemProperty); }
            set { SetValue(DataTemplateTagItemProperty, value); }
        }

        /// <summary>
        /// Dependency property registration.
        /// </summary>
        public static readonly DependencyProperty DataTemplateTagItemProperty =
            DependencyProperty.Register("DataTemplateTagItem", typeof(DataTemplate), typeof(SelectorControlWithTagFiltering), new PropertyMetadata(null));

        public DataTemplate DataTemplateListItem
        {
            get { return (DataTemplate)GetValue(DataTemplateListItemProperty); }
            set { SetValue(DataTemplateListItemProperty, value); }
        }

        /// <summary>
        /// Dependency property registration.
        /// </summary>
        public static readonly DependencyProperty DataTemplateListItemProperty =
            DependencyProperty.Register("DataTemplateListItem", typeof(DataTemplate), typeof(SelectorControlWithTagFiltering), new PropertyMetadata(null));

        /// <summary>
        /// Debounce delay for filtering; 300 ms unless changed.
        /// </summary>
        private int _deferredRefreshTimeMilliseconds = 300;

        public int DeferredRefreshTimeMilliseconds
        {
            get { return _deferredRefreshTimeMilliseconds; }
            set
            {
                if (_deferredRefreshTimeMilliseconds != value)
                {
                    _deferredRefreshTimeMilliseconds = value;
                    // A new delay restarts the timer, which also schedules a filter run.
                    DeferredRefresh();
                }
            }
        }

        /// <summary>
        /// Selected items, readonly from user's perspective. Currently not a dependency property.
        /// </summary>
        public IEnumerable SelectedItems
        {
            // A lazy query that is evaluated on each enumeration. It yields the user objects of
            // wrappers that are both visible and selected; it returns null before any items are
            // set.
            get
            {
                if (InternalItems != null) 
                    return InternalItems.Where(i => i.IsVisible && i.IsSelected).Select(i => i.Source);

                return null;
            }
        }

        /// <summary>
        /// Selection mode for items. Default is <code>SelectionMode.Single</code> because idea here was to 
        /// be used exclusively for Searching items with selected tags.
        /// </summary>
        public System.Windows.Controls.SelectionMode ItemSelectionMode
        {
            get { return (System.Windows.Controls.SelectionMode)GetValue(ItemSelectionModeProperty); }
            set { SetValue(ItemSelectionModeProperty, value); }
        }

        /// <summary>
        /// Dependency property registration.
        /// </summary>
        public static readonly DependencyProperty ItemSelectionModeProperty =
            DependencyProperty.Register("ItemSelectionMode", typeof(SelectionMode), typeof(SelectorControlWithTagFiltering), new PropertyMetadata(SelectionMode.Single));
        #endregion

        #region Implementation

        /// <summary>
        /// Restarting the timer debounces refreshes. For example, with 300 ms, calls at 0, 100 and
        /// 200 ms give one filter run at about 500 ms.
        /// </summary>
        private void DeferredRefresh()
        {
            _filterRunTimer.Stop();
            _filterRunTimer.Interval = new TimeSpan(0, 0, 0, 0, _deferredRefreshTimeMilliseconds);
            _filterRunTimer.Start();
        }

        #endregion

        #region INPC

        /// <summary>
        /// Inpc event.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Helper for raising PropertyChanged event.
        /// </summary>
        /// <param name="propertyName">Name of property that has changed.</param>
        protected void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            // The handler is copied to a local before the null check, so it is tested and invoked
            // as the same value.
            var pc = PropertyChanged;
            if (pc != null) pc(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Events

        /// <summary>
        /// The same handler serves checking and unchecking, because it reads IsChecked; a null
        /// IsChecked counts as unchecked.
        /// </summary>
        private void OnTag_Checked(object sender, RoutedEventArgs e)
        {
            var cb = e.OriginalSource as CheckBox;
            var item = cb?.DataContext as Item;
            if (item != null)
            {
                SelectTag(item.Source, cb.IsChecked.GetValueOrDefault());
                DeferredRefresh();
            }
        }

        /// <summary>
        /// Must return the user item objects that belong to a tag. Each one must be a key of the
        /// wrapper map, or the dictionary lookup in SelectTag throws KeyNotFoundException.
        /// </summary>
        public delegate IEnumerable EnumerateItemsOfTagDelegate(object tag);

        public EnumerateItemsOfTagDelegate EnumerateItemsOfTag
        {
            get { return _enumerateItemsOfTag; }
            set
            {
                if (!ReferenceEquals(_enumerateItemsOfTag, value))
                {
                    _enumerateItemsOfTag = value;
                    NotifyPropertyChanged(nameof(EnumerateItemsOfTag));
                }
            }
        }

        private EnumerateItemsOfTagDelegate _enumerateItemsOfTag;

        private void ClearTags_Click(object sender, RoutedEventArgs e)
        {
            ClearTagFilters();
        }

        /// <summary>
        /// Unchecks every tag, empties SelectedTags in place, zeroes all counters, and then filters
        /// immediately, not through the timer.
        /// </summary>
        public void ClearTagFilters()
        {
            _filterViewDisabled = true; //do not filter items list while doing this tasks
            // Clear flags
            foreach (var t in InternalTags)
                t.IsSelected = false;
            SelectedTags?.Clear();
            foreach (var item in InternalItems)
                item.MyGroupSelected = 0;
            _filterViewDisabled = false;

            // refresh items list now
            FilterItems(_lastSearchPattern, _lastStringComparison);
        }

        /// <summary>
        /// Decides IsVisible for every wrapper and then refreshes the view. For example, with tags
        /// checked and search "ab", an item with counter 2 whose name matches is shown, while an
        /// item with counter 0 is hidden whatever its name.
        /// </summary>
        private void FilterItems(string searchString, StringComparison comparison)
        {
            _filterViewDisabled = false; //! only one pass should be executed for filtering

            // A null or empty SelectedTags list means no tag filter applies.
            var anyTags = SelectedTags != null && SelectedTags.Any();
            if (string.IsNullOrEmpty(searchString))
            {
                // Filter by tags
                if (anyTags)
                {
                    // With tags but no search text, an item is shown only if at least one checked
                    // tag contains it.
                    foreach (var t in InternalItems)
                        t.IsVisible = t.MyGroupSelected > 0;
                }
                else
                {
                    foreach (var t in InternalItems)
                        t.IsVisible = true;
                }
            }
            else
            {
                // Filter by part of name
                foreach (var t in InternalItems)
                {
                    // Tag will not be included when:
                    // - There are tags to search for - at least one selected AND
                    //    a. Item doesn't belong to any search tag
                    // - Item name doesn't match some condition

                    t.IsVisible = (!anyTags || t.MyGroupSelected > 0) && SearchItemName(t.Source, searchString, comparison);
                }
            }

            _filterViewDisabled = false;
            // The refreshed view asks IsItemVisible again for every entry, and that filter reads
            // the flags just set.
            RefreshView(__itemList.ItemsSource);
        }

        /// <summary>
        /// Current quick find search pattern. Is set to null if invalid.
        /// </summary>
        private string _lastSearchPattern;
        /// <summary>
        /// Matching ignores case until QuickFind sets a pattern with MatchCase.
        /// </summary>
        private StringComparison _lastStringComparison = DefaultSearchComparison;

        public delegate bool SearchNameDelegate(object item, string partToSearch, StringComparison comparison);

        public SearchNameDelegate SearchItemName
        {
            get { return _searchItemName; }
            set
            {
                if (!ReferenceEquals(_searchItemName, value))
                {
                    _searchItemName = value;
                    NotifyPropertyChanged(nameof(SearchItemName));
                }
            }
        }
        private SearchNameDelegate _searchItemName;
        
        /// <summary>
        /// Handler of <code>IQuickFindTarget.QuickFind</code>.
        /// </summary>
        public void QuickFind(IFindReplaceTextParams p)
        {
            // Null parameters clear the search, leaving only the tag filter.
            if (p == null)
            {
                _lastSearchPattern = null;
                _lastStringComparison = DefaultSearchComparison;
            }
            else
            {
                _lastSearchPattern = p.SearchString;
                // MatchCase selects ordinal comparison; otherwise ordinal ignoring case.
                _lastStringComparison = p.MatchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            }
            DeferredRefresh();
        }

        private void OnItems_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            NotifyPropertyChanged(nameof(SelectedItems));
        }

        /// <summary>
        /// Collection-view filter: an entry is accepted exactly when its wrapper's IsVisible is
        /// true. Entries are expected to be Item wrappers.
        /// </summary>
        private void IsItemVisible(object sender, FilterEventArgs e)
        {
            var item = e.Item as Item;
            e.Accepted = item.IsVisible;
        }

        /// <summary>
        /// Wrapper for both tags and items, adding selection, visibility and a tag counter with
        /// change notification.
        /// </summary>
        public class Item : NotifyPropertyChangedBase
        {
            /// <summary>
            /// Check if item is selected/filtered etc.
            /// </summary>
            public bool IsSelected
            {
                get { return _isSelected; }
                set
                {
                    if (_isSelected != value)
                    {
                        _isSelected = value;
                        NotifyPropertyChanged(nameof(IsSelected));
                    }
                }
            }
            private bool _isSelected;
        
            /// <summary>
            /// Returns true if item is supposed to be visible after applying all tag/name filters.
            /// </summary>
            public bool IsVisible
            {
                get { return _isVisible; }
                set
                {
                    if (_isVisible != value)
                    {
                        _isVisible = value;
                        NotifyPropertyChanged(nameof(IsVisible));
                    }
                }
            }
            /// <summary>
            /// Items start visible, so an unfiltered list shows everything.
            /// </summary>
            private bool _isVisible = true;

            /// <summary>
            /// Original user object.
            /// </summary>
            public object Source
            {
                get { return _source; }
                set
                {
                    if (_source != value)
                    {
                        _source = value;
                        NotifyPropertyChanged(nameof(Source));
                    }
                }
            }
            private object _source;

            /// <summary>
            /// Number of checked tags that contain this item. For example, an item in tags A and B
            /// with both checked has 2; unchecking A leaves 1, so the item stays visible.
            /// </summary>
            public int MyGroupSelected { get; internal set; }

            public Item(object source)
            {
                Source = source;
            }
        }

        #region Private vars
        /// <summary>
        /// Read only by RefreshView. While true, refreshing the view is skipped.
        /// </summary>
        private bool _filterViewDisabled;
        private readonly DispatcherTimer _filterRunTimer;
        /// <summary>
        /// Used as the comparison whenever no QuickFind pattern is active.
        /// </summary>
        private static StringComparison DefaultSearchComparison = StringComparison.OrdinalIgnoreCase;
        #endregion

        #region Tags

        /// <summary>
        /// Select tag 
        /// </summary>
        /// <param name="tag">Tag to select</param>
        /// <param name="selected">True=select, False=unselect tag</param>
        private void SelectTag(object tag, bool selected)
        {
            // The tag is added only when it is absent and being selected, and removed only when it
            // is present and being deselected. When SelectedTags is null, the counters below are
            // still updated.
            if (SelectedTags != null)
            {
                if (!SelectedTags.Contains(tag))
                {
                    if (selected)
                        SelectedTags.Add(tag);
                }
                else if (!selected)
                    SelectedTags.Remove(tag);
            }

            if (selected)
            {
                // Items filtered by tag
                foreach (var itemsOfTag in EnumerateItemsOfTag(tag))
                {
                    _itemsUserToModelMap[itemsOfTag].MyGroupSelected++;
                }
            }
            else
            {
                // Items filtered by tag
                foreach (var itemsOfTag in EnumerateItemsOfTag(tag))
                {
                    // Unchecking reverses the earlier increment for every item of the tag.
                    _itemsUserToModelMap[itemsOfTag].MyGroupSelected--;
                }
            }
        }

        #endregion
        #region Helpers

        /// <summary>
        /// Refreshes the default collection view of the source so that its filter runs again. If no
        /// view is returned, nothing is refreshed.
        /// </summary>
        protected void RefreshView(object source)
        {
            if (!_filterViewDisabled)
            {
                ICollectionView cv = CollectionViewSource.GetDefaultView(source);
                cv?.Refresh();
            }
        }
        #endregion

        #endregion
    }
}
