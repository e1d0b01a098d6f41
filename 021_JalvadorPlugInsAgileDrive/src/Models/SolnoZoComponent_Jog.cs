/*
 * Runs jog moves on the drive through three parameters taken from the module's parameter
 * component. Remote/local control and motor enable switch jog mode on and off together, and
 * start/stop runs or halts motion, with the direction set by the sign written to the jog speed.
 * Jog counts as on only when both control parameters read "1". A subset editor holds jog speed and
 * the soft-start acceleration and deceleration, which SaveSettings reads back and serializes to
 * XML. Servo or alarm changes on the axis state recompute the read-only status and the tooltip,
 * and an alarm change can switch jog off. Forward and backward starts lock the module until the
 * matching stop or a failure.
 */
using Jalvador.CommunicationsLibrary;
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Properties;
using Jalvador.PlugIns.AgileDrive.Models.Known;
using Jalvador.SharedLibrary;
using System;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using System.Threading;

namespace Jalvador.PlugIns.AgileDrive.Models
{
    /// <summary>
    ///     The Component_Jog to support Jog move on the drive
    /// </summary>
	public class SolnoZoComponent_Jog : Component_Jog
    {
        /// <summary>
        /// Looked up by index in the constructor, so it is null if the parameter component has no
        /// matching index.
        /// </summary>
        private Parameter _remoteLocalParameter;
        private Parameter _enableFlagParameter;
        private Parameter _stopStartParameter;
        private Component_Parameters _parameterEditor;
        /// <summary>
        /// Supplies LastState, which picks the not-ready tooltip in OnAxisStatePropertyChanged.
        /// </summary>
        private SolnoZoComponent_MotorState _motorState;

        public override Component_Parameters ParameterEditor { get { return _parameterEditor; } }

        private bool _isReadOnly;

        /// <summary>
        /// Raises the IsReadOnly change notification only when the value actually differs.
        /// </summary>
        public override bool IsReadOnly
        {
            get
            {
                return _isReadOnly;
            }
            set
            {
                if (_isReadOnly != value)
                {
                    _isReadOnly = value;
                    NotifyPropertyChanged("IsReadOnly");
                }
            }
        }

        private IModuleState _axisState;

        /// <summary>
        /// Last commanded jog phase, updated only after the drive writes for that phase succeed.
        /// </summary>
        private JogState _state = JogState.Disabled;

        public SolnoZoComponent_Jog(Module module, int ioTimeout, AsyncActionHelper asyncHelper)
            : base(Localizable.StrJog, module, ioTimeout, asyncHelper)
        {
            // Runs before the control parameters are looked up. It uses the base class's
            // _ioTimeout, and it may raise the axis to high authority.
            CreateParameterEditor(module);
            _motorState = module.GetComponent<SolnoZoComponent_MotorState>();
            _remoteLocalParameter = _module.GetComponent<Component_Parameters>().Parameters.FirstOrDefault(p => p.Index == DX5Parameters.Instance.Remote_Local_Control);
            _enableFlagParameter = _module.GetComponent<Component_Parameters>().Parameters.FirstOrDefault(p => p.Index == DX5Parameters.Instance.Enable_Motor);
            _stopStartParameter = _module.GetComponent<Component_Parameters>().Parameters.FirstOrDefault(p => p.Index == DX5Parameters.Instance.Jog_Start_Stop);

            // Subscribed here and detached again in Dispose.
            _axisState = module.State;
            if (_axisState != null)
                _axisState.PropertyChanged += OnAxisStatePropertyChanged;
        }

        private void OnAxisStatePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSON" || e.PropertyName == "AlarmState")
            {
                // Jog status is read from the drive in a worker thread only when the data link
                // medium is available. Otherwise jog is treated as off for this update.
                var isJogOn = _module.Drive.DataLink.IsMediumAvailable ? CancelableOperation.ExecuteWithResultInThread<ICommunicationsContext, bool>(
                    oc => this.UpdateAndGetIsJogOn(oc), CreateCommunicationsContext(2), CalculateUiTimeout(2, true)) : false;
                // Read-only when disconnected, when the servo is on but jog is not, or when
                // AlarmState exceeds 1. Example: IsSON true with jog off gives read-only, while
                // IsSON true with jog on stays editable.
                IsReadOnly = (_axisState != null && !_axisState.IsConnected) || (_axisState.IsSON && !isJogOn) || _axisState.AlarmState > 1;

                if (ParameterEditor != null)
                    ParameterEditor.IsReadOnly = IsReadOnly;

                SetMotorEnableToolTip(isJogOn, _axisState, string.Empty);
                // When the axis is not ready and jog is off, the generic tooltip is replaced by a
                // reason from the motor state machine. Other LastState values keep the generic
                // text.
                if (_axisState != null && !_axisState.IsReady && !isJogOn)
                {
                    switch (_motorState.LastState)
                    {
                        case SolnoZoComponent_MotorState.ServoStateMachine.NotReady:
                            MotorEnableToolTip = Jalvador.PlugIns.AgileDrive.Properties.Localizable.StrCanNotEnableJogWhileMotorIsNotReady_;
                            break;
                        case SolnoZoComponent_MotorState.ServoStateMachine.CurrentOffsetInProgress:
                            MotorEnableToolTip = Jalvador.PlugIns.AgileDrive.Properties.Localizable.StrCanNotEnableJogWhileCurrentOffsetIsInProgress_;
                            break;
                        case SolnoZoComponent_MotorState.ServoStateMachine.PhasingInProgress:
                            MotorEnableToolTip = Jalvador.PlugIns.AgileDrive.Properties.Localizable.StrCanNotEnableJogWhilePhasingIsInProgress_;
                            break;
                    }
                }

                // Only an AlarmState change can force jog off. An IsSON change alone just updates
                // the read-only flag and the tooltip.
                if (e.PropertyName != "IsSON"
                    && IsReadOnly
                    && _module.Drive.DataLink.IsMediumAvailable)
                    DisableJog();
            }
        }

