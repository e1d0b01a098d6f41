/*
 * Runs the drive's auto-tune measurement of stator resistance and inductance as a background
 * operation. The constructor finds the auto-tune on, result and progress parameters and builds a
 * separate editor for the two result parameters, raising authority when any of them is advanced.
 * Run writes 1 to the on parameter, then polls progress and result until progress reaches 100. It
 * reads the two results only if the result code is 0. Every failure is pushed as an error, and the
 * function is aborted unless the failure came from cancellation.
 */
#region Using Directives

using System;
using System.Linq;
using System.Threading;
using Jalvador.CommunicationsLibrary;
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Models.Functions;
using Jalvador.PlugIns.AgileDrive.Models.Functions.FunctionBase;
using Jalvador.PlugIns.AgileDrive.Models.Known;
using Jalvador.PlugIns.AgileDrive.Properties;
using Jalvador.SharedLibrary;

#endregion Using Directives

namespace Jalvador.PlugIns.AgileDrive.Models.Functions.StatorResistanceCalculation
{
    public class StatorResistanceCalculation : FunctionBase.FunctionBase
    {
        #region Private Fields
        /// <summary>
        /// Editor used for the three auto-tune control parameters; the results go through
        /// _resultParameterEditor instead.
        /// </summary>
        Component_Parameters parameterEditor;
        Parameter _autoTuneOn;
        Parameter _autotuneProgress;
        Parameter _autoTuneResult;
        private Component_Parameters _resultParameterEditor;
        private int _autoTuneProgress;
        #endregion Private Fields

        #region Properties
        public override string HelpKeyword { get { return "MotionPerfect/EtherCAT_Stator_Resistance"; } }

        internal Component_Parameters ResultParameterEditor { get { return _resultParameterEditor; } }
        /// <summary>
        /// Raises a change notification only when the value differs, so repeated polls that report
        /// the same percentage stay quiet.
        /// </summary>
        public int AutoTuneProgress
        {
            get { return _autoTuneProgress; }
            set
            {
                if (value != _autoTuneProgress)
                {
                    _autoTuneProgress = value;
                    NotifyPropertyChanged(nameof(AutoTuneProgress));
                }
            }
        }
        #endregion Properties

        #region Constructors

        public StatorResistanceCalculation(DrivesLib.Models.Module module)
            : base(module, null)
        {
            parameterEditor = Module.GetComponent<Component_Parameters>();
            // The three lookups match on Index against the DX5 numbers 1133, 1134 and 1135.
            _autoTuneOn = parameterEditor.Parameters.FirstOrDefault(p => p.Index == DX5Parameters.Instance.Auto_Tune_On);
            _autoTuneResult = parameterEditor.Parameters.FirstOrDefault(p => p.Index == DX5Parameters.Instance.Auto_Tune_Result);
            _autotuneProgress = parameterEditor.Parameters.FirstOrDefault(p => p.Index == DX5Parameters.Instance.Auto_Tune_Progress);

            // The ref argument is expected to receive an editor holding only the two result
            // parameters, which Run later reads in one call.
            CreateParameterEditor(
                module,
                new[]
                    {
                         (UInt16)DX5Parameters.Instance.Stator_Resistance, 
                         (UInt16)DX5Parameters.Instance.Stator_Inductance
                    },
                ref _resultParameterEditor);

            // A single advanced parameter among the five is enough to request high authority, and
            // only when the drive has a Component_Advanced.
            if (_autoTuneOn.Info.isAdvancedParameter ||
                _autoTuneResult.Info.isAdvancedParameter ||
                _autotuneProgress.Info.isAdvancedParameter ||
                _resultParameterEditor.Parameters.FirstOrDefault(p => p.Info.isAdvancedParameter) != null)
            {
                var advancedComponent = Module.Drive.GetComponent<Component_Advanced>();
                if (advancedComponent != null)
                {
                    advancedComponent.EnterHighAuthority(true);
                }
            }
        }

        #endregion Constructors

        #region Functions
        public override IBackgroundOperation Run()
        {
            Action<ICommunicationsContext> call = (oc) =>
            {
                try
                {
                    CancelableOperation.Progress.LogMessage(Localizable.StrStartCalculating_);

                    // Setting the display value prepares the request; Start then sends it to the
                    // drive.
                    _autoTuneOn.Value.DisplayValue = "1";
                    Start(_autoTuneOn);

                    bool finalResultsRead = false;
                    Parameter[] itemsToRead = new[] { _autotuneProgress, _autoTuneResult };

                    // The poll count has no limit: the loop ends only when progress reaches 100 or
                    // when an exception is thrown, such as a cancel, a lost connection, an alarm
                    // or a parse error.
                    while (finalResultsRead == false)
                    {
                        oc.CheckForCancelAndThrow();

                        // These throws land in the catch below, so they push an error and abort
                        // like any other failure.
                        if (Module.State.IsConnected == false) throw new ApplicationException(DrivesLib.Properties.Localizable.StrCommsFailure);
                        if (Module.State.AlarmState > 0) throw new ApplicationException(DrivesLib.Properties.Localizable.StrAlarmRaisedDuringCalculation);

                        parameterEditor.ReadParameters(itemsToRead,
                                                       true,
                                                       false,
                                                       oc);
                        // The display text is turned into a raw value and then parsed as an
                        // integer. Text that is not an integer raises FormatException, which also
                        // ends in the catch. For example, 99 keeps polling and 100 ends the loop.
                        AutoTuneProgress = int.Parse(_autotuneProgress.Value.Formatter.ParseValue(_autotuneProgress.Value.DisplayValue));
                        finalResultsRead = AutoTuneProgress >= 100;

                        // Pauses 50 ms between polls so the drive is not read continuously.
                        Thread.Sleep(50);
                    }

                    var result = int.Parse(_autoTuneResult.Value.Formatter.ParseValue(_autoTuneResult.Value.DisplayValue));

                    // A result of 0 counts as success; any other code, say 3, becomes an error
                    // message that carries that 3.
                    if (result == 0)
                    {
                        _resultParameterEditor.ReadParameters(null, // Null reads all parameters.
                                                              true,
                                                              false,
                                                              oc);
                    }
                    else
                    {
                        throw new ApplicationException(string.Format(Localizable.StrProcedureFailedWith_0_, result));
                    }
                }
                catch (Exception ex)
                {
                    PushError(ex);

                    // Abort is skipped when the operation was cancelled, whether through the
                    // context flag or a cancel exception, so a cancel only records the error.
                    if (oc.Cancel == false && ex.IsCancel() == false)
                    {
                        Abort();
                    }
                }
            };

            return BeginOperation(call);
        }

        #endregion Functions
    }
}
