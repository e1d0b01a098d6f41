/*
 * Lets the user pick which of a controller's axes are in use by moving rows between two grids, one
 * of available axes and one of selected axes, and lets them rename axes. InitAxes loads the axes,
 * wraps each in an AxisInt and sorts them by index into one list that feeds both grids through
 * separate filtered views. The Used flag on each item decides which grid shows it, and every
 * change path refreshes both views. Subscribers to SelectionChanged get the added and removed
 * axes, worked out from a snapshot of the Used flags taken before the change. Name edits stay
 * local until ApplyChanges writes them back.
 */
namespace Jalvador.SharedLibrary
{
    using Pelrorix.Windows.Controls;
    using Jalvador.BaseLib;
    using Jalvador.CommunicationsLibrary;
    using static Jalvador.CommunicationsLibrary.TOKENTABLE;
    using Jalvador.MathLib;

    using Microsoft.Win32;

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Threading;
    using System.Windows.Data;

    /// <summary>
    /// Interaction logic for AxisSelectControl.xaml
    /// </summary>
    public partial class AxisSelectControl : UserControl, IQuickFindTarget
    {
        /// <summary>
        /// Descriptor for AxisInt.Used, handed to the multi-selection helper when a checkbox
        /// toggles so it can work on that property by descriptor.
        /// </summary>
        static PropertyDescriptor _pdUsed = TypeDescriptor.GetProperties(typeof(AxisInt)).Find("Used", false);

        /// <summary>
        /// Static, so it is shared by every instance of the control and persists between them; it
        /// only hides inactive axes from the available list.
        /// </summary>
        public static bool ShowActivatedOnly { get; set; } = true;

        /// <summary>
        /// Grid row wrapping one IAxis; it holds the in-use flag and a pending name that is kept
        /// apart from the axis until ApplyChange.
        /// </summary>
        public class AxisInt : NotifyPropertyChangedBase
        {
            bool _used; string _name;

            public IAxis Axis { get; private set; }

            /// <summary>
            /// Raises a change notification only when the value actually differs, so setting the
            /// same value again causes no redundant UI update.
            /// </summary>
            public bool Used
            {
                get { return _used; }
                set
                {
                    if (_used != value)
                    {
                        _used = value;
                        NotifyPropertyChanged("Used");
                    }
                }
            }
            /// <summary>
            /// Falls back to the axis's FriendlyName while no local name has been set; an empty
            /// string counts as a set name, so a cut row shows blank rather than the axis name.
            /// </summary>
            public virtual string Name
            {
                get { return _name == null ? Axis.FriendlyName : _name; }
                set
                {
                    if (_name != value)
                    {
                        _name = value;
                        NotifyPropertyChanged("Name");
                    }
                }
            }

            /// <summary>
            /// True when the axis's friendly name, ignoring surrounding whitespace, equals its
            /// default name.
            /// </summary>
            public bool HasDefautBaseName
            {
                get { return Axis.FriendlyName.Trim() == Axis.DefaultFriendlyName; }
            }

            public AxisInt(IAxis axis)
            {
                Axis = axis;
                _used = false;
            }

            /// <summary>
            /// Pushes the pending name to the axis only when one was set and it differs, so
            /// untouched rows cause no writes.
            /// </summary>
            public virtual void ApplyChange()
            {
                if (_name != null && _name != Axis.FriendlyName)
                    Axis.FriendlyName = _name;
            }
        }

        /// <summary>
        /// Carries the axes whose Used flag went from false to true (Added) and from true to false
        /// (Removed) in one change.
        /// </summary>
        public class SelectionChangedEventArgs : EventArgs
        {
            public readonly List<AxisInt> Added;
            public readonly List<AxisInt> Removed;

            public SelectionChangedEventArgs(List<AxisInt> added, List<AxisInt> removed)
            {
                Added = added;
                Removed = removed;
            }
        }

