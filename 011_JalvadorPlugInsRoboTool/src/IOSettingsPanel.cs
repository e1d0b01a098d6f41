/*
 * Tracks which controller digital IO lines are claimed by robot settings and flags lines claimed
 * more than once, plus the WPF page code that edits those assignments. IOLineUsage builds one
 * LineData per input-capable and per output-capable line, each dictionary with an extra "not set"
 * entry keyed -1. UpdateState stamps every reported use with a pass counter, so a second claim in
 * the same pass marks a collision, and lines not stamped are reset. The panel's selection handlers
 * and "set all" menu actions change RobotIO_VM values, then call UpdateState on the root's IOLines
 * so owner and collision flags follow each edit.
 */
using Pelrorix.Windows.Controls;
using System.Windows.Markup;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows;
using Jalvador.SharedLibrary;
using System.Linq;
using System.Collections.Generic;

namespace Jalvador.PlugIns.RoboTool
{
	//
	// IO usage analysis
	//
	public class IOLineUsage
	{
		public const int InvalidMCAxis = -1;

		/// <summary>
		/// Keyed by IIOLine.Index, plus -1 for "not set"; BIDIR and INPUT_OUTPUT lines appear in
		/// both this and DigitalOutputs, each side with its own LineData.
		/// </summary>
		public Dictionary<int, LineData> DigitalInputs { get; private set; }
		public Dictionary<int, LineData> DigitalOutputs { get; private set; }

		public IOLineUsage()
		{
			// Input|Output|Bidir
			var digIn = MPSingletons.Controller.DigitalIOLines.Where(l =>
					l.Bank.direction == IOSPACE.Direction.INPUT ||
					l.Bank.direction == IOSPACE.Direction.BIDIR ||
					l.Bank.direction == IOSPACE.Direction.INPUT_OUTPUT);

			// One extra slot for the -1 placeholder; the query is enumerated again by the foreach
			// below.
			var digInCount = digIn.Count() + 1;
			DigitalInputs = new Dictionary<int, LineData>(digInCount);
			// The placeholder has a null line, so its Number is -1 and its Direction defaults to
			// BIDIR, which makes a use of io -1 update both placeholders in UpdateState.
			DigitalInputs[-1] = new LineData(null, Properties.Localizable.StrNotSet);
			foreach (IIOLine line in digIn)
			{
				// Indexer assignment, so a repeated Index keeps the last LineData rather than
				// throwing.
				DigitalInputs[line.Index] = new LineData(line);
			}

			// Output|Input|Bidir
			var digOut = MPSingletons.Controller.DigitalIOLines.Where(l =>
					l.Bank.direction == IOSPACE.Direction.OUTPUT ||
					l.Bank.direction == IOSPACE.Direction.BIDIR ||
					l.Bank.direction == IOSPACE.Direction.INPUT_OUTPUT);

			var digOutCount = digOut.Count() + 1;
			DigitalOutputs = new Dictionary<int, LineData>(digOutCount);
			DigitalOutputs[-1] = new LineData(null, Properties.Localizable.StrNotSet);
			foreach (IIOLine line in digOut)
			{
				DigitalOutputs[line.Index] = new LineData(line);
			}
		}

		/// <summary>
		/// Pass counter shared with every LineData.SyncPass; a line whose SyncPass equals it was
		/// reported during the latest UpdateState.
		/// </summary>
		int _inputsSyncPass = 0;

