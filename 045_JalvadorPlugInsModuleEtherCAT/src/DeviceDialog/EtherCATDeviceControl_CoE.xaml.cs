/*
 * Code-behind for the CoE tab shows the CoE object list of the MyTool it is given in a DataGrid,
 * and routes category selection, value refresh and ESI import to that tool or to dialogs. Cell
 * editing is limited to the value column of editable rows, and an edited value goes to the tool's
 * ApplyEditedValue instead of being committed by the grid. After AttachToColumnValueChanges is
 * called, the widths of the name and value columns are followed. A switch to Auto width queues one
 * dispatcher pass that fixes the widths and gives the name column the remaining star space, and
 * Activate runs that pass directly.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Linq;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModuleEtherCAT.DeviceDialog
{
	/// <summary>
	/// Logica di interazione per EtherCATDeviceControl_CoE.xaml
	/// </summary>
	public partial class EtherCATDeviceControl_CoE
	{
		private EtherCATDeviceControl.MyTool _tool;
		private DataGridColumn[] _columnsToFollow;
		/// <summary>
		/// Holds the queued deferred width update; while it is non-null, further width changes do
		/// not queue another one.
		/// </summary>
		private DispatcherOperation _doDUCW;

		private static DependencyPropertyDescriptor dpdWidth = DependencyPropertyDescriptor.FromProperty(DataGridColumn.WidthProperty, typeof(DataGridColumn));
		private static DependencyPropertyDescriptor dpdActualWidth = DependencyPropertyDescriptor.FromProperty(DataGridColumn.ActualWidthProperty, typeof(DataGridColumn));
		private string _parameterDisplayStyle = string.Empty;
		/// <summary>
		/// Set to false while UpdateParamColumnWidths assigns widths, so the Width changes it makes
		/// itself do not schedule another pass.
		/// </summary>
		private bool _notInUCW = true;

		/// <summary>
		/// Holds the last ActualWidth seen for each followed column, used to turn an Auto width
		/// back into a fixed pixel width.
		/// </summary>
		private Dictionary<DataGridColumn, double> _columnSizes = new Dictionary<DataGridColumn, double>();

		#region Commands

		/// <summary>
		/// Command to configure the CoE categories
		/// </summary>
		public static RoutedUICommand Cmd_ConfigureCategories = new RoutedUICommand(Properties.Localizable.StrConfigureCategories, "Cmd_ConfigureCategories", typeof(EtherCATDeviceControl_CoE));

		/// <summary>
		/// Command to refresh the CoE values
		/// </summary>
		public static RoutedUICommand Cmd_Refresh = new RoutedUICommand(Properties.Localizable.StrRefreshValues, "Cmd_Refresh", typeof(EtherCATDeviceControl_CoE));

		/// <summary>
		/// Command to import the object dictionary from ESI
		/// </summary>
		public static RoutedUICommand Cmd_ImportCoE = new RoutedUICommand(Properties.Localizable.StrImportObjectDictionaryFromESI, "Cmd_ImportCoE", typeof(EtherCATDeviceControl_CoE));

		#endregion Commands

		#region Creator

		/// <summary>
		/// DataContext is set before InitializeComponent so XAML bindings resolve against the tool.
		/// Column sizing and _columnsToFollow use the named columns, so they come after it.
		/// </summary>
		internal EtherCATDeviceControl_CoE(EtherCATDeviceControl.MyTool tool)
		{
			DataContext = _tool = tool;

			InitializeComponent();

			CalcColumnSizes();

			_columnsToFollow = new DataGridColumn[] { __colParamName, __colParamValue };

			_parameterDisplayStyle = GetDefaultParameterStyle();
		}

		#endregion Creator

		#region CommandsHandler

		private void CmdConfigureCategories_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = !_tool.IsReadOnly;
		}

		private void CmdConfigureCategories_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// The dialog opens on the tool's current category, and the tool's category changes
			// only when the dialog returns true.
			EtherCAT_CoE_ObjectSelectWindow window = new EtherCAT_CoE_ObjectSelectWindow(_tool.Device.InfoService, _tool.SelectedCategoryName);

			if (MPSingletons.MainWindow.ShowChildDialog(e.OriginalSource as FrameworkElement, window, true, Jalvador.Themes.WindowLocation.ParentRelativeToNearest) == true)
			{
				_tool.SelectedCategoryName = window.SelectedCategoryName;
			}
		}

		/// <summary>
		/// Handle command Cmd_Refresh
		/// </summary>
		/// <param name="sender">Object that trigger the event</param>
		/// <param name="e">RoutedEventArgs</param>
		private void Cmd_Refresh_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			_tool.MainWindow.RunTryCatchBlock(new Action(() =>
			{
				// Runs on a worker thread through CancelableOperation. Each object is flagged for
				// forced update and cleared of its error state first, so UpdateCoEValues reads all
				// of them again, including those that failed before.
				CancelableOperation.ExecuteInThread(commContext =>
				{
					foreach (CoEObjectWritableValue coeObj in _tool.CoE_Objects)
					{
						coeObj.ForceUpdate = true;
						coeObj.InError = false;
					}

					_tool.UpdateCoEValues(commContext, true);
				}, new SimpleCommunicationsContext(), 500);
			}));
		}

		/// <summary>
		/// Handle command Cmd_ImportCoE
		/// </summary>
		/// <param name="sender">Object that trigger the event</param>
		/// <param name="e">CanExecuteRoutedEventArgs</param>
		private void Cmd_ImportCoE_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = _tool != null && !_tool.IsReadOnly;
		}

		/// <summary>
		/// Handle command Cmd_ImportCoE
		/// </summary>
		/// <param name="sender">Object that trigger the event</param>
		/// <param name="e">RoutedEventArgs</param>
		private void Cmd_ImportCoE_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			IMainWindow mw = MPSingletons.MainWindow;

			if (mw != null)
			{
				mw.RunTryCatchBlock(() =>
				{
					WizardDialog wizard = ESI.Views.ESIImportWizard.CreateWizard_COE(new ESIImportContext(mw.Project, false, false, _tool.Device?.ProductName, _tool.Device != null ? _tool.Device.VendorID : (uint?)0, _tool.Device != null ? _tool.Device.ProductID : (uint?)0, _tool.Device != null ? _tool.Device.Revision : (uint?)0, _tool.Device?.InfoService, true, 0), mw.Window);

					if (wizard != null)
					{
						mw.ShowChildDialog(e.OriginalSource as FrameworkElement, wizard, true, Jalvador.Themes.WindowLocation.ParentRelativeToNearest);

						// Update displayed device name, if changed
						_tool.Device.RefreshInfoService();
					}
				});
			}
		}

		/// <summary>
		/// Gets the category name first from a registered tool whose name matches the reference
		/// name built from the address. Otherwise it reads the SelectedCategoryName attribute of
		/// the Tool element in that tool's stored XML, and it returns null when neither exists.
		/// </summary>
		public static string GetLastGoodCategoryName(EtherCATDeviceAddress address)
		{
			IMainWindow mw = MPSingletons.MainWindow;

			// If the tool is created, get category name from it
			string toolName = EtherCATDeviceControl.Factory.CreateRefName(address.combinedAddress);

			ITool toolFound = mw.ToolsRegistry.FirstOrDefault(t => t.Name == toolName);

			if (toolFound != null)
			{
				// Get name from the tool
				return (toolFound as EtherCATDeviceControl.MyTool).LastGoodCategoryName;
			}

			// Get name from the tool's stored xml
			XElement toolXML = mw.XmlRegistry.FindXmlContent(toolName);

			XElement element = toolXML?.Element("Tool");

			if (element != null)
			{
				return element.GetAttributeValueOrDefault("SelectedCategoryName", (string)null);
			}

			return null;
		}

		#endregion Command Handler

		#region Public Methods

		/// <summary>
		/// Each call must be matched by DetachToColumnValueChanges, since a descriptor keeps the
		/// handler registered on the column until it is removed.
		/// </summary>
		public void AttachToColumnValueChanges()
		{
			foreach (DataGridColumn col in _columnsToFollow)
			{
				dpdWidth.AddValueChanged(col, OnColumnWidthChanged);
				dpdActualWidth.AddValueChanged(col, OnColumnActualWidthChanged);
			}
		}

		public void DetachToColumnValueChanges()
		{
			foreach (DataGridColumn col in _columnsToFollow)
			{
				dpdWidth.RemoveValueChanged(col, OnColumnWidthChanged);
				dpdActualWidth.RemoveValueChanged(col, OnColumnActualWidthChanged);
			}
		}

		#endregion Public Methods

		#region Private Methods

		private void CalcColumnSizes()
		{
			// Measures ten zeros in the fixed-width font with unbounded space and sets the value
			// column to that width plus 6, so a measured width of 70 gives 76.
			Size size = new Size(double.PositiveInfinity, double.PositiveInfinity);

			TextBlock textBlock = new TextBlock()
			{
				Text = "0000000000",
				FontFamily = SharedLib_SettingsProxy.Default.FixedWidthFont,
			};

			textBlock.Measure(size);

			Size desiredSize = textBlock.DesiredSize;

			__colParamValue.Width = desiredSize.Width + 6;
		}

		private void OnColumnActualWidthChanged(object obj, EventArgs args)
		{
			DataGridColumn c = obj as DataGridColumn;

			if (c == null)
			{
				return;
			}

			_columnSizes[c] = c.ActualWidth;
		}


		private void OnColumnWidthChanged(object obj, EventArgs args)
		{
			DataGridColumn c = obj as DataGridColumn;

			if (c == null)
			{
				return;
			}

			// Only a change to Auto width made outside UpdateParamColumnWidths triggers a pass.
			// The changed column is passed as the one to restore from its recorded actual width.
			if (c.Width.IsAuto && _notInUCW)
			{
				DefferedUpdateColumnWidths(c);
			}
		}

		private void DefferedUpdateColumnWidths(DataGridColumn column)
		{
			// Combines width changes into one queued call that uses the column from the first
			// request, so later requests made before it runs are dropped. _doDUCW is cleared when
			// the callback starts, so a new pass can be queued again.
			if (_doDUCW == null)
			{
				_doDUCW = Dispatcher.BeginInvoke(new Action(() =>
				{
					_doDUCW = null;

					UpdateParamColumnWidths(column);
				}));
			}
		}

		/// <summary>
		/// Reads the embedded style-sheet resource as text. A missing resource or any exception
		/// while reading gives an empty string.
		/// </summary>
		protected string GetDefaultParameterStyle()
		{
			string stylename = string.Empty;

			try
			{
				Stream strm = Assembly.GetExecutingAssembly().GetManifestResourceStream(@"Jalvador.PlugIns.ModuleEtherCAT.XMLData.RefStyles.DriveParamStyle.css");

				if (strm != null)
				{
					using (StreamReader reader = new StreamReader(strm))
					{
						if (reader != null)
						{
							stylename = reader.ReadToEnd();
						}
					}
				}
			}
			catch (Exception)
			{
			}

			return stylename;
		}

		#endregion

		#region Handle parameter changed

		private void CoEObjects_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
		{
			// The edit starts cancelled. It is allowed only in the value column, on a row whose
			// item is an editable CoEObjectWritableValue.
			e.Cancel = true;

			if (e.Column != __colParamValue)
			{
				return;
			}

			// Impedisce l'editing a livello di cella (nell'edit a livello di riga funziona)
			DataGridRow r = e.Row;

			if (r == null)
			{
				return;
			}

			if (!(r.Item is CoEObjectWritableValue obj) || !obj.IsEditable)
			{
				return;
			}

			e.Cancel = false;
		}

		/// <summary>
		/// A committed value goes to the tool through ApplyEditedValue. The finally block then
		/// cancels the row edit and the event, so the grid never writes the text through its own
		/// binding, even if ApplyEditedValue throws. An edit the user cancels returns before the
		/// try block.
		/// </summary>
		private void CoEObjects_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
		{
			if (e.EditAction == DataGridEditAction.Cancel)
			{
				return;
			}

			try
			{
				if (e.Column != __colParamValue)
				{
					return;
				}

				DataGridRow r = e.Row;

				if (r == null)
				{
					return;
				}

				if (!(r.Item is CoEObjectWritableValue obj))
				{
					return;
				}


				_tool.ApplyEditedValue(obj);
			}
			finally
			{
				__dgCoE_Objects.CancelEdit(DataGridEditingUnit.Row);
				e.Cancel = true;
			}
		}

		private void CoE_Objects_TextInput(object sender, TextCompositionEventArgs e)
		{
			// Typing while the current cell is in the value column starts editing from the
			// keyboard.
			if (__dgCoE_Objects.CurrentCell.Column == __colParamValue)
			{
				__dgCoE_Objects.BeginEdit();
			}
		}

		private void CoE_Objects_PreparingCellForEdit(object sender, DataGridPreparingCellForEditEventArgs e)
		{
			TextBox tb = e.EditingElement.FindVisualChildByType<TextBox>(true);

			if (tb != null)
			{
				tb.SelectAll();
			}
		}

		#endregion Handle parameter changed

		#region Column Auto Size

		/// <summary>
		/// Recalcolo delle larghezze delle colonne
		/// </summary>
		private void UpdateParamColumnWidths(DataGridColumn columnToSkip)
		{
			// The name column is collapsed to 0 so it holds no space. The value column then gets
			// its recorded width unless it is the column to skip, and the layout is updated so the
			// ActualWidth values are current.
			_notInUCW = false;

			// Metodo alternativo
			__colParamName.Width = 0;

			SetColumnWidth(columnToSkip, __colParamValue);

			__dgCoE_Objects.UpdateLayout();

			// A column switched to Auto keeps its measured width as a fixed pixel width and has
			// its MaxWidth cleared. For example, a value column recorded at 120 becomes 120 pixels
			// wide.
			if (columnToSkip != null)
			{
				// Without a recorded ActualWidth, the column's current ActualWidth is used.
				double recordedWidth;
				columnToSkip.Width = _columnSizes.TryGetValue(columnToSkip, out recordedWidth) ? recordedWidth : columnToSkip.ActualWidth;
				columnToSkip.ClearValue(DataGridColumn.MaxWidthProperty);
			}

			// In this column "Parameter" I use a converter, but anyway I don't want this column to take any extra space. It's always smaller than the others.
			// So set this column as the one that have star property.
			__colParamName.Width = new DataGridLength(1, DataGridLengthUnitType.Star);

			_notInUCW = true;
		}

		private void SetColumnWidth(DataGridColumn columnToSkip, DataGridColumn columnToSet)
		{
			// Applies the recorded width only to a column other than the skipped one, and only
			// when a width has been recorded.
			if (columnToSkip != columnToSet && _columnSizes.ContainsKey(columnToSet))
			{
				columnToSet.Width = _columnSizes[columnToSet];
			}
		}

		#endregion Column Auto Size

		#region COE Objects

		private void CoEObjectsCategoryChanged(object sender, EventArgs e)
		{
			UpdateCoEObjectsList();
		}

		/// <summary>
		/// List of objects parameters loaded in combobox COE categories
		/// </summary>
		private void UpdateCoEObjectsList()
		{
			this.ExecuteInUIContext(() => _tool.UpdateCoEObjectsList());
		}

		#endregion

		public void UpdateValuesVisibility()
		{
			IEnumerable<CoEObjectWritableValue> listCoE = _tool.CoE_Objects;

			// Does nothing when the tool has no CoE list.
			if (listCoE != null)
			{
				__dgCoE_Objects.UpdateValuesVisibility(listCoE);
			}
		}

		public void Activate()
		{
			// Reloads the list, selects the first row when none is selected, and runs the width
			// pass with no column skipped, so the value column takes its recorded width and the
			// name column takes the rest.
			UpdateCoEObjectsList();

			if (__dgCoE_Objects.SelectedItem == null)
			{
				__dgCoE_Objects.SelectedIndex = 0;
			}

			UpdateParamColumnWidths(null);
		}
	}
}
