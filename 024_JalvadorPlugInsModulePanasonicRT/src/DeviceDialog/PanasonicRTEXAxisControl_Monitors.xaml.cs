/*
 * Shows an axis's monitor values in a data grid, with the value and units columns at fixed pixel
 * widths and the name column taking the rest. The constructor binds the model and measures sample
 * text to set the starting widths. After AttachToColumnValueChanges, the control watches width
 * changes on three columns. It records their actual widths, and when one of them switches to Auto
 * it queues a single relayout on the dispatcher. That relayout turns the auto-measured width back
 * into a fixed one. DetachToColumnValueChanges removes those handlers again.
 */
namespace Jalvador.PlugIns.ModulePanasonicRTEX.DeviceDialog
{

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;

	/// <summary>
	/// Interaction logic for PanasonicRTEXAxisControl_Monitors.xaml
	/// </summary>
	public partial class PanasonicRTEXAxisControl_Monitors : UserControl
	{

		private string _parameterDisplayStyle = string.Empty;

		/// <summary>
		/// False only while UpdateMonitorColumnWidths runs, so the width changes that method makes
		/// do not schedule another relayout.
		/// </summary>
		private bool _notInUCW = true;
		/// <summary>
		/// Last ActualWidth seen for each followed column, filled by OnColumnActualWidthChanged and
		/// read back when widths are restored.
		/// </summary>
		private Dictionary<DataGridColumn, double> _columnSizes = new Dictionary<DataGridColumn, double>();
		private double _maxRangeSize;
		private double _maxUnitsSize;

		private DataGridColumn[] _columnsToFollow;
		/// <summary>
		/// Pending deferred relayout; while it is non-null, further requests are dropped until it
		/// runs.
		/// </summary>
		private DispatcherOperation _doDUCW;

		/// <summary>
		/// Shared descriptors used to subscribe to Width and ActualWidth changes on individual
		/// column instances.
		/// </summary>
		private static DependencyPropertyDescriptor dpdWidth = DependencyPropertyDescriptor.FromProperty(DataGridColumn.WidthProperty, typeof(DataGridColumn));
		private static DependencyPropertyDescriptor dpdActualWidth = DependencyPropertyDescriptor.FromProperty(DataGridColumn.ActualWidthProperty, typeof(DataGridColumn));

		public PanasonicRTEXDriveControl.MyTool.AxisModel Model { get; private set; }

		public PanasonicRTEXAxisControl_Monitors(PanasonicRTEXDriveControl.MyTool.AxisModel model)
		{
			this.DataContext = this.Model = model;

			this.InitializeComponent();

			// Uses the named columns, so it must come after InitializeComponent.
			CalcColumnSizes();

			_columnsToFollow = new DataGridColumn[] { this.__colMonitorName, this.__colMonitorValue, this.__colMonitorUnits };

			PanasonicRTEXDriveControl.SetHTMLDescription(this.__dgMonitors, this.__wbMonitors);
		}

		#region Attaching Post Rendering Events

		/// <summary>
		/// Handlers are added per column and stay attached until DetachToColumnValueChanges removes
		/// them.
		/// </summary>
		public void AttachToColumnValueChanges()
		{
			foreach (var column in _columnsToFollow)
			{
				dpdWidth.AddValueChanged(column, OnColumnWidthChanged);
				dpdActualWidth.AddValueChanged(column, OnColumnActualWidthChanged);
			}
		}

		public void DetachToColumnValueChanges()
		{
			foreach (var column in _columnsToFollow)
			{
				dpdWidth.RemoveValueChanged(column, OnColumnWidthChanged);
				dpdActualWidth.RemoveValueChanged(column, OnColumnActualWidthChanged);
			}
		}
		#endregion
		#region Handle Dynamic Column Width