        /// <summary>
        /// Every axis, sorted by Axis.Index; both grid views and the change snapshots depend on
        /// this order and count.
        /// </summary>
        List<AxisInt> _axesAll;
        /// <summary>
        /// Counts Used changes made from the UI since the AxesInUse cache was last rebuilt; any
        /// positive value marks _axesInUse as stale.
        /// </summary>
        int _axesInUseChanged = 0;
        public int[] AxesInUse
        {
            get
            {
                // Rebuilt lazily from the Used flags, in list order, which is ascending index
                // order, and the counter is reset so repeated reads reuse the array.
                if (_axesInUseChanged > 0)
                {
                    _axesInUse = _axesAll
                        .Where(axis => axis.Used)
                        .Select(axis => axis.Axis.Index)
                        .ToArray();
                    _axesInUseChanged = 0;
                }
                return _axesInUse;
            }
            set
            {
                // A snapshot is taken only if someone is listening, so without subscribers no
                // BitArray is built and no event is raised.
                var oldUsedItemsMap = this.SelectionChanged == null ? null : GetAxesInUseMap();

                SetAxesInUse(value);

                // fire selection changed event
                if (oldUsedItemsMap != null)
                    FireSelectionChanged(oldUsedItemsMap);
            }
        }
        /// <summary>
        /// Cached in-use indices; the setter stores a copy of the given array directly, while UI
        /// changes refresh it through the counter.
        /// </summary>
        int[] _axesInUse = new int[0];
        IController _controller;

        /// <summary>
        /// Set by InitAxes from the controller's token table and controls whether the
        /// show-activated-only checkbox is offered.
        /// </summary>
        public bool SupportsAXISLIST { get; set; }

        /// <summary>
        /// Raised after the used set changes from the setter, a checkbox, the move buttons or a
        /// double click, and only when subscribers existed before the change.
        /// </summary>
        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public object SelectedListTitle
        {
            get { return GetValue(SelectedListTitleProperty); }
            set { SetValue(SelectedListTitleProperty, value); }
        }

        /// <summary>
        /// Header shown over the selected-axes list; it defaults to the localized "selected" text.
        /// </summary>
        public static readonly DependencyProperty SelectedListTitleProperty = DependencyProperty.Register("SelectedListTitle", typeof(object), typeof(AxisSelectControl), new PropertyMetadata(Jalvador.SharedLibrary.Properties.Localizable.StrSelected));

        public Style SourceAxisListGridRowStyle
        {
            get { return (Style)GetValue(SourceAxisListGridRowStyleProperty); }
            set { SetValue(SourceAxisListGridRowStyleProperty, value); }
        }

        public Style SelectedAxisListGridRowStyle
        {
            get { return (Style)GetValue(SelectedAxisListGridRowStyleProperty); }
            set { SetValue(SelectedAxisListGridRowStyleProperty, value); }
        }

        public static readonly DependencyProperty SourceAxisListGridRowStyleProperty = DependencyProperty.Register("SourceAxisListGridRowStyle", typeof(Style), typeof(AxisSelectControl), new PropertyMetadata(null));
        public static readonly DependencyProperty SelectedAxisListGridRowStyleProperty = DependencyProperty.Register("SelectedAxisListGridRowStyle", typeof(Style), typeof(AxisSelectControl), new PropertyMetadata(null));

        public DataGrid SelectedAxesContainer
        {
            get { return __dgAxisSelected; }
        }

        public DataGrid AvailableAxesContainer
        {
            get { return __dgAxisSelectionContainer; }
        }

        /// <summary>
        /// Yields used axes lazily in index order, so each enumeration reflects the current flags.
        /// </summary>
        public IEnumerable<AxisInt> AxesInUseItems
        {
            get
            {
                foreach (var axis in _axesAll)
                    if (axis.Used)
                        yield return axis;
            }
        }
        public IReadOnlyList<AxisInt> AllAxisItems
        {
            get { return _axesAll; }
        }

        public AxisSelectControl()
        {
            InitializeComponent();

            // Both name columns share the same star width so they fill the leftover space alike.
            __NameColumn.Width = new DataGridLength(1, DataGridLengthUnitType.Star);
            __NameColumnSelected.Width = __NameColumn.Width;

            // The quick-find box builds its search parameters through
            // FindReplaceTextParamsAllItems, which targets the available list.
            __qdAllItems.FilterCreator = FindReplaceTextParamsAllItems;
        }
        /// <summary>
        /// Two views over the same list let one item move between grids simply by flipping Used and
        /// refreshing, with no copying between collections.
        /// </summary>
        void SetItemsSources()
        {
            var viewAll = new CollectionViewSource() { Source = _axesAll };
            viewAll.View.Filter = AllItemsFilter;
            __dgAxisSelectionContainer.ItemsSource = viewAll.View;
            __dgAxisSelectionContainer.SelectedIndex = -1; // fix to set selection line, when grid restarts

            var viewSelected = new CollectionViewSource() { Source = _axesAll };
            viewSelected.View.Filter = SelectedItemsFilter;
            __dgAxisSelected.ItemsSource = viewSelected.View;
        }

