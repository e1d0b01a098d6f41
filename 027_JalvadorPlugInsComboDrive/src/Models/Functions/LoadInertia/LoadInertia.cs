/*
 * Runs a load-inertia detection procedure on a drive module as a step-by-step function made of
 * four states built by LoadInertiaBuilder: a servo-on warning, setup, calculation and done.
 * LoadInertia drives each step by writing an InertiaCommandsStates code to one command register,
 * reading the register back and keeping the reply as CurrentState, so a step fails unless the
 * drive echoes it. A poller watches an inertia state register whose bit flags set IsJMeas,
 * IsRunnable and IsFinished, and StartMove waits on those flags. The states call OpenTool on
 * entering setup, Setup on leaving it, StartMove on entering calculation, StopMove on leaving it,
 * and SaveResultsToDriveAndCloseTool or CloseTool at the end. Cable break protection is switched
 * on when the tool opens, off when it closes, and aborts the run if it trips meanwhile.
 */
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.DrivesLib.Models;
using Command = Jalvador.DrivesLib.Models.Command;
using Jalvador.DrivesLib.Models.Functions;
using Jalvador.PlugIns.ComboDrive.Models.Known;
using Jalvador.SharedLibrary;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Properties = Jalvador.PlugIns.ComboDrive.Properties;

namespace Jalvador.PlugIns.ComboDrive.Models.Functions.LoadInertia
{
    public class LoadInertia : Function
    {
        #region Consts

        /// <summary>
        /// Bit flags of the inertia state register; only JMeas, JMeasSON and Finish are tested
        /// here. For example a raw value of 0x91 (bits 0, 4 and 7) sets IsJMeas, IsRunnable and
        /// IsFinished all true.
        /// </summary>
        private enum InertiaStateMask : UInt16
        {
            JMeas = 1 << 0,
            JMeasSON = 1 << 4,
            Start = 1 << 5,
            Finish = 1 << 7,
            Save = 1 << 8
        }

        /// <summary>
        /// Codes written to the inertia command register, numbered 0 to 6 in declaration order, so
        /// ServoOn is sent as "2". The order matters: the cable break handler treats every value
        /// from OpenTool up to but not including CloseTool as a procedure in progress.
        /// </summary>
        private enum InertiaCommandsStates
        {
            None = 0,
            OpenTool,
            ServoOn,
            ServoOff,
            StartToMove,
            SaveResults,
            CloseTool
        }

        #endregion

        #region Variables

        /// <summary>
        /// Looked up by index in the module's parameter list; FirstOrDefault yields null when no
        /// parameter has that index.
        /// </summary>
        private Parameter _pnMoment_Of_Inertia;
        private Parameter _pnNumber_Of_Rotations;

        private Component_CableBreakProtection _cableBreakProtection;

        private Command _cmdInertiaTuning;

        private InfoField _infoInertiaValue;
        private InfoField _infoInertiaState;
        /// <summary>
        /// Polls only the inertia state field, so OnInertiaStateChanged keeps the flags current
        /// while StartMove waits.
        /// </summary>
        private DriveObjectPoller _infoInertiaStatePoller;

        private String _resultValue;

        private bool _isSON;
        private bool _isFinished;

        private CircleCount _circleCount;

        private bool _isCalculating;

        #endregion

        #region Constructor

