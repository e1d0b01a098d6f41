/*
 * Runs a drive's auto-tuning procedure as a sequence of numbered command states, and exposes the
 * tuned results for the views to bind to. Each step writes a state to one command object, reads
 * the drive's reply into CurrentState, and refuses to go on if the reply differs. The usual order
 * is OpenTool, Setup, CalculateMotionTrajectory, StartMove, StopMove, then SaveResultsAndCloseTool
 * or CloseTool. The guard at the top of each method checks CurrentState. A status word from the
 * drive is decoded into the Is* flags, and both wait loops read those flags. A change event from
 * the cable-break component aborts an open procedure.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.PlugIns.ComboDrive.Models.Functions.LoadInertia;
using Jalvador.DrivesLib.Models;
using Command = Jalvador.DrivesLib.Models.Command;
using Jalvador.DrivesLib.Models.Functions;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.ComboDrive.Views.LoadInertia;
using System.Threading;
using System.ComponentModel;
using Jalvador.PlugIns.ComboDrive.Properties;
using System.Linq;

namespace Jalvador.PlugIns.ComboDrive.Models.Functions.AutoTuning
{
    public class AutoTuning : Function
    {
        private const string POS0 = "First move";
        private const string POS1 = "Second move";

        /// <summary>
        /// Owner element passed to Wizard.Run when DetectInertia opens the load-inertia wizard.
        /// </summary>
        private FrameworkElement _control;
        /// <summary>
        /// Poll timeout in milliseconds. It is handed both to the state poller and to the
        /// LoadInertia function that DetectInertia creates.
        /// </summary>
        private int _pollMonitorTimeoutMS;
        /// <summary>
        /// Poller built over the monitor list of the auto-tune state field only, at background
        /// priority. Dispose releases it and sets it to null.
        /// </summary>
        private DriveObjectPoller _infoAutoTuneStatePoller;

        #region Parameters

        /// PJog0 Rotating Revolutions
        internal const UInt16 Pn164_PJog0_Rotating_Revolutions = 0x00A4;
        /// PJog0 Rotating Speed
        internal const UInt16 Pn165_PJog0_Rotating_Speed = 0x00A5;
        /// PJog0 Stop Time
        internal const UInt16 Pn167_PJog0_Stop_Time = 0x00A7;
        /// PJog1 Rotating Revolutions
        internal const UInt16 Pn168_PJog1_Rotating_Revolutions = 0x00A8;
        /// PJog1 Rotating Speed
        internal const UInt16 Pn169_PJog1_Rotating_Speed = 0x00A9;
        /// PJog1 Stop Time
        internal const UInt16 Pn171_PJog1_Stop_Time = 0x00AB;
        /// <summary>
        /// Its BreakProtectionActivated change aborts an open procedure. OpenTool switches its
        /// safety operation on, CloseTool switches it off, and Dispose disposes it.
        /// </summary>
        private Component_CableBreakProtection _cableBreakProtection;

        /// <summary>
        /// Parameters found by index in the module's full parameter set. They are the keys of
        /// ResultsWithNewValues, and StopMove and CloseTool re-read them from the drive.
        /// </summary>
        private Parameter _pn102;
        private Parameter _pn103;
        private Parameter _pn104;
        private Parameter _pn105;
        private Parameter _pn173;
        private Parameter _pn181;
        private Parameter _pn184;
        private Parameter _pn187;
        #endregion

        #region private definitions

        /// <summary>
        /// Each value is sent to the drive as its decimal number and the drive echoes back the
        /// state it entered, so these numbers must match the drive's. The cable-break handler also
        /// relies on their order, treating every value from OpenTool upward except CloseTool as an
        /// open procedure. For example, StartToMove is written as "4".
        /// </summary>
        private enum AutoTuneCommandStates
        {
            None = 0,
            OpenTool = 1,
            ServoOn = 2,
            ServoOff = 3,
            StartToMove = 4,
            SaveResults = 5,
            CloseTool = 6,
            CalculateMotionTrajectory = 7
        }

        /// <summary>
        /// Bit masks over the 16-bit auto-tune state word. For example, the word 0x0110 has
        /// AutoTuningSon and Finish set, which ends the StartMove loop normally.
        /// </summary>
        private enum AutoTuningStateMask : ushort
        {
            AutoTuning = 0x0001,
            AutoTuningSon = 0x0010,
            Start = 0x0020,
            Calc = 0x0040,
            Save = 0x0080,
            Finish = 0x0100,
            Fail = 0x0200,
            NotchValid = 0x0400,
            AFilterValid = 0x0800
        }

        private Command _cmdAutoTuning;
        private Command _cmdOnlineVabration;
        private InfoField _infoAutoTuneState;
        private InfoField _infoAccelarationTime0;
        private InfoField _infoEvenTime0;
        private InfoField _infoMaxSpeed0;
        private InfoField _infoAccelarationTime1;
        private InfoField _infoEvenTime1;
        private InfoField _infoMaxSpeed1;
        private InfoField _infoPositionGain;
        private InfoField _infoServoRigidity;
        private InfoField _infoSpeedGain;
        private InfoField _infoIntegralTime;
        private InfoField _infoTorqueFilter;
        private InfoField _infoAFilter;
        private InfoField _infoNotchFilter1;
        private InfoField _infoNotchFilter2;
        private InfoField _infoNotchFilter3;
        /// <summary>
        /// Last state the drive reported after ExecuteCommand. It is updated even when the drive
        /// refuses a state, so the method guards see the drive's real state.
        /// </summary>
        private AutoTuneCommandStates CurrentState { get; set; }
        /// <summary>
        /// StopMove resets this to false once its guard passes and sets it to true on any error.
        /// SaveResultsAndCloseTool skips saving while it is true. Because an early guard return
        /// leaves it unchanged, it can still hold the result of an earlier StopMove.
        /// </summary>
        private bool _stopMoveFailed;
        private bool _loadingInertiaPassed;
        public override string HelpKeyword
        {
            get
            {
                return "MotionPerfect/EtherCAT_Drive_Parameter_Auto_Tuning";
            }
        }
        public bool LoadingInertiaPassed
        {
            get
            {
                return _loadingInertiaPassed;
            }
            set
            {
                if (_loadingInertiaPassed != value)
                {
                    _loadingInertiaPassed = value;
                    NotifyPropertyChanged("LoadingInertiaPassed");
                }
            }
        }
        public bool SkipInertiaDetection { get; set; }

        private bool _isCalculatingTrajectory;
        /// <summary>
        /// Set to true when the trajectory calculation operation starts, even if that operation
        /// then returns early.
        /// </summary>
        public bool IsCalculatingTrajectory
        {
            get
            {
                return _isCalculatingTrajectory;
            }
            set
            {
                if (value != _isCalculatingTrajectory)
                {
                    _isCalculatingTrajectory = value;
                    NotifyPropertyChanged("IsCalculatingTrajectory");
                }
            }
        }
        #region Auto tuning status

        private double _percentageSpeedGain;

        /// <summary>
        /// Refreshed on every pass of the StartMove loop from the speed gain field, parsed as a
        /// double. Change notification fires only when the value differs.
        /// </summary>
        public double PercentageSpeedGain
        {
            get { return _percentageSpeedGain; }
            set
            {
                if (value != _percentageSpeedGain)
                {
                    _percentageSpeedGain = value;
                    NotifyPropertyChanged("PercentageSpeedGain");
                }
            }
        }

        private double _percentagePostionGain;

        /// <summary>
        /// Refreshed alongside PercentageSpeedGain from the position gain field, on each pass of
        /// the StartMove loop.
        /// </summary>
        public double PercentagePostionGain
        {
            get { return _percentagePostionGain; }
            set
            {
                if (value != _percentagePostionGain)
                {
                    _percentagePostionGain = value;
                    NotifyPropertyChanged("PercentagePostionGain");
                }
            }
        }

        /// <summary>
        /// Each flag is one bit of the state word, decoded by UpdateInertiaStateMaskValues. The
        /// wait loops in StartMove and CalculateMotionTrajectory test these flags, not the drive
        /// directly.
        /// </summary>
        public bool IsAutoTune { get; private set; }
        public bool IsAutoTunningSon { get; private set; }
        public bool IsCalculated { get; private set; }
        public bool IsStarted { get; private set; }
        public bool IsSaved { get; private set; }
        public bool IsFinished { get; private set; }
        public bool IsFailed { get; private set; }
        public bool IsNotchValid { get; private set; }
        public bool IsAFilterValid { get; private set; }

        /// <summary>
        /// When force is true, the state field is read over oc first. Otherwise the field's cached
        /// value is used, which is why OnAutoTuneStateChanged can pass a null context. The value
        /// goes through the field's formatter and is parsed as UInt16, so a non-numeric or
        /// out-of-range value throws before any flag changes. For example, 0x0210 sets
        /// IsAutoTunningSon and IsFailed and clears all other flags.
        /// </summary>
        private void UpdateInertiaStateMaskValues(bool force, ICommunicationsContext oc)
        {
            if (force)
            {
                this._infoAutoTuneState.ReadValue(oc);
            }

            var stateValue = (AutoTuningStateMask)UInt16.Parse(_infoAutoTuneState.Formatter.ParseValue(_infoAutoTuneState.Value));

            IsAutoTune = (stateValue & AutoTuningStateMask.AutoTuning) == AutoTuningStateMask.AutoTuning;
            IsAutoTunningSon = (stateValue & AutoTuningStateMask.AutoTuningSon) == AutoTuningStateMask.AutoTuningSon;
            IsStarted = (stateValue & AutoTuningStateMask.Start) == AutoTuningStateMask.Start;
            IsCalculated = (stateValue & AutoTuningStateMask.Calc) == AutoTuningStateMask.Calc;
            IsSaved = (stateValue & AutoTuningStateMask.Save) == AutoTuningStateMask.Save;
            IsFinished = (stateValue & AutoTuningStateMask.Finish) == AutoTuningStateMask.Finish;
            IsFailed = (stateValue & AutoTuningStateMask.Fail) == AutoTuningStateMask.Fail;
            IsNotchValid = (stateValue & AutoTuningStateMask.NotchValid) == AutoTuningStateMask.NotchValid;
            IsAFilterValid = (stateValue & AutoTuningStateMask.AFilterValid) == AutoTuningStateMask.AFilterValid;
        }

        #endregion

        private bool _isOnlineVibrationSuppression;

        /// <summary>
        /// OpenTool fills this from the drive, and Setup writes it back as "1" or "0".
        /// </summary>
        public bool IsOnlineVibrationSuppression
        {
            get { return _isOnlineVibrationSuppression; }
            set
            {
                if (_isOnlineVibrationSuppression != value)
                {
                    _isOnlineVibrationSuppression = value;
                    NotifyPropertyChanged("IsOnlineVibrationSuppression");
                }
            }
        }

        private Component_Parameters _pJog0ParameterEditor;
        /// <summary>
        /// Subset editor over Pn164, Pn165 and Pn167 for the first move. MaxSpeed0 and StopTime0
        /// read from it, and it stays null if the module has no parameter component.
        /// </summary>
        internal Component_Parameters PJog0ParameterEditor
        {
            get { return _pJog0ParameterEditor; }
        }

        private Component_Parameters _pJog1ParameterEditor;
        internal Component_Parameters PJog1ParameterEditor
        {
            get { return _pJog1ParameterEditor; }
        }

        /// <summary>
        /// Parses Pn167's display value as an int through its formatter, treating an empty display
        /// value as "0", then divides by 1000. For example, "500" gives 0.5. Nothing stores this
        /// value, so CalculateMotionTrajectory raises its change notification for bindings to
        /// re-read it.
        /// </summary>
        public double StopTime0
        {
            get
            {
                var param = _pJog0ParameterEditor.Parameters.FirstOrDefault(p => p.Index == Pn167_PJog0_Stop_Time);
                return int.Parse(param.Value.Formatter.ParseValue(string.IsNullOrEmpty(param.Value.DisplayValue) ? "0" : param.Value.DisplayValue)) / 1000.0;
            }
        }

        /// <summary>
        /// Same conversion as StopTime0, applied to Pn171 from the second-move editor.
        /// </summary>
        public double StopTime1
        {
            get
            {
                var param = _pJog1ParameterEditor.Parameters.FirstOrDefault(p => p.Index == Pn171_PJog1_Stop_Time);
                return int.Parse(param.Value.Formatter.ParseValue(string.IsNullOrEmpty(param.Value.DisplayValue) ? "0" : param.Value.DisplayValue)) / 1000.0;
            }
        }

        private double _accelarationTime0;
        /// <summary>
        /// The private setter stores the drive's raw value, and the getter divides it by 1000. For
        /// example, a raw 250 reads as 0.25. Change detection compares raw values.
        /// </summary>
        public double AccelarationTime0
        {
            get 
            {
                return _accelarationTime0 / 1000.0;
            }
            private set
            {
                if (value != _accelarationTime0)
                {
                    _accelarationTime0 = value;
                    NotifyPropertyChanged("AccelarationTime0");
                }
            }
        }

        private double _maxSpeed0;
        /// <summary>
        /// The setter divides the raw value by 60 and takes its sign from Pn164's revolutions. A
        /// raw 3000 becomes 50 when the revolutions are 5, and -50 when they are -5 or 0, because
        /// only a positive count keeps the sign. The converted value is what is stored and
        /// compared.
        /// </summary>
        public double MaxSpeed0
        {
            get 
            {
                return _maxSpeed0;
            }
            private set
            {
                var param = _pJog0ParameterEditor.Parameters.FirstOrDefault(p => p.Index == Pn164_PJog0_Rotating_Revolutions);
                var val = int.Parse(param.Value.Formatter.ParseValue(string.IsNullOrEmpty(param.Value.DisplayValue) ? "0" : param.Value.DisplayValue)) > 0 ? value / 60.0 : -value / 60.0;
                if (val != _maxSpeed0)
                {
                    _maxSpeed0 = val;
                    NotifyPropertyChanged("MaxSpeed0");
                }
            }
        }

        private double _evenTime0;
        /// <summary>
        /// Raw value from the drive, divided by 1000 on read, the same way as AccelarationTime0.
        /// </summary>
        public double EvenTime0
        {
            get 
            {
                return _evenTime0 / 1000.0;
            }
            private set
            {
                if (value != _evenTime0)
                {
                    _evenTime0 = value;
                    NotifyPropertyChanged("EvenTime0");
                }
            }
        }

        private double _accelarationTime1;
        /// <summary>
        /// Second-move counterpart of AccelarationTime0, with the same division by 1000 on read.
        /// </summary>
        public double AccelarationTime1
        {
            get 
            {
                return _accelarationTime1 / 1000.0;
            }
            private set
            {
                if (value != _accelarationTime1)
                {
                    _accelarationTime1 = value;
                    NotifyPropertyChanged("AccelarationTime1");
                }
            }
        }

        private double _maxSpeed1;
        /// <summary>
        /// Second-move counterpart of MaxSpeed0. The sign comes from Pn168's revolutions, so a raw
        /// 1200 with revolutions of -2 becomes -20.
        /// </summary>
        public double MaxSpeed1
        {
            get 
            {
                return _maxSpeed1;
            }
            private set
            {
                var param = _pJog1ParameterEditor.Parameters.FirstOrDefault(p => p.Index == Pn168_PJog1_Rotating_Revolutions);
                var val = int.Parse(param.Value.Formatter.ParseValue(string.IsNullOrEmpty(param.Value.DisplayValue) ? "0" : param.Value.DisplayValue)) > 0 ? value / 60.0 : -value / 60.0;
                if (val != _maxSpeed1)
                {
                    _maxSpeed1 = val;
                    NotifyPropertyChanged("MaxSpeed1");
                }
            }
        }

        private double _evenTime1;
        /// <summary>
        /// Second-move counterpart of EvenTime0, with the same division by 1000 on read.
        /// </summary>
        public double EvenTime1
        {
            get 
            {
                return _evenTime1 / 1000.0;
            }
            private set
            {
                if (value != _evenTime1)
                {
                    _evenTime1 = value;
                    NotifyPropertyChanged("EvenTime1");
                }
            }
        }

        #region Results

        /// <summary>
        /// Raw strings read from the drive's tuning result fields by a StopMove that found no
        /// failure. They stay null until such a call.
        /// </summary>
        public string SpeedGain { get; private set; }
        public string SpeedIntegralTime { get; private set; }
        public string PositionGain { get; private set; }
        public string TorqueFilterTime { get; private set; }
        public string VibrationSuppressionFrequency { get; private set; }
        public string NotchFilter1 { get; private set; }
        public string NotchFilter2 { get; private set; }
        public string NotchFilter3 { get; private set; }

        /// <summary>
        /// Builds a new dictionary on each read, pairing each target parameter with the value
        /// tuning produced for it. Pn173 is paired with the AFilter reading.
        /// </summary>
        public Dictionary<DriveValue, string> ResultsWithNewValues
        {
            get
            {
                return new Dictionary<DriveValue, string>()
                {
                    {_pn102, SpeedGain},
                    {_pn103, SpeedIntegralTime},
                    {_pn104, PositionGain},
                    {_pn105, TorqueFilterTime},
                    {_pn173, VibrationSuppressionFrequency},
                    {_pn181, NotchFilter1},
                    {_pn184, NotchFilter2},
                    {_pn187, NotchFilter3}
                };
            }
        }
        #endregion

        #endregion

        /// <summary>
        /// Builds the two move editors, finds the result parameters, hooks cable-break changes,
        /// creates the two commands and the drive fields, and then wires the state field to its
        /// change handler and poller. The order matters because the poller is given the monitor
        /// list that the state field fills.
        /// </summary>
        public AutoTuning(Module module, FrameworkElement sender, int pollMonitorTimeoutMS)
            : base(module, new AutoTuningBuilder())
        {
            _control = sender;
            _pollMonitorTimeoutMS = pollMonitorTimeoutMS;

            // Each subset editor covers the three parameters of one move: revolutions, speed and
            // stop time.
            CreateParameterEditor(module, new UInt16[] { Pn164_PJog0_Rotating_Revolutions,
                                             Pn165_PJog0_Rotating_Speed,
                                             Pn167_PJog0_Stop_Time}, ref _pJog0ParameterEditor);

            CreateParameterEditor(module, new UInt16[] { Pn168_PJog1_Rotating_Revolutions,
                                             Pn169_PJog1_Rotating_Speed,
                                             Pn171_PJog1_Stop_Time}, ref _pJog1ParameterEditor);

            var paramEditor = base.Module.GetComponent<Component_Parameters>();

            _pn102 = paramEditor.Parameters.FirstOrDefault(p => p.Index == 102);
            _pn103 = paramEditor.Parameters.FirstOrDefault(p => p.Index == 103);
            _pn104 = paramEditor.Parameters.FirstOrDefault(p => p.Index == 104);
            _pn105 = paramEditor.Parameters.FirstOrDefault(p => p.Index == 105);
            _pn173 = paramEditor.Parameters.FirstOrDefault(p => p.Index == 173);
            _pn181 = paramEditor.Parameters.FirstOrDefault(p => p.Index == 181);
            _pn184 = paramEditor.Parameters.FirstOrDefault(p => p.Index == 184);
            _pn187 = paramEditor.Parameters.FirstOrDefault(p => p.Index == 187);

            _cableBreakProtection = module.GetComponent<Component_CableBreakProtection>();

            _cableBreakProtection.PropertyChanged += _cableBreakProtection_PropertyChanged;

            // One command object carries every state transition. The second command reads and
            // writes the online vibration suppression switch.
            _cmdAutoTuning = new Command(Module,RalvaToFunctionConstants.TUNE_AUTOTUNE_CMD_ADDR);
            _cmdOnlineVabration = new Command(Module, RalvaToFunctionConstants.TUNE_AUTONOTCH_EN_ADDR);

            _infoAutoTuneState = new InfoField(Module, RalvaToInfoConstants.TUNE_AUTOTUNE_STATE_ADDR);
            _infoPositionGain = new InfoField(Module, RalvaToInfoConstants.TUNE_AUTOTUNE_POSKP_ADDR);
            _infoServoRigidity = new InfoField(Module, RalvaToInfoConstants.TUNE_AUTOTUNE_KV_ADDR);
            _infoSpeedGain = new InfoField(Module, RalvaToInfoConstants.TUNE_AUTOTUNE_SPDKP_ADDR);
            _infoIntegralTime = new InfoField(Module, RalvaToInfoConstants.TUNE_AUTOTUNE_SPDKI_ADDR);
            _infoTorqueFilter = new InfoField(Module, RalvaToInfoConstants.TUNE_AUTOTUNE_TF_ADDR);
            _infoAFilter = new InfoField(Module, RalvaToInfoConstants.TUNE_AUTOTUNE_AF_ADDR);
            _infoNotchFilter1 = new InfoField(Module, RalvaToInfoConstants.TUNE_AUTOTUNE_NOTCH1_ADDR);
            _infoNotchFilter2 = new InfoField(Module, RalvaToInfoConstants.TUNE_AUTOTUNE_NOTCH2_ADDR);
            _infoNotchFilter3 = new InfoField(Module, RalvaToInfoConstants.TUNE_AUTOTUNE_NOTCH3_ADDR);
            _infoAccelarationTime0 = new InfoField(Module, RalvaToInfoConstants.TUNE_ACC_TIME0_ADDR);
            _infoEvenTime0 = new InfoField(Module, RalvaToInfoConstants.TUNE_EVEN_TIME0_ADDR);
            _infoMaxSpeed0 = new InfoField(Module, RalvaToInfoConstants.TUNE_MAX_SPD0_ADDR);
            _infoAccelarationTime1 = new InfoField(Module, RalvaToInfoConstants.TUNE_ACC_TIME1_ADDR);
            _infoEvenTime1 = new InfoField(Module, RalvaToInfoConstants.TUNE_EVEN_TIME1_ADDR);
            _infoMaxSpeed1 = new InfoField(Module, RalvaToInfoConstants.TUNE_MAX_SPD1_ADDR);

            // Value changes of the state field, whether pushed by the poller or read by a forced
            // update, re-decode the Is* flags.
            _infoAutoTuneState.PropertyChanged += OnAutoTuneStateChanged;
            var poll = new List<DriveValue>();
            // The state field adds its own monitored values to this list, which becomes the
            // poller's only content.
            _infoAutoTuneState.AddToMonitorList(poll);

            this._infoAutoTuneStatePoller = new DriveObjectPoller(poll, this.Module.DataLink, this.Module.State, RalvaToObjectPollerPriority.Background, _pollMonitorTimeoutMS);
        }

        /// <summary>
        /// Reacts only to "Value" changes, and decodes from the cached value without sending any
        /// request to the drive.
        /// </summary>
        void OnAutoTuneStateChanged(object sender, PropertyChangedEventArgs e)
        {
            if ((string)e.PropertyName == "Value")
            {
                this.UpdateInertiaStateMaskValues(false,null);
            }
        }

        void _cableBreakProtection_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only reacts while a procedure is open, meaning any state from OpenTool onwards except
            // CloseTool. Abort then runs CloseTool, which switches the
            // safety operation off again.
            if ((string)e.PropertyName == "BreakProtectionActivated" && _cableBreakProtection.BreakProtectionActivated && this.CurrentState >= AutoTuneCommandStates.OpenTool && this.CurrentState != AutoTuneCommandStates.CloseTool)
            {
                // The error is pushed before Abort, which ends the base operation and then runs
                // CloseTool.
                this.PushError(new Exception(Jalvador.DrivesLib.Properties.Localizable.StrTheProcedureWasStoppedBecauseCableBreakProtectionHasBeenActivated_));
                Abort();
            }
        }

        /// <summary>
        /// When the module has no parameter component, the ref argument is left as it was, so the
        /// editor field stays null. Dispose checks for this.
        /// </summary>
        private void CreateParameterEditor(Module module, UInt16[] parameters, ref Component_Parameters parameterEditor)
        {
            Component_Parameters parameterContainer = module.GetComponent<Component_Parameters>();

            if (parameterContainer != null)
            {
                parameterEditor = parameterContainer.CreateSubSetEditor(parameters);
            }
        }

        #region Keys Methods

        /// <summary>
        /// Runs on a worker thread with a fresh context. Errors thrown out of ExecuteInThread are
        /// pushed instead of propagated.
        /// </summary>
        public void OpenTool()
        {
            try
            {
                CancelableOperation.ExecuteInThread((oc) =>
                {
                    // Only a closed or never-opened tool may be opened. This makes the OpenTool
                    // call inside StartMove do nothing when the tool is already open.
                    if (CurrentState != AutoTuneCommandStates.None && CurrentState != AutoTuneCommandStates.CloseTool)
                        return;

                    CancelableOperation.Progress.LogMessage(Localizable.StrInitializingTool_);

                    // Safety operation is switched on before the drive enters the tool state, and
                    // CloseTool switches it off again.
                    this._cableBreakProtection.TurnOnOffSafetyOperation(true, oc);

                    ExecuteCommand(AutoTuneCommandStates.OpenTool, oc);

                    // Only the reply "1" counts as enabled. Any other string leaves the switch
                    // off.
                    IsOnlineVibrationSuppression = this._cmdOnlineVabration.ExecuteGet(oc) == "1";
                }, new SimpleCommunicationsContext());
            }
            catch (Exception ex)
            {
                this.PushError(ex);
            }
        }

        /// <summary>
        /// Writes the current switch without a state guard, so it sends even when the tool is not
        /// open.
        /// </summary>
        public void Setup()
        {
            try
            {
                CancelableOperation.ExecuteInThread((oc) =>
                {
                    CancelableOperation.Progress.LogMessage(Localizable.StrSetupTool_);

                    this._cmdOnlineVabration.Execute(IsOnlineVibrationSuppression?"1":"0", oc);

                }, new SimpleCommunicationsContext());
            }
            catch (Exception ex)
            {
                this.PushError(ex);
            }
        }

        /// <summary>
        /// Runs the separate load-inertia wizard over _control. A null result, as well as false,
        /// yields false.
        /// </summary>
        public bool DetectInertia()
        {
            var loadInertia = new Models.Functions.LoadInertia.LoadInertia(base.Module, _pollMonitorTimeoutMS);
            var isPassed = Wizard.Run(this._control, loadInertia, MPSingletons.MainWindow);
            return isPassed.GetValueOrDefault();
        }
        /// <summary>
        /// The procedure returns when the movement has started
        /// </summary>
        public IBackgroundOperation StartMove()
        {
            // The loop waits in 50 ms steps until IsFinished. Inside the loop the flags change
            // only through OnAutoTuneStateChanged, so progress depends on new state values
            // arriving. Cancellation, a lost link, an alarm, a cleared servo-on bit or the fail
            // bit each end the loop with an exception.
            Action<ICommunicationsContext> dlg = (oc) =>
            {
                try
                {
                    // Returns without effect if the tool is already open.
                    OpenTool();

                    Jalvador.SharedLibrary.CancelableOperation.Progress.LogMessage(Localizable.StrStartMoving_);

                    // ServoOn must be accepted before StartToMove. A refused state throws inside
                    // ExecuteCommand and skips the rest of the sequence.
                    ExecuteCommand(AutoTuneCommandStates.ServoOn, oc);
                    ExecuteCommand(AutoTuneCommandStates.StartToMove, oc);

                    // Forced read, so the first loop test does not use flags left over from an
                    // earlier run.
                    UpdateInertiaStateMaskValues(true, oc);

                    while (!IsFinished)
                    {
                        PercentageSpeedGain = double.Parse(this._infoSpeedGain.ReadValue(oc));
                        PercentagePostionGain = double.Parse(this._infoPositionGain.ReadValue(oc));

                        oc.CheckForCancelAndThrow();

                        if (!Module.State.IsConnected)
                            throw new ApplicationException(Jalvador.DrivesLib.Properties.Localizable.StrCommsFailure);

                        if (Module.State.AlarmState > 0)
                            throw new ApplicationException(Jalvador.DrivesLib.Properties.Localizable.StrAlarmRaisedDuringCalculation);

                        // The servo-on bit must stay set for the whole move. Losing it means the
                        // motor stopped before the tuning finished.
                        if (!this.IsAutoTunningSon)
                            throw new ApplicationException(Jalvador.DrivesLib.Properties.Localizable.StrMotorStopped);

                        if (this.IsFailed)
                            throw new ApplicationException(Jalvador.DrivesLib.Properties.Localizable.StrErrorAutoTuneFailed);

                        Thread.Sleep(50);
                    }
                }
                catch (Exception ex)
                {
                    PushError(ex);

                    // Call Abort on the function so that other calls will be blocked, unless it was cancel call
                    if (!oc.Cancel && !ex.IsCancel())
                        Abort();
                }
            };

            return BeginOperation(dlg);
        }

        /// <summary>
        /// Runs only from ServoOn or StartToMove. It turns the servo off, then reads the tuned
        /// values unless the drive reports failure. Any error inside the inner block sets
        /// _stopMoveFailed and is pushed, not thrown.
        /// </summary>
        public void StopMove()
        {
            try
            {
                CancelableOperation.ExecuteInThread((oc) =>
                {
                    try
                    {
                        // Any other state makes this a no-op. This is why SaveResultsAndCloseTool
                        // and CloseTool can call it safely after the move has already stopped.
                        if (CurrentState != AutoTuneCommandStates.ServoOn && CurrentState != AutoTuneCommandStates.StartToMove)
                            return;

                        _stopMoveFailed = false;

                        Jalvador.SharedLibrary.CancelableOperation.Progress.LogMessage(Localizable.StrStopMoving_);

                        ExecuteCommand(AutoTuneCommandStates.ServoOff, oc);

                        // IsFailed is the last decoded value, not read here.
                        if (!this.IsFailed)
                        {
                            SpeedGain = _infoSpeedGain.ReadValue(oc);
                            SpeedIntegralTime = _infoIntegralTime.ReadValue(oc);
                            PositionGain = _infoPositionGain.ReadValue(oc);
                            TorqueFilterTime = _infoTorqueFilter.ReadValue(oc);
                            VibrationSuppressionFrequency = _infoAFilter.ReadValue(oc);
                            NotchFilter1 = _infoNotchFilter1.ReadValue(oc);
                            NotchFilter2 = _infoNotchFilter2.ReadValue(oc);
                            NotchFilter3 = _infoNotchFilter3.ReadValue(oc);

                            NotifyPropertyChanged("SpeedGain");
                            NotifyPropertyChanged("SpeedIntegralTime");
                            NotifyPropertyChanged("PositionGain");
                            NotifyPropertyChanged("TorqueFilterTime");
                            NotifyPropertyChanged("VibrationSuppressionFrequency");
                            NotifyPropertyChanged("NotchFilter1");
                            NotifyPropertyChanged("NotchFilter2");
                            NotifyPropertyChanged("NotchFilter3");
                            
                            // Re-reads the target parameters so their objects hold the drive's
                            // current values next to the tuned strings. ResultsWithNewValues is
                            // announced only after both sets are up to date.
                            Module.DataLink.ReadObjectValue(_pn102, oc);
                            Module.DataLink.ReadObjectValue(_pn103, oc);
                            Module.DataLink.ReadObjectValue(_pn104, oc);
                            Module.DataLink.ReadObjectValue(_pn105, oc);
                            Module.DataLink.ReadObjectValue(_pn173, oc);
                            Module.DataLink.ReadObjectValue(_pn181, oc);
                            Module.DataLink.ReadObjectValue(_pn184, oc);
                            Module.DataLink.ReadObjectValue(_pn187, oc);

                            NotifyPropertyChanged("ResultsWithNewValues");
                        }
                        else
                        {
                            throw new ApplicationException(Jalvador.DrivesLib.Properties.Localizable.StrErrorAutoTuneFailed);
                        }
                    }
                    catch (Exception ex)
                    {
                        _stopMoveFailed = true;
                        PushError(ex);
                    }
                }, new SimpleCommunicationsContext());
            }
            catch (Exception ex)
            {
                this.PushError(ex);
            }
        }

        /// <summary>
        /// The finally block runs CloseTool on every path, including the early returns. When the
        /// tool is already closed, CloseTool's own guard makes that call do nothing.
        /// </summary>
        public void SaveResultsAndCloseTool()
        {
            CancelableOperation.ExecuteInThread((oc) =>
            {
                try
                {
                    if (CurrentState == AutoTuneCommandStates.CloseTool || CurrentState == AutoTuneCommandStates.None)
                        return;

                    // Stops the move first, so results are read before saving. If the move had
                    // already stopped, the flag checked next comes from that earlier StopMove.
                    StopMove();

                    if (_stopMoveFailed)
                        return;

                    Jalvador.SharedLibrary.CancelableOperation.Progress.LogMessage(Localizable.StrSavingResults_);

                    this.ExecuteCommand(AutoTuneCommandStates.SaveResults, oc);
                }
                catch (Exception ex)
                {
                    // Rethrows with only the message of the original exception. The finally block
                    // still runs first.
                    throw new ApplicationException(ex.Message);
                }
                finally
                {
                    CloseTool();
                }
            }, new SimpleCommunicationsContext());
        }

        /// <summary>
        /// Stops any move, puts the drive in CloseTool, re-reads the target parameters and switches
        /// the safety operation off. A failing step stops the steps after it, and the error is
        /// pushed.
        /// </summary>
        public void CloseTool()
        {
            CancelableOperation.ExecuteInThread((oc) =>
            {
                try
                {
                    // Not open, or already closed, means there is nothing to do. This also lets
                    // Abort and Dispose call it repeatedly.
                    if(CurrentState == AutoTuneCommandStates.CloseTool || CurrentState == AutoTuneCommandStates.None)
                        return;

                    StopMove();

                    Jalvador.SharedLibrary.CancelableOperation.Progress.LogMessage(Localizable.StrClosingAutoTuningTool_);

                    this.ExecuteCommand(AutoTuneCommandStates.CloseTool, oc);

                    this.Module.DataLink.ReadObjectValue(_pn102, oc);
                    this.Module.DataLink.ReadObjectValue(_pn103, oc);
                    this.Module.DataLink.ReadObjectValue(_pn104, oc);
                    this.Module.DataLink.ReadObjectValue(_pn105, oc);
                    this.Module.DataLink.ReadObjectValue(_pn173, oc);
                    this.Module.DataLink.ReadObjectValue(_pn181, oc);
                    this.Module.DataLink.ReadObjectValue(_pn184, oc);
                    this.Module.DataLink.ReadObjectValue(_pn187, oc);

                    // Protection is released last, after the drive has left the tool state.
                    _cableBreakProtection.TurnOnOffSafetyOperation(false, oc);
                }
                catch (Exception ex)
                {
                    PushError(new ApplicationException(ex.Message));
                }
            }, new SimpleCommunicationsContext());
        }

        /// <summary>
        /// Requires an open tool. It waits until the drive sets the Calc bit, then reads both
        /// moves' acceleration, speed and constant-speed times. Unlike StartMove, any error
        /// including cancellation calls Abort.
        /// </summary>
        public IBackgroundOperation CalculateMotionTrajectory()
        {
            Action<ICommunicationsContext> dlg = (oc) =>
            {
                this.IsCalculatingTrajectory = true;

                try
                {
                    if (CurrentState == AutoTuneCommandStates.CloseTool || CurrentState == AutoTuneCommandStates.None)
                        return;

                    Jalvador.SharedLibrary.CancelableOperation.Progress.LogMessage(Jalvador.DrivesLib.Properties.Localizable.StrCalculatingMotionTrajectory);

                    ExecuteCommand(AutoTuneCommandStates.CalculateMotionTrajectory, oc);

                    UpdateInertiaStateMaskValues(true, oc);

                    // The only exit besides the Calc bit is cancellation. There is no timeout, and
                    // the flag changes only as new state values arrive.
                    while (!IsCalculated)
                    {
                        if (oc.Cancel)
                            throw new ApplicationException(Jalvador.DrivesLib.Properties.Localizable.StrCalculationProcessCanceled);

                        Thread.Sleep(50);
                    }

                    AccelarationTime0 = Double.Parse(this._infoAccelarationTime0.ReadValue(oc));
                    // The MaxSpeed setters read the current revolutions parameter to choose the
                    // sign, so the move editors must already hold those parameters.
                    MaxSpeed0 = Double.Parse(this._infoMaxSpeed0.ReadValue(oc));
                    EvenTime0 = Double.Parse(this._infoEvenTime0.ReadValue(oc));

                    AccelarationTime1 = Double.Parse(this._infoAccelarationTime1.ReadValue(oc));
                    MaxSpeed1 = Double.Parse(this._infoMaxSpeed1.ReadValue(oc));
                    EvenTime1 = Double.Parse(this._infoEvenTime1.ReadValue(oc));

                    // The stop times are computed from the editors, not from the drive, so
                    // bindings are told to re-read them.
                    NotifyPropertyChanged("StopTime0");
                    NotifyPropertyChanged("StopTime1");
                }
                catch (Exception ex)
                {
                    PushError(ex);
                    // Call Abort on the function so that other calls will be blocked
                    Abort();
                }
            };
            return BeginOperation(dlg);
        }
        
        /// <summary>
        /// Writes the state as its decimal number, reads the reply and stores it in CurrentState
        /// before comparing. For example, asking for SaveResults sends "5". A reply of "3" leaves
        /// CurrentState at ServoOff and throws an error naming ServoOff. A non-numeric reply throws
        /// during parsing and leaves CurrentState unchanged.
        /// </summary>
        private void ExecuteCommand(AutoTuneCommandStates state, ICommunicationsContext oc)
        {
            this._cmdAutoTuning.Execute(state.ToString("D"), oc);
            string retStr = this._cmdAutoTuning.ExecuteGet(oc);
            CurrentState = (AutoTuneCommandStates)(int.Parse(retStr));

            if (CurrentState != state)
                throw new ApplicationException(string.Format(Jalvador.DrivesLib.Properties.Localizable.StrFailedToSwitchTo_0_, CurrentState.ToString()));
        }
        #endregion

        /// <summary>
        /// The base abort runs first, and CloseTool then returns the drive and the safety operation
        /// to their closed state.
        /// </summary>
        public override void Abort()
        {
            base.Abort();
            CloseTool();
        }

        /// <summary>
        /// CloseTool is requested before the cable-break component is disposed, because CloseTool
        /// switches that component's safety operation off. The editor and poller fields are cleared
        /// after disposal, so their null checks prevent a second dispose.
        /// </summary>
        public override void Dispose()
        {
            if (CurrentState != AutoTuneCommandStates.CloseTool)
                CloseTool();

            if (this._cableBreakProtection != null)
            {
                this._cableBreakProtection.Dispose();
            }

            if (_pJog0ParameterEditor != null)
            {
                this._pJog0ParameterEditor.Dispose();
                this._pJog0ParameterEditor = null;
            }

            if (this._pJog1ParameterEditor != null)
            {
                this._pJog1ParameterEditor.Dispose();
                this._pJog1ParameterEditor = null;
            }

            if(this._infoAutoTuneStatePoller != null)
            {
                this._infoAutoTuneStatePoller.Dispose();
                this._infoAutoTuneStatePoller = null;
            }
            base.Dispose();
        }
    }
}
