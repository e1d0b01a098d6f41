/*
 * Lets the user edit a ContentHost's custom variables in the __varList control and write them
 * back. LoadData must run before the dialog opens: it fills the list from the host, installs a
 * validator decorator, schedules asynchronous validation and stores the sub-element path. OnOpened
 * then hooks the list's Modified event and opens the sub-editor with that stored path.
 * ApplyAndClose checks the edits and replaces the host's variable list. OnClosed unhooks the event
 * and calls LoadData(null, null) to reset the dialog.
 */
using Jalvador.BaseLib;
using Jalvador.HMIComponents;
using Jalvador.HMIComponents.Editor;
using Jalvador.SharedLibrary;
using Jalvador.TGDLib;
using static Jalvador.TGDLib.SearchPath;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using UserVariable = Jalvador.HMIComponents.Editor.UserVariable;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// Interaction logic for VariablesPopup.xaml
    /// </summary>
    public partial class VariablesPopup
    {
        /// <summary>
        /// Set by LoadData and read by OnOpened, which passes it with _subElement to OpenSubEditor.
        /// </summary>
        private bool _selectAsError;
        private List<Node> _subElement;
        /// <summary>
        /// Built on the first error only and reused afterwards, so a later call keeps the message
        /// shown first.
        /// </summary>
        private IncompleteItemError _errorTooltipContent;
        /// <summary>
        /// Format pattern for new variable names; with an index of 2 it yields "var2".
        /// </summary>
        private const string DefaultVarName0 = "var{0}";

        public override string HelpKeyword
        {
            get { return "HMI/Custom_Properties"; }
        }

        public override IInputElement FocusTarget
        {
            get { return __varList; }
        }

        #region Internal methods

        public VariablesPopup()
        {
            SetDefaultLockedState(false, true);

            Title = Properties.Localizable.StrCustomProperties;

            InitializeComponent();

            // Binds the list's MinHeight to its own ActualHeight through GrowOnlyConverter, which
            // is seeded with the list's initial Height.
            __varList.SetBinding(MinHeightProperty, new Binding("ActualHeight") { Source = __varList, Converter = new GrowOnlyConverter() { StartValue = __varList.Height } });
        }

        #endregion // Internal methods

        #region Implementation

        private void OnVariablesModified(object sender, EventArgs e)
        {
            IsModified = true;
        }

        /// <summary>
        /// Runs the ApplyAndClose method in response to the Enter key.
        /// </summary>
        protected override void OnEnterPressed(KeyEventArgs e)
        {
            // In direct text-edit mode the list handles Enter itself, so the dialog is neither
            // applied nor closed.
            if (__varList != null && __varList.DirectEdit)
            { return; }

            var tb = Keyboard.FocusedElement as System.Windows.Controls.Primitives.TextBoxBase;
            // Moves focus off the focused text box first, so a text binding that uses WPF's
            // default LostFocus trigger pushes its value before ApplyAndClose reads the list.
            tb?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            _isClosedByKey = true;
            ApplyAndClose();
            e.Handled = true;
        }

        private void ShowErrorTooltip(string errorMessage = null)
        {
            if (_errorTooltipContent == null)
            {
                _errorTooltipContent = new IncompleteItemError(errorMessage ?? Properties.Localizable.StrIncompleteOrFaultyDefinition);
            }
            __content.Header.ShowErrorToolTip(_errorTooltipContent);
        }

        /// <summary>
        /// Applies any results and closes the dialog box.
        /// </summary>
        public override void ApplyAndClose()
        {
            if (__varList.DirectEdit)
            {
                // The typed text must first parse into variable definitions; on failure the error
                // tooltip appears and the dialog stays open.
                if (!__varList.ConvertTextToDefinitions(false))
                {
                    ShowErrorTooltip();
                    return;
                }
            }

            var validator = ValidatorHelper.GetValidator(__varList);
            // Falls back to the DataContext when it implements INamed; otherwise a null name is
            // passed to each validation.
            var contentNameNodeContext = ValidatorHelper.GetControlNameContext(this) ?? DataContext as INamed;
            var entries = __varList.Variables;
            // Stops at the first invalid entry, so nothing is written to the host unless every
            // entry passes.
            foreach (var varEntry in entries)
            {
                varEntry.ValidateAgainst(validator, contentNameNodeContext?.Name);
                if (!varEntry.IsValid)
                {
                    ShowErrorTooltip(null);
                    return;
                }
            }

            // When DataContext is not a ContentHost, nothing is written and the dialog is not
            // closed here.
            var ch = DataContext as ContentHost;
            if (ch != null)
            {
                if (!entries.Any())
                {
                    // If no variables, then reset list object to null
                    ch.Variables = null;
                    ForceClose(false);
                    return;
                }

                // Creates a new UserVariable for each entry from its name, type full name and
                // value, and copies its Binding and ActionList.
                ch.Variables = entries
                    .Select(v => new Jalvador.HMIComponents.Editor.UserVariable(ch, v.Name, v.TypeInfo.Type.FullName, v.Value)
                    { Binding = v.Binding, ActionList = v.ActionList })
                    .ToList();
                ForceClose(false);
            }
        }

        public void LoadData(ContentHost data, IValidatorInEditorContext validator, IEnumerable<Node> subElement = null, bool selectAsError = false)
        {
            DataContext = data;
            __varList.ClearAll();
            // With a null validator no decorator is installed, and the asynchronous validation
            // below is skipped.
            VariablesListControl.MyValidator validatorDecorator = validator==null ? null : new VariablesListControl.MyValidator(__varList, validator);
            ValidatorHelper.SetValidator(__varList, validatorDecorator);

            if (data != null)
            {
                foreach (UserVariable var in data.Variables)
                {
                    __varList.AddVariable(var.Name, var.Type.FullName, var.Value, var.Binding, var.ActionList, false);
                }

                if (validatorDecorator != null)
                {
                    AsyncValidationHelper.ScheduleValidation(__varList.Variables, validatorDecorator, data.ContentName, null);
                }
            }
            // Cleared after filling, so the loaded data does not count as a user change.
            IsModified = false;

            // Copies the sequence, so later changes to the caller's collection do not reach the
            // sub-editor.
            _subElement = subElement != null ? new List<Node>(subElement) : null;
            _selectAsError = selectAsError;
        }

        protected override void OnOpened(EventArgs e)
        {
            base.OnOpened(e);

            if (__varList != null)
            {
                __varList.Modified += new EventHandler(OnVariablesModified);
            }

            __varList.OpenSubEditor(_subElement, _selectAsError);
        }

        /// <summary>
        /// Gets the row through GetRow, then searches it for the cell presenter and applies the row
        /// template if the presenter is not built yet. If the cell is virtualized, it scrolls the
        /// cell into view and tries again. Returns null when the row or presenter cannot be found.
        /// </summary>
        private DataGridCell GetCell(int row, int column, DataGrid dataGrid)
        {
            var rowContainer = GetRow(row, dataGrid);
            if (rowContainer != null)
            {
                var presenter = GetVisualChild<System.Windows.Controls.Primitives.DataGridCellsPresenter>(rowContainer);

                // try to get the cell but it may possibly be virtualized
                if (presenter == null)
                {
                    rowContainer.ApplyTemplate();
                    presenter = GetVisualChild<System.Windows.Controls.Primitives.DataGridCellsPresenter>(rowContainer);
                }

                if (presenter != null)
                {
                    // try to get the cell but it may possibly be virtualized
                    var cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(column);
                    if (cell == null)
                    {
                        // now try to bring into view and retreive the cell
                        dataGrid.ScrollIntoView(rowContainer, dataGrid.Columns[column]);
                        cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(column);
                    }
                    return cell;
                }
            }

            return null;
        }

        /// <summary>
        /// The index must be valid for dataGrid.Items, because Items[index] is read when the row
        /// container does not exist yet.
        /// </summary>
        private DataGridRow GetRow(int index, DataGrid dataGrid)
        {
            // try to get the row but it may possibly be virtualized
            var row = (DataGridRow)dataGrid.ItemContainerGenerator.ContainerFromIndex(index);
            if (row == null)
            {
                // now try to bring into view and retreive the row
                dataGrid.ScrollIntoView(dataGrid.Items[index]);
                row = (DataGridRow)dataGrid.ItemContainerGenerator.ContainerFromIndex(index);
            }

            return row;
        }

        /// <summary>
        /// Depth-first search that returns the first descendant of type T, or null when none
        /// exists.
        /// </summary>
        private static T GetVisualChild<T>(Visual parent) where T : Visual
        {
            var child = default(T);

            var numVisuals = VisualTreeHelper.GetChildrenCount(parent);
            for (var i = 0; i < numVisuals; i++)
            {
                var v = (Visual)VisualTreeHelper.GetChild(parent, i);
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

        protected override void OnClosed(EventArgs e)
        {
            if (__varList != null)
            {
                __varList.Modified -= new EventHandler(OnVariablesModified);
            }

            base.OnClosed(e);

            // Clears the list, removes the validator and drops the sub-element path, so the next
            // LoadData starts from a clean state.
            LoadData(null, null);
        }

        public int GetItemCount()
        {
            return __varList.Variables.Count();
        }

        #endregion // Implementation

        private void ButtonCreate_Click(object sender, RoutedEventArgs e)
        {
            // Finds the lowest unused index starting at 1; with var1 and var3 present, var1
            // matches, so the loop moves to 2 and the new name is var2.
            var nextIndex = 1;
            var items = __varList.Variables;
            while (items.Any(x => x.Name == string.Format(DefaultVarName0, nextIndex)))
            {
                ++nextIndex;
            }

            // Defaults to a double of 0 when the list is empty or the last entry has no TypeInfo.
            // Otherwise the new variable takes the last entry's type and default value.
            var type = "System.Double";
            object defValue = (double)0;
            if (items.Any())
            {
                var info = items.Last().TypeInfo;
                if (info != null)
                {
                    type = info.Type.FullName;
                    defValue = info.DefaultValue;
                }
            }

            __varList.AddVariable(string.Format(DefaultVarName0, nextIndex), type, defValue, null, null, true);
        }
    }
}
