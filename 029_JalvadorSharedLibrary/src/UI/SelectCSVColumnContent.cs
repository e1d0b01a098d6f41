using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Data;

namespace Jalvador.SharedLibrary.UI
{
    /// <summary>
    /// UI code behind for SelectCSVColumnContent.xaml
    /// </summary>
    public partial class SelectCSVColumnContent : UserControl
    {
        /// <summary>
        /// The dialog returns this result when the first button (Select) is pressed, so the two
        /// values must stay equal for the comparison below to match.
        /// </summary>
        const Pelrorix.Windows.Controls.TaskDialogResult SelectButtonResult = (Pelrorix.Windows.Controls.TaskDialogResult)5;

        int _selectedColumn = 0;
        List<RadioButton> _headers = new List<RadioButton>();

        /// <summary>
        /// Initializes a new instance of the <see cref="SelectCSVColumnContent"/> class.
        /// </summary>
        /// <param name="data">Rows Columns</param>
        /// <param name="message">The message to show</param>
        public SelectCSVColumnContent(string[][] data, string message)
        {
            // Data, SelectedColumn and Message are set before InitializeComponent so bindings see
            // them on first evaluation.
            Data = data;
            // No-op on a fresh instance since the field is already 0; the header loop below checks
            // column 0 itself.
            SelectedColumn = 0;
            Message = message;
            DataContext = this;

            InitializeComponent();

            // Columns come from the first row's length; an empty array throws here, and longer
            // later rows show no extra cells.
            for (int i = 0; i < data[0].Length; i++)
            {
                // The header for this column
                RadioButton headerRadio = new RadioButton();
                // Checked is subscribed after this, so checking the first header raises no handler
                // while SelectedColumn is already 0.
                if (i == 0)
                    headerRadio.IsChecked = true;
                headerRadio.Checked += OnRadioButtonChecked;
                _headers.Add(headerRadio);

                // The column
                DataGridTextColumn column = new DataGridTextColumn();
                column.Header = headerRadio;
                // Indexer path, so column 2 binds to "[2]", that is row[2] of each string[] row.
                column.Binding = new Binding(string.Format("[{0}]", i));
                this.__grid.Columns.Add(column);
            }
            this.__grid.ItemsSource = data;
        }

        /// <summary>
        /// Get the data being displayed
        /// </summary>
        public string[][] Data { get; private set; }

        /// <summary>
        /// Get the message
        /// </summary>
        public string Message { get; private set; }

        /// <summary>
        /// Get or set the column selected by the user
        /// </summary>
        public int SelectedColumn
        {
            get { return _selectedColumn; }
            set
            {
                // The guard stops recursion: setting IsChecked raises Checked, which sets this
                // property again with the same value.
                if (_selectedColumn != value)
                {
                    // Change
                    _selectedColumn = value;
                    // Update the header radio buttons
                    for (int i = 0; i < _headers.Count; ++i)
                        _headers[i].IsChecked = i == value;
                }
            }
        }

        /// <summary>
        /// Display a dialog that allow the user to pick a column
        /// </summary>
        /// <param name="data">The data to display</param>
        /// <param name="header">The header of the dialog</param>
        /// <param name="message">The message to show</param>
        /// <returns>The index of the column selected by the user or -1</returns>
        public static int ShowColumnSelectionDialog(string[][] data, string header, string message)
        {
            SelectCSVColumnContent content = new SelectCSVColumnContent(data, message);

            if (MPMessageBox.Show(MPMessageBox.Outlook.Question, MPSingletons.MainWindow.Window, header, content, 
                new string[] { Jalvador.SharedLibrary.Properties.Localizable.StrSelect, Jalvador.SharedLibrary.Properties.Localizable.StrCancel }, 
                SelectButtonResult, true) == SelectButtonResult)
            {
                // Index into the columns as built, which match data[0] order even if the user
                // reorders columns.
                return content.SelectedColumn;
            }

            // Cancel or any other close of the dialog gives -1.
            return -1;
        }

        /// <summary>
        /// Selected cells have changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            // Only the first added cell counts when several are selected at once.
            if (e.AddedCells != null && e.AddedCells.Count > 0)
            {
                // Set column
                SelectedColumn = this.__grid.Columns.IndexOf(e.AddedCells[0].Column);
            }
        }
        /// <summary>
        /// One of the RadioButton in the Header has been checked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            RadioButton radio = sender as RadioButton;
            if (radio != null)
                SelectedColumn = _headers.IndexOf(radio);
        }

    }
}
