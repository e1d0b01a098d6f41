/*
 * Code-behind for the diagnostics tab is bound to the MyTool it is given. Its two click handlers
 * enable diagnostics on the parent module control and reset the device's error counters, and any
 * exception is reported through MPErrorReport.
 */
using System;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModuleEtherCAT.DeviceDialog
{
	/// <summary>
	/// Logica di interazione per EtherCATDeviceControl_Diagnostics.xaml
	/// </summary>
	public partial class EtherCATDeviceControl_Diagnostics
	{
		#region Creator

		internal EtherCATDeviceControl_Diagnostics(EtherCATDeviceControl.MyTool tool)
		{
			DataContext = tool;

			InitializeComponent();
		}

		#endregion Creator

		private void OnEnableDiagnosticsClick(object sender, RoutedEventArgs e)
		{
			EtherCATDeviceControl.MyTool tool = DataContext as EtherCATDeviceControl.MyTool;

			if (tool != null)
			{
				EtherCATModuleControl ec = tool.Device.Parent as EtherCATModuleControl;

				// Nothing happens when the device's parent is not an EtherCATModuleControl.
				if (ec != null)
				{
					try
					{
						// Diagnostics are enabled only if the user confirms the warning with OK;
						// any other answer leaves the module unchanged.
						if (MPMessageBox.Show(MPMessageBox.Outlook.Warning, Window.GetWindow(this), Properties.Localizable.StrEnableDiagnostics, Properties.Localizable.ttEnablingDiagnostics, Pelrorix.Windows.Controls.TaskDialogButton.OKCancel, Pelrorix.Windows.Controls.TaskDialogResult.OK, true) != Pelrorix.Windows.Controls.TaskDialogResult.OK)
						{
							return;
						}

						// Devo prima resettare i contatori e poi settare la variabile.
						ec.ResetErrorCounters(false);
						ec.ActiveCountersTracking = false;
						ec.IsDiagnosticsEnabled = true;
					}
					catch (Exception ex)
					{
						MPErrorReport.ReportError(sender, Jalvador.SharedLibrary.Properties.Localizable.StrError, ex);
					}
				}
			}
		}

		private void OnResetErrorCountersClick(object sender, RoutedEventArgs e)
		{
			EtherCATDeviceControl.MyTool tool = DataContext as EtherCATDeviceControl.MyTool;

			if (tool != null)
			{
				try
				{
					// Runs on a worker thread and logs a progress message. The counters are reset
					// and the errors cleared before the device error state is updated, so that
					// state reflects the cleared errors.
					CancelableOperation.ExecuteInThread(oc =>
					{
						CancelableOperation.Progress.LogMessage(Jalvador.PlugIns.ModuleEtherCAT.Properties.Localizable.StrResettingErrorCounters_);

						tool.Device.ResetErrorCounters(true, oc);
						tool.Device.ClearErrors(true);
						tool.Device.UpdateDeviceError();
					}, new SimpleCommunicationsContext(), 500 /*delay before showing window*/);
				}
				catch (Exception ex)
				{
					MPErrorReport.ReportError(sender, Jalvador.SharedLibrary.Properties.Localizable.StrError, ex);
				}
			}
		}
	}
}
