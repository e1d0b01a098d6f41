/*
 * Wizard page where the user picks which imported rows to bring in. On activation it rebuilds the
 * grid columns from the first row of the context's Data: an import check box column, an address
 * column for the first cell that counts as an address, and a description column. It stores the
 * chosen column indexes on the context, asks the context for description items and validation
 * errors, and then either shows an error text and marks the context invalid or fills the grid,
 * grouped by range when range descriptions exist. The check box and select/unselect handlers set
 * each item's Import flag and refresh CanMoveToNextPage, and OnNextPage passes the items back to
 * the context.
 */
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;
using static Jalvador.SharedLibrary.ImportNamesWizard;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Jalvador.PlugIns.TableViewer.Properties;
using System.Windows.Documents;

namespace Jalvador.PlugIns.TableViewer.Views {
    /// <summary>
    /// Interaction logic for TableViewer_ImportNamesPage_Select.xaml
    /// </summary>
    public partial class TableViewer_ImportNamesPage_Select : WizardPageBase
    {
        public TableViewer_ImportNamesPage_Select(WizardDialog dialog)
            : base(SharedLibrary.Properties.Localizable.TitleSelectColumns, TableViewer.Properties.Localizable.StrPleaseCheckWhichRangesWillBeImported_, dialog)            
        {
            InitializeComponent();

        }

        public override string HelpKeyword => "MotionPerfect/Table_Viewer";

        private List<ComboBox> _headers = new List<ComboBox>();
        private List<ComboItem> _columns = new List<ComboItem>();


        /// <summary>
        /// Option for a column combo: a display name and an import mode, plus the column it is
        /// assigned to, where -1 means no column.
        /// </summary>
        public class ComboItem : NotifyPropertyChangedBase
        {            
            public string DisplayName { get; private set; }
            public ImportMode Mode { get; private set; }

            private int _columnIndex = -1;
            /// <summary>
            /// True only when a column is assigned and the mode is not DoNotImport; for example,
            /// ColumnIndex 2 with Address gives true, while ColumnIndex -1, or DoNotImport on any
            /// column, gives false.
            /// </summary>
            public bool IsUsed 
            { 
                get 
                {
                    return _columnIndex >= 0 && Mode != ImportMode.DoNotImport;
                } 
            }

            public int ColumnIndex
            {
                get { return _columnIndex; }
                set
                {
                    // IsUsed is derived from the index, so both notifications are raised;
                    // assigning the same value raises neither.
                    if (_columnIndex != value)
                    {
                        _columnIndex = value;
                        NotifyPropertyChanged("ColumnIndex");
                        NotifyPropertyChanged("IsUsed");
                    }
                }
            }

            public ComboItem(string displayName, ImportMode mode)
            {
                DisplayName = displayName;
                Mode = mode;
            }
        }

        /// <summary>
        /// DoNotImport is 0, so a default ImportMode value means the column is skipped.
        /// </summary>
        public enum ImportMode
        {
            DoNotImport = 0,
            Descriptions,
            Address
        }

