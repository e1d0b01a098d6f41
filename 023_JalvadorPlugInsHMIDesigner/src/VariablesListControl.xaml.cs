/*
 * Keeps an editable list of VarEntry rows shown in the DataGrid __List, and raises Modified
 * whenever the list or one of a row's tracked properties changes. Name checks run on each
 * keystroke in a name box and again in CheckAllValid. They reject empty names, names with invalid
 * characters, and names that repeat another row or a property of the hosting ContentHost, ignoring
 * case. The nested MyValidator answers variable lookups from the editor for controls that resolve
 * to this control's host and hands every other lookup to its base aggregate. The cell-lookup
 * helpers find a row's cell by its template so that OpenSubEditor can open the action or binding
 * editor for a variable named in a search path.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Jalvador.BaseLib;
using static Jalvador.CommunicationsLibrary.EDPROG;
using Jalvador.HMIComponents;
using Jalvador.HMIComponents.Editor;
using Jalvador.SharedLibrary;
using Jalvador.TGDLib;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// Interaction logic for VariablesListControl.xaml
    /// </summary>
    public partial class VariablesListControl : UserControl
    {
        /// <summary>
        /// Raised after adding, deleting, clearing, dropping or editing a name, and when a tracked
        /// VarEntry property changes.
        /// </summary>
        public event EventHandler Modified;

        /// <summary>
        /// Sends this control as the sender with empty arguments, and does nothing when there are
        /// no subscribers.
        /// </summary>
        private void RaiseModified()
        {
            if (Modified != null)
                Modified(this, EventArgs.Empty);
        }

        public IEnumerable<VarEntry> Variables { get { return _variables; } }
        /// <summary>
        /// Outside code sees this list only as an IEnumerable, so rows are added and removed
        /// through AddVariable, ClearAll and the per-row delete button.
        /// </summary>
        private ObservableCollection<VarEntry> _variables = new ObservableCollection<VarEntry>();

        public VariablesListControl()
        {
            InitializeComponent();
            // Subscribed once, so every add, remove, clear or move updates the visibility of the
            // reorder column.
            _variables.CollectionChanged += OnVariables_CollectionChanged;
        }

        private void OnVariables_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Reordering needs at least two rows, so the gripper column is hidden for zero or one
            // row; deleting the second of two rows collapses it.
            __ReOrderColumn.Visibility = _variables.Count > 1 ? Visibility.Visible : Visibility.Collapsed;
        }

        private void DeleteVariable_Click(object sender, RoutedEventArgs e)
        {
            // The delete button sits in a row template, so its DataContext is that row's VarEntry;
            // when there is no row, the list is left unchanged.
            var row = sender.GetDataContext<VarEntry>();
            if (row != null)
            {
                _variables.Remove(row);
                RaiseModified();
            }
        }

        #region Drag/Move support for variables
        private void DragGripper_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only starts the drag; the reorder happens when ItemsControl_Drop applies the drop to
            // _variables.
            DragAndMoveManager<VarEntry>.StartDragging(__List, e);
        }

        private void ItemsControl_Drop(object sender, DragEventArgs e)
        {
            // Modified is raised after every drop, whether or not DoDrop changed the order.
            DragAndMoveManager<VarEntry>.DoDrop(e, _variables);
            RaiseModified();
        }
        #endregion

        /// <summary>
        /// Puts the focus on the name editor of a row and selects its text; it does nothing if the
        /// item is not listed, the cell has no generated content, or no TextBox is found in it.
        /// </summary>
        public void SelectName(VarEntry item)
        {
            int idx = _variables.IndexOf(item);
            if (idx >= 0)
            {
                // The name editor is expected in the second column, index 1.
                var cellInfo = new DataGridCellInfo(item, __List.Columns[1]);
                var cellContent = cellInfo.Column.GetCellContent(cellInfo.Item);
                if (cellContent != null)
                {
                    var edit = cellContent.FindVisualChildByType<TextBox>();
                    if (edit != null)
                    {
                        edit.Focus();
                        edit.SelectAll();
                    }
                }
            }
        }

        /// <summary>
        /// Returns a localized error message, or null if the name is accepted; index is the row's
        /// own position, so the row is not counted as its own duplicate.
        /// </summary>
        private string CheckVariableName(int index, string name)
        {
            if (_variables.Count > 0)
            {
                if (string.IsNullOrWhiteSpace(name))
                    return String.Format(Properties.Localizable.ErrNameCannotBeEmpty);
                if (UserVariableBase.HasNameInvalidCharacters(name))
                    return String.Format(Properties.Localizable.ErrNameContainsInvalidSymbols);

                // For example, with "Speed" at index 0 and "speed" at index 2, checking index 2
                // matches j=0 and checking index 0 matches j=2, so both rows get the error.
                int j = 0;
                foreach (VarEntry v in _variables)
                {
                    if (j != index && string.Equals(v.Name, name, StringComparison.OrdinalIgnoreCase))
                        return Properties.Localizable.StrNameIsAlreadyPresent;
                    j++;
                }

                // Names also clash with the properties of the hosting content; if the DataContext
                // is not a ContentHost, this check is skipped.
                var host = this.DataContext as ContentHost;
                if (host != null && host.PropertyHosts.Any(ph => string.Equals(ph.Descriptor.Name, name, StringComparison.OrdinalIgnoreCase)))
                    return Properties.Localizable.StrNameIsAlreadyPresent;
            }
            return null;
        }

        public void ClearAll()
        {
            _variables.Clear();
            RaiseModified();
        }

        /// <summary>
        /// The type is found by its full name, ignoring case, in SupportedTypes; an unknown name
        /// gives a null type info. The DataContext must be a ContentHost, because its ContentName
        /// is read without a null check.
        /// </summary>
        public void AddVariable(string varName, string typeName, object value, PropertyDataBinding binding, EventActionList actionList, bool selectForEditing)
        {
            var typeInfo = UserVariableBase.SupportedTypes.FirstOrDefault(ti => ti.Type.FullName.Equals(typeName, StringComparison.OrdinalIgnoreCase));
            var host = this.DataContext as ContentHost;
            var var = new VarEntry(varName, typeInfo, value, binding, actionList, host.ContentName, ValidatorHelper.GetValidator(this));
            // Later edits to the row raise Modified through this handler.
            var.PropertyChanged += OnVarEntry_PropertyChanged;
            _variables.Add(var);
            RaiseModified();

            // Background priority runs the selection after the grid has generated the new row, so
            // SelectName can find its TextBox.
            if (selectForEditing)
                Dispatcher.BeginInvoke(new Action(() => { SelectName(var); var v = ValidatorHelper.GetValidator(this); var.IsValid = true; }), DispatcherPriority.Background); // Invalidate each item to show also errors in other items
        }

        private void OnVarEntry_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only these five property names raise Modified; any other notification is ignored.
            switch (e.PropertyName)
            {
                case "Name":
                case "TypeInfo":
                case "Value":
                case "Binding":
                case "ActionList":
                    RaiseModified();
                    break;
            }
        }

        /// <summary>
        /// Checks every row's name against the whole list and ANDs each row's IsValid, so one
        /// invalid row makes the result false; an empty list gives true.
        /// </summary>
        public bool CheckAllValid()
        {
            bool allValid = true;
            if (_variables != null)
            {
                for (int i = 0; i < _variables.Count; i++)
                {
                    var row = _variables[i];
                    row.SetErrorInName(CheckVariableName(i, row.Name));
                    allValid &= row.IsValid;
                }
            }
            return allValid;
        }

        /// <summary>
        /// A validator link that claims lookups for controls resolving to this list's host and
        /// passes all other lookups to the parent chain through base.
        /// </summary>
        internal class MyValidator : ValidatorInEditorContextAggregate
        {
            VariablesListControl _varCtrl;

            public MyValidator(VariablesListControl varCtrl, IValidatorInEditorContext parent) : base(parent)
            {
                _varCtrl = varCtrl;
            }

            private bool IsMyControl(string controlName)
            {
                string pageOrContentName;
                string controlOrContentName;

                var editor = PageEditor.EditorControl;
                // SplitControlName splits the name into a page-or-content part and a
                // control-or-content part; each part may be empty.
                MCSourceToFixedControlProperty.SplitControlName(controlName, out pageOrContentName, out controlOrContentName);
                // An empty page part, or one equal to the current page, means the current page.
                // Then an empty control part, or the page host's name, matches only if this list
                // belongs to the page host, and any other part must equal this host's ContentName,
                // ignoring case.
                if (string.IsNullOrEmpty(pageOrContentName) || pageOrContentName == editor.Page.Name)
                {
                    var host = _varCtrl.DataContext as ContentHost;
                    if (string.IsNullOrEmpty(controlOrContentName) || controlOrContentName.Equals(editor.PageHost.ContentName, StringComparison.OrdinalIgnoreCase))
                        return host == editor.PageHost;
                    else
                        return host != null && string.Equals(controlOrContentName, host.ContentName, StringComparison.OrdinalIgnoreCase);
                }

                return false;
            }

            /// <summary>
            /// For a claimed control, the answer comes only from this list; an unknown name adds a
            /// localized error, with placeholder text for a null name, and returns false without
            /// asking base.
            /// </summary>
            public override bool HasControlVariable(string controlName, string variableName, out VariableType valueType, List<string> errorReport)
            {
                if (IsMyControl(controlName))
                {
                    if (IsMyVar(controlName, variableName, out valueType))
                        return true;

                    errorReport.SafeAdd(string.Format(Jalvador.TGDLib.Properties.Localizable.StrUnknownVariableX, variableName ?? Jalvador.HMIComponents.Properties.Localizable.Str_Unspecified_));
                    return false;
                }

                return base.HasControlVariable(controlName, variableName, out valueType, errorReport);
            }

            /// <summary>
            /// A variable wins over a property with the same name. The property lookup gets a null
            /// report, so only the combined "property or variable" message is added.
            /// </summary>
            public override bool HasControlPropertyOrVariable(string controlName, string propVarName, bool bindableOnly, out VariableType valueType, out bool isVariable, List<string> errorReport)
            {
                if (IsMyControl(controlName))
                {
                    if (IsMyVar(controlName, propVarName, out valueType))
                    {
                        isVariable = true;
                        return true;
                    }
                    isVariable = false;
                    if (base.HasControlProperty(controlName, propVarName, bindableOnly, out valueType, null))
                        return true;

                    errorReport.SafeAdd(string.Format(Jalvador.TGDLib.Properties.Localizable.StrUnknownPropertyOrVariableX, propVarName ?? Jalvador.HMIComponents.Properties.Localizable.Str_Unspecified_));
                    return false;
                }

                return base.HasControlPropertyOrVariable(controlName, propVarName, bindableOnly, out valueType, out isVariable, errorReport);
            }

            private bool IsMyVar(string controlName, string propVarName, out VariableType valueType)
            {
                // Takes the first row whose name matches, ignoring case. A missing row, or one
                // without TypeInfo, passes null to TypeToVariableType, and that result is still
                // written to valueType.
                var v = _varCtrl.Variables.FirstOrDefault(v1 => string.Equals(v1.Name, propVarName, StringComparison.OrdinalIgnoreCase));
                valueType = UserVariableBase.TypeToVariableType(v == null || v.TypeInfo == null ? null: v.TypeInfo.Type);
                return v != null;
            }

            public override IEnumerable<Tuple<string, string, object>> EnumVariablesOfControl(string controlName, object marker)
            {
                if (IsMyControl(controlName))
                    return _varCtrl.Variables.Select(v => Tuple.Create(v.Name, v.TypeInfo.Type.FullName, marker));
                else
                    return base.EnumVariablesOfControl(controlName, marker);
            }
        }

        private void NameTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var row = sender.GetDataContext<VarEntry>();
            if (row != null && _variables != null)
            {
                var ctrl = sender as TextBox;
                if (ctrl != null)
                {
                    // The text has been changed, verify the name
                    int index = _variables.IndexOf(row);
                    // The trimmed text in the TextBox is what gets checked, and its error is
                    // stored on the row being edited.
                    row.SetErrorInName(CheckVariableName(index, ctrl.Text.Trim()));

                    // Check in other items if this new name is not anymore duplicated
                    for (int i = 0; i < _variables.Count; i++)
                    {
                        var row2 = _variables[i];
                        // Only rows that are already invalid are checked again, so a rename that
                        // removes a duplicate clears the other row's error. A valid row that now
                        // equals the new text is flagged only when CheckAllValid runs.
                        if (row2 != row && !row2.IsValid)
                            row2.SetErrorInName(CheckVariableName(i, row2.Name));
                    }
                    RaiseModified();
                }
            }
        }

        public bool DirectEdit
        {
            get { return (bool)GetValue(DirectEditProperty); }
            set { SetValue(DirectEditProperty, value); }
        }
        public static readonly DependencyProperty DirectEditProperty = DependencyProperty.Register("DirectEdit", typeof(bool), typeof(VariablesListControl), new PropertyMetadata(BoxedBool.False, OnDirectEdit_Changed));
        private static void OnDirectEdit_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        public bool ConvertTextToDefinitions(bool defferedValidation)
        {
            return false;
        }

        #region UI element helpers
        /// <summary>
        /// Finds the DataGridTemplateColumn whose CellTemplate is the same object as the resource
        /// under columTemplate, then returns that row's cell. It returns null if the row is not
        /// listed, the key has no resource, or no column uses that template.
        /// </summary>
        UIElement GetCellContent(VarEntry var, string columTemplate)
        {
            int i = _variables.IndexOf(var);
            if (i < 0)
                return null;
            var template = Resources[columTemplate];
            if (template != null)
            {
                int col = -1;
                for (int j = 0; j < __List.Columns.Count; j++)
                {
                    var curCol = __List.Columns[j] as DataGridTemplateColumn;
                    if (curCol != null && curCol.CellTemplate == template)
                    {
                        col = j;
                        break;
                    }
                }
                if (col < 0)
                    return null;
                return GetCell(i, col, __List);
            }
            return null;
        }

        DataGridCell GetCell(int row, int column, DataGrid dataGrid)
        {
            // GetRow may scroll the row into view so that its container is generated.
            var rowContainer = GetRow(row, dataGrid);

            if (rowContainer != null)
            {
                DataGridCellsPresenter presenter = GetVisualChild<DataGridCellsPresenter>(rowContainer);
                // if the row not exists, apply template would build it
                if (presenter == null)
                {
                    // Applying the template builds the row's visual tree, so the presenter can be
                    // found on the second search.
                    rowContainer.ApplyTemplate();
                    presenter = GetVisualChild<DataGridCellsPresenter>(rowContainer);
                }
                if (presenter != null)
                {
                    // try to get the cell 
                    var cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(column);

                    // if the cell not exists, scroll the cell into view
                    if (cell == null)
                    {
                        // A cell outside the view may have no container; scrolling its row and
                        // column into view generates one, and the result can still be null.
                        dataGrid.ScrollIntoView(rowContainer, dataGrid.Columns[column]);

                        // try again to get the cell
                        cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(column);
                    }
                    return cell;
                }
            }

            return null;
        }

        DataGridRow GetRow(int index, DataGrid dataGrid)
        {
            // A row outside the view may have no container; ScrollIntoView generates it for the
            // second try. index must be inside Items, because it is used to index Items directly.
            var row = (DataGridRow)dataGrid.ItemContainerGenerator.ContainerFromIndex(index);

            // try to get the row, if the row doesn't exist
            if (row == null)
            {
                dataGrid.ScrollIntoView(dataGrid.Items[index]);
                row = (DataGridRow)dataGrid.ItemContainerGenerator.ContainerFromIndex(index);
            }

            return row;
        }

        /// <summary>
        /// Searches depth-first and returns the first descendant of type T, testing each child
        /// before its subtree; the parent itself is never tested, and it returns the default when
        /// nothing is found.
        /// </summary>
        static T GetVisualChild<T>(Visual parent) where T : Visual
        {
            T child = default(T);
            int n = (int)VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < n; i++)
            {
                Visual v = (Visual)VisualTreeHelper.GetChild(parent, i);
                child = v as T;
                if (child == null)
                {
                    child = GetVisualChild<T>(v);
                }
                if (child != null)
                {
                    break;
                }
            }
            return child;
        }
        #endregion

        /// <summary>
        /// Reads a search path whose first node must be "variable", with a string Selected that is
        /// the row's name. This match is exact and case-sensitive, unlike the name checks. A
        /// ValueChanged event node opens the action editor; otherwise a binding node opens the
        /// binding editor.
        /// </summary>
        internal void OpenSubEditor(List<SearchPath.Node> subElement, bool selectAsError)
        {
            int i = 0;
            if (subElement != null && subElement.Count > 0)
            {
                if (subElement[i].NodeName == "variable")
                {
                    string varName = subElement[i].Selected is string? (string)subElement[i].Selected: null;
                    var var = this.Variables.FirstOrDefault(x => x.Name == varName);
                    if (var != null)
                    {
                        if ((i = subElement.FindNodeIndex("event", "ValueChanged", 0)) >= 0)
                        {
                            i = subElement.FindNodeIndex("action", "#", 0);
                            int evIdx = -1;
                            // The action node must be past position 0, and its Selected must
                            // convert to an int, which becomes the selected index of the
                            // ActionList.
                            if (i > 0 && subElement[i].SelectedToInt(out evIdx))
                            {
                                UIElement cell = GetCellContent(var, "btnEventActionsIconButton");
                                if (var.ActionList != null)
                                    var.ActionList.SelectedItem = evIdx;
                                // The popup opens below the action button cell of the row; that
                                // cell can be null if it could not be found.
                                if (StaticCommands.Cmd_SetActionList.CanExecute(var, cell))
                                    PageEditor.OpenEventActionPopupEditor(var, cell, PlacementMode.Bottom, false, subElement, selectAsError, true);
                            }
                        }
                        else if ((i = subElement.FindNodeIndex("binding", null, 0)) >= 0)
                        {
                            // The cell is found now, and the deferred command receives both the
                            // row and this cell.
                            UIElement cell = GetCellContent(var, "dtVarBinding");
                            if (StaticCommands.Cmd_SetBinding.CanExecute(var, cell))
                                this.Dispatcher.BeginInvoke(new Action(() => StaticCommands.Cmd_SetBinding.Execute(var, cell)), DispatcherPriority.Background); // Let first the error result popup close, if it is already open
                        }
                    }
                }
            }
        }
    }
}