		internal void UpdateState(IIOInUseEnumerable user, bool rps2Enabled)
		{
			// Incrementing first gives a value no line holds yet, so each line's first report in
			// this pass counts as the first claim.
			_inputsSyncPass++;
			user.EnumIoInUse((int io, bool isInput, int axisIndex, int mcAxis, int robot, IOUsage context) =>
			{
				LineData line;
				// The reported direction selects the dictionary; IO numbers absent from it are
				// ignored.
				if ((isInput) ? DigitalInputs.TryGetValue(io, out line) : DigitalOutputs.TryGetValue(io, out line))
				{
					line.UpdateUsageData(_inputsSyncPass, axisIndex, mcAxis, robot, context);
					// A BIDIR line has entries on both sides, so a use on one side is also
					// recorded on the other. Example: io 5 claimed as input by robot 0, then as
					// output by robot 1: the first call gives both entries owner robot 0; the
					// second finds output 5 already at this pass and sets Collision on it and on
					// input 5, keeping robot 0 as owner.
					if (line.Direction == IOSPACE.Direction.BIDIR)
					{
						// Update data of associated input/output on the same bidir line
						LineData associated;
						if ((isInput) ? DigitalOutputs.TryGetValue(io, out associated) : DigitalInputs.TryGetValue(io, out associated))
						{
							associated.UpdateUsageData(_inputsSyncPass, axisIndex, mcAxis, robot, context);
						}
					}
				}
				return true;
			},
			rps2Enabled);

			// Update collisions
			foreach (var line in DigitalInputs.Values)
			{
				// Lines not reported this pass are no longer used, so their owner and collision
				// flag are cleared; without this, removed assignments would keep showing.
				if (line.SyncPass != _inputsSyncPass)
				{
					line.Owner = LineData.OwnerInfo.None;
					line.Collision = false;
				}
			}
			foreach (var line in DigitalOutputs.Values)
			{
				if (line.SyncPass != _inputsSyncPass)
				{
					line.Owner = LineData.OwnerInfo.None;
					line.Collision = false;
				}
			}
		}

		[DebuggerDisplay("io = {Number}, Owner = (Robot={Owner.RobotIndex}, Usage={Owner.Usage}, MCAxis={Owner.MCAxis})")]
		public class LineData : NotifyPropertyChangedBase
		{
			public LineData(IIOLine line, string numberAsText = null)
			{
				// A null line gives Number -1 and IsVirtual false, since the lifted comparison of
				// null with VIRTUAL is false.
				Number = line?.Index ?? -1;
				IsVirtual = line?.Bank.hardware == IOSPACE.Hardware.VIRTUAL;
				NumberAsText = numberAsText ?? Number.ToString();
				Direction = line?.Bank.direction ?? IOSPACE.Direction.BIDIR;
			}

			public int Number { get; private set; }
			public string NumberAsText { get; private set; }
			public bool IsVirtual { get; private set; }
			public IOSPACE.Direction Direction { get; set; }
			/// <summary>
			/// Equality is the four-field OwnerInfo.Equals, so reassigning an identical owner
			/// raises no notification.
			/// </summary>
			public OwnerInfo Owner { get { return _owner; } set { if (!_owner.Equals(value)) { _owner = value; NotifyPropertyChanged("Owner"); } } }

			private OwnerInfo _owner = new OwnerInfo(-1, -1, -1, IOUsage.None);

			/// <summary>
			/// Information about owner (usage) of the LineData
			/// </summary>
			[DebuggerDisplay("AxisIndex = {AxisIndex}, MCAxis={MCAxis}, Robot={RobotIndex}, Usage={Usage})")]
			public struct OwnerInfo
			{
				public int AxisIndex { get; private set; }
				public int MCAxis { get; private set; }
				public int RobotIndex { get; private set; }
				public IOUsage Usage { get; private set; }

				public OwnerInfo(int axisIndex, int mcAxis, int robotIndex, IOUsage usage)
				{
					AxisIndex = axisIndex;
					MCAxis = mcAxis;
					RobotIndex = robotIndex;
					Usage = usage;
				}

				public bool Equals(OwnerInfo other)
				{
					return RobotIndex == other.RobotIndex && MCAxis == other.MCAxis && AxisIndex == other.AxisIndex && Usage == other.Usage;
				}

				public bool Equals(int axisIndex, int mcAxis, int robotIndex, IOUsage usage)
				{
					return RobotIndex == robotIndex && MCAxis == mcAxis && AxisIndex == axisIndex && Usage == usage;
				}

				/// <summary>
				/// Same values as the initial _owner, so a line never claimed already equals None.
				/// </summary>
				public static readonly OwnerInfo None = new OwnerInfo(-1, -1, -1, IOUsage.None);
			};

			public bool Collision
			{
				get { return _collision; }
				set
				{
					if (_collision != value)
					{
						_collision = value;
						NotifyPropertyChanged("Collision");
					}
				}
			}

			public IIOLine Line { get; private set; }

