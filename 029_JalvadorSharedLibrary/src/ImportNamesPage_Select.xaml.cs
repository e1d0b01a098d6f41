/*
 * Lets the user decide which column of the loaded CSV data plays which role in the import:
 * descriptions, line indices or bank types. Each activation rebuilds the grid from the shared
 * context's rows. Every column gets a combo box header, and all headers share one list of role
 * items. Each role item records the single column it is assigned to, so picking a role in one
 * header takes it away from any other header. The first row is used to guess initial roles.
 * Leaving via Next copies the chosen column indices back into the context, with -1 for roles left
 * unassigned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.ComponentModel;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Interaction logic for ImportNamesPage_Select.xaml
    /// </summary>
    public partial class ImportNamesPage_Select : WizardPageBase
    {
        /// <summary>
        /// The numeric order matters: IsUsed treats only values above zero as real roles, so
        /// DoNotImport is never counted as used.
        /// </summary>
        public enum ImportMode
        {
            DoNotImport,
            Descriptions,
            LineIndex,
            BankType
        }

        /// <summary>
        /// One role option in the header combo boxes. The same instance is shared by every header,
        /// and ColumnIndex holds the one column assigned to the role, or -1.
        /// </summary>
        public class ComboItem : Jalvador.BaseLib.NotifyPropertyChangedBase
        {
            public ComboItem(string displayName, ImportMode mode)
            {
                DisplayName = displayName;
                Mode = mode;
            }

            public string DisplayName { get; private set; }

            public ImportMode Mode { get; private set; }

            private int _columnIndex = -1;
            public bool IsUsed
            {
                // True only for a real role with an assigned column. For example, DoNotImport with
                // column 3 is still not used.
                get { return _columnIndex >= 0 && (int)Mode > 0; }
            }

            public int ColumnIndex
            {
                get { return _columnIndex; }
                set
                {
                    if (_columnIndex != value)
                    {
                        _columnIndex = value;
                        NotifyPropertyChanged("ColumnIndex");
                        // IsUsed is derived from ColumnIndex, so both notifications are raised
                        // together.
                        NotifyPropertyChanged("IsUsed");
                    }
                }
            }
        }

        /// <summary>
        /// Set while code changes a combo selection itself, so OnComboBoxSelectionChanged ignores
        /// those changes instead of reacting to its own updates.
        /// </summary>
        private bool _manuallyChangingSelection = false;
        private List<ComboBox> _headers = new List<ComboBox>();
        private List<ComboItem> _columns = new List<ComboItem>();

        public ImportNamesPage_Select(WizardDialog dialog)
            : base(Jalvador.SharedLibrary.Properties.Localizable.TitleSelectColumns, Jalvador.SharedLibrary.Properties.Localizable.StrSelectWhichColumnsToImport, dialog)
        {
            InitializeComponent();
        }

        public override void OnActivatePage()
        {
            ImportNamesWizard.ImportNamesContext context = Wizard.DataContext as ImportNamesWizard.ImportNamesContext;

            base.OnActivatePage();

            // The source is detached before the columns are cleared, and the old headers lose
            // their handler. That way the discarded combo boxes never fire into the new state.
            __grid.ItemsSource = null;
            __grid.Columns.Clear();

            foreach (ComboBox bx in _headers)
            {
                bx.SelectionChanged -= OnComboBoxSelectionChanged;
            }
            _headers.Clear();
            _columns.Clear();
            
            string[][] lines = context.Data;
            // The column count comes from the first row only. That row is also the one used below
            // to guess roles.
            int numberOfColumns = lines[0].Length;
            __descr.Text = string.Format(Jalvador.SharedLibrary.Properties.Localizable.StrPleaseSelectColumnsToImport_0_, numberOfColumns);

            _columns.Add(new ComboItem(Jalvador.SharedLibrary.Properties.Localizable.StrDoNotImport, ImportMode.DoNotImport));
            ComboItem descriptions = new ComboItem(Jalvador.SharedLibrary.Properties.Localizable.StrDescriptions, ImportMode.Descriptions);
            _columns.Add(descriptions);
            ComboItem bankType = new ComboItem(Jalvador.SharedLibrary.Properties.Localizable.StrBankTypes, ImportMode.BankType);
            _columns.Add(bankType);

            // The first non-empty cell is the description candidate. The first cell that parses as
            // an integer becomes the line-index column. If both land on the same cell, the
            // description guess is reset, so a later non-empty cell takes it. For example, {"",
            // "12", "Pump"} gives line index 1 and descriptions 2.
            if (numberOfColumns > 1)
            {
                int lineIndexCol = -1;
                int firstDescrCol = -1;
                for (int i = 0; i < numberOfColumns; i++ )
                {
                    if (!string.IsNullOrEmpty(lines[0][i]))
                    {
                        if (firstDescrCol == -1)
                            firstDescrCol = i;

                        int o = 0;
                        if (lineIndexCol == -1 && int.TryParse(lines[0][i].Trim(), out o))
                            lineIndexCol = i;

                        if (lineIndexCol == firstDescrCol)
                            firstDescrCol = -1;
                    }
                }
                // Can stay -1 when no suitable text cell exists. Bank type is never guessed and
                // starts unassigned.
                descriptions.ColumnIndex = firstDescrCol;
                ComboItem lineIndices = new ComboItem(Jalvador.SharedLibrary.Properties.Localizable.StrLineIndeces, ImportMode.LineIndex);
                if (lineIndexCol >= 0)
                    lineIndices.ColumnIndex = lineIndexCol;
                // The line-index role is only offered when there is more than one column. With a
                // single column, that column is simply taken as descriptions.
                _columns.Add(lineIndices);
            }
            else
            {
                descriptions.ColumnIndex = 0;
            }

            for (int i = 0; i < numberOfColumns; i++)
            {
                ComboBox bx = new ComboBox();
                bx.Style = TryFindResource("ComboBoxStyle") as Style;
                bx.SelectionChanged += OnComboBoxSelectionChanged;
                bx.ItemsSource = _columns;
                // Each header preselects the role assigned to its column. It falls back to index
                // 0, DoNotImport, when no role claims the column.
                int comboIdx = 0;
                for (int j = 0; j < _columns.Count; j++)
                {
                    if (i == _columns[j].ColumnIndex)
                    {
                        comboIdx = j;
                        break;
                    }
                }
                try
                {
                    // The guard keeps this initial selection from running the handler. The handler
                    // would otherwise reassign role columns while the headers are still being
                    // built.
                    _manuallyChangingSelection = true;
                    bx.SelectedIndex = comboIdx;
                }
                finally
                {
                    _manuallyChangingSelection = false;
                }
                _headers.Add(bx);

                DataGridTextColumn col = new DataGridTextColumn();
                col.Header = bx;
                // Rows are string arrays, so each column binds by index into the row.
                col.Binding = new Binding(string.Format("[{0}]", i));

                __grid.Columns.Add(col);
            }

            __grid.ItemsSource = lines;

            // CanMoveToNextPage is computed from the roles, so its change has to be announced
            // after the roles are rebuilt.
            NotifyPropertyChanged("CanMoveToNextPage");
        }

        public override bool OnNextPage()
        {
            ImportNamesWizard.ImportNamesContext context = Wizard.DataContext as ImportNamesWizard.ImportNamesContext;
            ComboItem item = _columns.FirstOrDefault(c => c.Mode == ImportMode.Descriptions);
            // A missing role is passed on as -1. Line index is missing whenever the data has only
            // one column.
            context.DescriptionColumn = item != null ? item.ColumnIndex : -1;
            item = _columns.FirstOrDefault(c => c.Mode == ImportMode.LineIndex);
            context.LineIndexColumn = item != null ? item.ColumnIndex : -1;
            item = _columns.FirstOrDefault(c => c.Mode == ImportMode.BankType);
            context.BankIndexColumn = item != null ? item.ColumnIndex : -1;
            
            return base.OnNextPage();
        }

        /// <summary>
        /// Only user-driven changes get here. The guard also drops the re-entrant events from the
        /// header resets made below.
        /// </summary>
        private void OnComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_manuallyChangingSelection)
                return;

            try
            {
                _manuallyChangingSelection = true;
                ComboBox bx = sender as ComboBox;

                if (bx != null)
                {
                    ComboItem newSel = bx.SelectedItem as ComboItem;
                    // The chosen role moves to this header's column. The role that was shown
                    // before is released to -1.
                    newSel.ColumnIndex = _headers.IndexOf(bx);

                    foreach (ComboItem old in e.RemovedItems.OfType<ComboItem>())
                    {
                        old.ColumnIndex = -1;
                    }

                    foreach (ComboBox bx2 in _headers)
                    {
                        if (bx2 != bx)
                        {
                            ComboItem other = bx2.SelectedItem as ComboItem;
                            // Any other header still showing the same real role is reset to
                            // DoNotImport, so each role has at most one visible column. Picking
                            // DoNotImport in several headers triggers no resets, because that item
                            // is never used.
                            if (other != null && other.IsUsed && other == newSel)
                            {
                                bx2.SelectedIndex = 0;
                            }
                        }
                    }
                    NotifyPropertyChanged("CanMoveToNextPage");
                }
            }
            finally
            {
                _manuallyChangingSelection = false;
            }
        }

        /// <summary>
        /// Next is allowed when at least one real role has a column. The setter ignores
        /// assignments, so availability comes only from this getter.
        /// </summary>
        public override bool CanMoveToNextPage
        {
            get
            {
                foreach (ComboItem compoItem in _columns)
                {
                    if (compoItem.IsUsed)
                        return true;
                }
                return false;
            }
            set
            {
            }
        }
    }
}
