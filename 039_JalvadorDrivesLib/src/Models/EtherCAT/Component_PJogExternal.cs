/*
 * Runs a jog or test move on an EtherCAT drive by writing a requested command state to an external
 * parameter and reading it back to learn the state the drive actually took. The constructor finds
 * the parameter editors and the command and remote/local parameters, builds subset editors for the
 * jog settings, and subscribes to module state changes. Initialize resolves the axis, attaches an
 * error provider and registers two axis parameters. EnableMotor, StartMove and StopMove all go
 * through ExecutePJogCommand, and drive or axis property changes queue background refreshes of
 * State. LoadSettings and SaveSettings keep the jog parameter values in a "PJogExternalSettings"
 * XML element.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using Jalvador.CommunicationsLibrary;
using Jalvador.DrivesLib.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.DrivesLib.Models.EtherCAT
{
    public class Component_PJogExternal : Component_PJog
    {
        /// <summary>
        /// Holds the command parameter (index 10) and is the source of the jog subset editors; when
        /// the module lacks this component, no subset editors are built and settings are neither
        /// loaded nor saved.
        /// </summary>
        Component_ParametersExternal _externalParameterEditor;
        /// <summary>
        /// Holds the parameter with index 1125, which ExecutePJogCommand sets to "0" before each
        /// command write.
        /// </summary>
        Component_Parameters _parameterEditor;

        IAxis _axis;
        IAxisProvider _axisProvider;

        /// <summary>
        /// Passed on to the AxisErrorProvider each time Initialize resolves an axis.
        /// </summary>
        Func<ICommunicationsContext, int> _errorMaskProvider;

        IControllerAxisParameters _axisParameters;

        AxisErrorProvider _axisError;

        /// <summary>
        /// Keeps repeated Initialize calls from adding the axis parameters or the ParamsUpdated
        /// handler more than once; Dispose resets it.
        /// </summary>
        bool _isAxisEnableOverrideInitialized;

        /// <summary>
        /// Written with the requested state and then read back, so State always reflects the
        /// drive's value, not the requested one.
        /// </summary>
        Parameter _cmdPJOG;
        Parameter _remoteLocalFlag;

        /// <summary>
        /// Backing field for State; the setter raises a change notification only when the value
        /// really changes.
        /// </summary>
        PJogCommandStates _pJogState;

        /// <summary>
        /// Indicates if the motor was enabled by the user
        /// </summary>
        bool _wasEnabledByUser;

        /// <summary>
        /// Subset editors owned by this instance and disposed in Dispose; the second one stays null
        /// when test moves are not supported.
        /// </summary>
        Models.Component_Parameters _pJog0ParameterEditor;
        Models.Component_Parameters _pJog1ParameterEditor;

        public override PJogCommandStates State
        {
            get
            {
                return _pJogState;
            }
            protected set
            {
                if (_pJogState != value)
                {
                    _pJogState = value;
                    NotifyPropertyChanged(nameof(State));
                }
            }
        }

        public override Component_Parameters PJog0ParameterEditor { get { return _pJog0ParameterEditor; } }
        public override Component_Parameters PJog1ParameterEditor { get { return _pJog1ParameterEditor; } }

        protected override bool IsActiveState
        {
            get
            {
                // Compares by the enum's underlying values, so it is true for ServoOff and every
                // state up to, but not including, Moving.
                return State >= PJogCommandStates.ServoOff && State < PJogCommandStates.Moving;
            }
        }

        #region EnableButtonText
        public override string EnableButtonText { get { return Localizable.StrDriveEnable; } }
        #endregion

        #region CTOR

        public Component_PJogExternal(Module module,
            IAxisProvider axisProvider,
            IControllerAxisParameters axisParameters,
            Func<ICommunicationsContext, int> errorMaskProvider,
            bool testMoveSupported,
            int ioTimeout,
            AsyncActionHelper asyncHelper)
            : base(Localizable.StrPJogTestMove, module, ioTimeout, asyncHelper)
        {
            _axisProvider = axisProvider;
            _errorMaskProvider = errorMaskProvider;
            _axisParameters = axisParameters;

            _externalParameterEditor = module.GetComponent<Component_ParametersExternal>();
            _parameterEditor = module.GetComponent<Component_Parameters>();

            // With test moves, the first editor gets indices 11, 12, 13, 14 and 22 and the second
            // gets 15 to 18; without them, only the first is built, with 11, 12, 13 and 22.
            if (testMoveSupported)
            {
                CreateParameterEditor(_externalParameterEditor, 
                    new ushort[] { 11, 12, 13, 14, 22},
                    ref _pJog0ParameterEditor);
                CreateParameterEditor(_externalParameterEditor,
                    new ushort[] { 15, 16, 17, 18 },
                    ref _pJog1ParameterEditor);
            }
            else
            {
                CreateParameterEditor(_externalParameterEditor,
                    new ushort[] { 11, 12, 13, 22 },
                    ref _pJog0ParameterEditor);
            }

            // The null-conditional lookups leave these fields null when an editor is missing or no
            // parameter has the index.
            _cmdPJOG = _externalParameterEditor?.Parameters.FirstOrDefault(p => p.Index == 10);
            _remoteLocalFlag = _parameterEditor?.Parameters.FirstOrDefault(p => p.Index == 1125);

            // Subscribed here so that connection changes trigger refreshes before Initialize runs;
            // a refresh returns false at once while no axis is resolved.
            _module.State.PropertyChanged += OnDrivePropertyChanged;
        }
        #endregion CTOR

        #region Public methods

        public override bool Initialize()
        {
            // The rebinding steps run only while _isInitialized is false, but base.Initialize is
            // called either way.
            if (!_isInitialized)
            {
                // The handler comes off the previous axis before it is replaced, so one axis never
                // ends up with two subscriptions.
                if (_axis != null)
                {
                    _axis.PropertyChanged -= OnDrivePropertyChanged;
                    _axis = null;
                }

                if (_axisProvider != null)
                {
                    try
                    {
                        // A failure to resolve the axis is swallowed and leaves _axis null, so
                        // IsSupported is false and UpdateAndGetPJogStateMaskValues returns false.
                        _axis = _axisProvider.GetAxisFor(Module).Axis;
                    }
                    catch (Exception) { }   // Do nothing
                }

                if (_axis != null)
                {
                    _axis.PropertyChanged += OnDrivePropertyChanged;
                }

                // The old error provider is disposed first, so the new one is bound to the current
                // axis only.
                if (_axisError != null)
                {
                    _axisError.Dispose();
                    _axisError = null;
                }

                if (_axis != null)
                {
                    _axisError = new AxisErrorProvider(_axis, _errorMaskProvider);

                    if (_axisParameters != null && !_isAxisEnableOverrideInitialized)
                    {
                        _axisParameters.AddParameters("MTYPE", "AXIS_ENABLE_OVERRIDE");
                        _axisParameters.ParamsUpdated += OnAxisParametersUpdated;

                        _isAxisEnableOverrideInitialized = true;
                    }
                }

                // IsSupported depends on _axis, so listeners are told to re-read it after
                // rebinding.
                NotifyPropertyChanged(nameof(IsSupported));
            }

            return base.Initialize();
        }

        public override int Priority { get { return 2; } }

        public override bool IsSupported
        {
            get
            {
                return _axis != null && _axis.Type == 65;
            }
        }

        void OnAxisParametersUpdated(object sender, EventArgs e)
        {
            // Process only updates of the relevant params
            var hasUpdates = false;
            // One changed parameter among the two is enough to trigger a refresh; changes to other
            // parameters are ignored.
            if (_axisParameters != null && _axis != null)
            {
                foreach (var p in new[] { "MTYPE", "AXIS_ENABLE_OVERRIDE" })
                {
                    var info = _axisParameters.GetParamInfo(p, _axis.Index);
                    if (info != null && info.Changed)
                    {
                        hasUpdates = true;
                        break;
                    }
                }
            }

            if (hasUpdates)
            {
                // The refresh is queued on the async helper, and its exceptions are logged instead
                // of reaching the event source.
                _asyncHelper.AddAction(oc =>
                {
                    try
                    {
                        UpdateAndGetPJogStateMaskValues(true, oc);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                    }
                });
            }
        }

        public override void EnableMotor(ICommunicationsContext context)
        {
            // Set before the state check, so the drive change handler pushes later errors even
            // when this call returns early.
            _wasEnabledByUser = true;

            // Enabling is only attempted from Idle or ServoOff.
            if (State != PJogCommandStates.Idle && State != PJogCommandStates.ServoOff)
                return;

            try
            {
                // The order is: clear errors, switch on the cable break safety operation, refresh
                // State from the drive, then write ServoOn; a failure at any step goes to
                // PushError instead of being thrown.
                ClearErrors();

                _cableBreakProtection.TurnOnOffSafetyOperation(true, context);

                UpdateAndGetPJogStateMaskValues(true, context);

                ExecutePJogCommand(PJogCommandStates.ServoOn, context);
            }
            catch (Exception ex)
            {
                PushError(ex);
            }
        }

        public override void StartMove()
        {
            // A move can only start once the servo is on.
            if (State != PJogCommandStates.ServoOn)
                return;

            // Runs as a cancelable operation with its own context and UI timeout.
            CancelableOperation.ExecuteInThread<ICommunicationsContext>(
              oc =>
              {
                try
                {
                  ClearErrors();

                  CancelableOperation.Progress.LogMessage(Localizable.StrCalculatingMotionTrajectory);

                  // The error check is skipped here, so only failures of the write or read-back
                  // reach PushError.
                  ExecutePJogCommand(PJogCommandStates.StartToMove, oc, false);
                }
                catch (Exception ex)
                {
                  PushError(ex);
                }
              },
              CreateCommunicationsContext(1),
              CalculateUiTimeout(1, false));
        }

        public override void StopMove(ICommunicationsContext context)
        {
            // Clearing the flag stops the drive change handler from pushing errors that arrive
            // after a stop.
            _wasEnabledByUser = false;

            if (State == PJogCommandStates.Idle)
                return;

            // No command is sent without an available medium; the finally block still switches off
            // the safety operation when the ServoOff write fails.
            if (this.Module?.DataLink?.IsMediumAvailable == true)
            {
                try
                {
                    ExecutePJogCommand(PJogCommandStates.ServoOff, context);
                }
                finally
                {
                    _cableBreakProtection.TurnOnOffSafetyOperation(false, context);
                }
            }
        }

        public override bool UpdateAndGetPJogStateMaskValues(bool force, ICommunicationsContext oc)
        {
            // Without an axis the method returns false and leaves IsPJogOn untouched.
            if (_axis == null)
                return false;

            // Without the external editor, the method returns the last IsPJogOn value.
            if (_externalParameterEditor != null)
            {
                _externalParameterEditor.ReadParameters(new[] { _cmdPJOG }, false, false, oc);

                string cmdValue = _cmdPJOG.Value.DisplayValue;
                // The read-back text is parsed as an integer and cast to the enum; int.Parse
                // throws on non-numeric text.
                State = (PJogCommandStates)int.Parse(cmdValue);

                // IsPJogOn is true only for ServoOn and StartToMove.
                IsPJogOn = State == PJogCommandStates.ServoOn || State == PJogCommandStates.StartToMove;
            }

            return IsPJogOn;
        }

        public override void LoadSettings(XElement settings)
        {
            // Nothing is loaded when the module overrides Component_PJog with another component.
            if (!Module.IsComponentOverriden(this, typeof(Component_PJog)))
            {
                var parameterEditor = _externalParameterEditor;
                if (parameterEditor == null)
                    return;

                XElement pJogSettings = settings.Element("PJogExternalSettings");
                if (pJogSettings != null)
                {
                    CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(
                      oc =>
                      {
                          var dataLink = parameterEditor.GetDataLink();

                          foreach (var pSetting in pJogSettings.Elements("Parameter"))
                          {
                              // A missing Index gives 0 and a missing Value gives null; entries
                              // whose index matches no parameter are skipped.
                              long index = pSetting.GetAttributeValueOrDefault("Index", 0);
                              string value = pSetting.GetAttributeValueOrDefault<string>("Value", null);

                              var param = parameterEditor.Parameters.FirstOrDefault(x => x.Index == index);
                              if (param != null)
                              {
                                  param.Value.DisplayValue = value;

                                  // The value is written to the device only when assigning it left
                                  // the parameter out of sync.
                                  if (param.Value.State != ValueState.Sync)
                                      dataLink.WriteObjectValue(param, oc);
                              }
                          }
                      },
                      new SimpleCommunicationsContext(),
                      500);
                }
            }
        }

        public override XElement SaveSettings()
        {
            if (!Module.IsComponentOverriden(this, typeof(Component_PJog)))
            {
                var parameterEditor = _externalParameterEditor;

                if (parameterEditor == null)
                    return null;

                // All nine jog indices are saved whatever testMoveSupported was; indices with no
                // parameter are skipped.
                ushort[] parameters = new ushort[] { 11, 12, 13, 14, 22, 15, 16, 17, 18 };

                XElement jogSettings = new XElement("PJogExternalSettings");

                CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(
                  oc =>
                  {
                      var dataLink = parameterEditor.GetDataLink();

                      foreach (var parameter in parameters)
                      {
                          Parameter param = parameterEditor.Parameters.FirstOrDefault(x => x.Index == parameter);
                          if (param == null)
                              continue;

                          // A value is read from the device only when the medium is available and
                          // the cached value is not in sync; otherwise the cached display value is
                          // saved.
                          if (Module.DataLink.IsMediumAvailable && param.Value.State != ValueState.Sync)
                              dataLink.ReadObjectValue(param, oc);

                          jogSettings.Add(new XElement("Parameter",
                                new XAttribute("Index", parameter),
                                new XAttribute("Value", param.Value.DisplayValue)));
                      }
                  },
                  new SimpleCommunicationsContext(),
                  500);

                return jogSettings;
            }

            return null;
        }

        #endregion Public methods

        #region Private methods

        /// <summary>
        /// When present, the remote/local parameter is set to "0" first, then the command is
        /// written, read back and turned into State; with checkForError, any axis error text is
        /// thrown as an ApplicationException.
        /// </summary>
        void ExecutePJogCommand(PJogCommandStates state, ICommunicationsContext oc, bool checkForError = true)
        {
            // Remote
            if (_remoteLocalFlag != null)
            {
                _remoteLocalFlag.Value.DisplayValue = "0";
                _parameterEditor.WriteParameters(new[] { _remoteLocalFlag }, oc);
            }
            // Format "D" gives the enum's underlying integer, which matches the int.Parse used on
            // the read-back.
            _cmdPJOG.Value.DisplayValue = state.ToString("D");
            _externalParameterEditor.WriteParameters(new[] { _cmdPJOG }, oc, false);

            _externalParameterEditor.ReadParameters(new[] { _cmdPJOG }, false, false, oc);
            string cmdValue = _cmdPJOG.Value.DisplayValue;
            State = (PJogCommandStates)int.Parse(cmdValue);

            if (checkForError)
            {
                string errorValue = CheckExternalError(oc);
                if (!string.IsNullOrEmpty(errorValue))
                {
                    throw new ApplicationException(errorValue);
                }
            }
        }

        /// <summary>
        /// Without an external component the ref target is left as it was, which is null for the
        /// fields passed from the constructor.
        /// </summary>
        void CreateParameterEditor(Component_ParametersExternal componentPararameterEditor, 
            ushort[] parameters,
            ref Component_Parameters parameterEditor)
        {
            if (componentPararameterEditor != null)
            {
                parameterEditor = componentPararameterEditor.CreateSubSetEditor(parameters, true, _ioTimeout);
            }
        }

        /// <summary>
        /// An empty string means no error, and it is also what comes back when no error provider
        /// exists.
        /// </summary>
        string CheckExternalError(ICommunicationsContext oc)
        {
            if (_axisError != null)
                return _axisError.CheckExternalError(oc);

            return string.Empty;
        }

        /// <summary>
        /// One handler serves both module state and axis property changes, and only the listed
        /// property names lead to a refresh.
        /// </summary>
        void OnDrivePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "IsConnected":
                case "IsSON":
                case "AlarmState":
                case nameof(IAxis.AxisStatus):
                case nameof(IAxis.DriveStatus):
                    {
                        var module = _module.Drive;
                        // Refreshes are queued only while the drive is connected and its medium is
                        // available, since each one reads from the device.
                        if (module.State.IsConnected && module.DataLink.IsMediumAvailable)
                        {
                            _asyncHelper.AddAction(oc =>
                            {
                                try
                                {
                                    UpdateAndGetPJogStateMaskValues(true, oc);

                                    string errorValue = CheckExternalError(oc);
                                    // Clearing the flag before pushing means a user enable
                                    // produces at most one error report from this handler.
                                    if (_wasEnabledByUser && !string.IsNullOrEmpty(errorValue))
                                    {
                                        _wasEnabledByUser = false;
                                        PushError(new Exception(errorValue));
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                                }
                            });
                        }

                        break;
                    }
            }
        }
        #endregion Private methods

        #region IDispose
        /// <summary>
        /// Releases the error provider, the axis parameters and the axis handler, then stops the
        /// motor and unsubscribes from the module.
        /// </summary>
        public override void Dispose()
        {
            if (_axisError != null)
            {
                _axisError.Dispose();
                _axisError = null;
            }

            // Undoes Initialize's parameter registration and resets the flag.
            if (_axisParameters != null)
            {
                _axisParameters.RemoveParameters("MTYPE", "AXIS_ENABLE_OVERRIDE");
                _axisParameters.ParamsUpdated -= OnAxisParametersUpdated;
                _axisParameters = null;

                _isAxisEnableOverrideInitialized = false;
            }

            if (_axis != null)
            {
                _axis.PropertyChanged -= OnDrivePropertyChanged;
                _axis = null;
            }

            _axisProvider = null;

            try
            {
                // StopMove runs after _axisError is cleared, so its ServoOff command is not
                // checked for axis errors; any failure is logged as a warning.
                CancelableOperation.ExecuteInThread<ICommunicationsContext>(
                    oc =>
                    {
                        StopMove(oc);
                    },
                    CreateCommunicationsContext(1),
                    CalculateUiTimeout(1, false));
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogMessageType.Warning, ex.Message, ex);
            }

            if (_module != null && _module.State != null)
            {
                _module.State.PropertyChanged -= OnDrivePropertyChanged;
            }
            // The subset editors belong to this instance, so they are disposed here before the
            // base class is.
            if (PJog0ParameterEditor != null)
            {
                _pJog0ParameterEditor.Dispose();
                _pJog0ParameterEditor = null;
            }
            if (PJog1ParameterEditor != null)
            {
                _pJog1ParameterEditor.Dispose();
                _pJog1ParameterEditor = null;
            }

            base.Dispose();
        }
        #endregion IDispose
    }
}
