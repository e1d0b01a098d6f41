/*
 * View models for a robot's drive settings page. Drives_VM builds one AxisDrive_VM child for each
 * real axis of the parent RobotVM. Each child binds to the controller axis by its MCAxis number,
 * follows that axis's motor, and keeps a DriveEditorContext that holds a parameter editor built
 * from the motor's device extension and an XML config file. Restart state flows upward: a motor's
 * NeedRestart changes the child's NeedsRestart, which makes Drives_VM recompute an OR over all
 * drives and rerun root validation, where a pending restart counts as an error. PhysicalSettingsVM
 * checks that a robot's TABLE address range does not overlap another robot's.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using Pelrorix.Windows.Controls;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;
using Jalvador.SharedLibrary.Modules.DrivePage;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.PlugIns.RoboTool
{
	/// <summary>
	/// Interaction logic for MovementSettingsPanel.xaml
	/// </summary>
	partial class MovementSettingsPanel : PageWithErrorSupport
	{
		private static Type _myType = typeof(MovementSettingsPanel);

		public MovementSettingsPanel()
		{
			this.InitializeComponent();
		}
	}

	/// <summary>
	/// Parent of the per-axis drive view models; it aggregates their restart state and runs
	/// restart, preset parameter and STARTUP export actions across them.
	/// </summary>
	class Drives_VM : BaseVM
	{
		public RobotDef Robot { get; private set; }

		public IEnumerable<AxisDrive_VM> Drives { get { return Children.OfType<AxisDrive_VM>(); } }

		private bool _drivesNeedRestart;
		public bool DrivesNeedRestart
		{
			get { return _drivesNeedRestart; }
			private set
			{
				// Only a real change notifies and rechecks root validity, so recomputing the same
				// value from several drives triggers no extra validation passes.
				if (_drivesNeedRestart != value)
				{
					_drivesNeedRestart = value;
					this.NotifyPropertyChanged("DrivesNeedRestart");
					// Make sure the validity check will be raised at least one time.
					var root = this.Root;
					if (root != null) { root.CheckValidity(); }
				}
			}
		}

		private int _selectedTab;
		public int SelectedTab
		{
			get { return this._selectedTab; }
			set
			{
				if (_selectedTab != value)
				{
					_selectedTab = value;
					this.NotifyPropertyChanged("SelectedTab");
				}
			}
		}

		public override bool CheckValidity()
		{
			if (base.CheckValidity())
			{
				// The pending restart is ORed into HasError only when base validation passed, so a
				// page needing a drive restart reports itself invalid even with no field errors.
				this.HasError |= this.DrivesNeedRestart;
			}
			return !this.HasError;
		}

		/// <summary>
		/// Evaluate the need for a restart of the drives.
		/// </summary>
		public void UpdateDrivesNeedRestartState()
		{
			// OR over every drive; with no drives the result is false.
			bool value = false;
			foreach (var drive in this.Drives)
			{
				value |= drive.NeedsRestart;
			}
			this.DrivesNeedRestart = value;
		}

		public Drives_VM(RobotDef robot, BaseVM parent) : base(parent)
		{
			this.Robot = robot;

			var vm = parent.GetInstance<RobotVM>();
			foreach (var axisVm in vm.Axes)
			{
				// Only real axes get a drive view model; other axes of the robot are skipped.
				if (axisVm.IsRealAxis)
				{
					var vmDrive = new AxisDrive_VM(this, axisVm);
					Children.Add(vmDrive); // Let children notify states changes to the parent.            
				}
			}

			// Any exception from module initialization is discarded, so construction of the view
			// model still completes.
			EnsureDriveModulesInitialized();

			// Runs after all children are added so the aggregate reflects every drive.
			UpdateDrivesNeedRestartState();
		}

		private void EnsureDriveModulesInitialized()
		{
			try
			{
				Jalvador.SharedLibrary.ControllerExtensions.InitializeModulesOnce(MPSingletons.Controller);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Returns the base error if there is one, otherwise the first non-empty error reported by
		/// a child, in child order.
		/// </summary>
		internal override string getError(string columnName)
		{
			string.IsNullOrEmpty(columnName);

			string ret = base.getError(columnName);

			if (string.IsNullOrEmpty(ret))
			{
				// Check the drives VMs.

				foreach (var item in Children)
				{
					ret = (item as BaseVM).getError(columnName);
					if (!string.IsNullOrEmpty(ret))
						break;
				}
			}

			return ret;
		}

		/// <summary>
		/// Restarts devices on one controller module: the module is the parent of the first drive
		/// that has a motor with a drive. Only that module's devices flagged NeedRestart are
		/// restarted, after user confirmation, then the module is reinitialized on a worker thread.
		/// </summary>
		internal void RestartDrives(FrameworkElement uiOwner)
		{
			var mainWindow = MPSingletons.MainWindow;
			IControllerModuleControl module = null;
			bool restartStarted = false;

			try
			{
				var driveToRestart = Drives.FirstOrDefault(x => x.Axis.Motor != null && x.Axis.Motor.Drive != null);
				// No drive with a motor and drive means nothing happens and no message is shown.
				if (driveToRestart == null) { return; }

				var drive = driveToRestart.Axis.Motor.Drive;
				module = drive?.Parent as IControllerModuleControl;

				if (module != null)
				{
					var drives = new List<IIntelligentDevice>();
					// show only devices on the chosen module and that need restart
					foreach (var device in module.Children.OfType<IIntelligentDevice>())
					{
						if (device.NeedRestart)
							drives.Add(device);
					}

					if (drives.Any())
					{
						// Each device is listed as product name, module slot and device address,
						// one per line; any answer other than Yes aborts before anything is
						// restarted.
						if (MPMessageBox.Show(MPMessageBox.Outlook.OK, uiOwner, Jalvador.SharedLibrary.Properties.Localizable.StrTheFollowingDevicesWillBeRestarted, string.Format(Jalvador.SharedLibrary.Properties.Localizable.Str_0_AreYouSureYouWantToContinue_, drives.Format("\r\n", d => string.Format("{0} @ slot #{1}, address #{2}", d.ProductName, module.Module.Slot, d.Address))), TaskDialogButton.YesNo, TaskDialogResult.Yes, true) != TaskDialogResult.Yes)
							return;

						// The flag is true only between here and entering the using block, so the
						// catch below reinitializes the module only when BeginExternalInitialize
						// itself threw.
						restartStarted = true;
						using (module.BeginExternalInitialize(false, false, Jalvador.SharedLibrary.Properties.Localizable.StrRestartingDevices_))
						{
							restartStarted = false;
							CancelableOperation.ExecuteInThread(oc =>
							{
								// Devices are restarted in reverse list order, last found first.
								for (int index = drives.Count - 1; index >= 0; --index)
								{
									var d = drives[index];
									d.Restart( false, oc);
								}

								// The module is reinitialized inside the same cancelable
								// operation, after every device restart has returned.
								module.Initialize(true, true, oc);
							}, new SimpleCommunicationsContext(), 500);
						}
					}
					else
					{
						MPMessageBox.Show(MPMessageBox.Outlook.OK, uiOwner, Jalvador.SharedLibrary.Properties.Localizable.StrNoDevicesToRestart, Jalvador.SharedLibrary.Properties.Localizable.StrNoDevicesFoundOrTheDevicesOnTheNetworkDoNotNeedToBeRestarted_, true);
					}
				}
			}
			catch (Exception ex)
			{
				if (module != null && restartStarted)
				{
					try
					{
						CancelableOperation.ExecuteInThread(oc =>
						{
							module.Initialize(false, true, oc);
						}, new SimpleCommunicationsContext(), 500);
					}
					catch (Exception ex2)
					{
						MPMessageBox.Show(MPMessageBox.Outlook.Abort, mainWindow.Window, Jalvador.SharedLibrary.Properties.Localizable.StrError, ex2.Message, true);
					}
				}
				// The original error is always shown on the main window, after any recovery
				// attempt and its own error message.
				MPMessageBox.Show(MPMessageBox.Outlook.Abort, mainWindow.Window, Jalvador.SharedLibrary.Properties.Localizable.StrError, ex.Message, true);
			}
		}

		/// <summary>
		/// Builds preset parameter sets for drives whose motor has both vendor and product IDs,
		/// keeping only parameters the drive's editor knows and filling in their current values.
		/// Returns null when no preset exists for the robot's model or when no drive ends up with
		/// any parameter, never an empty list.
		/// </summary>
		public List<RoboPreset.DriveParameters> GetDriveParametersToApply()
		{
			var preset = Root.GetRobotPreset(this.Robot.RefModelName);
			if ( preset == null )
			{
				return null;
			}

			var stackParameters = new List<RoboPreset.DriveParameters>();

			foreach (var drive in this.Drives)
			{
				if (drive.Axis.Motor != null)
				{
					if (drive.Motor.VendorID.HasValue)
					{
						if (drive.Motor.ProductID.HasValue)
						{
							var editor = drive.EditorContext?.Editor;
							var driveParameters = new RoboPreset.DriveParameters(drive, preset);
							// The index advances only when a parameter is kept, because RemoveAt
							// shifts the next item into the same slot. Example: [A, B, C] with B
							// unknown keeps A (index 1), removes B, then finds C at index 1 and
							// keeps it.
							for (int index = 0; index < driveParameters.Parameters.Count; )
							{
								var parameter = driveParameters.Parameters[index];
								// A drive without an editor loses all its parameters and so is
								// left out of the result.
								if (editor != null && editor.GetParameterInfo(parameter.Name) != null)
								{
									parameter.CurrentValue = editor.GetValue(parameter.Name);
									++index;
								}
								else
								{
									driveParameters.Parameters.RemoveAt(index);
								}
							}

							if (driveParameters.Parameters.Count > 0)
							{
								stackParameters.Add(driveParameters);
							}
						}
					}
				}
			}

			return (stackParameters.Count > 0) ? stackParameters : null;
		}

		/// <summary>
		/// Returns false without showing anything for a null or empty list; otherwise shows the
		/// parameters dialog modally, centered on the placement's window, and treats a null dialog
		/// result as false.
		/// </summary>
		public bool AskToApplyDriveParameters(List<RoboPreset.DriveParameters> driveParams, UIElement placement, object cancelBtnContent = null)
		{
			if (driveParams == null || driveParams.Count == 0)
			{
				return false;
			}

			var parent = Window.GetWindow(placement);
			var dlgApplyDriveParams = new Jalvador.PlugIns.RoboTool.StandardDriveParametersWindow(this, driveParams);

			if (cancelBtnContent != null)
			{
				dlgApplyDriveParams.CancelBtnContent = cancelBtnContent;
			}
			var dlgRes = MPSingletons.MainWindow.ShowChildDialog(parent, dlgApplyDriveParams, true, Jalvador.Themes.WindowLocation.CenterParent);
			return dlgRes.GetValueOrDefault();
		}

		/// <summary>
		/// Writes each parameter that has a non-null Value into its drive's editor; drives without
		/// an editor are skipped. A null list throws from the foreach.
		/// </summary>
		public void ApplyDriveParameters(List<RoboPreset.DriveParameters> parameters)
		{
			foreach(var drive in parameters)
			{
				var editor = drive.DriveVM.EditorContext?.Editor;
				if (editor != null)
				{
					foreach (var parameter in drive.Parameters)
					{
						if (parameter.Value != null)
						{
							editor.SetValue(parameter.Name, parameter.Value);
						}
					}
				}
			}
		}

		/// <summary>
		/// Write the drive parameters to STARTUP code.
		/// </summary>
		internal void WriteToSTARTUP(FrameworkElement uiOwner)
		{
			// The export dialog is offered only when at least one drive has an editor.
			if (Drives.Any(x => (x.EditorContext != null && x.EditorContext.Editor != null)))
			{
				var controller = MPSingletons.Controller;
				var dlg = new Jalvador.SharedLibrary.Modules.DrivePage.ExportDriveParamsToSATRTUP_Window() { Owner = Window.GetWindow(uiOwner) };
				var memCfg = controller.StaticData.Memory;
				dlg.MaxVR = memCfg.MaxVRs;
				// Uses the controller's per-line character limit when it is specified, otherwise
				// 80.
				var maxLineLen = (ushort)(controller.StaticData.Programs?.MaxCharsPerLineSpecified == true ? controller.StaticData.Programs.MaxCharsPerLine : 80);
				var dlgRet = MPSingletons.MainWindow.ShowChildDialog(uiOwner, dlg, true, Jalvador.Themes.WindowLocation.CenterParent);
				if (dlgRet == true)
				{
					MPSingletons.MainWindow.RunTryCatchBlock(() =>
					{
						// VR and channel are read from the dialog on the UI thread before the
						// worker operation starts.
						var vr = (uint)dlg.VR;
						var channel = (ushort)dlg.Channel;
						CancelableOperation.ExecuteInThread(oc =>
						{
							foreach (var drive in Drives)
							{
								var editor = drive.EditorContext?.Editor;
								if (editor != null)
								{
									// Each drive's editor writes its own STARTUP code with the
									// same VR, channel and line limit; drives without an editor
									// are skipped.
									editor.SaveToStartup(vr, channel, maxLineLen, oc);
								}
							}
						}, new SimpleCommunicationsContext(), 500
						);
					});
				}
			}
		}


		/// <summary>
		/// Per-axis drive view model: tracks the controller axis matching the robot axis number,
		/// that axis's motor, and an editor context rebuilt whenever the motor or its device
		/// extension changes.
		/// </summary>
		public class AxisDrive_VM : BaseVM
		{
			public int AxisIndex { get => _axisVM.Index; }

			private IAxis _axis;
			public IAxis Axis
			{
				get { return _axis; }
				private set
				{
					// The handler moves from the old axis to the new one; the -= before += keeps
					// at most one subscription. Assigning Motor afterwards means a null axis also
					// clears the motor and its editor context.
					if (this._axis != value)
					{
						if (this._axis != null)
						{
							this._axis.PropertyChanged -= OnIAxisPropertyChanged;
						}
						this._axis = value;
						if (this._axis != null)
						{
							this._axis.PropertyChanged -= OnIAxisPropertyChanged;
							this._axis.PropertyChanged += OnIAxisPropertyChanged;
						}
						this.NotifyPropertyChanged("Axis");
						this.Motor = this._axis?.Motor;
					}
				}
			}

			IDeviceParameterEditorFactory _factory;
			private IDeviceParameterEditorFactory Factory
			{
				get { return _factory; }
				set
				{
					// A replaced factory is disposed if it implements IDisposable.
					if (_factory != null && _factory != value)
					{
						var disp = Factory as IDisposable;
						if (disp != null)
						{
							disp.Dispose();
						}
					}
					_factory = value;
				}
			}

			DriveEditorContext _editorContext;
			public DriveEditorContext EditorContext
			{
				get { return _editorContext; }
				set
				{
					// The previous context is disposed whenever it is replaced, including when it
					// is replaced by null.
					if (_editorContext != null && _editorContext != value)
					{
						_editorContext.Dispose();
					}

					if (this._editorContext != value)
					{
						this._editorContext = value;
						this.NotifyPropertyChanged("EditorContext");
					}
				}
			}

			private bool _driveNeedsRestart;
			public bool NeedsRestart
			{
				get { return _driveNeedsRestart; }
				private set
				{
					if (_driveNeedsRestart != value)
					{
						_driveNeedsRestart = value;

						// Only a real change is pushed up to the Drives_VM aggregate.
						PropagateDriveNeedsRestart();
					}
				}
			}

			private void PropagateDriveNeedsRestart()
			{
				if (Parent != null)
				{
					var drives = Parent.GetInstance<Drives_VM>();
					if (drives != null)
					{
						drives.UpdateDrivesNeedRestartState();
					}
				}
			}

			private IIntelligentAxis _motor;
			public IIntelligentAxis Motor
			{
				get { return _motor; }
				private set 
				{ 
					// The motor change moves the property subscription, syncs NeedsRestart from
					// the new motor and builds a fresh editor context; a null motor resets both.
					// The aggregate is refreshed here even when NeedsRestart itself did not
					// change.
					if (_motor != value)
					{
						if (_motor != null)
						{
							_motor.PropertyChanged -= OnMotorPropertyChanged;
						}
						_motor = value;
						if (_motor != null)
						{
							Motor.PropertyChanged -= OnMotorPropertyChanged;
							Motor.PropertyChanged += OnMotorPropertyChanged;

							NeedsRestart = Motor.NeedRestart;
							EditorContext = new DriveEditorContext(Motor);
						}
						else
						{
							NeedsRestart = false;
							EditorContext = null;
						}
						PropagateDriveNeedsRestart();
					} 
				}
			}

			private AxisVM _axisVM;

			public AxisDrive_VM(BaseVM parent, AxisVM axisVM) : base(parent)
			{
				_axisVM = axisVM;
				_axisVM.PropertyChanged += OnAxisVMPropertyChanged;

				// Initial binding; later MCAxis changes rebind through OnAxisVMPropertyChanged.
				RebindAxisByNumber(axisVM.MCAxis);
			}

			private void OnAxisVMPropertyChanged(object sender, PropertyChangedEventArgs e)
			{
				var axisVM = (AxisVM)sender;
				if (e.PropertyName == "MCAxis")
				{
					RebindAxisByNumber(axisVM.MCAxis);
				}
			}

			private void OnIAxisPropertyChanged(object sender, PropertyChangedEventArgs e)
			{
				var axis = (IAxis)sender;
				if (e.PropertyName == "Motor")
				{
					Motor = axis.Motor;
				}
			}

			private void RebindAxisByNumber(int mcAxis)
			{
				var controller = MPSingletons.Controller;
				// Axis becomes null when no controller axis has this index, which in turn clears
				// the motor and editor context.
				Axis = controller.Axes.FirstOrDefault(x => x.Index == mcAxis);
			}

			private void OnMotorPropertyChanged(object sender, PropertyChangedEventArgs e)
			{
				var motor = (IIntelligentAxis)sender;
				if (e.PropertyName == "SupportRestart")
				{
					// A SupportRestart change also re-reads NeedRestart from the motor.
					NeedsRestart = motor.NeedRestart;
				}
				if (e.PropertyName == "NeedRestart")
				{
					NeedsRestart = motor.NeedRestart;
				}
				else if (e.PropertyName == "DeviceExtension")
				{
					// A new device extension means a new editor; the EditorContext setter disposes
					// the old context.
					EditorContext = new DriveEditorContext(motor);
				}
			}

			private static bool GetXMLConfigForDriveParametersEditor(uint vendorId, uint productId, out string xmlConfig)
			{
				// Vendor and product IDs are formatted as uppercase hex without leading zeros,
				// e.g. vendor 0x1A2 and product 0x30 give dec_V1A2_P30.xml in the presets folder.
				var filePath = Path.Combine(RoboPreset.DefaultPresetsFolder, string.Format("dec_V{0:X}_P{1:X}.xml", vendorId, productId));
				if (File.Exists(filePath))
				{
					xmlConfig = File.ReadAllText(filePath);
					return true;
				}
				xmlConfig = null;
				return false;
			}

			internal override string getError(string columnName)
			{
				string.IsNullOrEmpty(columnName);

				var ret = base.getError(columnName);

				string.IsNullOrEmpty(ret);

				return ret;
			}

			public override void Dispose()
			{
				// Clearing Axis drops the axis subscription and, through the Motor setter,
				// disposes the editor context.
				base.Dispose();
				this.Axis = null;
			}

			/// <summary>
			/// Owns one drive's parameter editor and the factory that made it; the UI visual is
			/// created lazily from both.
			/// </summary>
			public class DriveEditorContext : IDisposable
			{
				IDeviceParameterEditor _editor;
				public IDeviceParameterEditor Editor
				{
					get { return _editor; }
					private set
					{
						if (_editor != null && _editor != value)
						{
							_editor.Dispose();
						}
						_editor = value;
					}
				}

				UIElement _visual;
				public UIElement Visual
				{
					get
					{
						// The visual is created on first read only when both a factory and an
						// editor exist; otherwise each read returns null.
						if (this._visual == null && _factory != null && _editor != null)
						{
							_visual = _factory.CreateVisual(_editor);
						}
						return _visual;
					}
					private set
					{
						if (this._visual != null && _visual != value)
						{
							var visual = this.Visual;
							var disposableVisual = visual as IDisposable;
							if (disposableVisual != null)
							{
								// Disposal runs on the visual's dispatcher thread, directly when
								// already on it, otherwise queued asynchronously.
								if (Visual.Dispatcher.Thread == Thread.CurrentThread)
								{
									disposableVisual.Dispose();
								}
								else
								{
									Visual.Dispatcher.BeginInvoke(new Action(() => { disposableVisual.Dispose(); }));
								}
							}
						}
						this._visual = value;
					}
				}

				Jalvador.SharedLibrary.IIntelligentAxis _motor;
				IDeviceParameterEditorFactory _factory;

				public DriveEditorContext(IIntelligentAxis motor)
				{
					// A null motor throws before any initialization.
					_motor = motor ?? throw new ArgumentNullException(nameof(motor));
					this.Initialize(_motor);
				}

				private void Initialize(Jalvador.SharedLibrary.IIntelligentAxis motor)
				{
					if ( motor == null )
					{
						throw new ArgumentNullException(nameof(motor));
					}

					IDeviceParameterEditor editor = null;
					IDeviceParameterEditorFactory factory = null;
					if ( motor != null && motor.DeviceExtension != null && motor.DeviceExtension.Properties != null )
					{
						// The factory comes from the device extension property with ID
						// "ParameterEditorFactory". An editor is created only when the motor has
						// vendor and product IDs and a matching XML file exists, so the factory
						// may be set while the editor stays null.
						var prop = motor.DeviceExtension.Properties.FirstOrDefault(p=>p.ID == "ParameterEditorFactory");
						if ( prop != null )
						{
							if (prop.Value is IDeviceParameterEditorFactory)
							{
								factory = prop.Value as IDeviceParameterEditorFactory;

								var vendorId = motor.VendorID;
								var productId = motor.ProductID;
								if (vendorId.HasValue && productId.HasValue)
								{
									string cfg;
									if (GetXMLConfigForDriveParametersEditor(vendorId.Value, productId.Value, out cfg))
									{
										editor = factory.CreateEditor(cfg);
									}
								}
							}
						}
					}

					// Note: the properties to update a factory and a visual must already be NotifyProperty.
					_editor = editor;
					// Fields are assigned directly, bypassing the Editor setter's disposal of a
					// previous editor.
					_factory = factory;
					Visual = null;
				}

				public void Dispose()
				{
					// The visual is cleared first, then the editor is disposed through its setter,
					// then the remaining references are dropped.
					Visual = null;
					Editor = null;
					_factory = null;
					_motor = null;
				}
			}
		}
	}

	/// <summary>
	/// Base for a robot's physical settings; handles the robot's TABLE start address and the
	/// address range it spans.
	/// </summary>
	abstract class PhysicalSettingsVM : BaseVM
	{
		private RobotDef _robot;

		public PhysicalSettingsVM(RobotDef robot, BaseVM parent) : base(parent)
		{
			_robot = robot;
			// Registering the name is what enables the TableAddr checks in getError.
			_nameMap.Add("TableAddr", _robot.TableAddr);
		}

		public string TableAddr
		{
			get { return _robot.TableAddr.ValueAsString; }
			set
			{
				// Compared as a string. TableSpanAddress is notified too because it is derived
				// from the start address.
				if (value != _robot.TableAddr.ValueAsString)
				{
					_robot.TableAddr.ValueAsString = value;
					this.IsModified = true;
					this.NotifyPropertyChanged("TableAddr");
					this.NotifyPropertyChanged("TableSpanAddress");
					this.PropagateValidation(this, "TableAddr");
				}
			}
		}

		public int TableSpan { get { return _robot.TableSpan; } }

		/// <summary>
		/// Last address of the range, e.g. start 100 with span 10 gives 109; "?" while the start
		/// address has an error.
		/// </summary>
		public string TableSpanAddress { get { return _robot.TableAddr.HasError ? "?" : (_robot.TableAddr.Value + TableSpan - 1).ToString(); } }

		internal override string getError(string columnName)
		{
			// An empty column name means all properties are validated.
			bool isGlobalValidation = string.IsNullOrEmpty(columnName);

			string parentError = base.getError(columnName);

			if ( string.IsNullOrEmpty(parentError) )
			{
				if (isGlobalValidation || string.CompareOrdinal(columnName, "TableAddr") == 0)
				{
					if (this._nameMap.ContainsKey("TableAddr"))
					{
						if (_robot.TableAddr.HasError)
						{
							return _robot.TableAddr.Error;
						}

						// The robot list is reached through the grandparent; with any other
						// grandparent the overlap check is skipped.
						var root = this.Parent.Parent as ROBOT_DEFINITIONS_ContentModel;
						if (root != null)
						{
							// Ranges [start, start+span) overlap when each starts before the other
							// ends. Example: this robot at 100 with span 10 covers 100–109;
							// another at 105 with span 10 overlaps (105 < 110 and 115 > 100),
							// while one at 110 does not (110 < 110 fails). The first overlapping
							// robot is reported.
							var other = root.Robots.FirstOrDefault(x => x != _robot && (x.TableAddr.Value < _robot.TableAddr.Value + _robot.TableSpan && x.TableAddr.Value + x.TableSpan > _robot.TableAddr.Value));
							if (other != null)
							{
								return string.Format(Properties.Localizable.StrTABLEAreaOverlapWithRobot0, other.Index);
							}
						}
					}
				}
			}

			// Reached when no own error is found, returning the base result unchanged.
			return parentError;
		}

		public abstract void LoadDefaultValues();
		public abstract void ClearValues();
	}
}