        /// <summary>
        /// Available list: unused axes that pass the activation filter and, if a quick-find filter
        /// is set, match it.
        /// </summary>
        bool AllItemsFilter(object item)
        {
            var x = item as AxisInt;
            return x != null && !x.Used && ShowActivatedOnlyFilter(x) && SearchFilter(x, _findFilterAll);
        }
        /// <summary>
        /// The selected list ignores both the activation filter and the search, so a used axis
        /// stays visible even while it is inactive.
        /// </summary>
        bool SelectedItemsFilter(object item)
        {
            var x = item as AxisInt;
            return x != null && x.Used;
        }

        /// <summary>
        /// With ShowActivatedOnly off, every axis passes; with it on, only axes whose
        /// IAxis.IsActive is true pass.
        /// </summary>
        static bool ShowActivatedOnlyFilter(AxisInt axis)
        {
            return !ShowActivatedOnly || axis.Axis.IsActive;
        }

        /// <summary>
        /// Lets callers supply a subclass of AxisInt, for example one that overrides Name or
        /// ApplyChange.
        /// </summary>
        public delegate AxisInt AxisItemConstructor(IAxis axisObject);

        /// <summary>
        /// Must be called before the used set is assigned or the control is otherwise used, since
        /// _axesAll and _controller are set here.
        /// </summary>
        public void InitAxes(IController controller, AxisItemConstructor itemConstructor)
        {
            try
            {
                _controller = controller;
                // A failed update is only logged; the code below still builds the list from
                // whatever controller.Axes then holds.
                CancelableOperation.ExecuteInThread(oc => controller.UpdateAxes(oc), new SimpleCommunicationsContext(), 500);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogMessageType.Error, Jalvador.SharedLibrary.Properties.Localizable.StrFailedToUpdateAxesInfo + ex.Message, ex);
            }

            // The checkbox is shown only when the controller knows the AXISLIST token; otherwise
            // it is hidden and unchecked.
            SupportsAXISLIST = controller.TokenTable.HasToken<TokenNormal_t>("AXISLIST");
            if (SupportsAXISLIST)
            {
                __cbShowActivatedOnly.Visibility = System.Windows.Visibility.Visible;
                __cbShowActivatedOnly.IsChecked = ShowActivatedOnly;
            }
            else
            {
                __cbShowActivatedOnly.Visibility = System.Windows.Visibility.Collapsed;
                __cbShowActivatedOnly.IsChecked = false;
            }
            // A null Axes collection yields an empty list, so the rest of the control works with
            // zero axes.
            if (itemConstructor == null)
                _axesAll = controller.Axes?.Select(item => new AxisInt(item)).ToList() ?? new List<AxisInt>();
            else _axesAll = controller.Axes?.Select(item => itemConstructor(item)).ToList() ?? new List<AxisInt>();

            // Sorting by index is required by the merge walk in SetAxesInUse and makes the cached
            // AxesInUse array ascending.
            _axesAll.Sort((x, y) => x.Axis.Index.CompareTo(y.Axis.Index));

            // The views must exist before the refresh, which only acts on grids that already have
            // an ItemsSource.
            SetItemsSources();
            RefreshAxesViews();
            ScrollToFirstNonDisabled();
        }



        /// <summary>
        /// Matches the requested indices against the sorted list in one merge pass; the input must
        /// be in ascending order. Example: list indices 0,1,2,5 with input 1,5 gives 0 off, 1 on, 2
        /// off, 5 on.
        /// </summary>
        void SetAxesInUse(int[] axesInUse)
        {
            // Null, empty input or an empty list falls to the else branch and clears every flag.
            if (axesInUse != null && axesInUse.Length > 0 && _axesAll?.Count > 0)
            {
                int axesCount = _axesAll.Count;
                int i = 0;
                for (int ai = 0; ai < axesInUse.Length; ai++)
                {
                    // Axes whose index lies below the current requested value are not requested,
                    // so they are turned off while advancing.
                    while (i < axesCount && _axesAll[i].Axis.Index < axesInUse[ai])
                        _axesAll[i++].Used = false;
                    // If the requested index has no axis, nothing is marked on and the walk moves
                    // to the next requested value; with unsorted input, an index smaller than one
                    // already passed is never matched.
                    if (i < axesCount && _axesAll[i].Axis.Index == axesInUse[ai])
                        _axesAll[i++].Used = true;
                }
                // Axes above the last requested index are all cleared.
                while (i < axesCount)
                    _axesAll[i++].Used = false;
                // A copy is stored so later changes to the caller's array do not alter the cache.
                _axesInUse = (int[])axesInUse.Clone();
            }
            else
            {
                foreach (var axis in _axesAll)
                    axis.Used = false;
                _axesInUse = new int[0];
            }
            RefreshAxesViews();
        }

