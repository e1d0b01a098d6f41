/*
 * Drives a module's jog function over its data link: turning jog mode on and off, jogging forward
 * and backward, and exposing the jog speed and soft-start parameters for editing and for saving to
 * XML. Jog mode is a single command written "1" or "0". On firmware newer than the threshold
 * passed to the constructor, its on state is read back from the drive; otherwise EnableJog and
 * DisableJog track it locally in _state. Initialize must run before the parameter editor exists
 * and before drive state changes are observed. Those changes recompute IsReadOnly, which gates
 * every jog action and can force jog off. Starting a forward or backward jog locks the module to
 * this component until the matching stop.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using Jalvador.CommunicationsLibrary;
using Jalvador.DrivesLib.Models;
using Command = Jalvador.DrivesLib.Models.Command;
using Jalvador.SharedLibrary;
using DrivesLocalizable = Jalvador.DrivesLib.Properties.Localizable;
using Localizable = Jalvador.PlugIns.ComboDrive.Properties.Localizable;
using ParameterStrings = Jalvador.PlugIns.ComboDrive.Properties.Parameters;
using Parameters = Jalvador.DrivesLib.Models.Known.Parameters;

namespace Jalvador.PlugIns.ComboDrive.Models
{
    /// <summary>
    /// The controller that encapsulates the functionality of a module jog.
    /// </summary>
    public class RalvaToComponent_Jog : Component_Jog
    {
        /// <summary>
        /// Firmware version at or below which jog state is not read back from the drive and is
        /// tracked in _state instead.
        /// </summary>
        private readonly double FirmwareSupportJogUpdate;
        private IModuleState _driveState;
        private Command _cmdStartJog;
        private Command _cmdJogForward;
        private Command _cmdJogBackward;
        private Component_Parameters _parameterEditor;
        /// <summary>
        /// Cached by FirmwareVersion; 0.0 means not yet read.
        /// </summary>
        private double _firmwareVersion;
        /// <summary>
        /// Local jog state; the only source of IsJogOn for firmware at or below
        /// FirmwareSupportJogUpdate, and overwritten by each read-back on newer firmware.
        /// </summary>
        private JogState _state = JogState.Stop;
        private bool _isReadOnly;

        /// <summary>
        /// Get the parameter editor for the jog parameters.
        /// </summary>
        public override Component_Parameters ParameterEditor
        {
            get { return _parameterEditor; }
        }

        /// <summary>
        /// Get the firmware version of the module.
        /// </summary>
        public double FirmwareVersion
        {
            get
            {
                // A failed read also yields 0, so the version is read again on each access until a
                // read succeeds.
                if (_firmwareVersion == 0.0)
                    _firmwareVersion = GetFirmwareVersion(base.Module.Drive);
                return _firmwareVersion;
            }

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RalvaToComponent_Jog"/> class.
        /// </summary>
        /// <param name="module">The module.</param>
        /// <param name="ioTimeout">The io timeout.</param>
        public RalvaToComponent_Jog(Module module, int ioTimeout, double fwVersionSupportsJogReadback, AsyncActionHelper asyncHelper) : base(DrivesLocalizable.StrJog, module, ioTimeout, asyncHelper)
        {
            //Initialize memeber variables.
            FirmwareSupportJogUpdate = fwVersionSupportsJogReadback;
            // Jog mode, forward motion and backward motion are separate commands, each written "1"
            // to start and "0" to stop.
            _cmdStartJog = new Command(module, RalvaToFunctionConstants.JOG_CMD_ADDR);
            _cmdJogForward = new Command(module, RalvaToFunctionConstants.JOG_FORWARD_ADDR);
            _cmdJogBackward = new Command(module, RalvaToFunctionConstants.JOG_BACKWARD_ADDR);
        }

        public override bool Initialize()
        {
            // The guard keeps the drive state handler from being subscribed a second time when
            // Initialize is called again.
            if (!_isInitialized)
            {
                //Configure the controller. 
                Module driveModule = base.Module;
                CreateParameterEditor(driveModule);
                _driveState = driveModule.State;
                _driveState.PropertyChanged += _driveState_PropertyChanged;
            }
            return base.Initialize();
        }

        /// <summary>
        /// Whether this component can edit data.
        /// </summary>
        public override bool IsReadOnly
        {
            get { return _isReadOnly; }
            set
            {
                // Only an actual change raises PropertyChanged, so repeated state events that
                // compute the same value notify nothing.
                if (_isReadOnly != value)
                {
                    _isReadOnly = value;
                    NotifyPropertyChanged(nameof(IsReadOnly));
                }
            }
        }
        /// <summary>
        /// Enables jogging.
        /// </summary>
        protected override void EnableJog(ICommunicationsContext context)
        {
            // Does nothing when jog is already on or the component is read-only; failures below
            // are pushed as errors, not thrown.
            if (UpdateAndGetIsJogOn(context) || IsReadOnly)
                return;

            try
            {
                base.ClearErrors();

                CancelableOperation.Progress.LogMessage(Localizable.StrStartJogging_);
                // Cable break safety is turned on before the jog command is sent; DisableJog turns
                // it off again.
                _cableBreakProtection.TurnOnOffSafetyOperation(true, context);
                _cmdStartJog.Execute("1", context);
                UpdateAndGetIsJogOn(context);

                // Older firmware cannot report jog state, so success is recorded locally; IsJogOn
                // picks it up on the next call to UpdateAndGetIsJogOn.
                if (FirmwareVersion <= FirmwareSupportJogUpdate)
                    _state = JogState.Forward;
            }
            catch (Exception e)
            {
                base.PushError(e);
            }
        }

        /// <summary>
        /// Disables jogging.
        /// </summary>
        protected override void DisableJog(ICommunicationsContext context, bool force = false)
        {
            // force skips the on check, for callers that must stop jog whatever the recorded state
            // is.
            if (!force && !UpdateAndGetIsJogOn(context))
                return;

            // With no medium nothing is written, and the finally block below is skipped too, so
            // safety operation is left as it was.
            if (Module?.DataLink?.IsMediumAvailable != true)
                return;

            try
            {
                _cmdStartJog.Execute("0", context);
                UpdateAndGetIsJogOn(context);
            }
            catch (Exception e)
            {
                base.PushError(e);
            }
            finally
            {
                // Runs even if the write failed: local state returns to Stop and cable break
                // safety is turned off.
                if (FirmwareVersion <= FirmwareSupportJogUpdate)
                    _state = JogState.Stop;
                _cableBreakProtection?.TurnOnOffSafetyOperation(false, context);
            }
        }

        /// <summary>
        /// Forwards the jog.
        /// </summary>
        /// <param name="stopForward">if set to <c>true</c> [stop forward].</param>
        protected override void ForwardJog(ICommunicationsContext context, bool stopForward)
        {
            // The lock is released before the on and read-only checks, so a stop frees a lock this
            // component holds even when no stop command is sent.
            if (stopForward && Module.LockedBy == this)
                Module.Unlock(this);
            if (!UpdateAndGetIsJogOn(context) || IsReadOnly)
                return;

            try
            {
                // The lock is taken before the start command is written; if the start fails, the
                // catch below releases it again.
                if (!stopForward)
                    Module.Lock(this);

                _cmdJogForward.Execute(stopForward ? "0" : "1", context);
                UpdateAndGetIsJogOn(context);
            }
            catch (Exception e)
            {
                // Only a failed start releases the lock here; a stop has already released it
                // above.
                if (!stopForward && Module.LockedBy == this)
                    Module.Unlock(this);
                base.PushError(e);
            }
        }

        /// <summary>
        /// Backwards the jog.
        /// </summary>
        /// <param name="stopBackward">if set to <c>true</c> [stop backward].</param>
        protected override void BackwardJog(ICommunicationsContext context, bool stopBackward)
        {
            // Same lock and command order as ForwardJog, with a progress message logged for both
            // start and stop.
            if (stopBackward && Module.LockedBy == this)
                Module.Unlock(this);
            if (!UpdateAndGetIsJogOn(context) || IsReadOnly)
                return;

            try
            {
                CancelableOperation.Progress.LogMessage(stopBackward ? ParameterStrings.StrStopJogBackward_ : Localizable.StrJogBackward_);
                if (!stopBackward)
                    Module.Lock(this);

                _cmdJogBackward.Execute(stopBackward ? "0" : "1", context);
                UpdateAndGetIsJogOn(context);
            }
            catch (Exception e)
            {
                if (!stopBackward && Module.LockedBy == this)
                    Module.Unlock(this);
                base.PushError(e);
            }
        }

        /// <summary>
        /// Load previously saved Jog settings.
        /// </summary>
        /// <param name="settings">The setting.</param>
        public override void LoadSettings(XElement settings)
        {
            //Load component settings.
            if (!base.Module.IsComponentOverriden(this, typeof(Component_Jog)) && Module.DataLink.IsMediumAvailable)
                base.LoadSettings(settings);
        }

        /// <summary>
        /// Save Jog settings.
        /// </summary>
        /// <returns>returning the settings</returns>
        public override XElement SaveSettings()
        {
            //Save Jog settings if it is not overridden and the module has a parameter editor.
            if (!base.Module.IsComponentOverriden(this, typeof(Component_Jog)) && _parameterEditor != null)
            {
                //Get paramters.
                Parameter parameterJogSpeed = _parameterEditor.Parameters.FirstOrDefault(x => x.Index == (ushort)Known.DX4Parameters.Instance.Jog_Speed);
                // Each parameter is found by its index within the three-parameter subset built in
                // CreateParameterEditor.
                Parameter parameterSoftStartAcc = _parameterEditor.Parameters.FirstOrDefault(x => x.Index == (ushort)Parameters.Instance.Soft_Start_Acceleration);
                Parameter parameterSoftStartDec = _parameterEditor.Parameters.FirstOrDefault(x => x.Index == (ushort)Parameters.Instance.Soft_Start_Deceleration);

                // Values not yet in Sync are read from the module on a worker thread first, so the
                // saved DisplayValue is current; with no medium the cached values are saved as
                // they are.
                if (base.Module.DataLink.IsMediumAvailable)
                    CancelableOperation.ExecuteInThread((oc) =>
                    {
                        CancelableOperation.Progress.LogMessage(DrivesLocalizable.StrReadingParameters_);

                        //Get the current value of the jog related parameters from the module.
                        if (parameterJogSpeed.Value.State != ValueState.Sync)
                            Module.DataLink.ReadObjectValue(parameterJogSpeed, oc);
                        if (parameterSoftStartAcc.Value.State != ValueState.Sync)
                            Module.DataLink.ReadObjectValue(parameterSoftStartAcc, oc);
                        if (parameterSoftStartDec.Value.State != ValueState.Sync)
                            Module.DataLink.ReadObjectValue(parameterSoftStartDec, oc);
                    }, new SimpleCommunicationsContext(), 500);

                // Produces a JogSettings element with one Parameter child per index, each holding
                // Index and Value attributes, where Value is the parameter's display text.
                return new XElement("JogSettings",
                        new XElement("Parameter",
                            new XAttribute("Index", (ushort)Known.DX4Parameters.Instance.Jog_Speed),
                            new XAttribute("Value", parameterJogSpeed.Value.DisplayValue)),
                        new XElement("Parameter",
                            new XAttribute("Index", (ushort)Parameters.Instance.Soft_Start_Acceleration),
                            new XAttribute("Value", parameterSoftStartAcc.Value.DisplayValue)),
                        new XElement("Parameter",
                            new XAttribute("Index", (ushort)Parameters.Instance.Soft_Start_Deceleration),
                            new XAttribute("Value", parameterSoftStartDec.Value.DisplayValue)));
            }
            // An overridden component, or one without a parameter editor, saves nothing, and
            // callers receive null.
            return null;
        }

        /// <summary>
        /// Updates the and get is jog on.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <returns></returns>
        protected override bool UpdateAndGetIsJogOn(ICommunicationsContext context)
        {
            // With no medium the last known IsJogOn is returned unchanged.
            if (Module?.DataLink?.IsMediumAvailable == true)
            {
                //Update the jog state.
                if (FirmwareVersion > FirmwareSupportJogUpdate)
                {
                    // Newer firmware reports jog state from the drive; older firmware derives it
                    // from _state, which EnableJog and DisableJog set.
                    try
                    {
                        // Any read-back other than "1" counts as off; a failed read leaves IsJogOn
                        // and _state as they were.
                        IsJogOn = _cmdStartJog.ExecuteGet(context) == "1";
                        _state = IsJogOn ? JogState.Forward : JogState.Stop;
                    }
                    catch
                    {
                        //ignore error.
                    }
                }
                else
                    IsJogOn = _state != JogState.Stop;
            }
            return IsJogOn;
        }

        public override void Dispose()
        {
            // The field is cleared before unsubscribing, so a second Dispose finds nothing to
            // detach.
            var state = _driveState;
            _driveState = null;
            if (state != null)
                state.PropertyChanged -= _driveState_PropertyChanged;

            if (_parameterEditor != null)
            {
                // The subset editor was created in CreateParameterEditor, so it is disposed here
                // along with this component.
                _parameterEditor.Dispose();
                _parameterEditor = null;
            }
            base.Dispose();
        }

        private void CreateParameterEditor(Module module)
        {
            //Configure the controller. 
            Component_Parameters paramEditor = module.GetComponent<Component_Parameters>();
            // Jog speed, soft start acceleration and soft start deceleration; SaveSettings looks
            // up exactly these three indices.
            ushort[] indices = new ushort[] {
                (ushort)Known.DX4Parameters.Instance.Jog_Speed,
                (ushort)Parameters.Instance.Soft_Start_Acceleration,
                (ushort)Parameters.Instance.Soft_Start_Deceleration
            };
            // Without a parameters component the editor stays null, and SaveSettings then returns
            // null.
            if (paramEditor != null)
                _parameterEditor = paramEditor.CreateSubSetEditor(indices, true, _ioTimeout, false);
        }

        void _driveState_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_cmdStartJog == null)
                return;

            // Only connection, IsSON and alarm changes affect editability; other property changes
            // are ignored.
            if (e.PropertyName == "IsConnected" ||
                e.PropertyName == "IsSON" ||
                e.PropertyName == "AlarmState")
            {
                // Read-only results when disconnected, when IsSON is true while jog is off, or on
                // any alarm above NoAlarm. For example, connected with IsSON true, jog on and no
                // alarm leaves the component editable. Jog state is read on a worker thread only
                // when the medium is available; otherwise jog counts as off.
                bool isJogOn = Module.Drive.DataLink.IsMediumAvailable ?
                    CancelableOperation.ExecuteWithResultInThread((oc) => { return UpdateAndGetIsJogOn(oc); }, new SimpleCommunicationsContext(), 500) : false;

                //Read module state.
                IsReadOnly = !_driveState.IsConnected ||
                                        (_driveState.IsSON == true && !isJogOn) || _driveState.AlarmState > ModuleAlarmState.NoAlarm;

                //Enable parameter editing
                if (ParameterEditor != null)
                    ParameterEditor.IsReadOnly = IsReadOnly;

                //Update Tool tips
                SetMotorEnableToolTip(isJogOn, _driveState, string.Empty);

                // An IsSON change alone never triggers DisableJog; a connection or alarm change
                // that leaves the component read-only does, when the medium is available.
                if ((e.PropertyName != "IsSON") && IsReadOnly && Module.Drive.DataLink.IsMediumAvailable)
                    DisableJog();
            }
        }

        /// <summary>
        /// Reads the firmware version of the drive.
        /// </summary>
        /// <param name="module">The drive module.</param>
        private double GetFirmwareVersion(Module module)
        {
            try
            {
                // The version comes from the drive's info component, which is refreshed once
                // before its DSP_VER field is read.
                Component_Info info = module.Drive.GetComponent<Component_Info>();
                if (info != null)
                {
                    info.UpdateOnce();
                    // The version text always has a point, so it is parsed culture-invariantly;
                    // any parse or read failure falls through to 0.
                    return double.Parse(info.GetField(RalvaToInfoConstants.DSP_VER, true).Value, System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            catch (Exception)
            {
            }
            // Also returned when the drive has no info component.
            return 0;
        }
    }
}
