/*
 * Load-inertia detection for two drive families, built on a shared abstract base. The base holds
 * the revolution-count drive value that each subclass finds, publishes ResultValue,
 * AutoTuneProgress and CircleCount as change-notifying properties, and reads or writes the
 * revolution count in ReadSettings and Setup. Each subclass's Run saves the current inertia value,
 * starts the drive's auto-tune and polls progress every 50 ms until it reaches 100, checking for
 * cancellation, lost connection and alarms on each pass. It then turns the final result code into
 * a stored ResultValue, a zeroed inertia, or an error. RevertInitialValue writes back the value
 * Run saved whenever the drive's current value differs from it.
 */
using System;
using System.Linq;
using System.Threading;
using Jalvador.CommunicationsLibrary;
using Jalvador.DrivesLib.Models;
using Command = Jalvador.DrivesLib.Models.Command;
using Jalvador.PlugIns.AgileDrive.Models.Known;
using Jalvador.PlugIns.AgileDrive.Models.Functions.FunctionBase;
using Jalvador.PlugIns.AgileDrive.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.AgileDrive.Models.Functions.LoadInertia
{
    /// <summary>
    /// Abstract base for the drive-specific variants; subclasses supply the revolution-count value
    /// through the constructor and implement Run and RevertInitialValue.
    /// </summary>
    public abstract class LoadInertia : FunctionBase.FunctionBase
    {
        #region Private data

        /// <summary>
        /// Comes from the subclass's static FindRevCountSetting, which returns null when the
        /// module, its parameter component or the matching parameter is absent; ReadSettings, Setup
        /// and both subclass constructors dereference it without a null check.
        /// </summary>
        protected readonly DriveValue _revCount;

        private string _resultValue;
        private int _autoTuneProgress;

        private CircleCount _circleCount;

        #endregion

        #region Construction

        public override string HelpKeyword => "MotionPerfect/EtherCAT_Drive_Inertia_Detection";

        public string ResultValue
        {
            get { return this._resultValue; }
            set
            {
                // Notification is raised only on an actual change, so writing the same text again
                // produces no event.
                if (value != this._resultValue)
                {
                    this._resultValue = value;
                    this.NotifyPropertyChanged("ResultValue");
                }
            }
        }

        public int AutoTuneProgress
        {
            get { return this._autoTuneProgress; }
            set
            {
                // Run sets this on every 50 ms polling pass, and the equality check keeps a
                // repeated progress reading from raising a change event each time.
                if (value != this._autoTuneProgress)
                {
                    this._autoTuneProgress = value;
                    this.NotifyPropertyChanged("AutoTuneProgress");
                }
            }
        }

        public CircleCount CircleCount
        {
            get { return this._circleCount; }
            set
            {
                if (value != this._circleCount)
                {
                    this._circleCount = value;
                    this.NotifyPropertyChanged("CircleCount");
                }
            }
        }

        /// <summary>
        /// Passes a fresh LoadInertiaBuilder to the base and keeps the revolution-count value for
        /// ReadSettings and Setup.
        /// </summary>
        public LoadInertia(DriveValue revCount, Module module)
            : base(module, new LoadInertiaBuilder())
        {
            this._revCount = revCount;
        }

        #endregion

        #region Protected fields

        /// <summary>
        /// Result codes; both Run methods compare the auto-tune result with the literals 0 and -5,
        /// which equal SFM_ERR_NONE and SFM_ERR_LOWVAL.
        /// </summary>
        protected const int SFM_ERR_NONE = 0;
        public const int SFM_ERR_REM = -1;
        public const int SFM_ERR_NOTRDY = -2;
        public const int SFM_ERR_NOTRUN = -3;
        public const int SFM_ERR_TMO = -4;
        public const int SFM_ERR_LOWVAL = -5;

        #endregion

        #region Public methods

        /// <summary>
        /// Reads the revolution count from the drive on a worker thread, with a timeout argument of
        /// 500, then converts it into CircleCount; any exception, including a parse failure, is
        /// handed to PushError instead of propagating.
        /// </summary>
        public void ReadSettings()
        {
            try
            {
                CancelableOperation.ExecuteInThread(delegate (SimpleCommunicationsContext oc)
                {
                    this.Module.DataLink.ReadObjectValue(this._revCount, oc);
                }, new SimpleCommunicationsContext(), 500);

                // The formatter turns the displayed text back into raw integer text for int.Parse;
                // an empty or null display value yields default(CircleCount) instead of a parse
                // exception.
                this.CircleCount = string.IsNullOrEmpty(this._revCount.Value.DisplayValue) ? default(CircleCount) : (CircleCount)int.Parse(this._revCount.Value.Formatter.ParseValue(this._revCount.Value.DisplayValue));
            }
            catch (Exception ex)
            {
                base.PushError(ex);
            }
        }

        /// <summary>
        /// Inverse of ReadSettings: the display value must be set before WriteObjectValue runs,
        /// because the write sends whatever the drive value currently holds.
        /// </summary>
        public void Setup()
        {
            try
            {
                // "D" formats the integer as plain decimal, so a CircleCount of 2 becomes "2"
                // before the formatter converts it to display form.
                this._revCount.Value.DisplayValue = this._revCount.Value.Formatter.FormatValue(((int)this.CircleCount).ToString("D"));

                CancelableOperation.ExecuteInThread(delegate (SimpleCommunicationsContext oc)
                {
                    this.Module.DataLink.WriteObjectValue(this._revCount, oc);
                }, new SimpleCommunicationsContext(), 500);
            }
            catch (Exception ex)
            {
                base.PushError(ex);
            }
        }

        #endregion

    }

    /// <summary>
    /// DX5 variant: triggers auto-tune by writing a parameter, polls progress and result
    /// parameters, and reports the moment-of-inertia ratio.
    /// </summary>
    public class LoadInertiaDX5 : LoadInertia
    {
        #region Private members

        private Component_Parameters parameterEditor;

        /// <summary>
        /// Moment-of-inertia display text captured at the start of Run; RevertInitialValue compares
        /// against it and writes it back.
        /// </summary>
        private string _intialMomentOfInertiaValue;

        private Parameter _autoTuneOn;

        private Parameter _autotuneProgress;
        private Parameter _autoTuneResult;

        private Parameter _momentOfInertia;
        private Parameter _totalInertia;
        private Parameter _totalInertiaMeasurement;

        /// <summary>
        /// Static because it is evaluated as a base-constructor argument, before the instance
        /// exists; returns null at any missing step.
        /// </summary>
        private static DriveValue FindRevCountSetting(Module module)
        {
            if (module == null)
            {
                return null;
            }

            Component_Parameters parameterEditor = module.GetComponent<Component_Parameters>();
            if (parameterEditor == null)
            {
                return null;
            }

            return parameterEditor.Parameters.FirstOrDefault(p => p.Index == DX5Parameters.Instance.Motor_Revolutions);
        }

        /// <summary>
        /// Each parameter is looked up by its DX5 index with FirstOrDefault, and the
        /// advanced-parameter check below dereferences every one of them, so all of them must exist
        /// in the parameter list.
        /// </summary>
        public LoadInertiaDX5(Module module)
            : base(FindRevCountSetting(module), module)
        {
            this.parameterEditor = base.Module.GetComponent<Component_Parameters>();
            this._autoTuneOn = this.parameterEditor.Parameters.FirstOrDefault(p => p.Index == DX5Parameters.Instance.Auto_Tune_On);

            this._totalInertia = this.parameterEditor.Parameters.FirstOrDefault(p => p.Index == DX5Parameters.Instance.Total_Inertia);
            this._totalInertiaMeasurement = this.parameterEditor.Parameters.FirstOrDefault(p => p.Index == DX5Parameters.Instance.Total_Inertia_Measurement);
            this._autoTuneResult = this.parameterEditor.Parameters.FirstOrDefault(p => p.Index == DX5Parameters.Instance.Auto_Tune_Result);
            this._autotuneProgress = this.parameterEditor.Parameters.FirstOrDefault(p => p.Index == DX5Parameters.Instance.Auto_Tune_Progress);
            this._momentOfInertia = this.parameterEditor.Parameters.FirstOrDefault(p => p.Index == DX5Parameters.Instance.Moment_of_Inertia_Ratio);

            // If any parameter used here is flagged as advanced, high authority is requested on
            // the drive's advanced component; this step is skipped when that component is absent.
            if (this._autoTuneOn.Info.isAdvancedParameter || this._revCount.Info.isAdvancedParameter || this._totalInertia.Info.isAdvancedParameter
                || this._totalInertiaMeasurement.Info.isAdvancedParameter || this._autoTuneResult.Info.isAdvancedParameter || this._autotuneProgress.Info.isAdvancedParameter || this._momentOfInertia.Info.isAdvancedParameter)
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

        /// <summary>
        /// Only builds the worker delegate and hands it to BeginOperation; the returned operation
        /// runs the detection in the background, and errors surface through PushError rather than
        /// from this call.
        /// </summary>
        public override IBackgroundOperation Run()
        {
            Action<ICommunicationsContext> item = delegate (ICommunicationsContext oc)
            {
                try
                {
                    CancelableOperation.Progress.LogMessage(Localizable.StrStartCalculating_);

                    // Cache the value so we can restore if required
                    parameterEditor.ReadParameters(new Parameter[] { this._momentOfInertia }, true, false, oc);
                    // Read from the drive immediately before the display text is cached, so the
                    // saved value is the drive's current one and not a stale local copy.
                    this._intialMomentOfInertiaValue = this._momentOfInertia.Value.DisplayValue;

                    // trigger the calculation.
                    this._autoTuneOn.Value.DisplayValue = "2";
                    base.Start(this._autoTuneOn);

                    // Only the result and progress parameters are re-read on each pass;
                    // ReadParameters refreshes their cached display values.
                    Parameter[] overwrittenParameters = new Parameter[]
                    {
                        this._autoTuneResult,
                        this._autotuneProgress,
                    };

                    var isFinished = false;
                    var autoTuneResult = 0;

                    // There is no iteration limit; the loop exits only when progress reaches 100
                    // or an exception is thrown by cancellation, lost connection, an alarm or a
                    // failed parse.
                    while(!isFinished)
                    {
                        // Cancellation is checked first, so a cancel request takes effect within
                        // one read plus one 50 ms sleep.
                        oc.CheckForCancelAndThrow();

                        if (!base.Module.State.IsConnected)
                        {
                            throw new ApplicationException(Jalvador.DrivesLib.Properties.Localizable.StrCommsFailure);
                        }
                        if (base.Module.State.AlarmState > 0)
                        {
                            throw new ApplicationException(Jalvador.DrivesLib.Properties.Localizable.StrAlarmRaisedDuringCalculation);
                        }

                        this.parameterEditor.ReadParameters(overwrittenParameters, true, false, oc);

                        this.AutoTuneProgress = int.Parse(this._autotuneProgress.Value.Formatter.ParseValue(this._autotuneProgress.Value.DisplayValue));
                        // The result is parsed on every pass, but only the value from the final
                        // pass, the one where progress reached 100, decides the outcome below.
                        autoTuneResult = int.Parse(_autoTuneResult.Value.Formatter.ParseValue(_autoTuneResult.Value.DisplayValue));

                        // Progress 99 keeps the loop running; 100 or any higher value ends it.
                        isFinished = AutoTuneProgress >= 100;

                        Thread.Sleep(50);

                    }

                    // On success the measured total inertia is copied into the total-inertia
                    // parameter and written. The ratio is read after that write, so ResultValue
                    // shows the drive's ratio as it stands once the new total is stored.
                    if (autoTuneResult == 0)
                    {
                        this.Module.DataLink.ReadObjectValue(this._totalInertiaMeasurement, oc);

                        this._totalInertia.Value.DisplayValue = this._totalInertiaMeasurement.Value.DisplayValue;

                        this.Module.DataLink.WriteObjectValue(this._totalInertia, oc);

                        parameterEditor.ReadParameters(new Parameter[] { this._momentOfInertia }, true, false, oc);

                        this.ResultValue = this._momentOfInertia.Value.DisplayValue;
                    }
                    else if (autoTuneResult == -5)
                    {
                        // For result -5 both values are set to "0" and written together in one
                        // call, and ResultValue reports "0" instead of an error.
                        this._totalInertia.Value.DisplayValue = "0";
                        this._momentOfInertia.Value.DisplayValue = "0";

                        Module.DataLink.WriteMultipleValues(new Parameter[] { this._totalInertia, this._momentOfInertia }, oc);
                        this.ResultValue = "0";
                    }
                    else
                    {
                        // Any other code, for example -4, becomes an exception whose message
                        // contains the code, and the catch below handles it.
                        throw new ApplicationException(string.Format(Localizable.StrProcedureFailedWith_0_, autoTuneResult));
                    }


   
                }
                catch (Exception ex)
                {
                    // Every failure is pushed, but Abort is called only when neither the context's
                    // Cancel flag nor the exception marks a cancellation, so a user cancel does
                    // not also abort.
                    base.PushError(ex);
                    if (!oc.Cancel && !ex.IsCancel())
                    {
                        base.Abort();
                    }
                }
            };

            return base.BeginOperation(item);

        }

        /// <summary>
        /// Re-reads the ratio from the drive using the overloads that take no context, and writes
        /// the saved value back only when it differs, which avoids a needless write.
        /// </summary>
        public override void RevertInitialValue()
        {
            this.parameterEditor.ReadParameters(new Parameter[] { this._momentOfInertia }, true, true);

            if (this._intialMomentOfInertiaValue != this._momentOfInertia.Value.DisplayValue)
            {
                // restore value.
                this._momentOfInertia.Value.DisplayValue = this._intialMomentOfInertiaValue;
                this.parameterEditor.WriteParameters(new Parameter[] { _momentOfInertia }, true, true);
            }
        }

        #endregion
    }

    /// <summary>
    /// DX1 variant: triggers auto-tune with a Command, reads progress and result from monitors
    /// instead of parameters, and stores and restores only the total inertia.
    /// </summary>
    public class LoadInertiaDX1 : LoadInertia
    {
        #region Construction

        #region Private constants
        /// <summary>
        /// Monitor numbers used to find the result and progress monitor values; the value 100 also
        /// serves as the progress threshold in Run.
        /// </summary>
        private const int AUTOTUNE_RESULT_MONITOR_ID = 100;
        private const int AUTOTUNE_PROGRESS_MONITOR_ID = 101;
        #endregion

        #region Private data

        private Component_Parameters parameterEditor;

        private Command _autoTuneOn;
        private DriveValue _autotuneProgress;
        private DriveValue _autoTuneResult;

        /// <summary>
        /// Despite its name, this holds the total-inertia display text captured in Run and restored
        /// by RevertInitialValue.
        /// </summary>
        private string _intialMomentOfInertiaValue;
        private Parameter _totalInertia;

        /// <summary>
        /// ShowAllMonitors setting as it was before the constructor forced it on; Dispose puts it
        /// back.
        /// </summary>
        private bool _showAllMonitors;

        #endregion

        private static DriveValue FindRevCountSetting(Module module)
        {
            if (module == null)
            {
                return null;
            }

            Component_Parameters parameterEditor = module.GetComponent<Component_Parameters>();
            if (parameterEditor == null)
            {
                return null;
            }

            return parameterEditor.Parameters.FirstOrDefault(p => p.Index == DX1Parameters.Instance.Motor_Revolutions);
        }

        public LoadInertiaDX1(Module module)
            : base(FindRevCountSetting(module), module)
        {
            this.parameterEditor = base.Module.GetComponent<Component_Parameters>();
            this._autoTuneOn = new Command(module, RalvaToFunctionConstants.autotune);

            this._totalInertia = this.parameterEditor.Parameters.FirstOrDefault(p => p.Index == DX1Parameters.Instance.Total_Inertia);

            // Progress and result come only from monitors, so construction fails outright when the
            // monitor component is missing.
            Component_Monitor component = base.Module.GetComponent<Component_Monitor>();
            if (component == null)
            {
                throw new InvalidOperationException("Inertia detection requires monitor objects which are not found in configuration file.");
            }

            // The flag is saved before it is forced on, and monitors are loaded only after that;
            // the two lookups below search the list this load produces.
            this._showAllMonitors = component.ShowAllMonitors;
            component.ShowAllMonitors = true;
            component.LoadMonitorsAndStartTrack();
            this._autotuneProgress = component.MonitorsValues.FirstOrDefault(m => m.Info.number == AUTOTUNE_PROGRESS_MONITOR_ID);
            this._autoTuneResult = component.MonitorsValues.FirstOrDefault(m => m.Info.number == AUTOTUNE_RESULT_MONITOR_ID);

            if (this._autoTuneOn.Info.isAdvancedParameter || this._revCount.Info.isAdvancedParameter || this._totalInertia.Info.isAdvancedParameter
                 || this._autoTuneResult.Info.isAdvancedParameter || this._autotuneProgress.Info.isAdvancedParameter)
            {
                Component_Advanced component2 = base.Module.Drive.GetComponent<Component_Advanced>();
                if (component2 != null)
                {
                    component2.EnterHighAuthority(true);
                }
            }

        }

        /// <summary>
        /// Restores the monitor component's ShowAllMonitors flag only when the module and the
        /// component are still present, then always runs the base disposal.
        /// </summary>
        public override void Dispose()
        {
            if (this.Module != null)
            {
                Component_Monitor component = base.Module.GetComponent<Component_Monitor>();
                if (component != null)
                {
                    component.ShowAllMonitors = this._showAllMonitors;
                }
            }
            base.Dispose();
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Same polling and error-handling shape as the DX5 variant, except that values are
        /// refreshed from monitors.
        /// </summary>
        public override IBackgroundOperation Run()
        {
            Action<ICommunicationsContext> item = delegate (ICommunicationsContext oc)
            {
                try
                {
                    CancelableOperation.Progress.LogMessage(Localizable.StrStartCalculating_);

                    // Cache the value so we can restore if required
                    parameterEditor.ReadParameters(new Parameter[] { this._totalInertia }, true, false, oc);
                    this._intialMomentOfInertiaValue = this._totalInertia.Value.DisplayValue;

                    // trigger the calculation.
                    this._autoTuneOn.Execute("1", oc);

                    // Fetched again here instead of being stored in a field; the constructor
                    // already required that it exists.
                    Component_Monitor monitorComponent = base.Module.GetComponent<Component_Monitor>();

                    var isFinished = false;
                    var autoTuneResult = 0;

                    while (!isFinished)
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

                        // Refreshes the monitor values so that the two parses below see current
                        // progress and result.
                        monitorComponent.ManualUpdateMonitors();

                        this.AutoTuneProgress = int.Parse(_autotuneProgress.Value.Formatter.ParseValue(_autotuneProgress.Value.DisplayValue));
                        autoTuneResult = int.Parse(_autoTuneResult.Value.Formatter.ParseValue(_autoTuneResult.Value.DisplayValue));

                        // The threshold is AUTOTUNE_RESULT_MONITOR_ID, whose value is 100, so the
                        // loop ends at progress 100 just as in the DX5 variant.
                        isFinished = AutoTuneProgress >= AUTOTUNE_RESULT_MONITOR_ID;

                        Thread.Sleep(50);

                    }

                    // On success no copy step is done; total inertia is re-read from the drive and
                    // shown as the result.
                    if (autoTuneResult == 0)
                    {
                        parameterEditor.ReadParameters(new Parameter[] { this._totalInertia }, true, false, oc);

                        this.ResultValue = this._totalInertia.Value.DisplayValue;
                    }
                    else if (autoTuneResult == -5)
                    {
                        // For result -5 only total inertia is zeroed and written.
                        this._totalInertia.Value.DisplayValue = "0";
                        Module.DataLink.WriteMultipleValues(new Parameter[] { this._totalInertia }, oc);
                        this.ResultValue = "0";
                    }
                    else
                    {
                        throw new ApplicationException(string.Format(Localizable.StrProcedureFailedWith_0_, autoTuneResult));
                    }


                }
                catch (Exception ex)
                {
                    base.PushError(ex);
                    if (!oc.Cancel && !ex.IsCancel())
                    {
                        base.Abort();
                    }
                }
            };

            return base.BeginOperation(item);

        }

        /// <summary>
        /// Re-reads total inertia and writes the value cached in Run back only when the drive's
        /// value differs from it.
        /// </summary>
        public override void RevertInitialValue()
        {
            this.parameterEditor.ReadParameters(new Parameter[] { this._totalInertia }, true, true);

            if (this._intialMomentOfInertiaValue != this._totalInertia.Value.DisplayValue)
            {
                // restore value.
                this._totalInertia.Value.DisplayValue = this._intialMomentOfInertiaValue;
                this.parameterEditor.WriteParameters(new Parameter[] { _totalInertia }, true, true);
            }
        }

        #endregion

    }
}