        /// <summary>
        /// Both grids are refreshed because a Used change moves a row out of one view and into the
        /// other.
        /// </summary>
        void RefreshAxesViews()
        {
            CommitEdits(__dgAxisSelectionContainer);
            CommitEdits(__dgAxisSelected);
        }
        void CommitEdits(DataGrid target)
        {
            // Deferred through the dispatcher so pending edits and the Used change finish first;
            // the null check covers grids whose sources are not yet set.
            Dispatcher.BeginInvoke((Action)(() =>
            {
                if (target?.ItemsSource != null)
                {
                    CommitEdit(target);
                    CollectionViewSource.GetDefaultView(target.ItemsSource).Refresh();
                }
            }));
        }

        /// <summary>
        /// DataGrid.CommitEdit commits the cell edit on the first call and the row edit on the
        /// second, so both are needed before the view refresh.
        /// </summary>
        static void CommitEdit(DataGrid dg)
        {
            dg.CommitEdit();
            dg.CommitEdit();
        }

        /// <summary>
        /// Copies the selected available rows in two forms: the custom format with index and name,
        /// and plain text with one name per line.
        /// </summary>
        public void CopyAxesNamesToClipboard(bool cut)
        {
            if (__dgAxisSelectionContainer.SelectedItems != null)
            {
                var copied = new DataObject();
                // SelectedAxesNames yields entries of the form "index,name", such as "3,X".
                copied.SetData(_dfAxesNames, SelectedAxesNames);
                var sb = new StringBuilder();
                foreach (var a in __dgAxisSelectionContainer.SelectedItems.OfType<AxisInt>())
                {
                    sb.AppendLine(a.Name);
                    // Cutting sets the name to an empty string rather than null, so the row shows
                    // blank and ApplyChange later writes the empty name.
                    if (cut)
                        a.Name = string.Empty;
                }
                copied.SetText(sb.ToString());
                ClipboardHelper.SafeSetDataObject(copied);
            }
        }

        /// <summary>
        /// Entries follow the order of the grid's SelectedItems.
        /// </summary>
        public string[] SelectedAxesNames
        {
            get
            {
                return __dgAxisSelectionContainer.SelectedItems.OfType<AxisInt>().Select(axis => string.Format("{0},{1}", axis.Axis.Index, axis.Name)).ToArray();
            }
        }

        /// <summary>
        /// Either the custom format or plain text counts, so Paste is enabled whenever the
        /// clipboard holds any text.
        /// </summary>
        public bool HasAxesNamesInClipboard
        {
            get { return Clipboard.ContainsData(_dfAxesNames) || Clipboard.ContainsText(); }
        }
        /// <summary>
        /// Custom clipboard format name shared by copy and paste.
        /// </summary>
        string _dfAxesNames = "AxesNames";

        /// <summary>
        /// Prefers the custom format and its "index,name" entries; otherwise plain text is split
        /// into lines, each line taken as a whole name.
        /// </summary>
        public void PasteAxesNamesFromClipboard()
        {
            var oneLine = true;
            string[] data;
            if (Clipboard.ContainsData(_dfAxesNames))
            {
                // If the stored data is not a string array, data is null here.
                data = Clipboard.GetData(_dfAxesNames) as string[];
                oneLine = false;
            }
            else if (!Clipboard.ContainsText())
                return;
            else
            {
                // Splitting on '\n' and then trimming '\r' handles both CRLF and LF line endings.
                data = Clipboard.GetText().Split('\n');
                data = data.Select(ln => ln.TrimEnd('\r')).ToArray();
            }

            PasteAxesNames(data, data.Length, oneLine);
        }