        public override void OnActivatePage()
        {
            // The wizard's DataContext must be a MyImportNamesContext whose Data has at least one
            // row; the first row serves as the sample for the column layout.
            var ctx = Wizard.DataContext as TableViewerControl.MyImportNamesContext;

            base.OnActivatePage();
            // Items and columns are cleared first because columns are only appended below, so a
            // repeated activation would otherwise stack them.
            __grid.ItemsSource = null;
            __grid.Columns.Clear();

            var data = ctx.Data;
            // Only the first row is examined; its length decides between the one-column and
            // multi-column layouts.
            var dataWidth = data[0].Length;

            __descr.Text = string.Format(SharedLibrary.Properties.Localizable.StrPleaseSelectColumnsToImport_0_, dataWidth);
            // Remains -1 when no cell of the first row is an address, and always in the one-column
            // layout.
            int addressIndex = -1; //first column that has address

            int descriptionIndex = 0;
            // Both layouts start with the import check box column.
            var checkBox = new DataGridTemplateColumn
            {
                Header = new TextBlock { Text = TableViewer.Properties.Localizable.StrImport },
                IsReadOnly = false,
                CellTemplate = Resources["ImportCheckBoxColumn"] as DataTemplate
            };
            __grid.Columns.Add(checkBox);

            // With two or more cells the page looks for an address column; a single cell is
            // treated as a description with no address.
            if (dataWidth > 1)
            {

                //check index columns
                int firstColumnWithValue = -1; //for preselection
                // Empty cells are skipped, and only the first cell that IsAddressValue accepts
                // becomes the address column, shown read-only and bound to Data[addressIndex].
                for (int i = 0; i < dataWidth; ++i)
                {
                    if (!string.IsNullOrEmpty(data[0][i]))
                    {
                        //first column with data if not found
                        if (firstColumnWithValue == -1)
                            firstColumnWithValue = i;//first column with data if not found

                        if (addressIndex == -1 && TableViewerControl.MyImportNamesContext.IsAddressValue(data[0][i]))
                        {
                            addressIndex = i;

                            var linesCol = new DataGridTextColumn();
                            linesCol.Header = new TextBlock { Text = TableViewer.Properties.Localizable.StrAddress };
                            linesCol.IsReadOnly = true;
                            linesCol.Binding = new System.Windows.Data.Binding(string.Format("Data[{0}]", addressIndex));
                            __grid.Columns.Add(linesCol);
                        }

                        //set to -1 - this won't be used
                        if (addressIndex == firstColumnWithValue)
                            firstColumnWithValue = -1;
                    }
                }

                //set default index for description column

                if (addressIndex == 0)
                    descriptionIndex = 1;
                else
                    descriptionIndex = 0;

                // Description defaults to column 1 when the address is in column 0, otherwise to
                // column 0: an address found only at index 1 gives descriptionIndex 0, and one at
                // index 0 gives 1. This column stays editable, unlike the address column.
                var description = new DataGridTextColumn
                {
                    IsReadOnly = false,
                    
                };

                description.Header = new TextBlock { Text = TableViewer.Properties.Localizable.StrDescription_ };
                description.Binding = new System.Windows.Data.Binding(string.Format("Data[{0}]", descriptionIndex));
                __grid.Columns.Add(description);
 
            }
            else
            {
                
                // One-column data: a read-only description bound to Data[0]. Because addressIndex
                // stays -1, SetGridItemSource reports the format error and Next stays disabled.
                var description2 = new DataGridTextColumn();
                description2.Header = new TextBlock { Text = TableViewer.Properties.Localizable.StrDescription_ };
                description2.IsReadOnly = true;
                description2.Binding = new System.Windows.Data.Binding(string.Format("Data[{0}]", descriptionIndex));
                __grid.Columns.Add(description2);
            }

            // CanMoveToNextPage reads these indexes back from the context.
            ctx.LineIndexColumn = addressIndex;
            ctx.DescriptionColumn = descriptionIndex;

            SetGridItemSource(addressIndex, descriptionIndex);
            // Raised after the grid is filled so the wizard re-evaluates whether Next is enabled.
            NotifyPropertyChanged("CanMoveToNextPage");
        }

