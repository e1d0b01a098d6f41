using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// The axis parameters tool window, opened from the controller tree's axes entry: an
    /// AxisDataGrid with one row per parameter of the AxisParametersLayout and one column per
    /// active axis, filled from the controller's axis parameters cache while the tool is awake.
    /// AXISSTATUS is drawn by AxisParametersStatusVariableHelper; a double click on a DAC row opens
    /// the axis's DAC range popup.
    /// </summary>
    public partial class AxisParametersControl : UserControl, IToolControl
    {
        /// <summary>
        /// One parameter of the layout: its values, one per column of the grid.
        /// </summary>
        public class ParameterRow : NotifyPropertyChangedBase
        {
            public ParameterRow(AxisParametersLayout.Param param)
            {
                Param = param;
                Values = new ObservableCollection<string>();
            }

            public AxisParametersLayout.Param Param { get; private set; }

            public string Name
            {
                get { return Param.Name; }
            }

            public ObservableCollection<string> Values { get; private set; }
        }

        private class MyTool : ToolWithPeriodicUpdate<AxisParametersControl>
        {
            private readonly List<IDisposable> _updateLocks = new List<IDisposable>();
            private string[] _paramNames = new string[0];

            internal MyTool(AxisParametersControl control)
                : base(control, AxisParametersControl.Factory)
            {
                Title = StringTable.TitleAxisParametersTool;
                Rows = new ObservableCollection<ParameterRow>();
                Axes = new List<Axis>();
            }

            public ObservableCollection<ParameterRow> Rows { get; private set; }

            /// <summary>
            /// The axes of the grid's columns, in column order.
            /// </summary>
            public List<Axis> Axes { get; private set; }

            protected override void OnWakeUp()
            {
                // the rows and columns are in place (and their parameters in the cache) before the
                // base's first update
                Rows.Clear();
                foreach (var group in AxisParametersLayout.Instance.Groups.Where(g => g.IsVisible))
                {
                    foreach (var param in group.Params.Where(p => p.IsVisible))
                    {
                        Rows.Add(new ParameterRow(param));
                    }
                }
                _paramNames = Rows.Select(row => row.Name).ToArray();
                Controller.AxisParams.AddParameters(_paramNames);

                Axes.Clear();
                Axes.AddRange(Controller.Axes.OfType<Axis>().Where(axis => axis.IsActive));
                foreach (Axis axis in Axes)
                {
                    _updateLocks.Add(axis.GetUpdateLock());
                }
                foreach (ParameterRow row in Rows)
                {
                    foreach (Axis axis in Axes)
                    {
                        row.Values.Add(null);
                    }
                }
                Control.CreateAxisColumns(Axes);

                base.OnWakeUp();
            }

            protected override void OnHibernate()
            {
                base.OnHibernate();

                foreach (IDisposable updateLock in _updateLocks)
                {
                    updateLock.Dispose();
                }
                _updateLocks.Clear();
                Controller.AxisParams.RemoveParameters(_paramNames);
            }

            public override void AsyncUpdate(bool fullUpdate)
            {
                Axis first = Axes.FirstOrDefault();
                if (first == null)
                    return;
                AsyncHelper.AddAction(context =>
                {
                    // reads every axis held for update (the grid's), then shows what was read
                    first.SyncUpdate(fullUpdate, context);
                    Control.Dispatcher.BeginInvoke(new Action(RefreshValues));
                });
            }

            /// <summary>
            /// The layout's integer parameters are shown without the fraction the controller
            /// sends (AXISSTATUS as the bits its helper draws).
            /// </summary>
            private static string FormatValue(AxisParametersLayout.DisplayAs displayAs, string value)
            {
                double number;
                if (value == null || !double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                    return value;
                switch (displayAs)
                {
                    case AxisParametersLayout.DisplayAs.Int32:
                    case AxisParametersLayout.DisplayAs.Int64:
                        return ((long)number).ToString(CultureInfo.InvariantCulture);
                    case AxisParametersLayout.DisplayAs.UInt32:
                    case AxisParametersLayout.DisplayAs.UInt64:
                        return ((ulong)number).ToString(CultureInfo.InvariantCulture);
                    default:
                        return value;
                }
            }

            private void RefreshValues()
            {
                if (IsHibernated)
                    return;
                foreach (ParameterRow row in Rows)
                {
                    for (int i = 0; i < Axes.Count && i < row.Values.Count; i++)
                    {
                        ParamInfo info = Controller.AxisParams.GetParamInfo(row.Name, Axes[i].Index);
                        string value = FormatValue(row.Param.DisplayAs, info == null ? null : info.Value);
                        if (row.Values[i] != value)
                            row.Values[i] = value;
                    }
                }
            }
        }

        private static ToolPositionSettings _defaultPosition = new ToolPositionSettings(DockHint.Right);

        public static ToolFactory<AxisParametersControl> Factory { get; } = new ToolFactory<AxisParametersControl>(_defaultPosition);

        private readonly MyTool _tool;
        private readonly AxisParametersStatusVariableHelper _statusHelper = new AxisParametersStatusVariableHelper();
        private readonly AxisParamDACRangePopup.DACRangeCollection _recentDACRanges = new AxisParamDACRangePopup.DACRangeCollection();

        public AxisParametersControl()
        {
            InitializeComponent();
            DataContext = _tool = new MyTool(this);
        }

        /// <summary>
        /// One column per axis after the parameter names' column; a cell shows the row's value of
        /// its axis, and edits it in a text box that starts from that value (the periodic update
        /// does not overwrite what is typed).
        /// </summary>
        private void CreateAxisColumns(IList<Axis> axes)
        {
            while (__dataGrid.Columns.Count > 1)
            {
                __dataGrid.Columns.RemoveAt(1);
            }
            for (int i = 0; i < axes.Count; i++)
            {
                string path = string.Format("Values[{0}]", i);
                var text = new FrameworkElementFactory(typeof(TextBlock));
                text.SetBinding(TextBlock.TextProperty, new Binding(path) { NotifyOnTargetUpdated = true });
                text.AddHandler(Binding.TargetUpdatedEvent, new EventHandler<DataTransferEventArgs>(OnValueTargetUpdated));
                var edit = new FrameworkElementFactory(typeof(TextBox));
                edit.SetBinding(TextBox.TextProperty, new Binding(path) { Mode = BindingMode.OneTime });
                __dataGrid.Columns.Add(new DataGridTemplateColumn
                {
                    Header = axes[i].FriendlyNameWithIndex,
                    CellTemplate = new DataTemplate { VisualTree = text },
                    CellEditingTemplate = new DataTemplate { VisualTree = edit },
                });
            }
        }

        private void OnValueTargetUpdated(object sender, DataTransferEventArgs e)
        {
            var textBlock = sender as TextBlock;
            var row = textBlock == null ? null : textBlock.DataContext as ParameterRow;
            if (row != null)
            {
                _statusHelper.OnTargetUpdated(textBlock, e, row.Name, ToolValueState.Normal, textBlock.Text);
            }
        }

        /// <summary>
        /// The layout's read-only parameters (ATYPE, AXISSTATUS) don't edit.
        /// </summary>
        private void OnDataGridBeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            e.Cancel = ((ParameterRow)e.Row.Item).Param.IsReadOnly;
        }

        /// <summary>
        /// A committed value is sent for the column's axis ("NAME AXIS(n) = value"); the cell shows
        /// the controller's value at the next periodic update.
        /// </summary>
        private void OnDataGridCellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            var row = e.Row.Item as ParameterRow;
            var textBox = e.EditingElement.FindVisualChildByType<TextBox>(true, true);
            int axisColumn = __dataGrid.Columns.IndexOf(e.Column) - 1;
            if (e.EditAction != DataGridEditAction.Commit || row == null || textBox == null || string.IsNullOrEmpty(textBox.Text) || axisColumn < 0 || axisColumn >= _tool.Axes.Count)
                return;

            string name = row.Name;
            string value = textBox.Text;
            int axisIndex = _tool.Axes[axisColumn].Index;
            _tool.AsyncHelper.AddAction(context =>
            {
                if (!AxisManipulate.ExecuteSet(_tool.Controller.CommandQueue, name, axisIndex, value, context))
                    Logger.LogMessage(LogMessageType.Error, StringTable.ErrFiledToSetNewValue + ": " + context.ErrorStringOrCancelReason());
            });
        }

        /// <summary>
        /// A double click on an axis's DAC value opens the popup that sets the axis's DAC range.
        /// </summary>
        private void OnDataGridMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var cell = (e.OriginalSource as DependencyObject).FindVisualParent<DataGridCell>();
            var row = cell == null ? null : cell.DataContext as ParameterRow;
            int axisColumn = cell == null ? -1 : __dataGrid.Columns.IndexOf(cell.Column) - 1;
            if (row == null || !row.Name.StartsWith("DAC", StringComparison.OrdinalIgnoreCase) || axisColumn < 0 || axisColumn >= _tool.Axes.Count)
                return;

            var popup = new AxisParamDACRangePopup(_recentDACRanges);
            popup.SetAxis(_tool.Axes[axisColumn]);
            popup.PlacementTarget = cell;
            popup.IsOpen = true;
            e.Handled = true;
        }

        public ITool Tool
        {
            get { return _tool; }
        }

        public IInputElement DefaultFocusedElement
        {
            get { return __dataGrid; }
        }

        public string HelpKeyword
        {
            get { return @"AxisParameters"; }
        }
    }
}
