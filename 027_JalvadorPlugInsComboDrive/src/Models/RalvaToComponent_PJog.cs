using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Xml.Linq;
using Jalvador.CommunicationsLibrary;
using Jalvador.DrivesLib;
using Jalvador.DrivesLib.Models;
using Command = Jalvador.DrivesLib.Models.Command;
using Jalvador.PlugIns.ComboDrive.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ComboDrive.Models
{
    /// <summary>
    /// Implementation of Pulse Jog for the Combo Drive module.
    /// </summary>
    public class RalvaToComponent_PJog : Component_PJog
    {
        // Mmi constants
        internal const ushort Pn164_PJog0_Rotating_Revolutions = 164;
        internal const ushort Pn165_PJog0_Rotating_Speed = 165;
        internal const ushort Pn166_PJog0_Acc_Dec_Тime = 166;
        internal const ushort Pn167_PJog0_Stop_Time = 167;
        internal const ushort Pn168_PJog1_Rotating_Revolutions = 168;
        internal const ushort Pn169_PJog1_Rotating_Speed = 169;
        internal const ushort Pn170_PJog1_Acc_Dec_Тime = 170;
        internal const ushort Pn171_PJog1_Stop_Time = 171;
        // Private Fields.

        InfoField _pjogState;
        Command _cmdPJOG;
        Component_Parameters _pJog0ParameterEditor;
        Component_Parameters _pJog1ParameterEditor;
        PJogCommandStates _pJogState;

        // Public Properties.

        /// <summary>
        /// Parameter editor for PJOG0.
        /// </summary>
        public override Component_Parameters PJog0ParameterEditor
        {
            get { return _pJog0ParameterEditor; }
        }

        /// <summary>
        /// Parameter editor for PJOG1.
        /// </summary>
        public override Component_Parameters PJog1ParameterEditor
        {
            get { return _pJog1ParameterEditor; }
        }

        /// <summary>
        /// Gets the State of the drive.
        /// </summary>
        public override PJogCommandStates State
        {
            get { return _pJogState; }
            protected set
            {
                if (_pJogState != value)
                {
                    _pJogState = value;
                    NotifyPropertyChanged(nameof(State));
                }
            }
        }

        // PJOG States
        [Flags]
        private enum PJogStateMask : ushort
        {
            PJOG = 1,
            PJOGSon = 16,
            Calc = 64
        }

        /// <summary>
        /// Indicates whether the pjog calculation is complete.
        /// </summary>
        internal bool IsCalculationFinished { get; private set; }
        /// <summary>
        /// Indicates whether the pjog state is activated.
        /// </summary>
        internal bool IsPJOGSon { get; private set; }

        // Public Functions.

        /// <summary>
        /// Initialises an instance of this class.
        /// </summary>
        public RalvaToComponent_PJog(Module module, int ioTimeout) : base(Jalvador.DrivesLib.Properties.Localizable.StrPJog, module, ioTimeout, null)
        {
            // Each editor covers one profile's four parameters: revolutions, speed,
            // acceleration/deceleration time and stop time.
            CreateParameterEditor(module, new ushort[] { Pn164_PJog0_Rotating_Revolutions, Pn165_PJog0_Rotating_Speed, Pn166_PJog0_Acc_Dec_Тime, Pn167_PJog0_Stop_Time }, ref _pJog0ParameterEditor);
            CreateParameterEditor(module, new ushort[] { Pn168_PJog1_Rotating_Revolutions, Pn169_PJog1_Rotating_Speed, Pn170_PJog1_Acc_Dec_Тime, Pn171_PJog1_Stop_Time }, ref _pJog1ParameterEditor);

            _pjogState = new InfoField(Module, RalvaToInfoConstants.PJOG_STATE_ADDR, null, null);
            _cmdPJOG = new Command(Module, RalvaToFunctionConstants.PJOG_CMD_ADDR);

            _module.State.PropertyChanged += OnDrivePropertyChanged;
        }

        /// <summary>
        /// Event handler for when the state of the drive changes.
        /// Updates the PJOG state mask values and IsPJogOn state of base when the drive gets connected.
        /// </summary>
        private void OnDrivePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Reacts only to the drive becoming connected with a usable medium; disconnection and
            // other property changes are ignored.
            if ((e.PropertyName == "IsConnected" && ((Module)_module.Drive).State.IsConnected) &&
                    (((Module)_module.Drive).DataLink.IsMediumAvailable))
            {
                try
                {
                    CancelableOperation.ExecuteInThread(oc =>
                    {
                        // DataLink's IsMediumAvailable may return true when the drive is disconnected. In such case, exception shall be thrown.
                        UpdateAndGetPJogStateMaskValues(true, oc);
                    }, CreateCommunicationsContext(1), CalculateUiTimeout(1, true));
                }
                catch (Exception ex)
                {
                    Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// Enables the motor.
        /// </summary>
        public override void EnableMotor(ICommunicationsContext context)
        {
            // Enabling is only allowed from Off or Unknown; calling it while already enabled,
            // ready or moving is a silent no-op.
            if (State != PJogCommandStates.Off && State != PJogCommandStates.Unknown)
            {
                return;
            }

            try
            {
                // Clear errors.
                ClearErrors();

                // Enable Motor Command.
                _cableBreakProtection.TurnOnOffSafetyOperation(true, context);
                // The two commands must run in this order: the drive goes to MotorEnabled first,
                // then Ready. If the first one fails, the second is not sent and the error is
                // pushed instead of thrown.
                ExecutePJogCommand(PJogCommandStates.MotorEnabled, context);
                ExecutePJogCommand(PJogCommandStates.Ready, context);
            }
            catch (Exception ex)
            {
                PushError(ex);
            }
            finally
            {
                // pjog state is independent from state update so update pjog states with force flag
                this.UpdateAndGetPJogStateMaskValues(true, context);
            }
        }

        /// <summary>
        /// Starts the move.
        /// </summary>
        public override void StartMove()
        {
            // Moving starts only from Ready, so EnableMotor must have succeeded first.
            if (State != PJogCommandStates.Ready)
            {
                return;
            }

            // The whole calculate-then-move sequence runs on a worker thread with its own context,
            // so errors surface through PushError rather than to the caller.
            CancelableOperation.ExecuteInThread(oc =>
            {
                try
                {
                    // Clear errors.
                    ClearErrors();

                    // Start trajectory calculation.
                    CancelableOperation.Progress.LogMessage(Jalvador.DrivesLib.Properties.Localizable.StrCalculatingMotionTrajectory);
                    ExecutePJogCommand(PJogCommandStates.CalculatingMoveProfile, oc);

                    // Polls every 50 ms until the Calc bit is set. There is no timeout here: the
                    // loop ends only when calculation finishes, the operation is cancelled, the
                    // link drops or an alarm is raised, each of which throws and skips the
                    // start-moving command.
                    while (!IsCalculationFinished)
                    {
                        // hack to avoid TStudios crashes when connection is aborted during poll
                        oc.CheckForCancelAndThrow();
                        if (!Module.State.IsConnected)
                            throw new ApplicationException(Jalvador.DrivesLib.Properties.Localizable.StrCommsFailure);

                        if (Module.State.AlarmState > AlarmState.NoAlarm)
                            throw new ApplicationException(Jalvador.DrivesLib.Properties.Localizable.StrAlarmRaisedDuringCalculation);

                        Thread.Sleep(50);
                        // Forced read is required; without it the mask would be re-parsed from the
                        // cached value and IsCalculationFinished would never change.
                        UpdateAndGetPJogStateMaskValues(true, oc);
                    }

                    // Start jogging.
                    CancelableOperation.Progress.LogMessage(Localizable.StrStartMoving_);
                    ExecutePJogCommand(PJogCommandStates.MovingProfile, oc);
                }
                catch (Exception ex)
                {
                    PushError(ex);
                }
                finally
                {
                    // pjog state is independent from state update so update pjog states with force flag
                    this.UpdateAndGetPJogStateMaskValues(true, oc);
                }

            }, new SimpleCommunicationsContext());
        }

        /// <summary>
        /// Stops the move.
        /// </summary>
        public override void StopMove(ICommunicationsContext context)
        {
            if (State == PJogCommandStates.Unknown || State == PJogCommandStates.Off)
            {
                return;
            }

            // With no available medium, no command can reach the drive, so stopping is skipped
            // entirely and the safety operation is left as it is.
            if (Module?.DataLink?.IsMediumAvailable != true)
                return;

            try
            {
                // Stop comes before Off so that a running or calculated move is halted before the
                // drive leaves jog mode. If either command throws, the exception propagates to the
                // caller, but the safety operation is still turned off in the finally block.
                ExecutePJogCommand(PJogCommandStates.StopCalculatedMove, context);
                ExecutePJogCommand(PJogCommandStates.Off, context);
            }
            finally
            {
                _cableBreakProtection.TurnOnOffSafetyOperation(false, context);
                // pjog state is independent from state update so update pjog states with force flag
                this.UpdateAndGetPJogStateMaskValues(true, context);
            }
        }

        /// <summary>
        /// Loads the PJOG settings in the XML.
        /// </summary>
        /// <param name="settings">The XML element.</param>
        public override void LoadSettings(XElement settings)
        {
            // Load Pulse Jog settings.
            // Use base's component editor if overriden in order to avoid conflict with same names for component editor variables.
            if (Module.IsComponentOverriden(this, typeof(Component_PJog)) == false)
            {
                var parameterEditor = base.Module.GetComponent<Component_Parameters>();
                if (parameterEditor == null)
                {
                    return;
                }

                var pJogSettings = settings.Element("PJogSettings");
                if (pJogSettings != null)
                {
                    CancelableOperation.ExecuteInThread(oc =>
                    {
                        CancelableOperation.Progress.LogMessage(Localizable.StrLoadingPJOGConfig_);

                        // Load all the pJog parameters.
                        foreach (var node in pJogSettings.Elements("Parameter"))
                        {
                            // A missing Index falls back to 0 and a missing Value to null.
                            var index = node.GetAttributeValueOrDefault("Index", 0);
                            var value = node.GetAttributeValueOrDefault("Value", null as string);

                            // FirstOrDefault returns null when no parameter has the index, so an
                            // unknown index in the file fails on the next line.
                            var parameter = parameterEditor.Parameters.FirstOrDefault(x => x.Index == index);
                            parameter.Value.DisplayValue = value;

                            // Only values not already marked as read from the drive are written
                            // back.
                            if (parameter.Value.State != ValueState.Sync)
                            {
                                _module.DataLink.WriteObjectValue(parameter, oc);
                            }
                        }

                    }, new SimpleCommunicationsContext());
                }
            }
        }


        /// <summary>
        /// Save the PJOG settings in the XML.
        /// </summary>
        /// <returns></returns>
        public override XElement SaveSettings()
        {
            // Save Pulse Jog settings.
            // Use base's component editor if overriden in order to avoid conflict with same names for component editor variables.
            if (Module.IsComponentOverriden(this, typeof(Component_PJog)) == false)
            {
                var parameterEditor = base.Module.GetComponent<Component_Parameters>();
                if (parameterEditor == null)
                {
                    return null;
                }

                // Both profiles are saved together in one element, in the order PJOG0 then PJOG1.
                ushort[] parameters = new ushort[] { Pn164_PJog0_Rotating_Revolutions, Pn165_PJog0_Rotating_Speed, Pn166_PJog0_Acc_Dec_Тime, Pn167_PJog0_Stop_Time, Pn168_PJog1_Rotating_Revolutions, Pn169_PJog1_Rotating_Speed, Pn170_PJog1_Acc_Dec_Тime, Pn171_PJog1_Stop_Time };
                var jogSettings = new XElement("PJogSettings");
                CancelableOperation.ExecuteInThread(oc =>
                {
                    if (Module.DataLink.IsMediumAvailable)
                    {
                        CancelableOperation.Progress.LogMessage(Localizable.StrSavingPJOGConfig_);
                    }

                    foreach (var parameter in parameters)
                    {
                        // Every listed index is expected to exist in the editor; a missing one
                        // yields null and fails below.
                        var p = parameterEditor.Parameters.FirstOrDefault(x => x.Index == parameter);

                        // When offline, the value already held by the editor is saved without
                        // reading from the drive.
                        if (Module.DataLink.IsMediumAvailable)
                        {
                            if (p.Value.State != ValueState.Sync)
                            {
                                Module.DataLink.ReadObjectValue(p, oc);
                            }
                        }

                        jogSettings.Add(new XElement("Parameter",
                                        new XAttribute("Index", parameter),
                                        new XAttribute("Value", p.Value.DisplayValue)));
                    }

                }, new SimpleCommunicationsContext());

                // Returns null when the component is overridden or no parameter editor exists, so
                // callers must allow for a missing element.
                return jogSettings;
            }
            return null;
        }


        /// <summary>
        /// Superficially updates and returns the symbols are active in POSBus MMI Op_PJOG.
        /// If force is specified, then it re-reads the POSBus MMI value from the drive.
        /// </summary>
        /// <param name="force">true to force a value read back from the drive</param>
        /// <param name="oc">communications context</param>
        /// <returns>indicates whether pjog is on</returns>
        public override bool UpdateAndGetPJogStateMaskValues(bool force, ICommunicationsContext oc)
        {
            try
            {
                if (force)
                {
                    _pjogState.ReadValue(oc);
                }

                // The drive reports a numeric word; only bits 1, 16 and 64 are interpreted, other
                // bits are ignored. Any read or parse failure is swallowed, so the three flags
                // keep their previous values and the method returns the last known IsPJogOn.
                PJogStateMask stateMask = (PJogStateMask)(ushort.Parse(_pjogState.Formatter.ParseValue(_pjogState.Value)));
                IsPJogOn = (stateMask & PJogStateMask.PJOG) == PJogStateMask.PJOG;
                IsPJOGSon = (stateMask & PJogStateMask.PJOGSon) == PJogStateMask.PJOGSon;
                IsCalculationFinished = (stateMask & PJogStateMask.Calc) == PJogStateMask.Calc;
            }
            catch { }
            return IsPJogOn;
        }

        // Private Functions.

        /// <summary>
        /// Sends a PJOG command to the drive.
        /// </summary>
        /// <param name="state">PJOG state to be entered.</param>
        private void ExecutePJogCommand(PJogCommandStates state, ICommunicationsContext oc)
        {
            // The command argument is the enum's integer value in plain decimal form, e.g.
            // MotorEnabled sent as its numeric code rather than its name.
            _cmdPJOG.Execute(((Int32)state).ToString("D"), oc);
            string response = _cmdPJOG.ExecuteGet(oc);

            // State is taken from the drive's reply, not from the requested value, so after a
            // failed switch State reflects what the drive actually entered before the exception is
            // thrown.
            State = (PJogCommandStates)(Int32.Parse(response));
            if (State != state)
            {
                throw new ApplicationException(string.Format(Jalvador.DrivesLib.Properties.Localizable.StrFailedToSwitchTo_0_, State.ToString()));
            }
        }

        /// <summary>
        /// Gets a value indicating whether the Jog state is in a state which requires active control.
        /// </summary>
        protected override bool IsActiveState
        {
            // Relies on the numeric order of PJogCommandStates: every state from MotorEnabled up
            // to, but not including, Off counts as active.
            get { return (State >= PJogCommandStates.MotorEnabled && State < PJogCommandStates.Off); }
        }

        /// <summary>
        /// Releases all the resources used by this instance.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                // Switch off and disable PJOG.
                CancelableOperation.ExecuteInThread(oc =>
                {
                    StopMove(oc);
                }, CreateCommunicationsContext(1), CalculateUiTimeout(1, true));
            }
            catch (Exception ex)
            {
                SharedLibrary.Logger.LogMessage(LogMessageType.Warning, ex.Message, ex);
            }

            if (_module != null && _module.State != null)
            {
                _module.State.PropertyChanged -= OnDrivePropertyChanged;
            }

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

        /// <summary>
        /// Creates the parameter editor.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        private void CreateParameterEditor(Module module, ushort[] parameters, ref Component_Parameters parameterEditor)
        {
            var editor = module.GetComponent<Component_Parameters>();
            if (editor != null)
            {
                // The editor is left null when the module has no parameter component, which is why
                // both editors are null-checked in Dispose.
                parameterEditor = editor.CreateSubSetEditor(parameters, true, _ioTimeout, false);
            }
        }
    }
}