        /// <summary>
        /// Builds the grid items from the context and checks them. Any error text, or a negative
        /// address or description index, sets IsValid to false and writes a message to __descr
        /// instead of loading items, so the grid stays empty after OnActivatePage cleared it.
        /// Otherwise the items are shown directly, or wrapped in a view grouped by Range when a
        /// range description was found.
        /// </summary>
        void SetGridItemSource(int firstIntegerColumn, int descriptionColumnIndex)
        {
            var ctx = Wizard.DataContext as TableViewerControl.MyImportNamesContext;

            bool hasRangeDescription = false;
            var items = ctx.GetDescriptionsWithRanges(firstIntegerColumn, descriptionColumnIndex, out hasRangeDescription);
            var errors = TableViewerControl.MyImportNamesContext.ValidateData(items.ToArray(), firstIntegerColumn, descriptionColumnIndex);
            // The missing-column message takes precedence over any validation error text.
            if ( !String.IsNullOrEmpty( errors ) || ( firstIntegerColumn < 0 ) || ( descriptionColumnIndex < 0 ) )
            {
                ctx.IsValid = false;
                if ( ( firstIntegerColumn < 0 ) || ( descriptionColumnIndex < 0 ) )
                    __descr.Text = Properties.Localizable.StrFormatOfTheCsvFileIsNotCorrect_CSVFileShouldHaveAdressColumnAndDescriptionColumn_;
                else
                    __descr.Text = String.Format( Properties.Localizable.StrUnableToImportTheFile_FileHaveFollowingErrors_0_, errors );
            }
            else
            {
                if (hasRangeDescription)
                {
                    var items2 = new ListCollectionView(items);
                    items2.GroupDescriptions.Add(new PropertyGroupDescription("Range"));
                    // Hides items flagged IsRangeDescription and anything that is not a
                    // DescriptionDataItem. They stay in SourceCollection, so OnNextPage,
                    // CanMoveToNextPage and the select-all handlers still reach them.
                    items2.Filter = (obj) =>
                    {
                        var desc = obj as TableViewerControl.DescriptionDataItem;
                        if (desc == null)
                            return false;

                        return !desc.IsRangeDescription;
                    };

                    __grid.ItemsSource = items2;
                }
                else
                    __grid.ItemsSource = items;
            }
        }


        /// <summary>
        /// Passes the grid's items to the context before moving on. A grouped view passes its
        /// SourceCollection, filtered rows included; a plain sequence is passed as is. If the grid
        /// holds neither, DescriptionDataItems keeps its earlier value.
        /// </summary>
        public override bool OnNextPage()
        {
            var ctx = Wizard.DataContext as ImportNamesContext;

            var items = __grid.ItemsSource as ListCollectionView;
            if (items != null)
            {
                (ctx as TableViewerControl.MyImportNamesContext).DescriptionDataItems = items.SourceCollection.OfType<TableViewerControl.DescriptionDataItem>();
            }
            else
            {
                var collection = __grid.ItemsSource as IEnumerable<TableViewerControl.DescriptionDataItem>;
                if (collection != null)
                {
                    (ctx as TableViewerControl.MyImportNamesContext).DescriptionDataItems = collection;
                }
            }

            return base.OnNextPage();
        }


        /// <summary>
        /// Next is allowed only when the context is valid, both column indexes are 0 or more, and
        /// at least one item has Import set; the search stops at the first such item. The setter
        /// ignores assignments.
        /// </summary>
        public override bool CanMoveToNextPage
        {
            get
            {
                var ctx = Wizard.DataContext as ImportNamesContext;

                if (!(Wizard.DataContext as TableViewerControl.MyImportNamesContext).IsValid || ctx.LineIndexColumn < 0 || ctx.DescriptionColumn < 0)
                    return false;

                var items = __grid.ItemsSource as ListCollectionView;
                if (items != null)
                {
                    foreach (var item in items.SourceCollection)
                    {
                        if ((item as TableViewerControl.DescriptionDataItem).Import)
                            return true;
                    }                    
                }
                else
                {
                    var collection = __grid.ItemsSource as IEnumerable<TableViewerControl.DescriptionDataItem>;
                    if (collection != null)
                    {
                        foreach (var item in collection)
                        {
                            if (item.Import)
                                return true;
                        }
                    }
                }

                return false;
            }
            set
            {
            }
        }

        /// <summary>
        /// Set while a group check box pushes its state into its items, so EntryCheckBox_Checked
        /// returns early if it fires during that loop.
        /// </summary>
        bool _groupChecked = false;
        private void RangeCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Skipped during a select-all or unselect-all run, since those handlers set every item
            // and refresh the groups themselves.
            if (_allButtonClicked)
                return;

