/*
 * Lets the user map the columns of the imported table to import modes before the preview. Each
 * activation rebuilds the grid with one ComboBox header per column, all sharing one list of
 * ComboItem objects, and each ComboItem stores the single column it is assigned to, so a mode
 * belongs to at most one column. Picking a mode in a header releases the mode that header held,
 * sends any other header showing the same mode back to Do Not Import, and reloads the grid rows
 * from the context. OnNextPage hands the chosen column indices to the context.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.ComponentModel;
using System.Linq;
using Jalvador.SharedLibrary;
using static Jalvador.SharedLibrary.ImportNamesWizard;

namespace Jalvador.MotionPerfect
{
	/// <summary>
	/// Interaction logic for TableViewer_ImportNamesPage_Select.xaml
	/// </summary>
	public partial class TableViewer_ImportNamesPage_Select : WizardPageBase
	{
        public override string HelpKeyword
        {
            get { return "MotionPerfect/Table_Viewer"; }
        }

        public enum ImportMode
        {
            DoNotImport,
            Descriptions,
            Address,
        }

        public class ComboItem : Jalvador.BaseLib.NotifyPropertyChangedBase
        {
            /// <summary>
            /// -1 means the mode is not assigned to any column.
            /// </summary>
            int _columnIndex = -1;

            public string DisplayName { get; private set; }
            public ImportMode Mode { get; private set; }
            public bool IsUsed { 
                get {
                    // The Do Not Import item can still receive a column index from the selection
                    // handler, but it never counts as used.
                    return _columnIndex >= 0 && Mode != ImportMode.DoNotImport;
                } 
            }

            public int ColumnIndex { 
                get {
                    return _columnIndex;
                }
                set {
                    if (_columnIndex != value)
                    {
                        _columnIndex = value;
                        // IsUsed is derived from the column index, so both notifications are
                        // raised together.
                        NotifyPropertyChanged("ColumnIndex");
                        NotifyPropertyChanged("IsUsed");
                    }
                } 
            }
            
            public ComboItem(string displayName, ImportMode mode)
            {
                this.DisplayName = displayName;
                this.Mode = mode;
            }
        }
        /// <summary>
        /// Set while code changes a header's selection, so OnComboBoxSelectionChanged ignores those
        /// changes.
        /// </summary>
        bool _manuallyChangingSelection;
		public TableViewer_ImportNamesPage_Select(WizardDialog dialog)
            : base(Jalvador.SharedLibrary.Properties.Localizable.TitleSelectColumns, Jalvador.SharedLibrary.Properties.Localizable.StrSelectWhichColumnsToImport, dialog)
		{
			this.InitializeComponent();
        }

        List<ComboBox> _headers = new List<ComboBox>();
        List<ComboItem> _columns = new List<ComboItem>();

        public override void OnActivatePage()
        {
            TableViewerControl.MyImportNamesContext context = this.Wizard.DataContext as TableViewerControl.MyImportNamesContext;

            base.OnActivatePage();
            __grid.ItemsSource = null;
            this.__grid.Columns.Clear();
            // Unsubscribe events
            foreach (var h in _headers)
            {
                h.SelectionChanged -= OnComboBoxSelectionChanged;
            }
            this._headers.Clear();
            this._columns.Clear();
            
            string[][] Data = context.Data;
            // The column count comes from the first row, so Data must hold at least one row.
            int n = Data[0].Length;
            this.__descr.Text = string.Format(Jalvador.SharedLibrary.Properties.Localizable.StrPleaseSelectColumnsToImport_0_, n);

            this._columns.Add(new ComboItem(Jalvador.SharedLibrary.Properties.Localizable.StrDoNotImport, ImportMode.DoNotImport));
            ComboItem descriptionItem = new ComboItem(Jalvador.SharedLibrary.Properties.Localizable.StrDescriptions, ImportMode.Descriptions);
            this._columns.Add(descriptionItem);

            int defaultFirstValueColumn = -1;
            if (n > 1)
            {
                
                int firstText = -1;
                // Example: if cell 0 passes IsAddressValue, cell 1 is empty and cell 2 holds text,
                // cell 0 first sets firstText to 0. It then becomes the address column, which
                // resets firstText. Cell 1 is skipped, and cell 2 becomes the description column.
                for (var i = 0; i < n; i++)
                {
                    string cellText = Data[0][i];
                    if (string.IsNullOrEmpty(cellText))
                    {
                        continue;
                    }
                    if (firstText == -1)
                        firstText = i;
                    if (defaultFirstValueColumn == -1 && TableViewerControl.MyImportNamesContext.IsAddressValue(Data[0][i]))
                    {
                        defaultFirstValueColumn = i;
                    }
                    if (defaultFirstValueColumn == firstText)
                    {
                        firstText = -1;
                    }
                }
                if (descriptionItem.ColumnIndex == -1)
                    descriptionItem.ColumnIndex = (firstText != -1 ? firstText : (defaultFirstValueColumn != 0 ? 0 : 1));
                ComboItem selectedValueItem = new ComboItem(Jalvador.SharedLibrary.Properties.Localizable.StrAddresses, ImportMode.Address);
                // If no cell passes IsAddressValue, the Addresses item stays unassigned at -1.
                if (defaultFirstValueColumn >= 0)
                    selectedValueItem.ColumnIndex = defaultFirstValueColumn;
                this._columns.Add(selectedValueItem);
            }
            else
                descriptionItem.ColumnIndex = 0;

            for(int i =0; i<n; i++)
            {
                ComboBox header = new ComboBox();
                header.Style = this.TryFindResource("ComboBoxStyle") as System.Windows.Style;
                header.SelectionChanged += OnComboBoxSelectionChanged;
                
                header.ItemsSource = this._columns;

                // A header starts on the item already assigned to its column, or on Do Not Import
                // at index 0.
                int selectedIndex = 0;
                for(int j = 0; j < _columns.Count; j++)
                {
                    if (i == _columns[j].ColumnIndex)
                    {
                        selectedIndex = j;
                        break;
                    }
                }
                try
                {
                    // The header is not yet in _headers, so letting the handler run would record
                    // -1 as the item's column and reload the grid mid-build.
                    this._manuallyChangingSelection = true;
                    header.SelectedIndex = selectedIndex;
                }
                finally { this._manuallyChangingSelection = false; }
                this._headers.Add(header);
                var column = new DataGridTextColumn();
                column.Header = header;
                // Column i shows element i of each row item's Data.
                column.Binding = new System.Windows.Data.Binding(string.Format("Data[{0}]" ,i));
                this.__grid.Columns.Add(column);
            }
            // The address column goes in as firstIntegerColumn; it is -1 when no address cell was
            // found.
            SetGridItemSource(defaultFirstValueColumn, descriptionItem.ColumnIndex);
            NotifyPropertyChanged("CanMoveToNextPage");
        }

        /// <summary>
        /// Asks the context for the rows and whether they contain ranges. With ranges, rows are
        /// grouped by Range.FormatedRange and items marked IsRangeDescription are filtered out of
        /// the grid.
        /// </summary>
        void SetGridItemSource(int firstIntegerColumn, int descriptionColumnIndex)
        {
            var context = this.Wizard.DataContext as TableViewerControl.MyImportNamesContext;
            bool hasRanges = false;
            var descriptions = context.GetDescriptionsWithRanges(firstIntegerColumn, descriptionColumnIndex, out hasRanges);
            if (hasRanges)
            {
                ListCollectionView view = new ListCollectionView(descriptions);
                view.GroupDescriptions.Add(new PropertyGroupDescription("Range.FormatedRange"));
                view.Filter = (obj) =>
                {
                    var ddi = obj as TableViewerControl.DescriptionDataItem;
                    return ddi != null && !ddi.IsRangeDescription;
                };
                __grid.ItemsSource = view;
            }
            else
            {
                this.__grid.ItemsSource = descriptions;
            }
        }

        public override bool OnNextPage()
        {
            ImportNamesContext myContext = this.Wizard.DataContext as ImportNamesContext;
            ComboItem desc = this._columns.FirstOrDefault(c => c.Mode == ImportMode.Descriptions);
            // A missing mode or an unassigned one both reach the context as -1; the Addresses
            // index becomes LineIndexColumn.
            myContext.DescriptionColumn = desc != null ? desc.ColumnIndex : -1;
            desc = this._columns.FirstOrDefault(c => c.Mode == ImportMode.Address);
            myContext.LineIndexColumn = desc != null ? desc.ColumnIndex : -1;
            return base.OnNextPage();
        }

        void OnComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this._manuallyChangingSelection)
            {
                return;
            }
            try
            {
                this._manuallyChangingSelection = true;
                ComboBox senderBox = sender as ComboBox;
                if (senderBox != null)
                {
                    ComboItem addedItem = senderBox.SelectedItem as ComboItem;
                    // The newly chosen mode takes this header's column.
                    addedItem.ColumnIndex = this._headers.IndexOf(senderBox);
                    // The mode this header showed before is released.
                    foreach(ComboItem removedItem in e.RemovedItems.OfType<ComboItem>())
                    {
                        removedItem.ColumnIndex = -1;                    
                    }
                    // Changing another box here is ignored by the handler because the flag is set,
                    // so that box's removed item keeps the column just given to it.
                    foreach (ComboBox box in this._headers)
                    {
                        if (box != senderBox)
                        {
                            ComboItem boxItem = box.SelectedItem as ComboItem;
                            // Kick it back to Do Not Import
                            if (boxItem != null && boxItem.IsUsed && boxItem == addedItem)
                                box.SelectedIndex = 0;
                        }
                    }

                    ComboItem valueItem = this._columns.FirstOrDefault(column => column.Mode == ImportMode.Address);
                    ComboItem descriptionItem = this._columns.FirstOrDefault(column => column.Mode == ImportMode.Descriptions);
                    // With no Addresses item (single-column data) the grid is not reloaded.
                    if (valueItem != null)
                    {
                        SetGridItemSource(valueItem.ColumnIndex, descriptionItem.ColumnIndex);
                    }

                    NotifyPropertyChanged("CanMoveToNextPage");
                }
            }
            finally { this._manuallyChangingSelection = false; }
        }

        public override bool CanMoveToNextPage
        {
            get
            {
                // Moving on needs at least one mode assigned to a column other than Do Not Import.
                foreach(ComboItem item in this._columns)
                {
                    if (item.IsUsed)
                        return true;
                }
                return false;
            }
            // Assigned values are ignored; the getter always recomputes from the current mapping.
            set
            {

            }
        }
    }
}