        /// <summary>
        /// Names go to the selected rows in selection order; extra names or extra rows are ignored.
        /// Example: three names and two selected rows rename only those two.
        /// </summary>
        public void PasteAxesNames(string[] axesNames, int count, bool dataContainsOnlyNames)
        {
            int fromIdx = __dgAxisSelectionContainer.SelectedIndex;
            for (int i = 0; i < Math.Min(count, __dgAxisSelectionContainer.SelectedItems.Count); i++)
            {
                var axisItem = (AxisInt)__dgAxisSelectionContainer.SelectedItems[i];
                if (dataContainsOnlyNames)
                    axisItem.Name = axesNames[i];
                else
                {
                    // Splitting on the first comma only keeps any commas inside the name, so
                    // "4,Axis,A" gives "Axis,A"; text with no comma is used whole.
                    var args = axesNames[i].Split(new[] { ',' }, 2);
                    axisItem.Name = args.Length == 1 ? args[0] : args[1];
                }
            }
        }

        /// <summary>
        /// Checkbox toggle in a grid row; the helper applies the Used value through the descriptor.
        /// </summary>
        void Selection_CheckUncheck(object sender, RoutedEventArgs e)
        {
            var oldUsedItemsMap = this.SelectionChanged == null ? null : GetAxesInUseMap();
            UIExtensions.MultiSelection_ApplyValue(_pdUsed, sender, e);
            // The counter is bumped unconditionally, so the next AxesInUse read rebuilds even if
            // no flag actually changed.
            _axesInUseChanged++;
            if (oldUsedItemsMap != null)
                FireSelectionChanged(oldUsedItemsMap);
        }

        /// <summary>
        /// Writes all pending names back; does nothing when InitAxes has not built the list.
        /// </summary>
        public void ApplyChanges()
        {
            if (_axesAll != null)
            {
                // Every ApplyChange runs inside the lock the controller creates, which covers the
                // whole batch of name writes.
                using (_controller.CreateRemoteProjectDataModifiedEventLock())
                {
                    foreach (var axis in _axesAll)
                        axis.ApplyChange();
                }
            }
        }

        void ShowActivated_CheckUncheck(object sender, RoutedEventArgs e)
        {
            // An indeterminate checkbox counts as unchecked, and the static setting changes for
            // every instance.
            ShowActivatedOnly = __cbShowActivatedOnly.IsChecked.GetValueOrDefault();
            RefreshAxesViews();
            ScrollToFirstNonDisabled();
        }

        /// <summary>
        /// Marks the selected available rows as used, then moves the selection to the row that now
        /// sits at the same position.
        /// </summary>
        void Button_MoveToSelectedClick(object sender, RoutedEventArgs e)
        {
            int selIndex = __dgAxisSelectionContainer.SelectedIndex;
            SetUsed(__dgAxisSelectionContainer.SelectedItems as IEnumerable<object>, true); // set as used
            Dispatcher.BeginInvoke((Action)(() =>{ // focus unselected items
                // Runs after the queued refresh, so Count is the new row count; example: index 4
                // with 3 rows left selects index 2, and an empty grid gives -1, which clears the
                // selection.
                selIndex = __dgAxisSelectionContainer.Items.Count > selIndex ? selIndex : __dgAxisSelectionContainer.Items.Count - 1;
                __dgAxisSelectionContainer.SelectedIndex = selIndex;
            }));
        }

        /// <summary>
        /// Mirror of the move to selected: unmarks the selected rows and keeps the selection at the
        /// same position in the selected grid.
        /// </summary>
        void Button_MoveToUnselectedClick(object sender, RoutedEventArgs e)
        {
            int selIndex = __dgAxisSelected.SelectedIndex;
            SetUsed(__dgAxisSelected.SelectedItems as IEnumerable<object>, false); // set as unused
            Dispatcher.BeginInvoke((Action)(() => {
                selIndex = __dgAxisSelected.Items.Count > selIndex ? selIndex : __dgAxisSelected.Items.Count - 1;
                __dgAxisSelected.SelectedIndex = selIndex;
            }));
        }

