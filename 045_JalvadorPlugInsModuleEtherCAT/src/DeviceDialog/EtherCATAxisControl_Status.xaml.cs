#region Name Spaces

using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jalvador.SharedLibrary;

#endregion

namespace Jalvador.PlugIns.ModuleEtherCAT.DeviceDialog
{
	/// <summary>
	/// Interaction logic for EtherCATAxisControl_Status.xaml
	/// </summary>
	public partial class EtherCATAxisControl_Status : UserControl, IDisposable
	{
		#region Private Fields

		/// <summary>
		/// Held only until Dispose, which unhooks the property change handler and clears this to
		/// null.
		/// </summary>
		private AxisRef _axis;

		#endregion

		#region Constructors

		/// <summary>
		/// The axis is both the data context and the source of CanResetFault changes, so it is
		/// hooked before the XAML bindings are created.
		/// </summary>
		internal EtherCATAxisControl_Status(AxisRef axis)
		{
			// Set our data context
			DataContext = _axis = axis;

			// Hook into the axis property change event
			_axis.PropertyChanged += OnAxisPropertyChanged;

			InitializeComponent();

			IsVisibleChanged += OnPageVisibleChanged;
		}

		/// <summary>
		/// Command state is not re-queried while a page is hidden, so showing the page forces a
		/// refresh of enabled buttons.
		/// </summary>
		private void OnPageVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Check if the control has become visible
			if (IsVisible == true)
			{
				// Force the command manager to refresh even though none of the conditions have changed
				Dispatcher.BeginInvoke(new Action(() => { CommandManager.InvalidateRequerySuggested(); }));
			}
		}

		#endregion

		/// <summary>
		/// CanResetFault is not a WPF input event, so the command manager is told explicitly;
		/// BeginInvoke lets the change arrive from any thread.
		/// </summary>
		private void OnAxisPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Check if the reset fault state has changed
			if (e.PropertyName == "CanResetFault")
			{
				// Force the command manager to refresh even though none of the conditions have changed
				Dispatcher.BeginInvoke(new Action(() => { CommandManager.InvalidateRequerySuggested(); }));
			}
		}

		#region IDisposable Members

		/// <summary>
		/// Safe to call more than once; after it the fault reset command reports it cannot execute.
		/// </summary>
		public void Dispose()
		{
			// Check if we have a axis to unhook from
			if (_axis != null)
			{
				// Unhook to the property change event
				_axis.PropertyChanged -= OnAxisPropertyChanged;

				// Reset the axis
				_axis = null;
			}

			// Clear the data context too
			DataContext = null;
		}

		#endregion

		#region Cmd_FaultReset

		/// <summary>
		/// The owner type passed here is EtherCATDeviceControl, not this control.
		/// </summary>
		public static RoutedUICommand Cmd_FaultReset = new RoutedUICommand(Properties.Localizable.StrFaultReset, "Cmd_FaultReset", typeof(EtherCATDeviceControl));

		private void Cmd_FaultReset_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Disabled once disposed or while the axis reports no resettable fault.
			e.CanExecute = _axis != null && _axis.CanResetFault;
		}

		private void Cmd_FaultReset_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (_axis != null)
			{
				_axis.FaultReset();
			}
		}

		#endregion
	}

	/// <summary>
	/// Interaction logic for EtherCATDeviceControl_Status.xaml
	/// </summary>
	public partial class EtherCATDeviceControl_Status : UserControl
	{
		#region Public Fields

		/// <summary>
		/// The command parameter must be text that parses as a State_e name or number; anything
		/// else is ignored.
		/// </summary>
		public static readonly RoutedCommand Cmd_SetState = new RoutedUICommand(Properties.Localizable.StrSetState, "Cmd_SetState", typeof(EtherCATDeviceControl_Status));

		#endregion

		#region Private Fields

		private EtherCATDeviceControl.MyTool _tool;

		#endregion

		#region Constructors

		internal EtherCATDeviceControl_Status(EtherCATDeviceControl.MyTool tool)
		{
			// Set our data context
			DataContext = _tool = tool;

			InitializeComponent();

			IsVisibleChanged += OnPageVisibleChanged;
		}

		private void OnPageVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Check if the control has become visible
			if (IsVisible == true)
			{
				// Force the command manager to refresh even though none of the conditions have changed
				Dispatcher.BeginInvoke(new Action(() => { CommandManager.InvalidateRequerySuggested(); }));
			}
		}

		#endregion

		#region FoE

		/// <summary>
		/// Both FoE buttons open the same wizard; the last argument is false here and true for
		/// upload.
		/// </summary>
		private void OnDownload_FoE_Click(object sender, RoutedEventArgs e)
		{
			_tool.MainWindow.RunTryCatchBlock(() =>
			{
				_tool.MainWindow.ShowChildDialog(sender as FrameworkElement, FoE.SendFileWizard.Create(
					_tool.Controller,
					_tool.ModuleControl.Module.Slot,
					_tool.Device.Address,
					_tool.Device.ProductName,
					false));
			});
		}

		private void OnUpload_FoE_Click(object sender, RoutedEventArgs e)
		{
			_tool.MainWindow.RunTryCatchBlock(() =>
			{
				_tool.MainWindow.ShowChildDialog(sender as FrameworkElement, FoE.SendFileWizard.Create(
					_tool.Controller,
					_tool.ModuleControl.Module.Slot,
					_tool.Device.Address,
					_tool.Device.ProductName,
					true));
			});
		}

		#endregion

		private void Cmd_SetState_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// Overwritten by TryParse; the initial value is never used.
			CommunicationsLibrary.ETHERCAT.State_e state = (CommunicationsLibrary.ETHERCAT.State_e)int.MinValue;

			//Get the parameter
			if (e.Parameter == null)
				return;
			if (!Enum.TryParse(e.Parameter.ToString(), out state))
				return;

			//Move Things Along.
			try
			{
				// The state change runs on a worker thread with a 500 value as the operation
				// limit; a failure is reported rather than thrown to the UI.
				SharedLibrary.CancelableOperation.ExecuteInThread(oc => _tool.Device.ForceState(state, oc), new CommunicationsLibrary.SimpleCommunicationsContext(), 500);
			}
			catch (Exception ex)
			{
				SharedLibrary.MPErrorReport.ReportError(sender, SharedLibrary.Properties.Localizable.StrError, ex);
			}
		}
	}
}
