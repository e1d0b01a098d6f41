/*
 * Drives manual and one-parameter tuning for this drive family on top of TuningContextBase.
 * Loading manual tuning first registers one function value to monitor, then reads a configuration
 * word and decodes it into model follow, full closed, gain switch mode and control mode. It then
 * starts a low-priority poller over the monitored values. Saving writes extra function values only
 * when all gain switch bits are requested, and Dispose stops the poller before the base class
 * cleans up.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Jalvador.CommunicationsLibrary;
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Models.Tuning;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ComboDrive.Models.Tuning
{
    public class TuningContext : TuningContextBase
    {
        /// <summary>
        /// This is passed to the poller as its timeout when monitoring starts.
        /// </summary>
        private int _pollMonitorTimeoutMS = 0;

        /// <summary>
        /// These are the values the poller reads. FillMonitors must add to this list before
        /// BeginMonitoring creates the poller.
        /// </summary>
        private readonly List<DriveValue> _monitors = new List<DriveValue>();
        private DriveObjectPoller _monitorPoller = null;

        public TuningContext(int pollMonitorTimeoutMS)
        {
            _pollMonitorTimeoutMS = pollMonitorTimeoutMS;
        }

        /// <summary>
        /// These are the tuning block names this context reports as supported.
        /// </summary>
        public override IEnumerable<string> SupportedTuningBlocks { get; } =new[]
                                                                          {
                                                                              "Position Control",
                                                                              "Speed Feed Forward",
                                                                              "Speed Feed Forward Follow",
                                                                              "Model Tracking Control",
                                                                              "Speed control",
                                                                              "Torque feed forward",
                                                                              "Torque feed forward Follow",
                                                                              "Speed filter",
                                                                              "Torque filter",
                                                                              "Torque limit",
                                                                              "Notch filter",
                                                                              "Anti-resonance filter",
                                                                              "Mixed Deviation Calculation & Alarm",
                                                                              "Gain Switching Times",
                                                                              "Gain Switching Level & Hysteresis",
                                                                              "Gain Switching Actual Speed Threshold"
                                                                          };

        /// <summary>
        /// The base call runs first because the methods below use _manualTuning. FillMonitors must
        /// come before LoadManualTuningConfiguration, since that method ends by starting the poller
        /// over _monitors.
        /// </summary>
        public override void LoadManualTuninigState(ManualTuning manualTuning)
        {
            base.LoadManualTuninigState(manualTuning);

            FillMonitors();
            LoadManualTuningConfiguration();
        }

        /// <summary>
        /// Keeps the low three bits of the word. For example 0x0325 &amp; 7 gives 5.
        /// </summary>
        private static byte ExtractCtrlModeFromConfiguration(UInt16 manualTuningConfiguration)
        {
            byte ctrlMode = 7;
            return (byte)(manualTuningConfiguration & ctrlMode);
        }

        /// <summary>
        /// The configuration word starts at 0. If the lambda never assigns it, every flag decodes
        /// false, the gain switch mode is "0" and the control mode is 0.
        /// </summary>
        private void LoadManualTuningConfiguration()
        {
            UInt16 manualTuningConfiguration = 0;

            CancelableOperation.ExecuteInThread( oc =>
                                                 {
                                                     string confValue = _manualTuning.ReadFunctionValue(RalvaToFunctionConstants.TUNE_MUNUAL_TUNING_CFG_ADDR);
                                                     manualTuningConfiguration = UInt16.Parse(confValue);
                                                 },
                                                 new SimpleCommunicationsContext(), 500);

            // Tracing 0x0325: bit 0x0100 is set, so ModelFollow is true, and bit 0x0200 is set, so
            // FullClosed is true. (0x0325 >> 4) & 0x0F is 2, so GainSwitchMode becomes "2", and
            // the control mode is 5.
            UInt16 modelFollowMask = 0x0100;
            _manualTuning.ModelFollow = (manualTuningConfiguration & modelFollowMask) == modelFollowMask;

            UInt16 fullClosedMask = 0x0200;
            _manualTuning.FullClosed = (manualTuningConfiguration & fullClosedMask) == fullClosedMask;

            var numMask = 0x0F;
            var numShift = 4;
            _manualTuning.GainSwitchMode = ((Int32)((manualTuningConfiguration >> numShift) & numMask)).ToString("D");

            _manualTuning.CtrlMode = ExtractCtrlModeFromConfiguration(manualTuningConfiguration);

            BeginMonitoring();
        }

        /// <summary>
        /// The base call writes the common settings first. The gain switch mode is written only
        /// when every bit of GainSwitchAll is present in settings.
        /// </summary>
        public override void SaveManualTuninigState(ManualTuning.ManualTuneSetting settings)
        {
            // we wrote each parameter before
            base.SaveManualTuninigState(settings);
            if ((settings & ManualTuning.ManualTuneSetting.GainSwitchAll) == ManualTuning.ManualTuneSetting.GainSwitchAll)
            {
                _manualTuning.SaveFunctionValue(RalvaToFunctionConstants.TUNE_GAIN_SWITCH_EN_ADDR, _manualTuning.GainSwitchMode);
            }
        }

        /// <summary>
        /// Looks up function descriptor number 20. First throws if the module has no such
        /// descriptor. The value reads directly from the drive and raises change events as the
        /// poller refreshes it.
        /// </summary>
        private void FillMonitors()
        {
            UInt32 functionNumber = 20;
            var df = _manualTuning.Module.ModuleData.FunctionDescriptors
                                  .First(item => (item.number == functionNumber));

            DriveValue driveValue = new DriveValue(df, new ParameterValue_Direct(df, null), null);

            driveValue.Value.PropertyChanged += OnManualConfigurationValueChanged;

            _monitors.Add(driveValue);
        }

        /// <summary>
        /// Only reacts to DisplayValue changes. It converts the display text back through the
        /// value's formatter and then takes the low three bits as a control mode.
        /// </summary>
        private void OnManualConfigurationValueChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IValue.DisplayValue))
            {
                var value = sender as IValue;
                if (value != null)
                {
                    byte ctrlMode = ExtractCtrlModeFromConfiguration(
                        UInt16.Parse(value.Formatter.ParseValue(value.DisplayValue)));
                }
            }
        }

        /// <summary>
        /// The null check means repeated calls keep the existing poller instead of creating a
        /// second one.
        /// </summary>
        private void BeginMonitoring()
        {
            CancelableOperation.ExecuteInThread(oc =>
                                                {
                                                    if (_monitorPoller == null)
                                                    {
                                                        _monitorPoller = new DriveObjectPoller(_monitors,
                                                                                               _manualTuning.Module.DataLink,
                                                                                               _manualTuning.Module.State,
                                                                                               RalvaToObjectPollerPriority.Low,
                                                                                               _pollMonitorTimeoutMS);
                                                    }
                                                }, new SimpleCommunicationsContext(), 1000);
        }

        /// <summary>
        /// Setting the field back to null after Dispose lets a later BeginMonitoring create a fresh
        /// poller.
        /// </summary>
        private void StopMonitoring()
        {
            CancelableOperation.ExecuteInThread(oc =>
            {
                if (_monitorPoller != null)
                {
                    _monitorPoller.Dispose();
                    _monitorPoller = null;
                }
            }, new SimpleCommunicationsContext(), 1000);
        }

        /// <summary>
        /// The response type is read from the tuning damping function address after the base state
        /// is loaded.
        /// </summary>
        public override void LoadOneParameterTuningState(OneParameterAutoTuning oneParameterAutoTuning)
        {
            base.LoadOneParameterTuningState(oneParameterAutoTuning);

            _oneParameterAutoTuning.ResponseType = _oneParameterAutoTuning.ReadFunctionValue(RalvaToFunctionConstants.TUNE_TUNING_DAMPING_ADDR);
        }

        /// <summary>
        /// The damping value is written back only when every bit of GainSwitchAll is set in
        /// setting.
        /// </summary>
        public override void SaveOneParameterTuningState(OneParameterAutoTuning.AutoTuneSetting setting)
        {
            base.SaveOneParameterTuningState(setting);
            if ((setting & OneParameterAutoTuning.AutoTuneSetting.GainSwitchAll) == OneParameterAutoTuning.AutoTuneSetting.GainSwitchAll)
            {
                _oneParameterAutoTuning.SaveFunctionValue(RalvaToFunctionConstants.TUNE_TUNING_DAMPING_ADDR, _oneParameterAutoTuning.ResponseType);
            }
        }

        /// <summary>
        /// Polling is stopped before the base disposal, so the poller no longer reads through the
        /// module while the base class is cleaning up.
        /// </summary>
        public override void Dispose()
        {
            StopMonitoring();
            base.Dispose();
        }
    }
}
