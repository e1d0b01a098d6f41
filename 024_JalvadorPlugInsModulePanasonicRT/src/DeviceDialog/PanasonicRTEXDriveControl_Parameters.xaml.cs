/*
 * Code-behind for the parameter panel: a filtered DataGrid of drive parameters, an HTML
 * description pane, and buttons for defaults and for storing to EEPROM. The rows come from a
 * CollectionViewSource in the XAML resources, and the filter control supplies its filter. Only the
 * value column is editable. A finished edit is validated, sent through the tool and checked by
 * reading the value back, and the grid's own edit is always discarded. Column widths across five
 * columns use the same record, cap and deferred re-layout scheme as the monitor panel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml;
using Jalvador.PlugIns.ModulePanasonicRTEX.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.PlugIns.ModulePanasonicRTEX.DeviceDialog {
    /// <summary>
    /// Panel to display Parameters
    /// </summary>
    public partial class PanasonicRTEXDriveControl_Parameters : UserControl {
        #region Declarations
        /// <summary>
        /// Also set as DataContext; it holds the Params collection, the selection state and the
        /// pending-EEPROM flag that this panel updates.
        /// </summary>
        private PanasonicRTEXDriveControl.MyTool _tool;
        /// <summary>
        /// The view taken from the keyParams resource; it is refreshed when the filter changes.
        /// </summary>
        private ICollectionView _paramsView;
        private string _parameterDisplayStyle = string.Empty;
        /// <summary>
        /// Set to false while UpdateParamColumnWidths runs, so the width changes it makes do not
        /// queue another pass.
        /// </summary>
        bool _notInUCW = true;
        private static DependencyPropertyDescriptor dpdWidth =
            DependencyPropertyDescriptor.FromProperty(DataGridColumn.WidthProperty, typeof(DataGridColumn));
        private static DependencyPropertyDescriptor dpdActualWidth =
            DependencyPropertyDescriptor.FromProperty(DataGridColumn.ActualWidthProperty, typeof(DataGridColumn));
        
        /// <summary>
        /// Holds the last ActualWidth for each followed column. OnColumnActualWidthChanged fills
        /// it, and the re-layout reads it back when pinning widths.
        /// </summary>
        Dictionary<DataGridColumn, double> _columnSizes = new Dictionary<DataGridColumn, double>();
        /// <summary>
        /// These caps, computed in CalcColumnSizes, apply to the range and units columns while they
        /// are in Auto mode.
        /// </summary>
        double _maxRangeSize;
        double _maxUnitsSize;
        DataGridColumn[] _columnsToFollow;
        #endregion Declarations

        #region Construction/Destruction
        /// <summary>
        /// The named columns exist only after InitializeComponent, and the stylesheet must be
        /// loaded before the first description page. The keyParams lookup expects a
        /// CollectionViewSource in the grid's resources; if none is found, the View access throws.
        /// </summary>
        public PanasonicRTEXDriveControl_Parameters(PanasonicRTEXDriveControl.MyTool tool) {
            DataContext = _tool = tool;
            InitializeComponent();
            CalcColumnSizes();
            _columnsToFollow = new DataGridColumn[] { __colParamName, __colParamRange, __colParamUnits, __colParamValue, __colParamDefault };

            _parameterDisplayStyle = GetDefaultParameterStyle();
            var cvs = __dgParams.TryFindResource("keyParams") as CollectionViewSource;
            _paramsView = cvs.View;
            _paramsView.Filter = __ParamsFilterControl.ParamsFilter;
            SetHTMLDescription(__dgParams, __wbParams);
        }
        #endregion Construction/Destruction

        #region Properties
        /// <summary>
        /// Exposes the same filtered view that the grid displays.
        /// </summary>
        public ICollectionView ParamsView { get { return _paramsView; } }

        #endregion Properties

        #region Event handlers

        /// <summary>
        /// Subscribes each column through the static descriptors. The owner must pair this with
        /// DetachToColumnValueChanges, and calling it twice adds each handler twice.
        /// </summary>
        public void AttachToColumnValueChanges() {
            foreach (DataGridColumn col in _columnsToFollow) {
                dpdWidth.AddValueChanged(col, OnColumnWidthChanged);
                dpdActualWidth.AddValueChanged(col, OnColumnActualWidthChanged);
            }
        }

        public void DetachToColumnValueChanges() {
            foreach (DataGridColumn col in _columnsToFollow) {
                dpdWidth.RemoveValueChanged(col, OnColumnWidthChanged);
                dpdActualWidth.RemoveValueChanged(col, OnColumnActualWidthChanged);
            }
        }

        /// <summary>
        /// Each sample string is measured unconstrained, and 9 is added. The range sample sets both
        /// the range column's width and its cap. The ten-digit sample, measured in the fixed-width
        /// font, sizes the value and default columns identically; for example, a measured 70 gives
        /// 79 for both.
        /// </summary>
        void CalcColumnSizes() {
            var noWidth = new Size(double.PositiveInfinity, double.PositiveInfinity);
            var stupidWidth = new TextBlock { Text = "0000000" };
            stupidWidth.Measure(noWidth);
            var dSize = stupidWidth.DesiredSize;
            __colParamUnits.Width = _maxUnitsSize = dSize.Width + 9;

            stupidWidth.Text = "0..-0000000000";
            stupidWidth.Measure(noWidth);
            dSize = stupidWidth.DesiredSize;
            __colParamRange.Width = _maxRangeSize = dSize.Width + 9;

            stupidWidth.Text = "0000000000";
            stupidWidth.FontFamily = Jalvador.SharedLibrary.Properties.SharedLibSettings.Default.FixedWidthFont;
            stupidWidth.Measure(noWidth);
            dSize = stupidWidth.DesiredSize;
            __colParamValue.Width = __colParamDefault.Width = dSize.Width + 9;
        }

        private void OnColumnActualWidthChanged(object obj, EventArgs args) {
            var col = obj as DataGridColumn;
            if (col == null) { return; }

            _columnSizes[col] = col.ActualWidth;
        }

        /// <summary>
        /// Acts only when a column becomes Auto. The range and units columns get their caps at
        /// once, and a single re-layout is queued unless one is already being applied.
        /// </summary>
        private void OnColumnWidthChanged(object obj, EventArgs args) {
            var col = obj as DataGridColumn;
            if (col == null) { return; }

            if (col.Width.IsAuto) {
                if (col == __colParamRange) { col.MaxWidth = _maxRangeSize; }
                if (col == __colParamUnits) { col.MaxWidth = _maxUnitsSize; }
                if (_notInUCW) {
                    DefferedUpdateColumnWidths(col);
                }
            }
        }

        DispatcherOperation _doDUCW;
        /// <summary>
        /// While an operation is pending, later requests are dropped, and the pass uses the column
        /// from the first request.
        /// </summary>
        private void DefferedUpdateColumnWidths(DataGridColumn column) {
            if (_doDUCW == null) {
                _doDUCW = Dispatcher.BeginInvoke(new Action(() => {
                    // Cleared before the work runs, so requests arriving afterwards can queue
                    // again.
                    _doDUCW = null;
                    UpdateColumnWidths(column);
                }));
            }
        }

        private void UpdateColumnWidths(DataGridColumn column) {
            UpdateParamColumnWidths(column);
        }

        /// <summary>
        /// Name is shrunk to 0 so the fixed columns can take their recorded widths, layout is
        /// forced so the skipped (auto) column measures its content, and that measured width is
        /// then pinned and its cap removed. Name goes back to star last so it takes the rest.
        /// Without a recorded size, the column's current ActualWidth is used.
        /// </summary>
        public void UpdateParamColumnWidths(DataGridColumn columnToSkip) {
            _notInUCW = false;
            __colParamName.Width = 0;
            SetColumnWidth(columnToSkip, __colParamValue);
            SetColumnWidth(columnToSkip, __colParamDefault);
            SetColumnWidth(columnToSkip, __colParamRange);
            SetColumnWidth(columnToSkip, __colParamUnits);
            __dgParams.UpdateLayout();
            if (columnToSkip != null) {
                double recordedWidth;
                columnToSkip.Width = _columnSizes.TryGetValue(columnToSkip, out recordedWidth) ? recordedWidth : columnToSkip.ActualWidth;
                columnToSkip.ClearValue(DataGridColumn.MaxWidthProperty);
            }
            __colParamName.Width = new DataGridLength(1.0, DataGridLengthUnitType.Star);
            _notInUCW = true;
        }

        /// <summary>
        /// Skips the column being re-measured and any column with no recorded width yet.
        /// </summary>
        private void SetColumnWidth(DataGridColumn columnToSkip, DataGridColumn columnToSet) {
            if (columnToSkip != columnToSet && _columnSizes.ContainsKey(columnToSet)) {
                columnToSet.Width = _columnSizes[columnToSet];
            }
        }

        /// <summary>
        /// Filter changed - update view
        /// </summary>
        /// <param name="sender">originating object</param>
        /// <param name="e">event args</param>
        private void ParamsFilterChanged(object sender, EventArgs e) {
            // Selection is cleared in both the grid and the tool's model before Refresh, so no row
            // hidden by the new filter stays selected. The first visible row is then selected,
            // which also raises SelectionChanged and updates the description.
            __dgParams.UnselectAll();
            _tool.UnselectAllParams();
            _paramsView.Refresh();
            __dgParams.SelectedIndex = 0;
        }

        /// <summary>
        /// Parameter text input has occurred - turn it into an edit
        /// </summary>
        /// <param name="sender">originating object</param>
        /// <param name="e">event args</param>
        private void Params_TextInput(object sender, TextCompositionEventArgs e) {
            // Typing while the current cell is in the value column opens the editor, so entry
            // starts with the first keystroke. Text input in other columns is ignored here.
            if (__dgParams.CurrentCell.Column == __colParamValue) {
                __dgParams.BeginEdit();
            }
        }

        /// <summary>
        /// Preparing cell for edit: if the editing element is a text box, select all of the text
        /// </summary>
        /// <param name="sender">originating object</param>
        /// <param name="e">event args</param>
        private void Params_PreparingCellForEdit(object sender, DataGridPreparingCellForEditEventArgs e) {
            // FindVisualChildByType looks for a TextBox in the editing element. Selecting all of
            // its text lets typed input replace the old value.
            TextBox box = e.EditingElement.FindVisualChildByType<TextBox>(true);
            if (box != null) {
                box.SelectAll();
            }
        }

        /// <summary>
        /// Handles the end of an edit in the value column. An unchanged value stops here; the
        /// comparison ignores case, so 0x1A against 0x1a counts as unchanged. Otherwise the tool
        /// applies the edit, and the read-back value is then checked against the typed text.
        /// </summary>
        private void Params_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e) {
            if (e.EditAction == DataGridEditAction.Cancel) {
                return;
            }
            
            try {
                DataGridColumn col = e.Column;
                if (col != __colParamValue) { return; }

                DataGridRow row = e.Row;
                if (row == null) { return; }

                var driveValue = row.Item as ParamValue;
                if (driveValue == null) { return; }
                
                string oldValue = driveValue.Value;
                string newValue = driveValue.EditValue;

                if (string.Equals(oldValue, newValue, StringComparison.InvariantCultureIgnoreCase)) {
                    return;
                }

                // Range checking runs only when the info item is a valueInfo_i. An out-of-range
                // value needs an explicit Yes, with No as the default; any other answer abandons
                // the edit.
                var valueInfo = driveValue.Info.Item as valueInfo_i;
                if (valueInfo != null) {
                    if (!valueInfo.IsValidValue(driveValue.EditValue)) {
                        if (MPMessageBox.Show(MPMessageBox.Outlook.Red, Window.GetWindow(this),
                                Localizable.StrValueOutOfRange,
                                String.Format(Localizable.StrNewValue_0_IsNotInRange_1___,
                                    driveValue.EditValue, valueInfo.rangeAsString),
                                Pelrorix.Windows.Controls.TaskDialogButton.YesNo,
                                Pelrorix.Windows.Controls.TaskDialogResult.No, true) != Pelrorix.Windows.Controls.TaskDialogResult.Yes) {
                            return;
                        }
                    }
                }
                _tool.ApplyEditedValue(driveValue);

                //If still not changed, let the user know their new value failed (in case no exception was thrown)
                if (!string.Equals(driveValue.Value, newValue, StringComparison.InvariantCultureIgnoreCase)) {
                    MPMessageBox.Show(MPMessageBox.Outlook.Error, Window.GetWindow(this),
                        Localizable.StrApplyValueFailed, string.Format(Localizable.StrFailedToApplyNewValue_0_, driveValue.EditValue), true);
                }

                // Compared with the original value rather than the typed text. Any change, even
                // one that differs from what was typed, marks EEPROM writes as pending and
                // recomputes the non-default flags.
                if (!string.Equals(oldValue, driveValue.Value, StringComparison.InvariantCultureIgnoreCase)) {
                    _tool.PendingWritesToEEPROM = true;
                    _tool.UpdateNonDefaultFlags(false);
                }
            }
            finally {
                // Runs on every path, including the early returns. The row edit is cancelled and
                // the event is marked cancelled, so the grid commits nothing itself, and values
                // reach the drive only through ApplyEditedValue.
                __dgParams.CancelEdit(DataGridEditingUnit.Row);
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Starts out cancelled and re-allows editing only in the value column, on a row whose item
        /// is a ParamValue; every other cell is read-only.
        /// </summary>
        private void Params_BeginningEdit(object sender, DataGridBeginningEditEventArgs e) {
            e.Cancel = true;

            DataGridColumn col = e.Column;
            if (col != __colParamValue) { return; }

            DataGridRow row = e.Row;
            if (row == null) { return; }

            var driveValue = row.Item as ParamValue;
            if (driveValue == null) { return; }

            e.Cancel = false;
        }

        /// <summary>
        /// OriginalSource filters out SelectionChanged events bubbling from selectors inside cells.
        /// Added and removed items get IsSelected mirrored on each DriveValue before the tool
        /// recomputes its non-default flags.
        /// </summary>
        private void Params_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (e.OriginalSource == __dgParams) {
                SetHTMLDescription(__dgParams, __wbParams);
                SetSelection(e.AddedItems, true);
                SetSelection(e.RemovedItems, false);
                _tool.UpdateNonDefaultFlags(false);
            }
        }

        /// <summary>
        /// Items that are not DriveValue instances are skipped.
        /// </summary>
        private void SetSelection(System.Collections.IList items, bool isSelected) {
            foreach (var value in items) {
                var driveValue = value as DriveValue;
                if (driveValue != null) { driveValue.IsSelected = isSelected; }
            }
        }

        /// <summary>
        /// Reads the embedded stylesheet resource as text. If the resource is missing or any
        /// exception occurs, the result is an empty string and the style block stays empty.
        /// </summary>
        protected string GetDefaultParameterStyle() {
            var result = string.Empty;
            try {
                var stylestream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Jalvador.PlugIns.ModulePanasonicRTEX.XMLData.RefStyles.DriveParamStyle.css");
                if (stylestream != null) {
                    using (var sr = new StreamReader(stylestream)) {
                        if (sr != null) {
                            result = sr.ReadToEnd();
                        }
                    }
                }
            }
            catch (Exception) {
            }
            return result;
        }

        /// <summary>
        /// The group column is also collapsed when no drive is set.
        /// </summary>
        public void OnDriveInitialized() {
            //Update visibility of the param group column accordingly
            __colParamGroup.Visibility = _tool.Drive != null && _tool.Drive.HasParamGroups
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        /// <summary>
        /// Builds the same page as the monitor panel. One selected ParamDriveValue with a
        /// description shows that description, and several selected rows show the localized
        /// multiple-selection text. Anything else gives an empty body. Strings are appended as is,
        /// and xhtmlDescription_t elements add their outer XML.
        /// </summary>
        private void SetHTMLDescription(DataGrid dg, WebBrowser browser) {
            if (browser == null) { return; }

            var values = dg == null ? null : dg.SelectedItems;
            var value = values != null && values.Count == 1 ? values[0] as ParamDriveValue : null;

            var content = value == null || value.Info == null || value.Info.description == null
                ? values == null || values.Count <= 1 ? null : Localizable.StrMultipleItemsSelected
                : value.Info.description.Item;
            var descriptionStr = new StringBuilder();
            descriptionStr.Append("<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.1 Strict//EN\">\n");
            descriptionStr.Append("  <html>\n");
            descriptionStr.Append("    <head>\n");
            descriptionStr.Append("      <meta content=\"text/html; charset=utf-8\"\n");
            descriptionStr.Append("http-equiv=\"content-type\">\n");
            descriptionStr.Append("      <title>Parameter Information</title>\n");
            descriptionStr.Append("      <style type=\"text/css\">\n");
            descriptionStr.Append(_parameterDisplayStyle);
            descriptionStr.Append("      </style>\n");
            descriptionStr.Append("    </head>\n");
            descriptionStr.Append("  <body>\n");
            var str = content as string;
            if (str != null) {
                descriptionStr.Append(str);
            } else {
                var xhtml = content as xhtmlDescription_t;
                if (xhtml != null && xhtml.Any != null) {
                    foreach (XmlElement xml in xhtml.Any) {
                        descriptionStr.Append(xml.OuterXml);
                    }
                }
            }
            descriptionStr.Append("  </body>\n");
            descriptionStr.Append("</html>\n");

            browser.NavigateToString(descriptionStr.ToString());
        }
        #endregion Event handlers

        #region Updates

        /// <summary>
        /// Refreshes the tool's Params values over the context. Unlike the monitor panel, it passes
        /// false as the second argument to UpdateValues. It returns true in every case.
        /// </summary>
        public bool UpdateStatus(Jalvador.CommunicationsLibrary.ICommunicationsContext context, bool fullUpdate) {
            _tool.UpdateValues(_tool.Params, false, context);
            return true;
        }

        public void UpdateValuesVisibility() {
           __dgParams.UpdateValuesVisibility(_tool.Params);
        }
        #endregion

        /// <summary>
        /// Passes the command text to the tool unchanged and then clears the pending-EEPROM flag
        /// that applied edits set.
        /// </summary>
        private void StoreInEEPROM_Click(object sender, RoutedEventArgs e) {
            _tool.ExecuteAxisCommand("DRIVE_WRITE(128,0)");
            _tool.PendingWritesToEEPROM = false;
        }

        /// <summary>
        /// The two default buttons differ only in the flag they pass to SetValuesToDefault.
        /// </summary>
        private void SetAllToDefault_Click(object sender, RoutedEventArgs e) {
            _tool.SetValuesToDefault(true);
        }

        private void SetSelectedToDefault_Click(object sender, RoutedEventArgs e) {
            _tool.SetValuesToDefault(false);
        }

    }
}