        protected override void EnableJog(ICommunicationsContext context)
        {
            // Nothing is written when jog already reads on or the component is read-only.
            if (UpdateAndGetIsJogOn(context) || IsReadOnly)
                return;

            try
            {
                ClearErrors();
                // Safety operation is switched on before enabling. DisableJog switches it off in
                // its finally block.
                _cableBreakProtection.TurnOnOffSafetyOperation(true, context);

                _remoteLocalParameter.Value.DisplayValue = "1";
                _enableFlagParameter.Value.DisplayValue = "1";

                // Both flags go out in one multi-value write. The state becomes Idel only if a
                // re-read confirms jog is on.
                Module.DataLink.WriteMultipleValues(new[] { _remoteLocalParameter, _enableFlagParameter }, context);

                if (UpdateAndGetIsJogOn(context))
                    _state = JogState.Idel;
            }
            catch (Exception ex)
            {
                PushError(ex);
            }
        }

        protected override void DisableJog(ICommunicationsContext context, bool force = false)
        {
            // Returns early only when not forced, jog reads off and the medium is unavailable.
            // With the medium available, the zeros are written even if jog already reads off.
            if (!force && !UpdateAndGetIsJogOn(context) && !(Module?.DataLink.IsMediumAvailable ?? false))
                return;

            if (_remoteLocalParameter == null || _enableFlagParameter == null)
                return;

            try
            {
                _remoteLocalParameter.Value.DisplayValue = "0";
                _enableFlagParameter.Value.DisplayValue = "0";

                // Enable is cleared first, then after a 500 ms pause remote/local control is
                // released, each with its own write.
                Module.DataLink.WriteObjectValue(_enableFlagParameter, context);
                Thread.Sleep(500);
                Module.DataLink.WriteObjectValue(_remoteLocalParameter, context);

                if (!UpdateAndGetIsJogOn(context))
                    _state = JogState.Disabled;
            }
            catch (Exception ex)
            {
                PushError(ex);
            }
            finally
            {
                // The safety operation is turned off even when the writes throw.
                if (_cableBreakProtection != null)
                    _cableBreakProtection.TurnOnOffSafetyOperation(false, context);
            }
        }

        protected override void BackwardJog(ICommunicationsContext context, bool stopBackward)
        {
            // A stop request releases the module lock first, even if jog has since gone off or
            // read-only. The early return below therefore cannot leave the module locked by this
            // component.
            if (stopBackward && _module.LockedBy == this)
                _module.Unlock(this);

            if (!UpdateAndGetIsJogOn(context) || IsReadOnly)
                return;

            try
            {
                // Only a start takes the lock, and it is held until the matching stop or a
                // failure.
                if (!stopBackward)
                    _module.Lock(this);

                var speedValue = _parameterEditor.Parameters.FirstOrDefault(x => x.Index == DX5Parameters.Instance.Jog_Speed);
                // Forces a negative speed whatever the stored sign, so "300" and "-300" both
                // become "-300". int.Parse throws on non-integer text, and that exception is
                // caught below.
                speedValue.Value.DisplayValue = (Math.Abs(int.Parse(speedValue.Value.DisplayValue)) * -1).ToString(); // Backward is negative on Agile Drive
                // The speed is rewritten on a stop as well, always before the start/stop flag.
                _parameterEditor.WriteParameters(new[] { speedValue }, context, true, true);

                _state = stopBackward ? JogState.Idel : JogState.Backward;

                // "1" starts motion and "0" stops it.
                _stopStartParameter.Value.DisplayValue = stopBackward ? "0" : "1";
                _module.DataLink.WriteMultipleValues(new[] { _stopStartParameter }, context);
            }
            catch (Exception ex)
            {
                // Unlocks only after a failed start, since a stop already released the lock at the
                // top.
                if (!stopBackward && _module.LockedBy == this)
                    _module.Unlock(this);
                PushError(ex);
            }
        }