        /// <summary>
        /// Shared by the move buttons and double clicks; items that already hold the target value
        /// are skipped.
        /// </summary>
        void SetUsed(IEnumerable<object> items, bool used)
        {
            var oldUsedItemsMap = this.SelectionChanged == null ? null : GetAxesInUseMap();
            // Comparing the counter before and after shows whether any flag changed, so no event
            // fires when nothing changed.
            var usedCount = _axesInUseChanged;

            foreach (AxisInt item in items)
            {
                if (item.Used != used)
                {
                    _axesInUseChanged++;
                    item.Used = used;
                }
            }
            // The refresh is queued, but the event fires right away, because the Used flags
            // themselves are already final.
            RefreshAxesViews();

            // fire selection changed event
            if (usedCount != _axesInUseChanged && oldUsedItemsMap != null)
                FireSelectionChanged(oldUsedItemsMap);
        }

        /// <summary>
        /// Only all-items parameters affect the available grid; a blank search removes the filter,
        /// and any other parameter type clears the filter.
        /// </summary>
        public void QuickFind(IFindReplaceTextParams p)
        {
            if (p is FindReplaceTextParamsAxis pp)
                switch (pp.SearchInTarget)
                {
                    case FindReplaceTextParamsAxis.SearchTarget.AllItems:
                        _findFilterAll = string.IsNullOrWhiteSpace(pp.SearchString) ? null : new FindFilter(pp);
                        RefreshAxesViews();
                        break;
                }
            else
            {
                _findFilterAll = null;
                RefreshAxesViews();
            }
        }
        /// <summary>
        /// Parameters tagged with which list a quick find targets; only AllItems is acted on in
        /// QuickFind.
        /// </summary>
        internal class FindReplaceTextParamsAxis : FindReplaceTextParamsBase
        {
            internal enum SearchTarget
            {
                AllItems,
                SelectedItems,
            }

            public SearchTarget SearchInTarget { get; set; }
        }

        /// <summary>
        /// Filter factory given to the quick-find box, always targeting the available list.
        /// </summary>
        public IFindReplaceTextParams FindReplaceTextParamsAllItems(string text)
        {
            return new FindReplaceTextParamsAxis() { SearchString = text, SearchInTarget = FindReplaceTextParamsAxis.SearchTarget.AllItems };
        }

        #region filter and sort
        /// <summary>
        /// Chooses between an inclusive index range and a text search, based on the search string.
        /// </summary>
        internal class FindFilter
        {
            readonly IFindReplaceTextParams _param;
            readonly Func<AxisInt, bool> _filter;
            int _fromIdx, _toIdx;

            public FindFilter(IFindReplaceTextParams param)
            {
                _param = param;
                // Example: "3-7" gives an index range 3 to 7 inclusive; "-5" splits into "" and
                // "5", fails to parse and falls back to text search, as does plain text like "ax".
                var fromTo = param.SearchString.Split('-');
                int rangeFrom, rangeTo;
                if (fromTo.Length == 2 && int.TryParse(fromTo[0].Trim(), out rangeFrom) && int.TryParse(fromTo[1].Trim(), out rangeTo))
                {
                    _fromIdx = rangeFrom;
                    _toIdx = rangeTo;
                    _filter = AxisIndexRangeFilter;
                }
                else _filter = SearchText;
            }

            internal bool Match(AxisInt a)
            {
                return _filter.Invoke(a);
            }

            /// <summary>
            /// Inclusive on both ends; if from is greater than to, no axis matches.
            /// </summary>
            bool AxisIndexRangeFilter(AxisInt p)
            {
                return _fromIdx <= p.Axis.Index && p.Axis.Index <= _toIdx;
            }

            /// <summary>
            /// Case-insensitive substring match on the displayed name, the axis type name or the
            /// index written as digits, so "1" also matches index 10.
            /// </summary>
            bool SearchText(AxisInt p)
            {
                return p.Name.IndexOf(_param.SearchString, StringComparison.InvariantCultureIgnoreCase) >= 0
                    || p.Axis.TypeName.IndexOf(_param.SearchString, StringComparison.InvariantCultureIgnoreCase) >= 0
                    || p.Axis.Index.ToString().IndexOf(_param.SearchString, StringComparison.InvariantCultureIgnoreCase) >= 0;
            }
        }

        /// <summary>
        /// Active search filter for the available list; null means no search.
        /// </summary>
        FindFilter _findFilterAll;

        private bool SearchFilter(AxisInt axis, FindFilter p)
        {
            return p == null || p.Match(axis);
        }