        /// <summary>
        /// Looks up the two drive parameters and the cable break component, creates the command
        /// register and the value and state fields, and builds a poller for the state field with
        /// the given timeout; the builder passed to base supplies the wizard states.
        /// </summary>
        public LoadInertia(Module module, int pollMonitorTimeoutMS) : base(module, new LoadInertiaBuilder())
        {
            #region Get Parameters and Componenets

            Component_Parameters parametersComponent = Module.GetComponent<Component_Parameters>();

            _pnMoment_Of_Inertia = parametersComponent.Parameters.FirstOrDefault(p => p.Index == DX4Parameters.Instance.Moment_of_Inertia_Ratio);
            _pnMoment_Of_Inertia = parametersComponent.Parameters.FirstOrDefault(p => p.Index == DX4Parameters.Instance.Moment_of_Inertia_Ratio);
            _pnNumber_Of_Rotations = parametersComponent.Parameters.FirstOrDefault(p => p.Index == DX4Parameters.Instance.Inertia_Detection_Rotations);

            _cableBreakProtection = module.GetComponent<Component_CableBreakProtection>();
            _cableBreakProtection.PropertyChanged += _cableBreakProtection_PropertyChanged;

            #endregion

            #region Create Commands and Fields

            // create commands
            _cmdInertiaTuning = new Command(Module, RalvaToFunctionConstants.INERTIA_CMD_REG_ADDR);

            // create info fields
            _infoInertiaValue = new InfoField(Module, RalvaToInfoConstants.INERTIA_VAL_REG_ADDR);
            _infoInertiaState = new InfoField(Module, RalvaToInfoConstants.INERTIA_STATE_REG_ADDR);
            // Each change of the polled value re-decodes the flags from that value without another
            // read.
            _infoInertiaState.PropertyChanged += OnInertiaStateChanged;

            // create poller
            var pollerList = new List<DriveValue>();
            _infoInertiaState.AddToMonitorList(pollerList);
            _infoInertiaStatePoller = new DriveObjectPoller(pollerList, Module.DataLink, Module.State, RalvaToObjectPollerPriority.SpeciallyCreatedFunction, pollMonitorTimeoutMS);

            #endregion
        }

        #endregion

        #region Overrides of Function

        public override string HelpKeyword => "MotionPerfect/EtherCAT_Drive_Inertia_Detection";

        /// <summary>
        /// Aborts the base function first, then closes the tool on the drive; CloseTool does
        /// nothing when CurrentState is None or CloseTool.
        /// </summary>
        public override void Abort()
        {
            base.Abort();

            CloseTool();
        }

        #endregion

        #region Properties, Events and Methods

        /// <summary>
        /// Last state the drive confirmed through ExecuteCommand; OpenTool, StopMove and the
        /// closing methods check it so each is skipped when the drive is not in a matching state.
        /// </summary>
        private InertiaCommandsStates CurrentState { get; set; }

        public String ResultValue
        {
            get => _resultValue;
            set
            {
                if (value == _resultValue) return;

                _resultValue = value;
                NotifyPropertyChanged(nameof(ResultValue));
            }
        }

        /// <summary>
        /// Set from the JMeas bit; State_Warning lets the user go on with the servo on only when
        /// this is true.
        /// </summary>
        public bool IsJMeas { get; private set; }

        public bool IsSON
        {
            get => _isSON;
            set
            {
                if (value == _isSON) return;

                _isSON = value;
                NotifyPropertyChanged(nameof(IsSON));
            }
        }

        /// <summary>
        /// Set from the JMeasSON bit; StartMove treats it dropping before Finish as the motor
        /// having stopped.
        /// </summary>
        private bool IsRunnable { get; set; }

        /// <summary>
        /// Set from the Finish bit and read by StartMove's wait loop; it raises no change
        /// notification.
        /// </summary>
        private bool IsFinished
        {
            get => _isFinished;
            set
            {
                if (_isFinished != value)
                    _isFinished = value;
            }
        }


        /// <summary>
        /// Number of detection rotations; OpenTool loads it from the drive parameter and Setup
        /// writes it back.
        /// </summary>
        public CircleCount CircleCount
        {
            get => _circleCount;
            set
            {
                if (value != _circleCount)
                {
                    _circleCount = value;
                    NotifyPropertyChanged(nameof(CircleCount));
                }
            }
        }

