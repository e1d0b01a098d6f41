/*
 * Runs motor phasing on a drive and reports the phasing angle. Run sets the phasing command
 * parameter to 1 and starts it, then polls in two loops of 50 ms passes, each checking for
 * cancellation, lost connection and alarms. The first loop waits until the motor-state component
 * reports PhasingInProgress or the command reads back 0. The second loop waits until that state is
 * no longer PhasingInProgress. A final result code of 0 reads the phasing-angle monitor into
 * ResultValue, and any other code is reported as an error.
 */
using System;
using System.Linq;
using System.Threading;
using Jalvador.CommunicationsLibrary;
using Jalvador.DrivesLib.Models;
using Jalvador.PlugIns.AgileDrive.Models.Known;
using Jalvador.PlugIns.AgileDrive.Models.Functions.FunctionBase;
using Jalvador.PlugIns.AgileDrive.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.PlugIns.AgileDrive.Models.Functions.Phasing
{
    public class Phasing : FunctionBase.FunctionBase
    {
        #region Private fields

        private Component_Parameters parameterEditor;

        /// <summary>
        /// Built from the monitor descriptor numbered 53 and read directly over the data link, not
        /// through the parameter component.
        /// </summary>
        private DriveValue _phasingAngle;
        private Parameter _cmdPhasing;
        private Parameter _autoTuneResult;

        private string _resultValue;

        #endregion

        #region Public properties

        public string ResultValue
        {
            get { return _resultValue; }
            set
            {
                if (value != _resultValue)
                {
                    _resultValue = value;
                    NotifyPropertyChanged("ResultValue");
                }
            }
        }
        #endregion

        #region Construction

        public override string HelpKeyword => "MotionPerfect/EtherCAT_Phasing";

        /// <summary>
        /// Passes a null builder to the base; the two parameters are looked up by DX5 index and are
        /// dereferenced in the advanced check below, so both must exist.
        /// </summary>
        public Phasing(Module module)
            : base(module, null)
        {
            this.parameterEditor = base.Module.GetComponent<Component_Parameters>();

            this._cmdPhasing = this.parameterEditor.Parameters.FirstOrDefault(p => p.Index == DX5Parameters.Instance.Phasing_Cmd);
            this._autoTuneResult = this.parameterEditor.Parameters.FirstOrDefault(p => p.Index == DX5Parameters.Instance.Auto_Tune_Result);

            deviceParameter_t phasingNumber = base.Module.ModuleData.MonitorDescritors.FirstOrDefault(m => m.number == 53);
            this._phasingAngle = new DriveValue(phasingNumber, new ParameterValue_Direct(phasingNumber), null);

            if (this._cmdPhasing.Info.isAdvancedParameter || this._phasingAngle.Info.isAdvancedParameter || this._autoTuneResult.Info.isAdvancedParameter)
            {
                Component_Advanced component = base.Module.Drive.GetComponent<Component_Advanced>();
                if (component != null)
                {
                    component.EnterHighAuthority(true);
                }
            }
        }


        #endregion

        #region Public methods

        public override IBackgroundOperation Run()
        {
            Action<ICommunicationsContext> item = delegate (ICommunicationsContext oc)
            {
                try
                {
                    CancelableOperation.Progress.LogMessage(Localizable.StrStartCalculating_);

                    // Required for both wait loops; when it is missing the ArgumentException is
                    // caught below and pushed like any other failure.
                    SolnoZoComponent_MotorState component_MotorState = base.Module.GetComponent<SolnoZoComponent_MotorState>();

                    if (component_MotorState == null)
                    {
                        throw new ArgumentException("Component");
                    }

                    // Trigger the executing line and then let the motor state component work it all out.
                    this._cmdPhasing.Value.DisplayValue = "1";


                    base.Start(this._cmdPhasing);

                    // Both values are re-read on each pass; the command's read-back value is one
                    // of the exit conditions of the first loop.
                    Parameter[] overwrittenParameters = new Parameter[]
                    {
                        this._autoTuneResult,
                        this._cmdPhasing
                    };

                    var isRunning = true;

                    while (isRunning)
                    {
                        oc.CheckForCancelAndThrow();

                        if (!base.Module.State.IsConnected)
                        {
                            throw new ApplicationException(Jalvador.DrivesLib.Properties.Localizable.StrCommsFailure);
                        }
                        if (base.Module.State.AlarmState > 0)
                        {
                            throw new ApplicationException(Jalvador.DrivesLib.Properties.Localizable.StrAlarmRaisedDuringCalculation);
                        }

                        Thread.Sleep(50);

                        this.parameterEditor.ReadParameters(overwrittenParameters, true, false, oc);

                        // If the command reads back 0 before the state ever showed
                        // PhasingInProgress, this loop ends and the next loop stops after its
                        // first pass, because the state is not PhasingInProgress.
                        if (component_MotorState.LastState == SolnoZoComponent_MotorState.ServoStateMachine.PhasingInProgress ||
                            int.Parse(_cmdPhasing.Value.Formatter.ParseValue(_cmdPhasing.Value.DisplayValue)) == 0)
                        {
                            isRunning = false;
                        }

                    }

                    // Here true means phasing is still running; the loop continues as long as the
                    // motor state reports PhasingInProgress.
                    var isFinished = true;

                    while (isFinished)
                    {
                        oc.CheckForCancelAndThrow();

                        if (!base.Module.State.IsConnected)
                        {
                            throw new ApplicationException(Jalvador.DrivesLib.Properties.Localizable.StrCommsFailure);
                        }
                        if (base.Module.State.AlarmState > 0)
                        {
                            throw new ApplicationException(Jalvador.DrivesLib.Properties.Localizable.StrAlarmRaisedDuringCalculation);
                        }

                        Thread.Sleep(50);

                        this.parameterEditor.ReadParameters(overwrittenParameters, true, false, oc);

                        isFinished = (component_MotorState.LastState == SolnoZoComponent_MotorState.ServoStateMachine.PhasingInProgress);

                    }


                    // Parsed from the values of the last read in the second loop, taken once
                    // phasing had left the in-progress state.
                    int autoTuneResult = int.Parse(_autoTuneResult.Value.Formatter.ParseValue(_autoTuneResult.Value.DisplayValue));

                    if (autoTuneResult == 0)
                    {
                        // The angle monitor is read only when the result code is 0.
                        base.Module.DataLink.ReadObjectValue(_phasingAngle, oc);

                        ResultValue = _phasingAngle.Value.DisplayValue;
                    }
                    else
                    {
                        throw new ApplicationException(string.Format(Localizable.StrProcedureFailedWith_0_, autoTuneResult));
                    }

                }
                catch (Exception ex)
                {
                    // Failures are pushed; Abort runs only when the error did not come from a
                    // cancellation.
                    base.PushError(ex);
                    if (!oc.Cancel && !ex.IsCancel())
                    {
                        base.Abort();
                    }
                }
            };

            return base.BeginOperation(item);

        }
        #endregion

    }
}