        protected override void ForwardJog(ICommunicationsContext context, bool stopForward)
        {
            if (stopForward && _module.LockedBy == this)
                _module.Unlock(this);

            if (!UpdateAndGetIsJogOn(context) || IsReadOnly)
                return;

            try
            {
                if (!stopForward)
                    _module.Lock(this);

                var speedValue = _parameterEditor.Parameters.FirstOrDefault(x => x.Index == DX5Parameters.Instance.Jog_Speed);
                // Abs makes the speed positive, so "-300" becomes "300".
                speedValue.Value.DisplayValue = Math.Abs(int.Parse(speedValue.Value.DisplayValue)).ToString();
                _parameterEditor.WriteParameters(new[] { speedValue }, context, true, true);

                _state = stopForward ? JogState.Idel : JogState.Forward;

                _stopStartParameter.Value.DisplayValue = stopForward ? "0" : "1";
                _module.DataLink.WriteMultipleValues(new[] { _stopStartParameter }, context);
            }
            catch (Exception ex)
            {
                if (!stopForward && _module.LockedBy == this)
                    _module.Unlock(this);
                PushError(ex);
            }
        }

        public override XElement SaveSettings()
        {
            // Returns null when another component overrides jog for this module.
            if (!Module.IsComponentOverriden(this, typeof(Component_Jog)))
            {
                var parameterJogSpeed = _parameterEditor.Parameters.FirstOrDefault(x => x.Index == DX5Parameters.Instance.Jog_Speed);
                var parameterSoftStartAcc = _parameterEditor.Parameters.FirstOrDefault(x => x.Index == DX5Parameters.Instance.Soft_Start_Acceleration);
                var parameterSoftStartDec = _parameterEditor.Parameters.FirstOrDefault(x => x.Index == DX5Parameters.Instance.Soft_Start_Deceleration);

                // Refreshes the three values from the drive in a worker thread with a 500 timeout
                // before serializing. The XML then uses whatever display values the parameters
                // hold afterwards.
                CancelableOperation.ExecuteInThread(
                    (oc) =>
                    {
                        CancelableOperation.Progress.LogMessage(Localizable.StrReadingParameters_);
                        Module.DataLink.ReadObjectValue(parameterJogSpeed, oc);
                        Module.DataLink.ReadObjectValue(parameterSoftStartAcc, oc);
                        Module.DataLink.ReadObjectValue(parameterSoftStartDec, oc);
                    }, new SimpleCommunicationsContext(), 500);

                // Produces a JogSettings element with one Parameter element per index, each
                // holding Index and Value attributes.
                return new XElement("JogSettings",
                                    new XElement("Parameter",
                                                                new XAttribute("Index", DX5Parameters.Instance.Jog_Speed),
                                                                new XAttribute("Value", parameterJogSpeed.Value.DisplayValue)),
                                    new XElement("Parameter",
                                                                new XAttribute("Index", DX5Parameters.Instance.Soft_Start_Acceleration),
                                                                new XAttribute("Value", parameterSoftStartAcc.Value.DisplayValue)),
                                    new XElement("Parameter",
                                                                new XAttribute("Index", DX5Parameters.Instance.Soft_Start_Deceleration),
                                                                new XAttribute("Value", parameterSoftStartDec.Value.DisplayValue)));
            }
            else
                return null;
        }

        protected override bool UpdateAndGetIsJogOn(ICommunicationsContext context)
        {
            // Both control parameters are re-read only when the medium is available. Read errors
            // are swallowed, so the last known IsJogOn is returned offline or after a failure.
            if (_module?.Drive.DataLink.IsMediumAvailable ?? false)
                try
                {
                    _module.Drive.DataLink.ReadMultipleValues(new[] { _remoteLocalParameter, _enableFlagParameter }, context);
                    IsJogOn = (_remoteLocalParameter.Value.DisplayValue == "1" && _enableFlagParameter.Value.DisplayValue == "1");
                }
                catch
                {
                }
            return IsJogOn;
        }

        public override void Dispose()
        {
            if (_parameterEditor != null)
            {
                _parameterEditor.Dispose();
                _parameterEditor = null;
            }
            if (_axisState != null)
            {
                // Detaching the handler stops a disposed component from reacting to axis state
                // changes.
                _axisState.PropertyChanged -= OnAxisStatePropertyChanged;
                _axisState = null;
            }
            _motorState = null;
            base.Dispose();
        }

        private void CreateParameterEditor(Module module)
        {
            var pc = module.GetComponent<Component_Parameters>();
            // The subset editor covers jog speed and soft-start acceleration and deceleration.
            // Without a parameter component, _parameterEditor stays null.
            var indexes = new ushort[] {(ushort)DX5Parameters.Instance.Jog_Speed, (ushort)DX5Parameters.Instance.Soft_Start_Acceleration,
                (ushort)DX5Parameters.Instance.Soft_Start_Deceleration };
            if (pc != null)
            {
                _parameterEditor = pc.CreateSubSetEditor(indexes, true, _ioTimeout);
                //Keep Axis in high authority for jogging
                if (_parameterEditor.Parameters.FirstOrDefault(p => p.Info.isAdvancedParameter) != null && !module.State.IsHighAuthority)
                {
                    // Runs only when at least one subset parameter is advanced and the axis is not
                    // already in high authority. The call is skipped if the drive has no advanced
                    // component.
                    module.Drive.GetComponent<Component_Advanced>()?.EnterHighAuthority();
                }
            }
        }
    }
}
