/*
 * Runs the drive's current offset measurement and reads back the two measured phase offsets. The
 * constructor finds the command and validity parameters in the module's parameter list and builds
 * a sub-editor holding the U and V offset parameters. If any of these is marked advanced, it
 * raises the drive to high authority. Run hands a background operation to BeginOperation: it
 * writes 1 to the command, polls every 50 ms until the drive sets the command back to 0 and
 * reports ready, then reads the results. State_CalculateBase calls Run when it enters its
 * calculating state and moves on once the operation reports Done.
 */
using Jalvador.CommunicationsLibrary;
using Jalvador.DrivesLib.Models;
using Jalvador.PlugIns.AgileDrive.Models.Known;
using Jalvador.SharedLibrary;
using System.Threading;
using Jalvador.PlugIns.AgileDrive.Models.Functions.FunctionBase;
using Jalvador.PlugIns.AgileDrive.Properties;
using System.Linq;
using System;

namespace Jalvador.PlugIns.AgileDrive.Models.Functions.CurrentOffsetMeasure
{
    public class CurrentOffsetMeasure : FunctionBase.FunctionBase
    {
        private DrivesLib.Models.Component_Parameters parameterEditor;
        private Parameter _currentOffsetCommand = null;
        private Parameter _currentOffsetValid = null;
        Component_Parameters _resultParameterEditor = null;

        public override string HelpKeyword
        {
            get { return "MotionPerfect/EtherCAT_Current_Offset_Measure"; }
        }

        internal Component_Parameters ResultParameterEditor
        {
            get { return _resultParameterEditor; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="module"></param>
        public CurrentOffsetMeasure(DrivesLib.Models.Module module) : base(module)
        {
            // Setup Parameter Editor for the current offset command
            parameterEditor = base.Module.GetComponent<Component_Parameters>();
            // This is the same Parameter object that Run writes and polls, so each read in the
            // loop updates its Value.
            _currentOffsetCommand = parameterEditor.Parameters.FirstOrDefault(p => p.Index == DX5Parameters.Instance.Current_Offset_Cmd);
            
            // Parameter editor for the U/V current offsets
            CreateParameterEditor(module, new ushort[] { (ushort)DX5Parameters.Instance.IuOffset, (ushort)DX5Parameters.Instance.IvOffset }, ref _resultParameterEditor);

            // The validity parameter is only used in the advanced check below; Run never reads it.
            _currentOffsetValid = parameterEditor.Parameters.FirstOrDefault(p => p.Index == DX5Parameters.Instance.Current_Offset_Valid);

            // High authority is requested once, at construction, if any involved parameter is
            // advanced; if the drive has no advanced component, nothing happens.
            if (_currentOffsetCommand.Info.isAdvancedParameter || _currentOffsetValid.Info.isAdvancedParameter || _resultParameterEditor.Parameters.FirstOrDefault(p => p.Info.isAdvancedParameter) != null)
            {
                Component_Advanced advanced = Module.Drive.GetComponent<Component_Advanced>();
                if (advanced != null)
                {
                    advanced.EnterHighAuthority(true);
                }
            }
        }
        /// <summary>
        /// Start procedure, Setp 1, Write Remote/Enable Flag and Quickrun parameter
        /// </summary>
        /// <returns></returns>
        public override DrivesLib.Models.IBackgroundOperation Run()
        {
            // Every read inside the lambda gets the operation's context oc, which is also the
            // source of cancellation.
            Action<ICommunicationsContext> Action = (oc) =>
            {
                try
                {
                    CancelableOperation.Progress.LogMessage(Localizable.StrStartCalculating_);
                    //Write Parameters
                    _currentOffsetCommand.Value.DisplayValue = "1";
                    // Start writes remote/local, this command and the enable flag in one call; if
                    // it fails, it rethrows into the catch below.
                    Start(_currentOffsetCommand);

                    //wait for proceedure done
                    bool procedureDone = false;
                    // Only the command is re-read on each pass; the offset results are read once,
                    // after the loop ends.
                    Parameter[] resultParameters = new Parameter[] { _currentOffsetCommand };
                    // Each pass first checks for cancellation, a lost connection and a raised
                    // alarm, so any of these ends the wait with an exception. For example, a
                    // two-second procedure takes about 40 passes.
                    while (!procedureDone)
                    {
                        oc.CheckForCancelAndThrow();
                        if (!Module.State.IsConnected)
                        {
                            throw new ApplicationException(DrivesLib.Properties.Localizable.StrCommsFailure);
                        }
                        if (Module.State.AlarmState > 0)
                        {
                            
                            throw new ApplicationException(DrivesLib.Properties.Localizable.StrAlarmRaisedDuringCalculation);
                        }
                        // read command
                        parameterEditor.ReadParameters(resultParameters, true, false, oc);
                        // wait until done and drive is reset to ON
                        procedureDone = _currentOffsetCommand.Value.DisplayValue == "0" && Module.State.IsReady;
                        // The loop ends only when both conditions hold; a command of 0 on a module
                        // that is not yet ready keeps it polling.
                        Thread.Sleep(50);
                    }
                    //read result 
                    _resultParameterEditor.ReadParameters(null, true, true, oc);
                }
                catch (Exception ex)
                {
                    PushError(ex);
                    // A cancellation skips Abort, so the flags are not reset through Abort's Stop
                    // call here.
                    if (!oc.Cancel && !ex.IsCancel())
                    {
                        Abort();
                    }
                }
            };
            // The returned operation's Done property is what State_CalculateBase waits on.
            return BeginOperation(Action);
        }
    }
}
