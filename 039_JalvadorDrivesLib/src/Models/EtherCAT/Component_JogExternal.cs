/*
 * Runs a drive's jog through its external parameter set by writing a jog state number into the
 * external parameter with index 0 and reading it back to learn whether jog is on. The constructor
 * builds a subset editor for indices 1, 2, 3 and 21 and subscribes to the module state. Initialize
 * then resolves the axis and its error provider, and the axis decides IsSupported. Enable,
 * disable, forward and backward each write one command and re-read the state in their finally
 * blocks. Module and axis property changes queue one asynchronous refresh at a time, which
 * recomputes IsReadOnly and reports external errors.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Jalvador.CommunicationsLibrary;
using Jalvador.DrivesLib.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.DrivesLib.Models.EtherCAT
{
	public class Component_JogExternal : Component_Jog
	{
		private IModuleState _driveState = null; 
		private Parameter _cmdJog = null;
		private Component_ParametersExternal _externalParameterEditor;
		private Component_Parameters _parameterEditor;
		private IAxisProvider _axisProvider;
		private IAxis _axis;
		/// <summary>
		/// Mask source handed to each AxisErrorProvider built in Initialize.
		/// </summary>
		private Func<ICommunicationsContext, int> _errorMaskProvider;
		private AxisErrorProvider _axisError;
		private bool _isReadOnly;
		/// <summary>
		/// Last jog state read back from the command parameter.
		/// </summary>
		private JogState _state = JogState.Stop;
		/// <summary>
		/// Set by EnableJog when it is not read-only and cleared by DisableJog or a reported error;
		/// it lets the refresh report errors even before jog reads as on.
		/// </summary>
		private bool _wasEnabledByUser;
		/// <summary>
		/// Stays true while a refresh is queued but not yet started, so bursts of property changes
		/// queue only one action.
		/// </summary>
		private bool _updateDispatched;

		public override Component_Parameters ParameterEditor { get { return _parameterEditor; } }

		public override string EnableButtonText
		{
			get{return Localizable.StrDriveEnable;}
		}

		public Component_JogExternal(Module module, 
			IAxisProvider axisProvider,
			Func<ICommunicationsContext, int> errorMaskProvider,
			int ioTimeout, AsyncActionHelper asyncAction)
			: base(Localizable.StrTestJog, module, ioTimeout, asyncAction)
		{
			_axisProvider = axisProvider;
			_errorMaskProvider = errorMaskProvider;			
			_externalParameterEditor = module.GetComponent<Component_ParametersExternal>();
			// Builds the subset editor only when the module has a Component_ParametersExternal;
			// otherwise _parameterEditor stays null.
			CreateParameterEditor(_externalParameterEditor, new ushort[] { 1, 2, 3, 21 }, ref _parameterEditor);
			_driveState = module.State;
			_driveState.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(_driveState_PropertyChanged);
			// _cmdJog is null when there is no external editor or no index-0 parameter, and the
			// property-change handler then does nothing.
			_cmdJog = _externalParameterEditor?.Parameters.FirstOrDefault(p => p.Index == 0);
		}

		public override bool Initialize()
		{
			if (!_isInitialized)
			{
				if (_axis != null)
				{
					// Detaches from the previous axis first, so repeated initialization never
					// leaves the handler attached twice.
					_axis.PropertyChanged -= _driveState_PropertyChanged;
					_axis = null;
				}
				if (_axisProvider != null)
				{
					try
					{
						// Any failure to resolve the axis is swallowed, leaving _axis null,
						// IsSupported false and UpdateAndGetIsJogOn returning false.
						_axis = _axisProvider.GetAxisFor(Module).Axis;
					}
					catch (Exception) { }
				}
				if (_axis != null)
				{
					_axis.PropertyChanged += _driveState_PropertyChanged;
				}
				if (_axisError != null)
				{
					// The old error provider belongs to the old axis, so it is disposed before a
					// new one is built.
					_axisError.Dispose();
					_axisError = null;
				}
				if (_axis != null)
				{
					_axisError = new AxisErrorProvider(_axis, _errorMaskProvider);
				}

				AsyncUpdateAndGetIsJogOn();
				// IsSupported depends on _axis, which may have just changed.
				NotifyPropertyChanged("IsSupported");
			}
			return base.Initialize();
		}

		public override int Priority
		{
			get
			{
				return 2;
			}
		}

		public override bool IsSupported
		{
			get
			{
				return _axis != null && (_axis.Type == JalvadorObjectType.JALVADOR_OBJECT_CAN_CANOPEN_120);
			}
		}

		public override bool IsReadOnly
		{
			get
			{
				return _isReadOnly;
			}
			set
			{
				// Notifies only on an actual change.
				if (_isReadOnly != value)
				{
					_isReadOnly = value;
					NotifyPropertyChanged("IsReadOnly");
				}
			}
		}

		#region MANUAL JOG SUPPORT

		protected override void EnableJog(ICommunicationsContext context)
		{
			// Records user intent before the early return, so even an already-on jog counts as
			// user-enabled.
			_wasEnabledByUser = !IsReadOnly;
			if (UpdateAndGetIsJogOn(context) || IsReadOnly)
				return;
			try
			{
				ClearErrors();

				_cableBreakProtection.TurnOnOffSafetyOperation(true, context);
				// The state is read back into _state, but checkBackState is false, so a mismatch
				// does not throw here.
				ExecuteJogCommand(JogState.Run, context, true, false);
			}
			catch (Exception x)
			{
				PushError(x);
			}
			finally
			{
				// Refreshes IsJogOn even when the command failed.
				UpdateAndGetIsJogOn(context);
			}
		}

		protected override void DisableJog(ICommunicationsContext context, bool force = false)
		{
			_wasEnabledByUser = false;
			// When force is false, this returns only if jog reads off and the data link medium is
			// not reported available. With force, the state read is skipped by short-circuiting.
			if (!force && !UpdateAndGetIsJogOn(context) && Module?.DataLink?.IsMediumAvailable != true)
				return;
			try
			{
				ExecuteJogCommand(JogState.Stop, context, false);
			}
			catch (Exception x)
			{
				PushError(x);
			}
			finally
			{
				// Safety operation is switched off whether or not the stop command succeeded.
				if (_cableBreakProtection != null)
				{
					_cableBreakProtection.TurnOnOffSafetyOperation(false, context);
				}
				UpdateAndGetIsJogOn(context);
			}
		}

		protected override void ForwardJog(ICommunicationsContext context, bool stopForward)
		{
			// On release, the lock is dropped before the jog-on check, so it is freed even when
			// jog is off or read-only.
			if (stopForward && Module.LockedBy == this)
				Module.Unlock(this);

			if (!UpdateAndGetIsJogOn(context) || IsReadOnly)
				return;

			try
			{
				if (!stopForward)
					Module.Lock(this);

				if (stopForward)
					ExecuteJogCommand(JogState.StopForward, context, false);
				else
					ExecuteJogCommand(JogState.Forward, context, false);
			}
			catch (Exception x)
			{
				// A failed start must not leave the module locked.
				if (!stopForward && Module.LockedBy == this)
					Module.Unlock(this);
				PushError(x);
			}
			finally
			{
				UpdateAndGetIsJogOn(context);
			}
		}

		protected override void BackwardJog(ICommunicationsContext context, bool stopBackward)
		{
			// Same release-first order as ForwardJog.
			if (stopBackward && Module.LockedBy == this)
				Module.Unlock(this);

			if (!UpdateAndGetIsJogOn(context) || IsReadOnly)
				return;

			try
			{
				if (!stopBackward)
					Module.Lock(this);

				if (stopBackward)
					ExecuteJogCommand(JogState.StopBackward, context, false);
				else
					ExecuteJogCommand(JogState.Backward, context, false);
			}
			catch (Exception x)
			{
				// Undo the lock taken for a failed backward start.
				if (!stopBackward && Module.LockedBy == this)
					Module.Unlock(this);
				PushError(x);
			}
			finally
			{
				UpdateAndGetIsJogOn(context);
			}
		}

		#endregion

		public override void LoadSettings(System.Xml.Linq.XElement settings)
		{
			// Applies settings only when no other jog component overrides this one, the link
			// medium is available and the subset editor exists.
			if (!Module.IsComponentOverriden(this, typeof(Component_Jog)) &&
				Module.DataLink.IsMediumAvailable && ParameterEditor != null)
			{
				var jogSettings = settings.Element("JogExternalSettings");
				if (jogSettings != null)
				{
					CancelableOperation.ExecuteInThread(oc =>
					{
						CancelableOperation.Progress.LogMessage(Localizable.StrReadingParameters_);
						IDataLink dataLink = ParameterEditor.GetDataLink(); ;
						foreach (var parameterElement in jogSettings.Elements("Parameter"))
						{
							int index = parameterElement.GetAttributeValueOrDefault<int>("Index", 0);
							string value = parameterElement.GetAttributeValueOrDefault<string>("Value", null);
							// Entries whose index is not in the subset editor are skipped.
							Parameter parameterInformation = ParameterEditor.Parameters.FirstOrDefault(x => x.Index == index);
							if (null != parameterInformation)
							{
								// The display value is set from the XML text before it is written
								// to the device.
								parameterInformation.Value.DisplayValue = value;
								dataLink.WriteObjectValue(parameterInformation, oc);
							}
						}

					}, new SimpleCommunicationsContext(), 500);
				}
			}
		}

		public override System.Xml.Linq.XElement SaveSettings()
		{
			if (!Module.IsComponentOverriden(this, typeof(Component_Jog)))
			{
				var parameterJogSpeed = _parameterEditor.Parameters.FirstOrDefault(x => x.Index == 1);
				var parameterSoftStartAcc = _parameterEditor.Parameters.FirstOrDefault(x => x.Index == 2);
				var parameterSoftStartDec = _parameterEditor.Parameters.FirstOrDefault(x => x.Index == 3);
				var parameterFollowingError = _parameterEditor.Parameters.FirstOrDefault(x => x.Index == 21);
				if (Module.DataLink.IsMediumAvailable)
				{
					CancelableOperation.ExecuteInThread(oc =>
					{
						CancelableOperation.Progress.LogMessage(Localizable.StrReadingParameters_);
						IDataLink dataLink = ParameterEditor.GetDataLink();
						// Only values not already in the Sync state are read from the device
						// before their display values go into the XML.
						if (parameterJogSpeed.Value.State != ValueState.Sync)
							dataLink.ReadObjectValue(parameterJogSpeed, oc);
						if (parameterSoftStartAcc.Value.State != ValueState.Sync)
							dataLink.ReadObjectValue(parameterSoftStartAcc, oc);
						if (parameterSoftStartDec.Value.State != ValueState.Sync)
							dataLink.ReadObjectValue(parameterSoftStartDec, oc);
						if (parameterFollowingError.Value.State != ValueState.Sync)
							dataLink.ReadObjectValue(parameterFollowingError, oc);
					}, new SimpleCommunicationsContext(), 500);
				}
				return new XElement("JogExternalSettings",
					new XElement("Parameter", 
						new XAttribute("Index", 1),
						new XAttribute("Value", parameterJogSpeed.Value.DisplayValue)),
					new XElement("Parameter",
						new XAttribute("Index", 2),
						new XAttribute("Value", parameterSoftStartAcc.Value.DisplayValue)),
					new XElement("Parameter",
						new XAttribute("Index", 3),
						new XAttribute("Value", parameterSoftStartDec.Value.DisplayValue)),
					new XElement("Parameter",
						new XAttribute("Index", 21),
						new XAttribute("Value", parameterFollowingError.Value.DisplayValue))
					);
			}

			// Null means this component contributes no settings when overridden.
			return null;
		}

		#region protected interface
		private void ExecuteJogCommand(JogState state, ICommunicationsContext oc, 
			bool readBackState = false, 
			bool checkBackState = true)
		{
			// The command is the enum's integer value as decimal text.
			_cmdJog.Value.DisplayValue = ((int)state).ToString();
			_parameterEditor.WriteParameters(new[] { _cmdJog }, oc);
			if (readBackState)
			{
				_parameterEditor.ReadParameters(new[] { _cmdJog }, false, false, oc);
				string stateInfo = _cmdJog.Value.DisplayValue;
				_state = (JogState)int.Parse(stateInfo);

				// A mismatch throws the axis's external error text when there is one, otherwise a
				// generic switch-failure message.
				if (checkBackState && _state != state)
				{
					string error = CheckExternalError(oc);
					if (!string.IsNullOrEmpty(error))
					{
						throw new ApplicationException(error);
					}

					throw new ApplicationException(string.Format(
						Jalvador.DrivesLib.Properties.Localizable.StrFailedToSwitchTo_0_, state.ToString()));
				}
			}
		}

		protected override bool UpdateAndGetIsJogOn(ICommunicationsContext context)
		{
			// Without an axis, it reports off without touching IsJogOn.
			if (_axis == null)
				return false;
			// Without an editor, it returns the last known IsJogOn.
			if (_parameterEditor != null)
			{
				_parameterEditor.ReadParameters(new[] { _cmdJog }, false, false, context);
				string stateInfo = _cmdJog.Value.DisplayValue;
				_state = (JogState)int.Parse(stateInfo);

				// Every state other than Stop counts as jog on.
				IsJogOn = _state != JogState.Stop;
			}
			return IsJogOn;
		}


		public override void Dispose()
		{
			if (_axisError != null)
			{
				_axisError.Dispose();
				_axisError = null;
			}
			if (_axis != null)
			{
				_axis.PropertyChanged -= _driveState_PropertyChanged;
				_axis = null;
			}
			_axisProvider = null;
			// The field is cleared before unsubscribing, and a refresh that runs later throws
			// inside its try and only logs.
			var driveState = _driveState;
			_driveState = null;
			if (driveState != null)
			{
				driveState.PropertyChanged -= _driveState_PropertyChanged;
			}
			if (_parameterEditor != null)
			{
				_parameterEditor.Dispose();
				_parameterEditor = null;
			}
			base.Dispose();
		}

		#endregion

		#region Private interface
		private string CheckExternalError(ICommunicationsContext oc)
		{
			if (_axisError != null)
			{
				return _axisError.CheckExternalError(oc);
			}
			// An empty string is treated as no error by all callers.
			return String.Empty;
		}

		void _driveState_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (_cmdJog == null)
				return;
			if (e.PropertyName == nameof(IModuleState.IsConnected)
				|| e.PropertyName == nameof(IModuleState.IsSON)
				|| e.PropertyName == nameof(IModuleState.AlarmState)
				|| e.PropertyName == nameof(IAxis.AxisStatus)
				|| e.PropertyName == nameof(IAxis.DriveStatus))
			{
				if (!_updateDispatched)
				{
					_updateDispatched = true;
					// The IsJogOn value at dispatch time is passed in as wasOn.
					_asyncHelper.AddAction<bool>((ICommunicationsContext oc, bool wasOn) =>
						{
							try
							{
								// Cleared first, so changes arriving during this run queue another
								// refresh.
								_updateDispatched = false;
								string errorInfo = CheckExternalError(oc);
								// Without the medium, jog is treated as off and nothing is read.
								bool IsOn = _module.Drive.DataLink.IsMediumAvailable ? UpdateAndGetIsJogOn(oc) : false;
								// Read-only when disconnected, when servo is on but jog is off,
								// when the alarm state exceeds 1, or when an external error is
								// present.
								IsReadOnly = !_driveState.IsConnected ||
									(_driveState.IsSON && !IsOn) ||
									_driveState.AlarmState > 1 ||
									!string.IsNullOrEmpty(errorInfo);
								if (ParameterEditor != null)
									ParameterEditor.IsReadOnly = IsReadOnly;
								SetMotorEnableToolTip(IsOn, _driveState, errorInfo);

								// Errors are pushed only when jog was on, is on, holds the module
								// lock or was enabled by the user.
								if (wasOn || IsOn || Module.LockedBy == this || _wasEnabledByUser)
								{
									if (!string.IsNullOrEmpty(errorInfo))
									{
										_wasEnabledByUser = false;
										PushError(new Exception(errorInfo));
									}
								}
							}
							catch (Exception ex) { Logger.LogMessage(LogMessageType.Error, ex.Message, ex); }
						}, IsJogOn);
				}
			}
		}

		private void CreateParameterEditor(Component_ParametersExternal componentPararameterEditor, ushort[] parameters, ref Component_Parameters parameterEditor)
		{
			if (componentPararameterEditor != null)
			{
				// The subset covers only the listed parameter indices.
				parameterEditor = componentPararameterEditor.CreateSubSetEditor(parameters,
					true, _ioTimeout, false);
			}
		}

		#endregion
	}
}