			/// <summary>
			/// Returns null when Usage is None. Text is unprefixed when the owner robot matches
			/// robotIndexContext or is -1, otherwise the robot index is added. Example: FwdJog,
			/// robot 1, axis 0, context 0 formats StrRobot0_Joint_1_2 with 1, 1 and "FWD_JOG", the
			/// axis shown 1-based.
			/// </summary>
			public string GetUsageString(int robotIndexContext)
			{
				string ret = null;
				switch (Owner.Usage)
				{
					case IOUsage.FwdJog:
					case IOUsage.RevJog:
						{
							string jog = (Owner.Usage == IOUsage.FwdJog) ? "FWD_JOG" : "REV_JOG";
							ret = (Owner.RobotIndex == robotIndexContext || Owner.RobotIndex == -1)
								? string.Format(Properties.Localizable.StrJoint_0_1, Owner.AxisIndex + 1, jog)
								: string.Format(Properties.Localizable.StrRobot0_Joint_1_2, Owner.RobotIndex, Owner.AxisIndex + 1, jog);
						}
						break;
					case IOUsage.None:
						break;
					case IOUsage.Kgio_KMI:
						ret = (Owner.RobotIndex == robotIndexContext || Owner.RobotIndex == -1)
							? Properties.Localizable.StrKeySwitchManualInput
							: string.Format(Properties.Localizable.StrRobot_0_1, Owner.RobotIndex, Properties.Localizable.StrKeySwitchManualInput);
						break;
					case IOUsage.Kgio_KAI:
						ret = (Owner.RobotIndex == robotIndexContext || Owner.RobotIndex == -1)
							? Properties.Localizable.StrKeySwitchAutomaticInput
							: string.Format(Properties.Localizable.StrRobot_0_1, Owner.RobotIndex, Properties.Localizable.StrKeySwitchAutomaticInput);
						break;
					case IOUsage.Kgio_ESI:
						ret = (Owner.RobotIndex == robotIndexContext || Owner.RobotIndex == -1)
							? Properties.Localizable.StrEmergencyStopInput
							: string.Format(Properties.Localizable.StrRobot_0_1, Owner.RobotIndex, Properties.Localizable.StrEmergencyStopInput);
						break;
					case IOUsage.Kgio_DMI:
						ret = (Owner.RobotIndex == robotIndexContext || Owner.RobotIndex == -1)
							? Properties.Localizable.StrDemandInput
							: string.Format(Properties.Localizable.StrRobot_0_1, Owner.RobotIndex, Properties.Localizable.StrDemandInput);
						break;
					case IOUsage.Kgio_REI:
						ret = (Owner.RobotIndex == robotIndexContext || Owner.RobotIndex == -1)
							? Properties.Localizable.StrResetErrorInput
							: string.Format(Properties.Localizable.StrRobot_0_1, Owner.RobotIndex, Properties.Localizable.StrResetErrorInput);
						break;
					case IOUsage.Kgio_SAI:
						ret = (Owner.RobotIndex == robotIndexContext || Owner.RobotIndex == -1)
							? Properties.Localizable.StrSafetyInput
							: string.Format(Properties.Localizable.StrRobot_0_1, Owner.RobotIndex, Properties.Localizable.StrSafetyInput);
						break;
					case IOUsage.Kgio_DEI:
						ret = (Owner.RobotIndex == robotIndexContext || Owner.RobotIndex == -1)
							? Properties.Localizable.StrDriveEnableInput
							: string.Format(Properties.Localizable.StrRobot_0_1, Owner.RobotIndex, Properties.Localizable.StrDriveEnableInput);
						break;
					case IOUsage.Kgio_MEI:
						ret = (Owner.RobotIndex == robotIndexContext || Owner.RobotIndex == -1)
							? Properties.Localizable.StrMasterEnableInput
							: string.Format(Properties.Localizable.StrRobot_0_1, Owner.RobotIndex, Properties.Localizable.StrMasterEnableInput);
						break;
					case IOUsage.Kgio_MPO:
						ret = (Owner.RobotIndex == robotIndexContext || Owner.RobotIndex == -1)
							? Properties.Localizable.StrMotorPoweredOutput
							: string.Format(Properties.Localizable.StrRobot_0_1, Owner.RobotIndex, Properties.Localizable.StrMotorPoweredOutput);
						break;
					case IOUsage.Kgio_REO:
						ret = (Owner.RobotIndex == robotIndexContext || Owner.RobotIndex == -1)
							? Properties.Localizable.StrRobotEnergizedOutput
							: string.Format(Properties.Localizable.StrRobot_0_1, Owner.RobotIndex, Properties.Localizable.StrRobotEnergizedOutput);
						break;
					case IOUsage.Kgio_ERO:
						ret = (Owner.RobotIndex == robotIndexContext || Owner.RobotIndex == -1)
							? Properties.Localizable.StrErrorOutput
							: string.Format(Properties.Localizable.StrRobot_0_1, Owner.RobotIndex, Properties.Localizable.StrErrorOutput);
						break;
					// Usages without their own text fall back to the enum member name.
					default:
						ret = (Owner.RobotIndex == robotIndexContext || Owner.RobotIndex == -1)
							? Owner.Usage.ToString()
							: string.Format(Properties.Localizable.StrRobot_0_1, Owner.RobotIndex, Owner.Usage);
						break;
				}
				return ret;
			}

