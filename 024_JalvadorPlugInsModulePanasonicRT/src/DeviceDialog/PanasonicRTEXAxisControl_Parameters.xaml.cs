/*
 * Shows an axis's drive parameters in an editable, filtered data grid and writes edited values
 * through the model. Column widths are handled as in the monitors control. The widths of the
 * range, units, value and default columns are measured up front and restored after an Auto resize,
 * and the name column takes the remaining space. Rows come from the "keyParams"
 * CollectionViewSource, filtered by the filter control. Only the value cell can be edited. A
 * finished edit is handed to Model.ApplyEditedValue, and the grid's own edit is then always
 * cancelled. Selection changes are copied onto the items' IsSelected flags, and parameter property
 * changes can refresh single rows when only changed values are shown.
 */
namespace Jalvador.PlugIns.ModulePanasonicRTEX.DeviceDialog
{
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Pelrorix.Windows.Controls;
using Jalvador.CommunicationsLibrary;
using Jalvador.PlugIns.ModulePanasonicRTEX.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;

	/// <summary>
	/// Interaction logic for PanasonicRTEXAxisControl_Parameters.xaml
	/// </summary>
	public partial class PanasonicRTEXAxisControl_Parameters : UserControl
	{

		private ICollectionView _paramsView;
		public ICollectionView ParamsView { get { return _paramsView; } }
		private string _parameterDisplayStyle = string.Empty;

		/// <summary>
		/// False only while UpdateParamColumnWidths runs, so its own width changes do not queue
		/// another relayout.
		/// </summary>
		private bool _notInUCW = true;
		/// <summary>
		/// Last ActualWidth recorded for each followed column, used to restore widths after a
		/// relayout.
		/// </summary>
		private Dictionary<DataGridColumn, double> _columnSizes = new Dictionary<DataGridColumn, double>();
		private double _maxRangeSize;
		private double _maxUnitsSize;

		private DataGridColumn[] _columnsToFollow;
		/// <summary>
		/// Non-null while a relayout is queued; new requests are dropped until it has run.
		/// </summary>
		private DispatcherOperation _doDUCW;

		private static DependencyPropertyDescriptor dpdWidth = DependencyPropertyDescriptor.FromProperty(DataGridColumn.WidthProperty, typeof(DataGridColumn));
		private static DependencyPropertyDescriptor dpdActualWidth = DependencyPropertyDescriptor.FromProperty(DataGridColumn.ActualWidthProperty, typeof(DataGridColumn));

		public PanasonicRTEXDriveControl.MyTool.AxisModel Model { get; private set; }


		public PanasonicRTEXAxisControl_Parameters(PanasonicRTEXDriveControl.MyTool.AxisModel model)
		{
			this.DataContext = this.Model = model;

			this.InitializeComponent();

			CalcColumnSizes();

			_columnsToFollow = new DataGridColumn[] { this.__colParamName, this.__colParamRange, this.__colParamUnits, this.__colParamValue, this.__colParamDefault };

			_parameterDisplayStyle = GetDefaultParameterStyle();

			// The resource must exist and be a CollectionViewSource, or reading View throws. The
			// filter is delegated to the filter control's predicate.
			var key = this.__dgParams.TryFindResource("keyParams") as CollectionViewSource;
			this._paramsView = key.View;
			this._paramsView.Filter = new Predicate<object>(this.__ParamsFilterControl.ParamsFilter);
			PanasonicRTEXDriveControl.SetHTMLDescription(this.__dgParams, this.__wbParams);
		}


		#region Attaching Post Rendering Events

		/// <summary>
		/// Handlers stay attached until DetachToColumnValueChanges is called.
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
			var size = new Size(double.PositiveInfinity, double.PositiveInfinity);
			var txt = new TextBlock() { Text = "0000000" };
			txt.Measure(size);

			var desiredSize = txt.DesiredSize;
			// Units width is the sample width plus 9 pixels and is kept as the Auto cap; the range
			// column gets the same treatment on the next sample.
			this.__colParamUnits.Width = _maxUnitsSize = desiredSize.Width + 9;

			txt.Text = "0..-0000000000";
			txt.Measure(size);
			desiredSize = txt.DesiredSize;
			this.__colParamRange.Width = _maxRangeSize = desiredSize.Width + 9;

			txt.Text = "0000000000";
			txt.FontFamily = SharedLibrary.SharedLib_SettingsProxy.Default.FixedWidthFont;
			txt.Measure(size);
			desiredSize = txt.DesiredSize;
			// Value and default share one width, measured in the fixed-width font from the shared
			// settings.
			this.__colParamValue.Width = this.__colParamDefault.Width = desiredSize.Width + 9;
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

