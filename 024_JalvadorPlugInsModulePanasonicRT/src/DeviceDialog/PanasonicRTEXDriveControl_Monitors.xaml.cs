/*
 * Code-behind for a WPF panel that lists drive monitor values in a DataGrid and shows the selected
 * entry's description in a WebBrowser. At construction it measures sample text to set starting
 * widths for the value and units columns. It also loads a CSS stylesheet once from an embedded
 * resource, and every description page embeds it. After AttachToColumnValueChanges, the panel
 * records width changes on the followed columns. A column set back to Auto triggers one deferred
 * re-layout on the dispatcher, which pins the widths again and returns Name to star sizing.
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
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml;
using Jalvador.CommunicationsLibrary;
using Jalvador.PlugIns.ModulePanasonicRTEX.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.PlugIns.ModulePanasonicRTEX.DeviceDialog {
    /// <summary>
    /// Interaction logic for PanasonicRTEXDriveControl_Monitors.xaml
    /// </summary>
    public partial class PanasonicRTEXDriveControl_Monitors : UserControl {
        #region Declarations
        /// <summary>
        /// Also set as DataContext for the XAML bindings; UpdateStatus refreshes its Monitors
        /// collection.
        /// </summary>
        private PanasonicRTEXDriveControl.MyTool _tool;

        /// <summary>
        /// Static descriptors shared by every instance; they subscribe to Width and ActualWidth
        /// changes on individual columns through AddValueChanged.
        /// </summary>
        private static DependencyPropertyDescriptor dpdWidth =
            DependencyPropertyDescriptor.FromProperty(DataGridColumn.WidthProperty, typeof(DataGridColumn));
        private static DependencyPropertyDescriptor dpdActualWidth =
            DependencyPropertyDescriptor.FromProperty(DataGridColumn.ActualWidthProperty, typeof(DataGridColumn));

        /// <summary>
        /// Holds the last ActualWidth seen for each followed column, and UpdateMonitorColumnWidths
        /// restores widths from it. A column stays absent until layout reports a width for it, so
        /// SetColumnWidth leaves that column alone.
        /// </summary>
        Dictionary<DataGridColumn, double> _columnSizes = new Dictionary<DataGridColumn, double>();
        /// <summary>
        /// The units column is capped at this width while it is in Auto mode, until the re-layout
        /// clears the cap.
        /// </summary>
        double _maxRangeSize;
        double _maxUnitsSize;

        DataGridColumn[] _columnsToFollow;
 
        private string _parameterDisplayStyle = string.Empty;

        #endregion Declarations

        #region Construction/Destruction
        /// <summary>
        /// InitializeComponent must run before CalcColumnSizes and before the column array is
        /// built, because the named columns exist only afterwards. The stylesheet is loaded before
        /// the first SetHTMLDescription because each page embeds it.
        /// </summary>
        public PanasonicRTEXDriveControl_Monitors(PanasonicRTEXDriveControl.MyTool tool) {
            DataContext = _tool = tool;
            InitializeComponent();
            CalcColumnSizes();
            _columnsToFollow = new DataGridColumn[] { __colMonitorName, __colMonitorValue, __colMonitorUnits };

            _parameterDisplayStyle = GetDefaultParameterStyle();

            SetHTMLDescription(__dgMonitors, __wbMonitors);
        }
        #endregion Construction/Destruction

        #region Properties
        #endregion Properties

        #region Change Handlers
        /// <summary>
        /// The constructor does not call this, so the owner must call it, paired with
        /// DetachToColumnValueChanges, which removes the same handlers. Calling it twice adds each
        /// handler twice.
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
        /// Each sample string is measured in an unconstrained TextBlock, and 9 is added to the
        /// result. For example, if the seven-character sample measures 49, the units column width
        /// and its cap both become 58. The fixed-width font is set only before the last
        /// measurement, so the first two samples use the default font.
        /// </summary>
        void CalcColumnSizes() {
            var noWidth = new Size(double.PositiveInfinity, double.PositiveInfinity);
            var stupidWidth = new TextBlock { Text = "0000000" };
            stupidWidth.Measure(noWidth);
            var dSize = stupidWidth.DesiredSize;
            __colMonitorUnits.Width = _maxUnitsSize = dSize.Width + 9;

            stupidWidth.Text = "0..-0000000000";
            stupidWidth.Measure(noWidth);
            dSize = stupidWidth.DesiredSize;
            _maxRangeSize = dSize.Width + 9;

            stupidWidth.Text = "0000000000";
            stupidWidth.FontFamily = Jalvador.SharedLibrary.Properties.SharedLibSettings.Default.FixedWidthFont;
            stupidWidth.Measure(noWidth);
            dSize = stupidWidth.DesiredSize;
            __colMonitorValue.Width = dSize.Width + 9;
        }

        /// <summary>
        /// Records every ActualWidth change, so a later re-layout can put back the width the column
        /// last had.
        /// </summary>
        private void OnColumnActualWidthChanged(object obj, EventArgs args) {
            var col = obj as DataGridColumn;
            if (col == null) { return; }
            _columnSizes[col] = col.ActualWidth;
        }

        /// <summary>
        /// Set to false while UpdateMonitorColumnWidths is changing widths, so the changes it makes
        /// do not schedule another pass.
        /// </summary>
        private bool _notInUCW = true;

        /// <summary>
        /// Acts only when a column is switched to Auto. The units column is capped at its measured
        /// size at once, before the deferred pass runs.
        /// </summary>
        private void OnColumnWidthChanged(object obj, EventArgs args) {
            var col = obj as DataGridColumn;
            if (col == null) { return; }

            if (col.Width.IsAuto) {
                if (col == __colMonitorUnits) { col.MaxWidth = _maxUnitsSize; } 
                if (_notInUCW) {
                    DefferedUpdateColumnWidths(col);
                }
            }
        }

        DispatcherOperation _doDUCW;
        /// <summary>
        /// While an operation is pending, later requests are dropped. Several Auto changes
        /// therefore collapse into one pass, which uses the column from the first request.
        /// </summary>
        private void DefferedUpdateColumnWidths(DataGridColumn column) {
            if (_doDUCW == null) {
                _doDUCW = Dispatcher.BeginInvoke(new Action(() => {
                    // Cleared before the update runs, so requests arriving after this point can
                    // queue a new pass.
                    _doDUCW = null;
                    UpdateColumnWidths(column);
                }));
            }
        }

        /// <summary>
        /// Ignores a column that is no longer in the grid by the time the deferred call runs.
        /// </summary>
        private void UpdateColumnWidths(DataGridColumn column) {
            if (__dgMonitors.Columns.Contains(column)) {
                UpdateMonitorColumnWidths(column);
            }
        }

        /// <summary>
        /// Name is set to 0 before the layout pass, so the auto column is measured without the star
        /// column's space. The recorded widths are then restored, the skipped column is pinned to
        /// its measured width, and Name goes back to star last. Without a recorded size, the
        /// column's current ActualWidth is used.
        /// </summary>
        public void UpdateMonitorColumnWidths(DataGridColumn columnToSkip) {
            _notInUCW = false;
            __colMonitorName.Width = 0;
            __dgMonitors.UpdateLayout();
            SetColumnWidth(columnToSkip, __colMonitorValue);
            SetColumnWidth(columnToSkip, __colMonitorUnits);
            if (columnToSkip != null) {
                double recordedWidth;
                columnToSkip.Width = _columnSizes.TryGetValue(columnToSkip, out recordedWidth) ? recordedWidth : columnToSkip.ActualWidth;
                columnToSkip.ClearValue(DataGridColumn.MaxWidthProperty);
            }
            __colMonitorName.Width = new DataGridLength(1.0, DataGridLengthUnitType.Star);
            _notInUCW = true;
        }

        /// <summary>
        /// Restores a recorded width to one column. The column being re-measured and any column
        /// with no recorded width are left as they are.
        /// </summary>
        private void SetColumnWidth(DataGridColumn columnToSkip, DataGridColumn columnToSet) {
            if (columnToSkip != columnToSet && _columnSizes.ContainsKey(columnToSet)) {
                columnToSet.Width = _columnSizes[columnToSet];
            }
        }

        /// <summary>
        /// OriginalSource is checked because SelectionChanged also bubbles up from selectors inside
        /// cells, not only from the grid.
        /// </summary>
        private void Monitors_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (e.OriginalSource == __dgMonitors) {
                SetHTMLDescription(__dgMonitors, __wbMonitors);
            }
        }

        /// <summary>
        /// Builds a full XHTML page and shows it with NavigateToString. If exactly one
        /// ParamDriveValue with a description is selected, the body holds that description's item.
        /// If several rows are selected, it holds the localized multiple-selection text. In every
        /// other case the body is empty.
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
            // A string item is appended as is; an xhtmlDescription_t adds the outer XML of each
            // element it holds.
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

        #endregion

        #region Updates
        /// <summary>
        /// Refreshes the tool's Monitors values over the given context and returns true in every
        /// case.
        /// </summary>
        public bool UpdateStatus(ICommunicationsContext context, bool fullUpdate) {
            _tool.UpdateValues(_tool.Monitors, true, context);

            return true;
        }

        public void UpdateValuesVisibility() {
            __dgMonitors.UpdateValuesVisibility(_tool.Monitors);
        }
        #endregion

        /// <summary>
        /// Reads the embedded stylesheet resource as text. If the resource is missing or any
        /// exception occurs while reading, the result is an empty string, and pages get an empty
        /// style block.
        /// </summary>
        protected string GetDefaultParameterStyle()
        {
            var result = string.Empty;
            try
            {
                var stylestream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Jalvador.PlugIns.ModulePanasonicRTEX.XMLData.RefStyles.DriveParamStyle.css");
                if (stylestream != null)
                {
                    using (var sr = new StreamReader(stylestream))
                    {
                        if (sr != null)
                        {
                            result = sr.ReadToEnd();
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return result;
        }
    }
}