			/// <summary>
			/// Written only by UpdateUsageData and compared with the counter in
			/// IOLineUsage.UpdateState.
			/// </summary>
			internal int SyncPass = 0;
			private bool _collision = false;

			/// <summary>
			/// The first report in a pass takes ownership and clears Collision; any later report in
			/// the same pass leaves the owner as is and sets Collision unless that first owner's
			/// usage is None.
			/// </summary>
			public void UpdateUsageData(int syncPass, int axisIndex, int mcAxis, int robot, IOUsage context)
			{
				if (SyncPass != syncPass)
				{
					if (!Owner.Equals(axisIndex, mcAxis, robot, context))
					{
						Owner = new OwnerInfo(axisIndex, mcAxis, robot, context);
					}
					Collision = false;
				}
				else
				{
					Collision = Owner.Usage != IOUsage.None;
				}
				SyncPass = syncPass;
			}
		}
	}

	//
	// IO
	//
	public partial class IOSettingsPanel : PageWithErrorSupport
	{
		/// <summary>
		/// Defaults to false and is flipped by OnRps2MoreInfo_Click.
		/// </summary>
		public static readonly DependencyProperty DisplayRps2EnableInfoProperty = DependencyProperty.Register("DisplayRps2EnableInfo", typeof(bool), typeof(IOSettingsPanel),
									new PropertyMetadata(BoxedBool.False));
		public bool DisplayRps2EnableInfo
		{
			get { return (bool)GetValue(DisplayRps2EnableInfoProperty); }
			set { SetValue(DisplayRps2EnableInfoProperty, value); }
		}

		public RoboDataService RoboDataService { get; private set; }

		public IOSettingsPanel()
		{
			RoboDataService = RoboDataService.GetSingleton();

			// Subscribed before InitializeComponent so a DataContext assigned while the XAML loads
			// also sets Robot; a context that is not a RobotIO_VM sets Robot to null.
			DataContextChanged += delegate (object sender, System.Windows.DependencyPropertyChangedEventArgs e)
			{
				var iovm = DataContext as RobotIO_VM;
				Robot = iovm?.Robot;
			};
			InitializeComponent();
		}

		public static readonly DependencyProperty RoboProperty = DependencyProperty.Register("Robot", typeof(RobotDef), typeof(IOSettingsPanel), new PropertyMetadata(null));
		public RobotDef Robot  
		{
			get { return (RobotDef)GetValue(RoboProperty); }
			set { SetValue(RoboProperty, value); }
		}

		#region Jog Inputs

		/// <summary>
		/// Handles jog input combo changes; after any accepted change it refreshes line usage so
		/// collision markers follow the new value.
		/// </summary>
		private void ComboBox_JogInputSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			ComboBox self = sender as ComboBox;
			if (!self.HasItems)
				return;