            try
            {
                _groupChecked = true;
                var cb = sender as CheckBox;
                // A group header's DataContext is a CollectionViewGroup; its Name is the grouping
                // key, and only a DataItemGroupRange key is handled.
                var dataContext = cb.DataContext as CollectionViewGroup;

                // An indeterminate (null) state counts as unchecked and clears the group's items.
                bool check = (cb.IsChecked == true);

                var group = (dataContext.Name as TableViewerControl.DataItemGroupRange);

                if (group != null)
                {
                    foreach (var item in group.Items)
                    {
                        item.Import = check;
                    }
                    // Raised once, after all items are set, so the group's display updates a
                    // single time.
                    group.NotifyImportChanged();
                }

                NotifyPropertyChanged("CanMoveToNextPage");
            }
            finally
            {
                // Reset in finally so an exception cannot leave entry check boxes ignored.
                _groupChecked = false;
            }
        }

        /// <summary>
        /// Set during the select-all and unselect-all handlers to silence RangeCheckBox_Checked and
        /// EntryCheckBox_Checked.
        /// </summary>
        bool _allButtonClicked = false;

        /// <summary>
        /// Clears Import on every item, including hidden range-description rows in a grouped view,
        /// refreshes each range group, and then re-evaluates Next, which is now false because no
        /// item has Import set.
        /// </summary>
        private void UnselectAllButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _allButtonClicked = true;
                var items = __grid.ItemsSource as ListCollectionView;

                if (items != null)
                {
                    var ctx = Wizard.DataContext;

                    foreach (var item in items.SourceCollection)
                    {
                        (item as TableViewerControl.DescriptionDataItem).Import = false;
                    }

                    foreach (var group in items.Groups)
                    {
                        var range = (group as CollectionViewGroup).Name as TableViewerControl.DataItemGroupRange;
                        if (range != null)
                            range.NotifyImportChanged();
                    }
                }
                else
                {
                    var collection = __grid.ItemsSource as IEnumerable<TableViewerControl.DescriptionDataItem>;
                    if (collection != null)
                    {
                        foreach (var item in collection)
                        {
                            item.Import = false;
                        }
                    }
                }

                NotifyPropertyChanged("CanMoveToNextPage");
            }
            finally
            {
                _allButtonClicked = false;
            }
        }

        /// <summary>
        /// Sets Import on every item, refreshes each range group, and re-evaluates Next, which then
        /// depends only on validity and the two column indexes.
        /// </summary>
        private void SelectAllButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _allButtonClicked = true;
                var items = __grid.ItemsSource as ListCollectionView;

                if (items != null)
                {
                    foreach (var item in items.SourceCollection)
                    {
                        (item as TableViewerControl.DescriptionDataItem).Import = true;
                    }

                    foreach (var group in items.Groups)
                    {
                        var range = (group as CollectionViewGroup).Name as TableViewerControl.DataItemGroupRange;
                        if (range != null)
                            range.NotifyImportChanged();
                    }
                }
                else
                {
                    var collection = __grid.ItemsSource as IEnumerable<TableViewerControl.DescriptionDataItem>;
                    if (collection != null)
                    {
                        foreach (var item in collection)
                        {
                            item.Import = true;
                        }
                    }
                }

                NotifyPropertyChanged("CanMoveToNextPage");
            }
            finally
            {
                _allButtonClicked = false;
            }
        }

        /// <summary>
        /// A single item's check box only refreshes Next; it does nothing while a group or
        /// all-button update is running, because those raise the notification once themselves.
        /// </summary>
        private void EntryCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (_groupChecked || _allButtonClicked)
                return;

            var ctx = (sender as FrameworkElement)?.DataContext;
            NotifyPropertyChanged("CanMoveToNextPage");
        }
    }
}