			// Only a switch to Auto is acted on. The range and units columns are capped first so
			// their auto-size stays within the measured limits.
			if (column.Width.IsAuto)
			{
				if (column == this.__colParamRange)
					column.MaxWidth = _maxRangeSize;

				if (column == this.__colParamUnits)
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
				// Queued on the dispatcher so the grid finishes its layout first. Only the column
				// from the first request in a burst is used.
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
			UpdateParamColumnWidths(column);
		}

		public void UpdateParamColumnWidths(DataGridColumn columnToSkip)
		{
			_notInUCW = false;

			// Collapsing the star-sized name column lets the Auto column measure at its content
			// width during UpdateLayout.
			__colParamName.Width = 0.0;

			// The other columns are restored before the layout pass here, so the measurement sees
			// their recorded widths.
			SetColumnWidth(columnToSkip, __colParamValue);
			SetColumnWidth(columnToSkip, __colParamDefault);
			SetColumnWidth(columnToSkip, __colParamRange);
			SetColumnWidth(columnToSkip, __colParamUnits);

			__dgParams.UpdateLayout();

			if (columnToSkip != null)
			{
				double recordedWidth;
				// Pins the skipped column to its recorded width, or to its current ActualWidth if
				// none was stored, then drops the MaxWidth cap.
				columnToSkip.Width = _columnSizes.TryGetValue(columnToSkip, out recordedWidth) ? recordedWidth : columnToSkip.ActualWidth;
				columnToSkip.ClearValue(DataGridColumn.MaxWidthProperty);
			}

			__colParamName.Width = new DataGridLength(1, DataGridLengthUnitType.Star);

			_notInUCW = true;
		}

		private void SetColumnWidth(DataGridColumn columnToSkip, DataGridColumn columnToSet)
		{
			if (columnToSkip != columnToSet && _columnSizes.ContainsKey(columnToSet))
				columnToSet.Width = _columnSizes[columnToSet];
		}

		#endregion

		private void ParamsFilterChanged(object sender, EventArgs e)
		{
			// Clears both grid and model selection before refreshing the filter, then selects the
			// first visible row.
			__dgParams.UnselectAll();
			Model.UnselectAllParams();
			_paramsView.Refresh();
			__dgParams.SelectedIndex = 0;
		}

		private void Params_TextInput(object sender, TextCompositionEventArgs e)
		{
			// Typing on a value cell starts editing at once, so the keystroke goes into the
			// editor.
			if (__dgParams.CurrentCell.Column == __colParamValue)
			{
				__dgParams.BeginEdit();
			}
		}

		private void Params_PreparingCellForEdit(object sender, DataGridPreparingCellForEditEventArgs e)
		{
			TextBox child = e.EditingElement.FindVisualChildByType<TextBox>(true);
			if (child != null)
			{
				// Selecting all text makes the first typed characters replace the old value.
				child.SelectAll();
			}
		}

		private void Params_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
		{
			// A cancelled edit returns before the try block, so the finally cleanup below does not
			// run for it.
			if (e.EditAction == DataGridEditAction.Cancel)
				return;

			try
			{
				if (e.Column != this.__colParamValue)
					return;

				DataGridRow row = e.Row;
				if (row == null)
					return;

				ParamValue param = row.Item as ParamValue;
				if (param == null)
					return;

				string oldValue = param.Value;
				string newValue = param.EditValue;
				// A case-insensitive match with the current value counts as no change, so nothing
				// is written.
				if (string.Equals(oldValue, newValue, StringComparison.InvariantCultureIgnoreCase))
					return;

				valueInfo_i valueInfo = param.Info.Item as valueInfo_i;
				if (valueInfo != null && !valueInfo.IsValidValue(param.EditValue))
				{
					// Out-of-range input is applied only if the user answers Yes; the default
					// button is No.
					if (MPMessageBox.Show(MPMessageBox.Outlook.Warning, Window.GetWindow(this),
							Localizable.StrValueOutOfRange,
							string.Format(Localizable.StrNewValue_0_IsNotInRange_1___, param.EditValue, valueInfo.rangeAsString),
							TaskDialogButton.YesNo, TaskDialogResult.No, true) != TaskDialogResult.Yes)
						return;
				}

				Model.ApplyEditedValue(param);

				// After applying, the model's Value is compared with the typed text. Any
				// difference is reported as a failed write.
				if (!string.Equals(param.Value, newValue, StringComparison.InvariantCultureIgnoreCase))
				{
					MPMessageBox.Show(MPMessageBox.Outlook.Error, Window.GetWindow(this),
						Localizable.StrApplyValueFailed,
						string.Format(Localizable.StrFailedToApplyNewValue_0_, param.EditValue), true);
				}

				// A real change marks pending writes to EEPROM and refreshes the non-default
				// flags.
				if (!string.Equals(oldValue, param.Value, StringComparison.InvariantCultureIgnoreCase))
				{
					Model.PendingWritesToEEPROM = true;
					Model.UpdateNonDefaultFlags(false);
				}
			}
			finally
			{
				// The grid's edit is always cancelled, including on success, so the row shows the
				// model's value rather than a committed cell value.
				__dgParams.CancelEdit(DataGridEditingUnit.Row);
				e.Cancel = true;
			}
		}