			RobotIO_VM.AxisIO_VM at = self.DataContext as RobotIO_VM.AxisIO_VM;
			if (at != null)
			{
				RobotIO_VM io = at.Parent as RobotIO_VM;
				if (io == null)
					return;
				// Nonzero while values are set in bulk; skipping avoids prompts and refreshes for
				// every intermediate change.
				if (io.In_BatchSet != 0)
					return; // ignore when in the middle of batched selection

				IOLineUsage.LineData oldSelection = (e.RemovedItems.Count > 0) ? e.RemovedItems[0] as IOLineUsage.LineData : null;
				IOLineUsage.LineData newSelection = (e.AddedItems.Count > 0) ? e.AddedItems[0] as IOLineUsage.LineData : null;

				// Matches the first real choice for axis 0's reverse jog: the old item was the -1
				// placeholder, forward jog is still unset, and reverse jog already holds the new
				// number.
				if (at.Index == 0 && oldSelection != null && oldSelection.Number < 0 && newSelection != null && newSelection.Number >= 0 &&
					at.FwdJogInput == -1 && at.RevJogInput == newSelection.Number)
				{
					// The offer is made only if every other axis has both jog inputs unset, so
					// existing assignments are never overwritten.
					bool noJogInputsSet = io.Axes.Skip(1).All(a => a.RevJogInput == -1 && a.FwdJogInput == -1);
					if (noJogInputsSet)
					{
						int newInput = newSelection.Number;

						TaskDialogResult res = MPMessageBox.Show(MPMessageBox.Outlook.Use_AppearanceForTaskDialogs, Window.GetWindow(this), Properties.Localizable.StrInitAllJogInputs,
									string.Format(Properties.Localizable.StrWhouldYouLikeToInitAllJogInputsWithConsecutiveNumbersStartingFrom_0_, newInput),
									TaskDialogButton.YesNo, TaskDialogResult.No, true);
						// Declining returns before the usage refresh below.
						if (res != TaskDialogResult.Yes)
							return;

						// Will change values
						at.FwdJogInput = ++newInput;

						foreach (var a in io.Axes.Skip(1))
						{
							a.RevJogInput = ++newInput;
							a.FwdJogInput = ++newInput;
						}
					}
				}

				io.Root.IOLines.UpdateState(io.Robot.Context, io.Root.IsRPSV2Enabled);
			}

		}

		/// <summary>
		/// Inverts the reverse-jog level for the axis bound to the clicked control; other data
		/// contexts are ignored.
		/// </summary>
		private void RevJogInIOInvertLevel_Clicked(object sender, RoutedEventArgs e)
		{
			var jog = sender.GetDataContext<RobotIO_VM.AxisIO_VM>();
			if (jog != null)
			{
				jog.RevJogInvert = !jog.RevJogInvert;
			}
		}

		private void FwdJogInIOInvertLevel_Clicked(object sender, RoutedEventArgs e)
		{
			var jog = sender.GetDataContext<RobotIO_VM.AxisIO_VM>();
			if (jog != null)
			{
				jog.FwdJogInvert = !jog.FwdJogInvert;
			}
		}

		#endregion

		#region RPS2 IO

		/// <summary>
		/// Handles robot IO combo changes, acting only while RPS V2 is enabled; it can offer to
		/// number all robot inputs or outputs consecutively.
		/// </summary>
		private void ComboBox_KmioInputSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			ComboBox self = sender as ComboBox;
			if (!self.HasItems)
				return;