		private void CalcColumnSizes()
		{
			// An infinite available size lets each TextBlock report its full, unconstrained text
			// width.
			var size = new Size(double.PositiveInfinity, double.PositiveInfinity);
			var txt = new TextBlock() { Text = "0000000" };
			txt.Measure(size);

			var desiredSize = txt.DesiredSize;
			// Width is the sample's width plus 9 pixels, e.g. a 49-pixel sample gives 58. The same
			// value is kept as the MaxWidth cap applied when the column goes Auto.
			this.__colMonitorUnits.Width = _maxUnitsSize = desiredSize.Width + 9;

			txt.Text = "0..-0000000000";
			txt.Measure(size);
			desiredSize = txt.DesiredSize;
			_maxRangeSize = desiredSize.Width + 9;

			txt.Text = "0000000000";
			// The value column is measured in the fixed-width font from the shared settings, so
			// its width follows that font.
			txt.FontFamily = SharedLibrary.SharedLib_SettingsProxy.Default.FixedWidthFont;
			txt.Measure(size);
			desiredSize = txt.DesiredSize;
			this.__colMonitorValue.Width = desiredSize.Width + 9;
		}

		private void OnColumnActualWidthChanged(object obj, EventArgs args)
		{
			DataGridColumn column = obj as DataGridColumn;
			if (column == null)
				return;

			_columnSizes[column] = column.ActualWidth;
		}

		private void OnColumnWidthChanged(object obj, EventArgs args)
		{
			DataGridColumn column = obj as DataGridColumn;
			if (column == null)
			{
				return;
			}

			// Only a switch to Auto is handled; fixed widths set elsewhere pass through untouched.
			if (column.Width.IsAuto)
			{
				// Capping MaxWidth first keeps the units column's auto-size from growing past the
				// measured limit.
				if (column == this.__colMonitorUnits)
					column.MaxWidth = _maxUnitsSize;

				if (_notInUCW)
				{
					DefferedUpdateColumnWidths(column);
				}
			}
		}

		private void DefferedUpdateColumnWidths(DataGridColumn column)
		{
			if (_doDUCW == null)
			{
				// Deferring lets the grid finish its own layout pass first. Only the column from
				// the first request is captured; later requests while this one is queued are
				// ignored.
				this._doDUCW = Dispatcher.BeginInvoke(
						new System.Action(() =>
						{
							_doDUCW = null;
							UpdateColumnWidths(column);
							return;
						})
				);
			}
		}

		private void UpdateColumnWidths(DataGridColumn column)
		{
			if (this.__dgMonitors.Columns.Contains(column))
			{
				UpdateMonitorColumnWidths(column);
			}
		}

		public void UpdateMonitorColumnWidths(DataGridColumn columnToSkip)
		{
			_notInUCW = false;

			// Collapsing the star-sized name column frees space, so UpdateLayout can measure the
			// Auto column at its content width.
			__colMonitorName.Width = 0.0;

			// Forces a synchronous layout so ActualWidth, and through the handler the recorded
			// sizes, reflect the Auto column's measured width.
			this.__dgMonitors.UpdateLayout();

			SetColumnWidth(columnToSkip, __colMonitorValue);
			SetColumnWidth(columnToSkip, __colMonitorUnits);

			if (columnToSkip != null)
			{
				// Without an entry stored by OnColumnActualWidthChanged, the column's current
				// ActualWidth is used.
				double recordedWidth;
				columnToSkip.Width = new DataGridLength(_columnSizes.TryGetValue(columnToSkip, out recordedWidth) ? recordedWidth : columnToSkip.ActualWidth);
				// The MaxWidth cap set in OnColumnWidthChanged is removed now that the width is a
				// fixed pixel value.
				columnToSkip.ClearValue(DataGridColumn.MaxWidthProperty);
			}

			// The name column goes back to one star so it fills whatever width the fixed columns
			// leave.
			__colMonitorName.Width = new DataGridLength(1, DataGridLengthUnitType.Star);

			_notInUCW = true;
		}
		
		private void SetColumnWidth(DataGridColumn columnToSkip, DataGridColumn columnToSet)
		{
			if (columnToSkip != columnToSet && _columnSizes.ContainsKey(columnToSet))
				columnToSet.Width = new DataGridLength(_columnSizes[columnToSet]);
		}
		#endregion

		private void Monitors_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (e.OriginalSource == this.__dgMonitors)
			{
				PanasonicRTEXDriveControl.SetHTMLDescription(this.__dgMonitors, this.__wbMonitors);
			}
		}

		public bool UpdateStatus(ICommunicationsContext context, bool fullUpdate)
		{
			Model.UpdateValues(Model.Monitors, true, context);

			return true;
		}

		public void UpdateValuesVisibility()
		{
			this.__dgMonitors.UpdateValuesVisibility(this.Model.Monitors);
		}
	}

}