        private void OnInertiaStateChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(InfoField.Value))
                UpdateInertiaStateMaskValues(false, null);
        }

        /// <summary>
        /// Aborts only when protection turns on while CurrentState is OpenTool through SaveResults,
        /// that is after the tool was opened and before it was closed; a trip while None or
        /// CloseTool is ignored.
        /// </summary>
        private void _cableBreakProtection_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(Component_CableBreakProtection.BreakProtectionActivated))
                return;

            if (_cableBreakProtection.BreakProtectionActivated && (CurrentState >= InertiaCommandsStates.OpenTool && CurrentState < InertiaCommandsStates.CloseTool))
            {
                PushError(new Exception(Jalvador.DrivesLib.Properties.Localizable.StrTheProcedureWasStoppedBecauseCableBreakProtectionHasBeenActivated_));
                Abort();
            }

        }

        /// <summary>
        /// With force true the state register is read through oc first; otherwise the last polled
        /// Value is used. The formatted value is parsed as an unsigned 16-bit number, so text that
        /// is not a number in 0 to 65535 throws.
        /// </summary>
        private void UpdateInertiaStateMaskValues(bool force, ICommunicationsContext oc)
        {
            if (force)
                _infoInertiaState.ReadValue(oc);


            InertiaStateMask inertiaStateMask = (InertiaStateMask)
                UInt16.Parse(_infoInertiaState.Formatter.ParseValue(_infoInertiaState.Value));

            IsJMeas = (inertiaStateMask & InertiaStateMask.JMeas) == InertiaStateMask.JMeas;
            IsRunnable = (inertiaStateMask & InertiaStateMask.JMeasSON) == InertiaStateMask.JMeasSON;
            IsFinished = (inertiaStateMask & InertiaStateMask.Finish) == InertiaStateMask.Finish;
        }

        /// <summary>
        /// Acts only from None or CloseTool, so a call while the tool is open sends nothing to the
        /// drive. Inside the worker it turns on cable break protection, commands OpenTool and reads
        /// the rotations parameter; afterwards it copies the servo-on state and converts the
        /// rotations to CircleCount.
        /// </summary>
        public void OpenTool()
        {
            try
            {
                CancelableOperation.ExecuteInThread(oc =>
                {
                    if (CurrentState != InertiaCommandsStates.None &&
                        CurrentState != InertiaCommandsStates.CloseTool)
                        return;

                    CancelableOperation.Progress.LogMessage(Properties.Localizable.StrInitializingTool_);

                    _cableBreakProtection.TurnOnOffSafetyOperation(true, oc);

                    ExecuteCommand(InertiaCommandsStates.OpenTool, oc);

                    Module.DataLink.ReadObjectValue(_pnNumber_Of_Rotations, oc);

                }, new SimpleCommunicationsContext(), 500);

                IsSON = Module.State.IsSON;

                // An empty display value gives 0; otherwise a value the formatter parses to "3"
                // gives (CircleCount)3, and any parse failure is caught below and pushed as an
                // error.
                CircleCount =
                    (CircleCount)
                        (String.IsNullOrEmpty(_pnNumber_Of_Rotations.Value.DisplayValue)
                            ? 0
                            : int.Parse(_pnNumber_Of_Rotations.Value.Formatter.ParseValue(
                                _pnNumber_Of_Rotations.Value.DisplayValue)));
            }
            catch (Exception ex)
            {
                PushError(ex);
            }
        }

        /// <summary>
        /// Formats CircleCount as its number ("D") and writes it to the rotations parameter on the
        /// drive; State_Setup calls this when moving forward, before the move starts.
        /// </summary>
        public void Setup()
        {
            try
            {
                _pnNumber_Of_Rotations.Value.DisplayValue =
                    _pnNumber_Of_Rotations.Value.Formatter.FormatValue(CircleCount.ToString("D"));

                CancelableOperation.ExecuteInThread(oc => { Module.DataLink.WriteObjectValue(_pnNumber_Of_Rotations, oc); }, new SimpleCommunicationsContext(), 500);
            }
            catch (Exception ex)
            {
                PushError(ex);
            }
        }

        /// <summary>
        /// Returns a background operation that opens the tool if needed, switches the servo on,
        /// starts the move and then waits for the Finish bit. Every 50 ms the loop checks for
        /// cancel, a lost connection, a raised alarm and the JMeasSON bit dropping, and throws in
        /// each of those cases.
        /// </summary>
        public IBackgroundOperation StartMove()
        {
            Action<ICommunicationsContext> action = oc =>
            {
                try
                {
                    // Returns early when the tool is already open, so this only acts when the tool
                    // was closed or never opened.
                    OpenTool();

                    CancelableOperation.Progress.LogMessage(Properties.Localizable.StrStartMoving_);

                    ExecuteCommand(InertiaCommandsStates.ServoOn, oc);
                    ExecuteCommand(InertiaCommandsStates.StartToMove, oc);

                    try
                    {
                        // Forced read so the flags reflect the state after StartToMove rather than
                        // an older polled value; a failure is rethrown with its own message and
                        // the original as inner exception.
                        UpdateInertiaStateMaskValues(true, oc);
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(Properties.Localizable.StrFailedToReadInertiaToolState, ex);
                    }



                    while (!IsFinished)
                    {
                        oc.CheckForCancelAndThrow();

                        if (!Module.State.IsConnected)
                            throw new ApplicationException(Jalvador.DrivesLib.Properties.Localizable.StrCommsFailure);

                        if (Module.State.AlarmState > 0)
                            throw new ApplicationException(Jalvador.DrivesLib.Properties.Localizable.StrAlarmRaisedDuringCalculation);

                        if (!IsRunnable)
                            throw new ApplicationException(Jalvador.DrivesLib.Properties.Localizable.StrMotorStopped);

                        System.Threading.Thread.Sleep(50);
                    }


                }
                catch (Exception ex)
                {
                    PushError(ex);

                    // Only failures that are not cancellations lead to Abort, so a user cancel
                    // does not close the tool from here.
                    if (!oc.Cancel && !ex.IsCancel())
                        Abort();
                }

            };

            return BeginOperation(action);
        }

        /// <summary>
        /// Acts only while the drive reports ServoOn or StartToMove: it commands ServoOff and then
        /// reads the inertia value register into ResultValue. Errors are pushed rather than thrown,
        /// so the closing methods that call it carry on.
        /// </summary>
        public void StopMove()
        {
            try
            {
                CancelableOperation.ExecuteInThread(oc =>
                {
                    try
                    {
                        if (CurrentState != InertiaCommandsStates.ServoOn &&
                            CurrentState != InertiaCommandsStates.StartToMove)
                            return;

                        CancelableOperation.Progress.LogMessage(Properties.Localizable.StrStopMoving_);

                        ExecuteCommand(InertiaCommandsStates.ServoOff, oc);

                        ResultValue = _infoInertiaValue.ReadValue(oc);
                        NotifyPropertyChanged(nameof(ResultValue));
                    }
                    catch (Exception ex)
                    {
                        PushError(ex);
                    }

                }, new SimpleCommunicationsContext(), 500);
            }
            catch (Exception ex)
            {
                PushError(ex);
            }
        }

        /// <summary>
        /// Skipped when no tool is open; otherwise stops any move and commands SaveResults, and the
        /// finally block calls CloseTool so the tool is closed even when saving fails.
        /// </summary>
        public void SaveResultsToDriveAndCloseTool()
        {
            CancelableOperation.ExecuteInThread(
                                    oc =>
                                    {
                                        try
                                        {
                                            if (CurrentState == InertiaCommandsStates.CloseTool ||
                                                CurrentState == InertiaCommandsStates.None) return;

                                            StopMove();

                                            CancelableOperation.Progress.LogMessage(Properties.Localizable.StrSavingResults_);
                                      
                                            ExecuteCommand(InertiaCommandsStates.SaveResults, oc);
                                        }

                                        catch (Exception ex)
                                        {                                      
                                            throw new ApplicationException(ex.Message);
                                        }
                                        finally
                                        {
                                            CloseTool();
                                        }
                                    }, new SimpleCommunicationsContext(), 500);
        }

        /// <summary>
        /// Skipped when no tool is open; otherwise stops any move, commands CloseTool, re-reads the
        /// moment of inertia ratio parameter from the drive and turns cable break protection off.
        /// Errors are pushed, not thrown.
        /// </summary>
        public void CloseTool()
        {
            CancelableOperation.ExecuteInThread(
                                    oc =>
                                    {
                                        try
                                        {
                                            if (CurrentState == InertiaCommandsStates.CloseTool ||
                                                CurrentState == InertiaCommandsStates.None) return;

                                            StopMove();

                                            CancelableOperation.Progress.LogMessage(Properties.Localizable.StrClosingInertiaTool_);

                                            ExecuteCommand(InertiaCommandsStates.CloseTool, oc);

                                            Module.DataLink.ReadObjectValue(_pnMoment_Of_Inertia, oc);
                                            _cableBreakProtection.TurnOnOffSafetyOperation(false, oc);
                                        }

                                        catch (Exception ex)
                                        {                                     
                                            PushError(new ApplicationException(ex.Message));
                                        }
                                    }, new SimpleCommunicationsContext(), 500);
        }

        /// <summary>
        /// Writes the numeric code of state, reads the register back and parses the reply as the
        /// new CurrentState. If the drive answers 0 after ServoOn was sent, CurrentState becomes
        /// None and an exception naming None is thrown; a non-numeric reply throws from Int32.Parse
        /// before CurrentState changes.
        /// </summary>
        private void ExecuteCommand(InertiaCommandsStates state, ICommunicationsContext oc)
        {
            _cmdInertiaTuning.Execute(state.ToString("D"), oc);
            String result =_cmdInertiaTuning.ExecuteGet(oc);

            CurrentState = (InertiaCommandsStates)Int32.Parse(result);

            if (CurrentState != state)
                throw new ApplicationException(String.Format(Jalvador.DrivesLib.Properties.Localizable.StrFailedToSwitchTo_0_, CurrentState.ToString()));
        }

        /// <summary>
        /// Closes the tool unless the drive last confirmed CloseTool, then disposes the cable break
        /// component and the poller before the base.
        /// </summary>
        public override void Dispose()
        {
            if (CurrentState != InertiaCommandsStates.CloseTool)
                CloseTool();

            if (_cableBreakProtection != null)
                _cableBreakProtection.Dispose();

            if (_infoInertiaStatePoller != null)
            {
                _infoInertiaStatePoller.Dispose();
                _infoInertiaStatePoller = null;
            }

            base.Dispose();
        }

        #endregion

        #region Calculating

        /// <summary>
        /// Set true by State_Setup when moving on and false whenever State_Calculate is left.
        /// </summary>
        public bool IsCalculating
        {
            get => _isCalculating;
            set
            {
                if (value != _isCalculating)
                {
                    _isCalculating = value;
                    NotifyPropertyChanged(nameof(IsCalculating));
                }
            }
        }

        #endregion
    }


    /// <summary>
    /// Builds the state chain and returns the warning state as the first step; each Connect gets
    /// the previous and next state, and the third argument is State_Done for all four.
    /// </summary>
    internal class LoadInertiaBuilder : FunctionBuilder
    {

        #region Overrides of FunctionBuilder

        public override IFunctionState Build(Function owner)
        {
            // Every state is typed to LoadInertia, so any other owner is rejected.
            if (!(owner is LoadInertia))
                throw new ArgumentException("owner");

            LoadInertia inerita = owner as LoadInertia;

            State_Warning warning = new State_Warning(inerita);
            State_Setup setup = new State_Setup(inerita);
            State_Calculate calculate = new State_Calculate(inerita);
            State_Done done = new State_Done(inerita);

            warning.Connect(null, setup, done);
            setup.Connect(warning, calculate, done);
            calculate.Connect(setup, done, done);
            done.Connect(calculate, null, done);

            return warning;
        }

        #endregion
    }

    /// <summary>
    /// Opens the tool when entered going forward and, when left forward without an abort, writes
    /// the rotation count and marks calculation as started.
    /// </summary>
    internal class State_Setup : FunctionState<LoadInertia>
    {
        #region Constructor

        public State_Setup(LoadInertia owner) : base(owner, null)
        {
        }

        #endregion

        #region Overrides of FunctionState<LoadInertia>

        public override void OnEnter(bool movingBack)
        {
            base.OnEnter(movingBack);

            // On return from a later step OpenTool is not called again.
            if (movingBack) return;

            Owner.OpenTool();
        }

        public override void OnLeave(bool movingBack)
        {
            if (!movingBack && !Owner.WasAborted)
            {
                Owner.Setup();
                Owner.IsCalculating = true;
            }

            base.OnLeave(movingBack);
        }

        #endregion
    }

    /// <summary>
    /// Last step: finishing saves results and closes the tool, leaving closes it without saving,
    /// and moving back restarts the function and clears errors; moving next is blocked while the
    /// function has errors.
    /// </summary>
    internal class State_Done : FunctionState<LoadInertia>
    {
        #region Constructor

        public State_Done(LoadInertia owner) : base(owner, null)
        {
        }

        #endregion

        #region Overrides of FunctionState<LoadInertia>

        public override bool CanMoveNext => !Owner.HasError;

        public override bool CanMoveBack => true;

        public override void OnEnter(bool movingBack)
        {
            // Raises CanMoveBack on entry so bound controls re-read it; here it is always true.
            NotifyPropertyChanged(nameof(CanMoveBack));

            base.OnEnter(movingBack);
        }

        public override void OnFinish()
        {
            Owner.SaveResultsToDriveAndCloseTool();

            base.OnFinish();
        }

        public override void OnLeave(bool movingBack)
        {
            Owner.CloseTool();
            base.OnLeave(movingBack);
        }

        public override void MoveBack()
        {
            Restart();
            Owner.ClearErrors();
        }

        #endregion
    }

    /// <summary>
    /// First step; moving forward throws when the drive reports servo on, unless the JMeas flag is
    /// set or the function was aborted.
    /// </summary>
    internal class State_Warning : FunctionState<LoadInertia>
    {
        #region Constructor

        public State_Warning(LoadInertia owner) : base(owner, null)
        {

        }

        #endregion

        #region Overrides of FunctionState<LoadInertia>

        public override void OnLeave(bool movingBack)
        {
            if (!movingBack)
            {
                if (Owner.Module.State.IsSON && !Owner.IsJMeas && !Owner.WasAborted)
                    throw new ApplicationException(Jalvador.DrivesLib.Properties.Localizable.StrWarningServoOn);
            }

            base.OnLeave(movingBack);
        }

        #endregion
    }

    /// <summary>
    /// Starts StartMove when entered going forward and moves itself to Done once that operation
    /// finishes without abort; it never allows moving back.
    /// </summary>
    internal class State_Calculate : FunctionState<LoadInertia>
    {
        #region Variables

        private IBackgroundOperation _startMove;

        #endregion

        #region Constructor

        public State_Calculate(LoadInertia owner) : base(owner, null)
        {
        }


        #endregion

        #region Overrides of FunctionState<LoadInertia>

        public override bool CanMoveBack => false;

        /// <summary>
        /// Stays busy while the move operation is held, until OnOperationProgress drops it.
        /// </summary>
        public override bool IsBusy => base.IsBusy || _startMove != null;

        /// <summary>
        /// Aborts the running move operation, then stops the servo through StopMove before the base
        /// abort.
        /// </summary>
        public override void Abort()
        {
            if (_startMove != null)
                _startMove.Abort();

            Owner.StopMove();

            base.Abort();
        }

        #endregion

        #region Overrides of FunctionState<LoadInertia>

        public override void OnEnter(bool movingBack)
        {
            base.OnEnter(movingBack);

            if (movingBack) return;

            _startMove = Owner.StartMove();
            // OnOperationProgress watches Done to release the operation and advance.
            _startMove.PropertyChanged += OnOperationProgress;


            NotifyPropertyChanged(nameof(IsBusy));
            NotifyPropertyChanged(nameof(CanMoveNext));
            NotifyPropertyChanged(nameof(CanMoveBack));
        }

        public override void OnLeave(bool movingBack)
        {
            if (!movingBack && !Owner.WasAborted)
            {
                Owner.StopMove();
            }

            // Cleared on every leave, including back moves and aborts.
            Owner.IsCalculating = false;
            base.OnLeave(movingBack);
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Reacts only to Done of the current operation turning true: it unsubscribes, drops the
        /// reference so IsBusy turns false, refreshes the bound flags, and calls MoveNext only when
        /// the operation was not aborted.
        /// </summary>
        private void OnOperationProgress(object sender, PropertyChangedEventArgs e)
        {
            bool go = false;
            bool aborted = false;

            if (sender == _startMove && e.PropertyName == nameof(_startMove.Done))
            {
                if (_startMove.Done)
                {
                    aborted = _startMove.Aborted;

                    _startMove.PropertyChanged -= OnOperationProgress;
                    _startMove = null;

                    go = true;


                    NotifyPropertyChanged(nameof(IsBusy));
                    NotifyPropertyChanged(nameof(CanMoveNext));
                    NotifyPropertyChanged(nameof(CanMoveBack));
                }
            }

            if (go && !aborted)
            {
                MoveNext();
            }
        }

        #endregion
    }
}