			var iovm = self.DataContext as RobotIO_VM;
			if (iovm != null)
			{
				if (iovm.In_BatchSet != 0)
					return; // ignore when in the middle of batched selection

				if (iovm.Root.IsRPSV2Enabled)
				{
					IOLineUsage.LineData oldSelection = (e.RemovedItems.Count > 0) ? e.RemovedItems[0] as IOLineUsage.LineData : null;
					IOLineUsage.LineData newSelection = (e.AddedItems.Count > 0)   ? e.AddedItems[0] as IOLineUsage.LineData : null;
					// Only a change away from "not set" (or from no item) to a real line is
					// treated as a first assignment.
					if (oldSelection == null || (oldSelection != null && oldSelection.Number < 0))
					{
						if (newSelection != null && newSelection.Number >= 0)
						{
							// Check if this is a first input/output set for robot IOs
							if (sender == __cbKMI)
							{
								// True when every input property other than KMI is still -1.
								bool onlyKmiInactiveLines = iovm.KgioProps.Where(x => x.IsInput).All(a => a.Property.Name == nameof(RobotIO_VM.Kgio_KMI) || (int)a.Property.GetValue(iovm) == -1);
								if (onlyKmiInactiveLines)
								{
									int newInput = newSelection.Number;

									TaskDialogResult res = MPMessageBox.Show(MPMessageBox.Outlook.Use_AppearanceForTaskDialogs, Window.GetWindow(this), Properties.Localizable.StrInitRobotIOs,
											string.Format(Properties.Localizable.StrWhouldYouLikeToInitRobotIOsWithConsecutiveNumbersStartingFrom_0_, newInput),
											TaskDialogButton.YesNo, TaskDialogResult.No, true);
									if (res != TaskDialogResult.Yes)
										return;

									// Inputs are numbered in KgioProps order from the chosen line;
									// example: choosing 20 with three inputs assigns 20, 21 and
									// 22.
									foreach (var l in iovm.KgioProps)
									{
										if (l.IsInput)
											l.Property.SetValue(iovm, newInput++);
									}
								}
							}
							else if (sender == __cbMPO)
							{
								// Same check for outputs, with MPO as the one allowed to be set.
								bool onlyOutputs = iovm.KgioProps.Where(x => !x.IsInput).All(a => a.Property.Name == nameof(RobotIO_VM.Kgio_MPO) || (int)a.Property.GetValue(iovm) == -1);
								if (onlyOutputs)
								{
									int newInput = newSelection.Number;

									TaskDialogResult res = MPMessageBox.Show(MPMessageBox.Outlook.Use_AppearanceForTaskDialogs, Window.GetWindow(this), Properties.Localizable.StrInitRobotIOs,
											string.Format(Properties.Localizable.StrWhouldYouLikeToInitRobotIOsWithConsecutiveNumbersStartingFrom_0_, newInput),
											TaskDialogButton.YesNo, TaskDialogResult.No, true);
									if (res != TaskDialogResult.Yes)
										return;

									foreach (var l in iovm.KgioProps)
									{
										if (!l.IsInput)
											l.Property.SetValue(iovm, newInput++);
									}
								}

							}
						}
					}
					// Runs for every change while RPS V2 is enabled, whether or not numbering was
					// offered, unless the dialog was declined.
					iovm.Root.IOLines.UpdateState(iovm.Robot.Context, iovm.Root.IsRPSV2Enabled);
				}
			}
		}

		#endregion
		/// <summary>
		/// taget selects "axes" or "kgio"; any other value changes nothing but still refreshes
		/// usage, here using the root view model as the usage source.
		/// </summary>
		private void SetAllToVirtual(string taget)
		{
			var iovm = this.DataContext as RobotIO_VM;
			if (iovm != null)
			{
				switch (taget)
				{
					case "axes":
						iovm.SetAllVirtual_Axes();
						break;
					case "kgio":
						iovm.SetAllVirtual_Kgio();
						break;
					default:
						break;
				}
				var ms = iovm.Root;
				ms.IOLines.UpdateState(ms, ms.IsRPSV2Enabled);
			}
		}
		private void SetAllToReal(string taget)
		{
			var iovm = this.DataContext as RobotIO_VM;
			if (iovm != null)
			{
				switch (taget)
				{
					case "axes":
						iovm.SetAllReal_Axes();
						break;
					case "kgio":
						iovm.SetAllReal_Kgio();
						break;
					default:
						break;
				}
				var ms = iovm.Root;
				ms.IOLines.UpdateState(ms, ms.IsRPSV2Enabled);
			}
		}

		private void SetAllToUndefined(string taget)
		{
			var iovm = this.DataContext as RobotIO_VM;
			if (iovm != null)
			{
				switch (taget)
				{
					case "axes":
						iovm.SetAllUndefined_Axes();
						break;
					case "kgio":
						iovm.SetAllUndefined_Kgio();
						break;
					default:
						break;
				}
				var ms = iovm.Root;
				ms.IOLines.UpdateState(ms, ms.IsRPSV2Enabled);
			}
		}

		/// <summary>
		/// The menu item's CommandParameter picks the mode and the button that opened the context
		/// menu supplies the target; an unknown mode does nothing.
		/// </summary>
		private void OnSetAllTo_Clicked(object sender, RoutedEventArgs e)
		{
			var menuItem = sender as MenuItem;
			if (menuItem != null)
			{
				var parent = menuItem.TryFindParent<ContextMenu>();
				if (parent != null)
				{
					var button = parent.PlacementTarget as Button;
					if (button != null)
					{
						var text = menuItem.CommandParameter as string;
						var id = button.CommandParameter as string;
						switch (text)
						{
							case "Virtual":
								SetAllToVirtual(id);
								break;
							case "Real":
								SetAllToReal(id);
								break;
							case "Undefined":
								SetAllToUndefined(id);
								break;
						}
					}
				}
			}
		}

		#region RPS2 question mark/warning clicked
		/// <summary>
		/// Toggles the RPS2 explanation each click.
		/// </summary>
		private void OnRps2MoreInfo_Click(object sender, RoutedEventArgs e)
		{
			DisplayRps2EnableInfo = !DisplayRps2EnableInfo;
		}
		#endregion
	}

}