        /// <summary>
        /// Handles sorting itself so it can toggle direction and support Ctrl-click multi-column
        /// sorting on the view.
        /// </summary>
        private void DataGrid_Sorting(object sender, DataGridSortingEventArgs e)
        {
            // Marking the event handled stops the grid's default sorting so only the sort
            // descriptions below apply.
            e.Handled = true;

            var column = e.Column;
            var dg = (DataGrid)sender;
            var sorDir = ListSortDirection.Ascending;

            var sortedColumns = (ListCollectionView)CollectionViewSource.GetDefaultView(dg.ItemsSource);
            var currentSort = sortedColumns.SortDescriptions.FirstOrDefault(item => item.PropertyName == column.SortMemberPath);

            // SortDescription is a struct, so "not found" comes back as a default with an empty
            // property name; a real match flips direction and is removed so it can be re-added.
            if (!string.IsNullOrWhiteSpace(currentSort.PropertyName)) // already sorted
            {
                sorDir = currentSort.Direction == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
                sortedColumns.SortDescriptions.Remove(currentSort);
            }
            // Without Ctrl, the clicked column replaces all other sorts; with Ctrl, it is added to
            // the existing ones.
            if ((Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control) // no multi sort
                sortedColumns.SortDescriptions.Clear(); // clear current sort

            sortedColumns.SortDescriptions.Add(new SortDescription(column.SortMemberPath, sorDir));

            // set UI sort indicator
            foreach (var sd in sortedColumns.SortDescriptions)
            {
                // Column indicators are set only for columns that remain in the sort.
                var cc = dg.Columns.FirstOrDefault(item => item.SortMemberPath == sd.PropertyName);
                if (cc != null)
                    cc.SortDirection = sd.Direction;
            }
            sortedColumns.Refresh();
        }

        #endregion

        /// <summary>
        /// A double click on a read-only cell moves the row's selection to the other grid: from
        /// available it marks rows used, from selected it unmarks them.
        /// </summary>
        void DataGridCell_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            int selIndex;
            var cell = sender as DataGridCell;
            if (cell != null && cell.Column.IsReadOnly)
            {
                var dg = this.GetGridByColumn(cell.Column);
                selIndex = __dgAxisSelected.SelectedIndex;
                // True when the click came from the available grid, so rows there become used.
                bool usefValue = dg == __dgAxisSelectionContainer;
                SetUsed(dg.SelectedItems as IEnumerable<object>, usefValue);

                if (!usefValue)
                {
                    Dispatcher.BeginInvoke((Action)(() => { // focus unselected items
                        selIndex = __dgAxisSelected.Items.Count > selIndex ? selIndex : __dgAxisSelected.Items.Count - 1;
                        __dgAxisSelected.SelectedIndex = selIndex;
                    }));
                }
            }
        }

        /// <summary>
        /// Finds which grid owns the column; returns null if neither does.
        /// </summary>
        private DataGrid GetGridByColumn(DataGridColumn column)
        {
            if (__dgAxisSelected.Columns.Contains(column))
                return __dgAxisSelected;
            else if (__dgAxisSelectionContainer.Columns.Contains(column))
                return __dgAxisSelectionContainer;
            return null;
        }

        void ScrollToFirstNonDisabled()
        {
        }

        /// <summary>
        /// Snapshot of Used flags by list position; FireSelectionChanged compares against it, so
        /// the list must not be rebuilt in between.
        /// </summary>
        BitArray GetAxesInUseMap()
        {
            var result = new BitArray(_axesAll.Count);
            for (int i = 0; i < _axesAll.Count; i++)
                if (_axesAll[i].Used)
                    result[i] = true;
            return result;
        }

        /// <summary>
        /// Compares current flags to the snapshot: a true-to-false change goes to Removed,
        /// false-to-true to Added, both in index order.
        /// </summary>
        private void FireSelectionChanged(BitArray oldUsedItemsMap)
        {
            List<AxisInt> addedAxes = new List<AxisInt>(), removedAxes = new List<AxisInt>();
            for (int i = 0; i < _axesAll.Count; i++)
                if (_axesAll[i].Used != oldUsedItemsMap[i])
                    if (oldUsedItemsMap[i])
                        removedAxes.Add(_axesAll[i]);
                    else addedAxes.Add(_axesAll[i]);
            // Called only when a snapshot was taken, which happens only when SelectionChanged had
            // subscribers.
            SelectionChanged(this, new SelectionChangedEventArgs(addedAxes, removedAxes));
        }
    }
}
