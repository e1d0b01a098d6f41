/*
 * Turns drive cable-break detection on and off through two drive parameters, one for enable and
 * one for timeout, and reports when a matching alarm appears. Turning it on writes the timeout
 * from DriveSettings and then sets enable to 1. It then polls the alarm-code monitor and watches
 * module state changes, and each alarm-state change rescans the current alarms. Turning it off, or
 * a settings change that disables safety operation, stops monitoring and writes enable as 0.
 * IncreaseBreakProtectionTimeout and RestoreBreakProtectionTimeout work as a pair around a longer
 * timeout. Dispose unhooks the static settings event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.CommunicationsLibrary;
using Jalvador.DrivesLib.Models;
using Jalvador.PlugIns.AgileDrive.Properties;
using Jalvador.PlugIns.AgileDrive.Models.Known;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.PlugIns.AgileDrive.Models
{
    internal class SolnoZoComponent_CableBreakProtection : Component_CableBreakProtection
    {
        private bool _breakProtectionActivated;
        private Component_Parameters _paramEditor;
        private Component_Alarms _alarms;
        private Parameter _cmdSafetyParameterEnable;
        private Parameter _cmdSafetyParameterTimeout;

        private DriveObjectPoller _safetyParameterPoller;
        /// <summary>
        /// Holds the alarm-code DriveValue polled while monitoring runs. StopMonitoring empties it,
        /// so the next StartMonitoring builds it again.
        /// </summary>
        private List<DriveValue> _safetyMonitors = new List<DriveValue>();
        private int _pollMonitorTimeoutMS;

        /// <summary>
        /// Throws NotSupportedException when the module has no parameters component or lacks either
        /// cable-break parameter. In that case no instance is created.
        /// </summary>
        public SolnoZoComponent_CableBreakProtection(Module module, int pollMonitorTimeoutMS) : base(module)
        {
            _pollMonitorTimeoutMS = pollMonitorTimeoutMS;

            this._paramEditor = module.GetComponent<Component_Parameters>();

            if (_paramEditor == null)
            {
                throw new NotSupportedException("Cable break protection parameter not found.");
            }

            this._alarms = module.GetComponent<Component_Alarms>();

            _cmdSafetyParameterEnable = _paramEditor.Parameters.FirstOrDefault(p => p.Index == DX5Parameters.Instance.Cable_Break_Detection_Enable);

            if (_cmdSafetyParameterEnable == null)
            {
                throw new NotSupportedException("Cable break protection parameter not found.");
            }

            _cmdSafetyParameterTimeout = _paramEditor.Parameters.FirstOrDefault(p => p.Index == DX5Parameters.Instance.Cable_Break_Detection_Timeout);

            if (_cmdSafetyParameterTimeout == null)
            {
                throw new NotSupportedException("Cable break protection timeout parameter not found.");
            }

            // DriveSettings.Default outlives this object, and this subscription keeps a reference
            // to the instance until Dispose removes it.
            DriveSettings.Default.PropertyChanged += Default_PropertyChanged;
        }

        /// <summary>
        /// Reacts only when SupportsSafteyOperation changes to false. TurnOnOffSafetyOperation then
        /// runs on a separate thread and takes its disable path.
        /// </summary>
        private void Default_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(DriveSettings.SupportsSafteyOperation))
            {
                if (DriveSettings.Default.SupportsSafteyOperation == false)
                {
                    CancelableOperation.ExecuteInThread(oc =>
                    {
                        TurnOnOffSafetyOperation(DriveSettings.Default.SupportsSafteyOperation, oc);
                    }, new SimpleCommunicationsContext(), 1000);
                }
            }
        }

        /// <summary>
        /// Sets BreakProtectionActivated when any alarm that is set has the raw value "120". It
        /// never clears the flag; only TurnOnOffSafetyOperation resets it when turning on.
        /// </summary>
        private void CheckForA78()
        {
            if (_alarms != null)
            {
                foreach (Alarm currentAlarm in _alarms.CurrentAlarms)
                {
                    if (currentAlarm.IsSet && (currentAlarm.Value.RawValue == "120"))
                    {
                        this.BreakProtectionActivated = true;
                    }
                }
            }
        }

        /// <summary>
        /// Raises PropertyChanged only when the value actually changes, so repeated scans that find
        /// the same alarm do not notify again.
        /// </summary>
        public override bool BreakProtectionActivated
        {
            get
            {
                return _breakProtectionActivated;
            }
            set
            {
                if (_breakProtectionActivated != value)
                {
                    _breakProtectionActivated = value;
                    this.NotifyPropertyChanged("BreakProtectionActivated");
                }
            }
        }

        public override void TurnOnOffSafetyOperation(bool turnOn, ICommunicationsContext context)
        {
            // While safety operation is unsupported, this path runs whatever turnOn is. It stops
            // monitoring, writes enable as 0 and swallows every exception.
            if (DriveSettings.Default.SupportsSafteyOperation == false)
            {
                try
                {
                    //disable Cable_Break_Detection
                    this.StopMonitoring();
                    _cmdSafetyParameterEnable.Value.RawValue = "0";
                    this._paramEditor.Module.DataLink.WriteObjectValue(_cmdSafetyParameterEnable, context);
                }
                catch { };
                return;
            }

            try
            {
                if (turnOn)
                {
                    // The flag is cleared before the writes, so a latch left from an earlier
                    // session does not carry over once detection is re-enabled.
                    this.BreakProtectionActivated = false;

                    // set break protection timeout
                    _cmdSafetyParameterTimeout.Value.RawValue = DriveSettings.Default.CableBreakProtectionTimeout.ToString();
                    base.Module.DataLink.WriteObjectValue(_cmdSafetyParameterTimeout, context);

                    //enable Cable_Break_Detection
                    _cmdSafetyParameterEnable.Value.RawValue = "1";
                    this._paramEditor.Module.DataLink.WriteObjectValue(_cmdSafetyParameterEnable, context);
                    // Monitoring starts only after both writes succeed. If either write throws,
                    // the exception is passed to the caller and monitoring is not started.
                    StartMonitoring();
                }
                else
                {
                    //disable Cable_Break_Detection
                    this.StopMonitoring();
                    _cmdSafetyParameterEnable.Value.RawValue = "0";
                    this._paramEditor.Module.DataLink.WriteObjectValue(_cmdSafetyParameterEnable, context);
                }
            }
            catch (Exception) { if (turnOn) throw; }
        }

        public override string IncreaseBreakProtectionTimeout(ICommunicationsContext context)
        {
            // Settings are reloaded first so that the support check sees the current stored value.
            DriveSettings.Default.Reload();

            if (DriveSettings.Default.SupportsSafteyOperation == false)
            {
                // The empty string returned here makes RestoreBreakProtectionTimeout do nothing.
                return string.Empty;
            }

            // Read Cable_Break_Detection_Timeout
            IParameterValue savetyTimeout = _cmdSafetyParameterTimeout.Value;
            // The read refreshes the parameter value that savetyTimeout refers to, and the
            // int.Parse below uses that value.
            _module.DataLink.ReadObjectValue(_cmdSafetyParameterTimeout, context);

            int currentValue = int.Parse(savetyTimeout.RawValue);

            intValue_t timeoutSettings = _cmdSafetyParameterTimeout.Info.Item as intValue_t;
            // Tries ten times the current timeout and falls back to the parameter's maximum when
            // the larger value is out of range. For example, 50 becomes 500 if 500 is valid and
            // otherwise becomes maxAsString. The method returns "50" in both cases.
            if (timeoutSettings.IsValidValue((currentValue * 10).ToString()))
            {
                savetyTimeout.RawValue = (currentValue * 10).ToString();
            }
            else
            {
                savetyTimeout.RawValue = timeoutSettings.maxAsString;
            }

            _module.DataLink.WriteObjectValue(_cmdSafetyParameterTimeout, context);
            return currentValue.ToString();
        }

        public override void RestoreBreakProtectionTimeout(string oldValue, ICommunicationsContext context)
        {
            // A null or empty oldValue skips the write, which matches the empty string from
            // IncreaseBreakProtectionTimeout when safety operation is unsupported.
            if (!string.IsNullOrEmpty(oldValue))
            {
                _cmdSafetyParameterTimeout.Value.RawValue = oldValue.ToString();
                _module.DataLink.WriteObjectValue(_cmdSafetyParameterTimeout, context);
            }
        }

        /// <summary>
        /// Builds the alarm monitor list and the poller only when they do not exist yet. It then
        /// checks the alarms right away, so an alarm already set before monitoring began is still
        /// caught.
        /// </summary>
        void StartMonitoring()
        {
            // Each call adds another handler to Module.State.PropertyChanged, and StopMonitoring
            // removes one.
            this.Module.State.PropertyChanged += OnStatePropertyChanged;

            if (!_safetyMonitors.Any())
            {
                InfoField alarm = new InfoField(base.Module.Drive, RalvaToMonitorConstants.iAlarm1Code);
                _safetyMonitors = new List<DriveValue>();
                alarm.AddToMonitorList(_safetyMonitors);
            }

            if (_safetyParameterPoller == null)
            {
                // The poller reads _safetyMonitors at high priority until StopMonitoring disposes
                // it.
                _safetyParameterPoller = new DriveObjectPoller(_safetyMonitors, base.Module.DataLink, base.Module.State, RalvaToObjectPollerPriority.High, _pollMonitorTimeoutMS);
            }

            CheckForA78();
        }

        /// <summary>
        /// Fires on any state property change but rescans only while AlarmState is above zero.
        /// </summary>
        void OnStatePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (this.Module.State.AlarmState > 0)
            {
                CheckForA78();
            }
        }

        /// <summary>
        /// Each step checks for null, so this can run even if monitoring never started, as Dispose
        /// and the disable paths do.
        /// </summary>
        void StopMonitoring()
        {
            if (_safetyMonitors != null)
            {
                _safetyMonitors.Clear();
            }

            if (this.Module != null)
            {
                if (this.Module.State != null)
                {
                    this.Module.State.PropertyChanged -= OnStatePropertyChanged;
                }
            };

            if (_safetyParameterPoller != null)
            {
                _safetyParameterPoller.Dispose();
                // Setting the poller to null lets the next StartMonitoring create a fresh one.
                _safetyParameterPoller = null;
            };
        }

        /// <summary>
        /// Stops monitoring before dropping the component references and removes the static
        /// settings handler so that it no longer calls into this instance.
        /// </summary>
        public override void Dispose()
        {
            StopMonitoring();

            DriveSettings.Default.PropertyChanged -= Default_PropertyChanged;
            
            _paramEditor = null;
            _alarms = null;
        }
    }
}
