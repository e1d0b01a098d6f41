/*
 * Shows one axis's status and alarms in a WPF panel bound to the AxisModel given at construction.
 * The clear buttons send fixed controller commands through that model. The absolute-position reset
 * runs a scripted command sequence on a worker thread, and the main window reports any failure.
 * UpdateStatus refreshes the model's status and then its alarm values, using the caller's
 * communications context.
 */
namespace Jalvador.PlugIns.ModulePanasonicRTEX.DeviceDialog;

using CommunicationsLibrary;
using static PanasonicRTEXDriveControl.MyTool;
using static PanasonicRTEXDriveControl;
using SharedLibrary;
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Effects;
using Jalvador.PlugIns.ModulePanasonicRTEX.Properties;

/// <summary>
/// Interaction logic for PanasonicRTEXAxisControl_Status.xaml
/// </summary>
public partial class PanasonicRTEXAxisControl_Status : UserControl
{
	public PanasonicRTEXAxisControl_Status(AxisModel model)
	{
		DataContext = Model = model;
		InitializeComponent();
	}

	public AxisModel Model { get; }

	#region ClickEvents
	private void ResetAbsPosition_Click(object sender, RoutedEventArgs e)
	{
		IMainWindow? mw = Model.Tool.MainWindow;

		mw.RunTryCatchBlock(() =>
		{
			CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>((oc) =>
			{
				CommandQueue queue = Model.Tool.Controller.CommandQueue;
				int axis = Model.Axis.Axis.Index;

				// The 500 timeout goes into the script's wait loops and also to the worker thread.
				// On failure, the error text recorded in the context becomes an
				// ApplicationException, so RunTryCatchBlock can show it under the reset-failed
				// title.
				if (!ResetAbsPosition.Execute(queue, axis, 500, oc))
				{
					throw new ApplicationException(oc.Error.ErrorString);
				}
				// The success message tells the user to power-cycle the drive to finish the
				// procedure.
				MPMessageBox.Show(MPMessageBox.Outlook.Information, mw, Localizable.StrResetAbsPositionSucceeded, Localizable.StrPowerCycleTheDriveToCompleteTheProcedure, true);
			}, new SimpleCommunicationsContext(), 500);
		}, Localizable.StrResetAbsPositionFailed);
	}
	private void ClearCurrent_Click(object sender, RoutedEventArgs e)
	{
		Model.ExecuteAxisCommand("DRIVE_READ($20001)");
	}

	private void ClearAll_Click(object sender, RoutedEventArgs e)
	{
		Model.ExecuteAxisCommand("DRIVE_READ($20011)");
		// Clear-all also forces the alarm list to refresh its values.
		AxisModel.ForceValuesUpdate(Model.Alarms);
	}

	private void ClearExternal_Click(object sender, RoutedEventArgs e)
	{
		Model.ExecuteAxisCommand("DRIVE_READ($20021)");
	}
	#endregion

	public bool UpdateStatus(ICommunicationsContext context, bool fullUpdate)
	{
		Model.UpdateStatus(context, fullUpdate);
		// Alarms are read after the general status, on the same context.
		Model.UpdateValues(Model.Alarms, false, context);

		return true;
	}

	public void UpdateValuesVisibility()
	{
		__icAlarms.UpdateValuesVisibility(Model.Alarms);
	}

	private class ResetAbsPosition : Command
	{
		public static bool Execute(CommandQueue queue, int axis, int timeout, ICommunicationsContext context)
		{
			// Each wait loop sets TICKS to timeout*1000/SERVO_PERIOD, waits until a drive status
			// bit changes or TICKS goes negative, then prints TICKS. With timeout 500 and
			// SERVO_PERIOD 1000, the start value is 500. Command 3 prints one count. The last
			// command prints two counts separated by a comma, but only when bit 15 of both the
			// status and the parameter is 0.
			var commands = new CommandData[]
			{
				new(string.Format("DRIVE_CONTROL AXIS({0}) = $2000", axis)),
				new("WA(20)"),
				new(string.Format("SERVO AXIS({0}) = 0", axis)),
				new(string.Format("TICKS=({1}*1000/SERVO_PERIOD) : WAIT UNTIL (TICKS < 0) OR (DRIVE_STATUS AXIS({0})).23 = 0 : PRINT TICKS", axis, timeout)),
				new(string.Format("DRIVE_INDEX AXIS({0}) = $31", axis)),
				new("WA(10)"),
				new(string.Format("DRIVE_CONTROL AXIS({0}) = $2400", axis)),
				new(string.Format("IF (DRIVE_STATUS AXIS({0})).15 = 0 AND (DRIVE_PARAMETER AXIS({0})).15 = 0 THEN TICKS=({1}*1000/SERVO_PERIOD) : WAIT UNTIL TICKS < 0 OR (DRIVE_STATUS AXIS({0})).18 = 0 : PRINT TICKS;\",\"; : TICKS=({1}*1000/SERVO_PERIOD) : WAIT UNTIL TICKS < 0 OR (DRIVE_STATUS AXIS({0})).18 = 1 : PRINT TICKS : WA(50) : DRIVE_CONTROL AXIS({0}) = $2000", axis, timeout)),
			};

			if (!Execute(queue, commands, context))
				return false;

			var status1Str = commands[3].data;
			// If the last command's IF condition is false, nothing is printed, so the split yields
			// one element instead of two.
			var status2Str = commands[commands.Length - 1].data.Split(',');

			var status1Ok = int.TryParse(status1Str, out int status1) && status1 >= 0;
			var status2Ok = status2Str.Length == 2;
			var status2AOk = status2Str.Length == 2 && int.TryParse(status2Str[0], out int status2A) && status2A >= 0;
			var status2BOk = status2Str.Length == 2 && int.TryParse(status2Str[1], out int status2B) && status2B >= 0;

			if (status1Ok && status2Ok && status2AOk && status2BOk)
				return true;

			// A successful last command already ends by writing $2000. This restore is sent only
			// when that command printed no pair.
			if (status2Str.Length != 2)
			{
				// Restore control to the master in case it was taken over earlier in the process
				Execute(queue, string.Format("DRIVE_CONTROL AXIS({0}) = $2000", axis), context);
			}
			// A new error is added only if none is already recorded, and it names the first check
			// that failed.
			if (string.IsNullOrEmpty(context.Error.ErrorString))
			{
				if (!status1Ok)
					context.Error.Add(new ErrorContext.MinoLinError(Properties.Localizable.StrFailedToDisableSERVO));
				else if (!status2Ok)
					context.Error.Add(new ErrorContext.MinoLinError(Properties.Localizable.StrFailedToEnterToHomingMode));
				else if (!status2AOk)
					context.Error.Add(new ErrorContext.MinoLinError(Properties.Localizable.StrTimeoutOccurredWhileWaitingForHoming_completeFlagToReset));
				else if (!status2BOk)
					context.Error.Add(new ErrorContext.MinoLinError(Properties.Localizable.StrTimeoutOccurredWhileWaitingForHoming_completeFlagToSet));
			}

			return false;
		}
	}
}
