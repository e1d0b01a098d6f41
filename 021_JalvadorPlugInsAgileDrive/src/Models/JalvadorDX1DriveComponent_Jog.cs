/*
 * Gives a DX1 drive jog control by reading and writing one jog control parameter, whose first
 * child is the enable flag and second child the start/stop flag, plus a small editor over jog
 * speed and the soft start acceleration and deceleration. Enabling writes the flag as "1" and
 * turns safety operation on; disabling writes "0" and turns it off again. The forward and backward
 * calls set the sign of the jog speed, write it, then write the start/stop flag, and hold the
 * module lock while motion runs. They return early while jog is off, so enabling must come first.
 * Changes to servo-on or alarm state recompute read-only and may disable jog.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Xml.Linq;

using Jalvador.PlugIns.AgileDrive.Properties;
using Jalvador.CommunicationsLibrary;
using Jalvador.DrivesLib.Models;
using Jalvador.SharedLibrary;
using Jalvador.DrivesLib.ViewModels;
using Jalvador.PlugIns.AgileDrive.Models.Known;


namespace Jalvador.PlugIns.AgileDrive.Models
{
    /// <summary>
    /// Implements the Component_Jog overrides by changing children of the control parameter and
    /// then writing the whole parameter back to the drive.
    /// </summary>
    public class JalvadorDX1DriveComponent_Jog : Component_Jog
    {
        #region Fields

        /// <summary>
        /// Last jog state set by the methods below: Stop after a confirmed enable, Disabled after a
        /// confirmed disable, and Forward, Backward or Stop from the direction calls.
        /// </summary>
        JogState _state;
        Parameter _controlParameter;
        /// <summary>
        /// Child 1 of the control parameter: "1" starts motion and "0" stops it. Because the whole
        /// parent is written, the enable flag's current value is sent with it.
        /// </summary>
        Parameter _startStopParameter;
        /// <summary>
        /// Child 0 of the control parameter. UpdateAndGetIsJogOn reads it back, and "1" means jog
        /// is on.
        /// </summary>
        Parameter _enableFlagParameter;        
        /// <summary>
        /// Subset editor over the three jog parameters. It stays null when the module has no
        /// parameter component.
        /// </summary>
        Component_Parameters _parameterEditor;        
        JalvadorDX1DriveComponent_MotorState _motorState;
        bool _isReadOnly;
        /// <summary>
        /// Kept so that Dispose can detach the handler from the same object it was attached to.
        /// </summary>
        IModuleState _axisState;

        #endregion

        #region Properties

        public override Component_Parameters ParameterEditor { get { return _parameterEditor; } }

        public override bool IsReadOnly
        {
            get { return _isReadOnly; }
            set
            {
                // Raises the change notification only on a real change, so setting the same value
                // again is silent.
                if (_isReadOnly != value)
                {
                    _isReadOnly = value;
                    NotifyPropertyChanged(nameof(IsReadOnly));
                }
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Builds the editor first, then finds Jog_Control among the module's parameters. If that
        /// parameter is missing, the control field and both child fields stay null, and enable and
        /// disable do nothing.
        /// </summary>
        public JalvadorDX1DriveComponent_Jog(Module module, int ioTimeout, AsyncActionHelper asyncHelper)
            : base(Jalvador.DrivesLib.Properties.Localizable.StrJog, module, ioTimeout, asyncHelper)
        {            
            // create the parameter editor
            CreateParameterEditor(module);

            // get the motor state
            _motorState = module.GetComponent<JalvadorDX1DriveComponent_MotorState>();

            // get the control parameter
            _controlParameter = Module.GetComponent<Component_Parameters>().Parameters.FirstOrDefault(
                p => p.Index == DX1Parameters.Instance.Jog_Control);

            // get the child parameters
            _enableFlagParameter = _controlParameter?.Children?.ElementAt(0);
            _startStopParameter = _controlParameter?.Children?.ElementAt(1);

            // subscribe to state changes
            _axisState = module.State;
            // With no module state, no handler is attached and IsReadOnly keeps its default.
            if (_axisState != null) { _axisState.PropertyChanged += OnAxisStatePropertyChanged; }            
        }

        #endregion

        #region Event Handlers

        void OnAxisStatePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only servo-on and alarm changes matter here; other state properties are ignored.
            if (e.PropertyName == nameof(IModuleState.IsSON) || e.PropertyName == nameof(IModuleState.AlarmState))
            {                
                // When the link is up, the jog flag is read on a worker thread through the
                // cancelable helper, with the context and timeout helpers each given 2. When the
                // link is down, jog counts as off without any I/O.
                var isDriveOn = ((Module)Module.Drive).DataLink.IsMediumAvailable ?
                    CancelableOperation.ExecuteWithResultInThread(oc => UpdateAndGetIsJogOn(oc),
                        CreateCommunicationsContext(2), CalculateUiTimeout(2, true))
                    : false;

                // Read-only when disconnected, when servo is on but jog is off, or when the alarm
                // is above Warning. For example, servo on with jog enabled and no alarm gives
                // writable, while servo on with jog off gives read-only.
                IsReadOnly = ((_axisState != null && !_axisState.IsConnected) ||
                              (_axisState.IsSON && !isDriveOn) ||
                              _axisState.AlarmState > AlarmLevel.Warning);
                if (ParameterEditor != null)
                {
                    // Keeps the speed editor locked in step with this component.
                    ParameterEditor.IsReadOnly = IsReadOnly;
                }
                SetMotorEnableToolTip(isDriveOn, _axisState, string.Empty);

                // Only an alarm change, never a servo-on change, that leaves the component
                // read-only disables jog, and only while the link is available.
                if (e.PropertyName != nameof(IModuleState.IsSON) && IsReadOnly && ((Module)Module.Drive).DataLink.IsMediumAvailable)
                {
                    DisableJog();
                }
            }
        }

        #endregion

        #region Jog

        protected override void EnableJog(ICommunicationsContext context)
        {
            // Skips the call when jog is already on, when read-only, or when there is no enable
            // flag to write.
            if (UpdateAndGetIsJogOn(context) || IsReadOnly || _enableFlagParameter == null)
            { return; }

            try
            {
                // clear all previous errors
                ClearErrors();

                // Set safety operation mode.
                _cableBreakProtection.TurnOnOffSafetyOperation(true, context);

                // Safety operation is switched on before the enable write, so the drive never jogs
                // without it.
                _enableFlagParameter.Value.DisplayValue = "1";
                Module.DataLink.WriteObjectValue(_controlParameter, context);

                // The state moves to Stop only if reading the drive back confirms that jog is on;
                // write errors go to PushError and are not thrown.
                if (UpdateAndGetIsJogOn(context))
                {
                    _state = JogState.Stop;
                }
            }
            catch (Exception ex)
            { PushError(ex); }
        }

        protected override void DisableJog(ICommunicationsContext context, bool force=false)
        {
            // Returns early only when not forced, jog reads off, and the link is unavailable. With
            // the link up, the flag is written as "0" even if jog already reads off.
            if (!force && !UpdateAndGetIsJogOn(context) && !(Module?.DataLink.IsMediumAvailable ?? false))
                return;
            // Both early returns come before the try, so safety operation is left unchanged in
            // those cases.
            if (_enableFlagParameter == null) return;
            try
            {
                //turn off jog
                _enableFlagParameter.Value.DisplayValue = "0";
                Module.DataLink.WriteObjectValue(_controlParameter,  context);

                if (!UpdateAndGetIsJogOn(context))
                {
                    _state = JogState.Disabled;
                }
            }
            catch (Exception ex)
            { PushError(ex); }
            finally
            {
                // Set safety operation mode.
                if (_cableBreakProtection != null) { _cableBreakProtection.TurnOnOffSafetyOperation(false, context); }
            }
        }

        protected override void BackwardJog(ICommunicationsContext context, bool stopBackward)
        {
            // The lock is released before the read-only and jog-off checks, so a stop request
            // frees the lock even when nothing is written.
            if (stopBackward && Module.LockedBy == this)
            {
                // if we are the owner release to drive
                Module.Unlock(this);
            }

            if (!UpdateAndGetIsJogOn(context) || IsReadOnly)
            { return; }

            try
            {
                // The lock is taken only when starting motion, and released on stop or on failure.
                if (!stopBackward)
                {
                    // if we are going to turn on jog make sure we own the drive
                    Module.Lock(this);
                }


                var jogSpeedParameter = _parameterEditor.Parameters.FirstOrDefault(
                    x => x.Index == DX1Parameters.Instance.Jog_Speed);

                // Speed sign encodes the direction, so the stored magnitude is made negative:
                // "150" or "-150" both become "-150". Text that is not an integer throws here and
                // is handled by the catch.
                jogSpeedParameter.Value.DisplayValue =
                    ((Math.Abs(int.Parse(jogSpeedParameter.Value.DisplayValue))) * -1).ToString();

                _parameterEditor.WriteParameters(new Parameter[] { jogSpeedParameter }, context, true, true);

                _state = stopBackward ? JogState.Stop : JogState.Backward;
                _startStopParameter.Value.DisplayValue = stopBackward ? "0" : "1";

                // The start/stop flag reaches the drive only after the signed speed has been
                // written.
                Module.DataLink.WriteObjectValue(_controlParameter, context);
            }
            catch (Exception ex)
            {
                // Unlocks only if this call took the lock for a start, so a lock held by another
                // owner is left untouched.
                if (!stopBackward && Module.LockedBy == this)
                {
                    Module.Unlock(this);
                } 
                PushError(ex);
            }
        }

        protected override void ForwardJog(ICommunicationsContext context, bool stopForward)
        {
            if (stopForward && Module.LockedBy == this)
            {
                // if we are the owner release to drive
                Module.Unlock(this);
            }

            // Same rules as BackwardJog; a stop still releases the lock even when jog is off.
            if (!UpdateAndGetIsJogOn(context) || IsReadOnly)
            { return; }
            
            try
            {
                if (!stopForward)
                {
                    // if we are going to turn on jog make sure we own the drive
                    Module.Lock(this);
                }

                // Looked up again on each call; the sign is forced positive, so "-150" becomes
                // "150".
                var jogSpeedParameter = _parameterEditor.Parameters.FirstOrDefault(
                        x => x.Index == DX1Parameters.Instance.Jog_Speed);

                // Make sure that jog speed is not negative.
                jogSpeedParameter.Value.DisplayValue = Math.Abs(int.Parse(jogSpeedParameter.Value.DisplayValue)).ToString();

                _parameterEditor.WriteParameters(new Parameter[] { jogSpeedParameter }, context, true, true);

                // The state is set before the control write; if that write throws, the state still
                // shows the requested motion.
                _state = stopForward ? JogState.Stop : JogState.Forward;
                _startStopParameter.Value.DisplayValue = stopForward ? "0" : "1";

                Module.DataLink.WriteObjectValue(_controlParameter, context);
            }
            catch (Exception ex)
            {
                // Undo the lock taken for a start that failed.
                if (!stopForward && Module.LockedBy == this)
                {
                    Module.Unlock(this);
                }                
                PushError(ex);
            }
        }

        #endregion

        #region Component Specific Methods

        public override XElement SaveSettings()
        {
            // When another component overrides jog for this module, nothing is saved and the
            // method returns null.
            if (!Module.IsComponentOverriden(this, typeof(Component_Jog)))
            {
                var parameterJogSpeed = _parameterEditor.Parameters.FirstOrDefault(
                    x => x.Index == DX1Parameters.Instance.Jog_Speed);

                var parameterSoftStartAcc = _parameterEditor.Parameters.FirstOrDefault(
                    x => x.Index == DX1Parameters.Instance.Soft_Start_Acceleration);

                var parameterSoftStartDec = _parameterEditor.Parameters.FirstOrDefault(
                    x => x.Index == DX1Parameters.Instance.Soft_Start_Deceleration);

                // Refreshes the three values from the drive on a worker thread, with a new context
                // and a timeout of 500, before they are serialized.
                CancelableOperation.ExecuteInThread(oc =>
                {
                    CancelableOperation.Progress.LogMessage(Jalvador.DrivesLib.Properties.Localizable.StrReadingParameters_);
                    Module.DataLink.ReadObjectValue(parameterJogSpeed, oc);
                    Module.DataLink.ReadObjectValue(parameterSoftStartAcc, oc);
                    Module.DataLink.ReadObjectValue(parameterSoftStartDec, oc);
                }, new SimpleCommunicationsContext(), 500);

                // Produces JogSettings holding three Parameter elements, each with Index and Value
                // attributes taken from the display value, in the order speed, acceleration,
                // deceleration.
                return new XElement("JogSettings",
                                  new XElement("Parameter",
                                    new XAttribute("Index", DX1Parameters.Instance.Jog_Speed),
                                    new XAttribute("Value", parameterJogSpeed.Value.DisplayValue)),
                                  new XElement("Parameter",
                                    new XAttribute("Index", DX1Parameters.Instance.Soft_Start_Acceleration),
                                    new XAttribute("Value", parameterSoftStartAcc.Value.DisplayValue)),
                                  new XElement("Parameter",
                                    new XAttribute("Index", DX1Parameters.Instance.Soft_Start_Deceleration),
                                    new XAttribute("Value", parameterSoftStartDec.Value.DisplayValue)));
                                                       
            }
            return null;
        }

        protected override bool UpdateAndGetIsJogOn(ICommunicationsContext context)
        {            
            // With no link, or when the read fails, the last cached IsJogOn is returned unchanged.
            if (Module?.DataLink.IsMediumAvailable == true)
            {
                try
                {
                    Module.DataLink.ReadObjectValue(_controlParameter, context);
                    // Only the exact text "1" counts as on.
                    IsJogOn = _enableFlagParameter.Value.DisplayValue == "1";
                }
                catch { }
            }
            return IsJogOn;
        }

        #endregion

        public override void Dispose()
        {
            // Disposes the editor and clears the field, so ParameterEditor then returns null.
            if (_parameterEditor != null)
            {
                _parameterEditor.Dispose();
                _parameterEditor = null;
            }

            if (_axisState != null)
            {
                // Detaches so that the module state no longer calls into this disposed component.
                _axisState.PropertyChanged -= OnAxisStatePropertyChanged;
                _axisState = null;
            }
            _motorState = null;

            base.Dispose();
        }

        private void CreateParameterEditor(Module module)
        {
            var parameterComponent = module.GetComponent<Component_Parameters>();
            if (parameterComponent != null)
            {
                // Jog speed plus the soft start acceleration and deceleration: the values that
                // SaveSettings stores and that the direction calls change.
                var toCreate = new ushort[]
                {
                        (ushort)DX1Parameters.Instance.Jog_Speed,
                        (ushort)DX1Parameters.Instance.Soft_Start_Acceleration,
                        (ushort)DX1Parameters.Instance.Soft_Start_Deceleration,
                };

                _parameterEditor = parameterComponent.CreateSubSetEditor(toCreate, true, _ioTimeout, false);

                // Check if the requested subset contains any advanced parameter.
                var containsAdvanced = _parameterEditor.Parameters.FirstOrDefault(p => p.Info.isAdvancedParameter == true);

                // If so and the current user is not high authority, open high authority for this module.
                if (containsAdvanced != null && !module.State.IsHighAuthority)
                {
                    var advanced = ((Module)module.Drive).GetComponent<Component_Advanced>();
                    if (advanced != null)
                    {
                        advanced.EnterHighAuthority(true, -1);
                    }
                }
            }
        }
    }
}