		private void Params_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
		{
			// Editing is refused unless the cell is the value column of a ParamValue row.
			e.Cancel = true;

			if (e.Column != this.__colParamValue)
				return;

			DataGridRow row = e.Row;
			if (row == null)
				return;

			if (!(row.Item is ParamValue))
				return;

			e.Cancel = false;
		}

		private void Params_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (e.OriginalSource == this.__dgParams)
			{
				PanasonicRTEXDriveControl.SetHTMLDescription(this.__dgParams, this.__wbParams);

				// Copies the grid selection onto each DriveValue's IsSelected flag, then
				// recalculates non-default flags.
				SetSelection(e.AddedItems, true);
				SetSelection(e.RemovedItems, false);

				Model.UpdateNonDefaultFlags(false);
			}
		}

		private void SetSelection(System.Collections.IList items, bool isSelected)
		{
			foreach (object item in items)
			{
				if (item is DriveValue driveValue)
					driveValue.IsSelected = isSelected;
			}
		}
		
		protected string GetDefaultParameterStyle()
		{
			string stylesheet = string.Empty;

			try
			{
				// Returns the embedded stylesheet text, or an empty string if the resource is
				// missing or reading fails.
				using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Jalvador.PlugIns.ModulePanasonicRTEX.XMLData.RefStyles.DriveParamStyle.css"))
				{
					if (stream != null)
					{
						using (StreamReader reader = new StreamReader(stream))
						{
							if (reader != null)
								stylesheet = reader.ReadToEnd();
						}
					}
				}
			}
			catch (Exception)
			{
				return stylesheet;
			}

			return stylesheet;
		}

		public void OnDriveInitialized()
		{
			// The group column is shown only when a drive is present and reports parameter groups.
			__colParamGroup.Visibility = Model.Tool.Drive != null && Model.Tool.Drive.HasParamGroups
				? Visibility.Visible
				: Visibility.Collapsed;
		}

		#region Button Clicks

		private void StoreInEEPROM_Click(object sender, RoutedEventArgs e)
		{
			Model.ExecuteAxisCommand("DRIVE_WRITE(128,0)");
			// Clears the pending flag straight after sending the command, without checking a
			// result.
			Model.PendingWritesToEEPROM = false;
		} 
		
		private void SetAllToDefault_Click(object sender, RoutedEventArgs e)
		{
			Model.SetValuesToDefault(true);
		} 
		
		private void SetSelectedToDefault_Click(object sender, RoutedEventArgs e)
		{
			Model.SetValuesToDefault(false);
		}

		#endregion

		private void OnParams_CollectionChanging(object sender, NotifyCollectionChangingEventArgs args)
		{
			var source = sender as ObservableCollectionEx<ParamValue>;
			if (source != Model.Params)
				return;

			if (args.Action == NotifyCollectionChangingAction.Add)
			{
				// For added items, each handler is removed before it is added, so an item already
				// subscribed does not get a second subscription. Every other action only
				// unsubscribes.
				for (int i = args.StartIndex, e = i + args.Count; i < e; ++i)
				{
					source[i].PropertyChanged -= OnParamPropertyChanged;
					source[i].PropertyChanged += OnParamPropertyChanged;
				}
			}
			else
			{
				for (int i = args.StartIndex, e = i + args.Count; i < e; ++i)
				{
					source[i].PropertyChanged -= OnParamPropertyChanged;
				}
			}
		}

		private void OnParamPropertyChanged(object obj, PropertyChangedEventArgs args)
		{
			// Acts only when the view shows changed values only and an item's IsValueDefault
			// changes.
			if (Model.Tool.DisplayChangedValuesOnly && args.PropertyName == "IsValueDefault")
			{
				this.ExecuteInUIContext((Action)(() => {
						IEditableCollectionView eParamsView = _paramsView as IEditableCollectionView;
						if (eParamsView != null)
						{
							// Editing and committing the item through the editable view makes the
							// view re-check that one item against its filter, without a full
							// Refresh.
							eParamsView.EditItem(obj);
							eParamsView.CommitEdit();
						}
				}));
			}
		}


		public bool UpdateStatus(ICommunicationsContext context, bool fullUpdate)
		{
			Model.UpdateValues(Model.Params, false, context);

			return true;
		}

		public void UpdateValuesVisibility()
		{
			this.__dgParams.UpdateValuesVisibility(this.Model.Params);
		}
	}

}
