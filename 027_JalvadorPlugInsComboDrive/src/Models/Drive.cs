/*
 * Implements two drive components. The cable-break protection component switches the drive's
 * safety operation on or off with the safety-parameter command, writing the Pn707 timeout from
 * DriveSettings before switching on. While the operation is on, a DriveObjectPoller watches the
 * safety parameter value, and a reading of 3 raises BreakProtectionActivated. The component also
 * listens to DriveSettings.Default, so that clearing SupportsSafteyOperation switches the
 * operation off on a background thread. IncreaseBreakProtectionTimeout returns the old timeout for
 * RestoreBreakProtectionTimeout to write back later. The encoder component builds encoder-count
 * infos from the gear-ratio parameters and the main encoder pulse info.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.SharedLibrary;
using System.ComponentModel;
using Jalvador.DrivesLib.Models;
using Command = Jalvador.DrivesLib.Models.Command;
using Jalvador.SharedLibrary.XSD;
using Jalvador.CommunicationsLibrary;
using Jalvador.PlugIns.ComboDrive.Models;
using Jalvador.PlugIns.ComboDrive.Models.Known;
using Jalvador.PlugIns.ComboDrive.Properties;

namespace Jalvador.PlugIns.ComboDrive.Models
{
    public class RalvaToComponent_CableBreakProtection : Component_CableBreakProtection
    {
        //Safety function number
        const ushort Pn707_Cable_Break_Protection_Timeout = 707;

        /// <summary>
        /// Created once in the constructor and executed with "1" to switch the safety operation on
        /// and "0" to switch it off.
        /// </summary>
        Command _cmdSafetyParameter = null;
        /// <summary>
        /// Non-null only between StartMonitoring and StopMonitoring.
        /// </summary>
        DriveObjectPoller _safetyParameterPoller = null;

        /// <summary>
        /// Handed unchanged to the poller's constructor.
        /// </summary>
        private int _pollMonitorTimeoutMS = 0;

        /// <summary>
        /// Set true by the safety parameter handler and reset to false by StopMonitoring.
        /// </summary>
        bool _breakProtectionActivated = false;
        public override bool BreakProtectionActivated
        {
            get { return _breakProtectionActivated; }
            set
            {
                // Raises a notification only on an actual change, so repeated sets of the same
                // value stay silent.
                if(_breakProtectionActivated != value)
                {
                    _breakProtectionActivated = value;
                    NotifyPropertyChanged("BreakProtectionActivated");
                }
            }
        }

        /// <summary>
        /// Holds just the safety-parameter value that the poller reads. StopMonitoring empties it,
        /// so the next StartMonitoring registers it again.
        /// </summary>
        List<DriveValue> _safetyMonitors = new List<DriveValue>();
        /// <summary>
        /// Built lazily by StartMonitoring. Turning off uses its non-null state to tell whether
        /// monitoring is running.
        /// </summary>
        DriveValue _safetyParameter = null;

        public RalvaToComponent_CableBreakProtection(Module module, int pollMonitorTimeoutMS)
            : base(module)
        {
            _pollMonitorTimeoutMS = pollMonitorTimeoutMS;

            _cmdSafetyParameter = new Command(Module, RalvaToFunctionConstants.SAFETY_PARAMETER);
            // Subscribes to the static settings object. Dispose must run to remove this handler,
            // or the settings keep referencing this instance.
            DriveSettings.Default.PropertyChanged += new PropertyChangedEventHandler(Default_PropertyChanged);
        }

        public override void TurnOnOffSafetyOperation(bool turnOn, ICommunicationsContext context)
        {
            // When the settings say safety operation is unsupported, turnOn is ignored: monitoring
            // stops and "0" is sent. Any error here is swallowed, so this path never throws.
            if (!DriveSettings.Default.SupportsSafteyOperation)
            {
                try
                {
                    StopMonitoring();

                    _cmdSafetyParameter.Execute("0", context);
                }
                catch 
                { 
                }
                return;
            }
            try
            {
                if (turnOn)
                {
                    Module.Drive.GetComponent<Component_Advanced>().EnterHighAuthority(true, -1);

                    // Looks up Pn707 by index 707. If the parameter is missing, the timeout write
                    // is skipped but the command is still sent.
                    Parameter p = Module.GetComponent<Component_Parameters>().Parameters.FirstOrDefault(p1 => p1.Index == Pn707_Cable_Break_Protection_Timeout);
                    if (p != null)
                    {
                        try
                        {
                            // A failed timeout write is only logged, and enabling continues.
                            p.Value.RawValue = DriveSettings.Default.SafetyOperationTimeout.ToString();
                            Module.DataLink.WriteObjectValue(p, context);
                        }
                        catch (Exception ex)
                        {
                            Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                        }
                    }
                    // The order is timeout first, then the "1" command, then polling.
                    _cmdSafetyParameter.Execute("1", context);

                    StartMonitoring();
                }
                else //turn off
                {
                    // Turning off acts only if StartMonitoring built the safety value. Otherwise
                    // no "0" command is sent.
                    if (_safetyParameter != null)
                    {
                        StopMonitoring();
                        _cmdSafetyParameter.Execute("0", context);
                    }
                }
            }
            catch (Exception)
            {
                // Errors are rethrown only when turning on. Errors while turning off are
                // swallowed.
                if (turnOn) throw;
            }
        }

        /// <summary>
        /// Handles the PropertyChanged event of the SafetyParameterDriveValue control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void SafetyParameterDriveValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only DisplayValue changes are examined.
            if (e.PropertyName == "DisplayValue")
            {
                IValue value = sender as IValue;
                if (value == null)
                {
                    return;
                }

                // The formatter turns the display text back into raw form before it is parsed as
                // an integer.
                int v = int.Parse(value.Formatter.ParseValue(value.DisplayValue));

                // A reading of 3 latches the flag true. Other readings never clear it; only
                // StopMonitoring does.
                if (v == 3)
                {
                    BreakProtectionActivated = true;
                    return;
                }

            }
        }

        /// <summary>
        /// Starts the monitoring.
        /// </summary>
        private void StartMonitoring()
        {
            if(_safetyParameter == null)
            {
                // Finds the descriptor by the SAFETY_PARAMETER function number among the module's
                // function descriptors.
                deviceParameter_t paraInfo = Module.ModuleData.FunctionDescriptors.FirstOrDefault(f => f.number == (ushort)RalvaToFunctionConstants.SAFETY_PARAMETER);

                _safetyParameter = new DriveValue(paraInfo, new ParameterValue_Direct(paraInfo, null), null);
                _safetyParameter.Value.PropertyChanged += new PropertyChangedEventHandler(SafetyParameterDriveValue_PropertyChanged); 
            }
            if (!_safetyMonitors.Any())
            {
                // This InfoField is used only to call AddToMonitorList on the new list.
                InfoField i = new InfoField(Module.Drive, RalvaToMonitorConstants.None  /*invalid index*/, null, null, null);
                _safetyMonitors = new List<DriveValue>(new DriveValue[] { _safetyParameter });

                i.AddToMonitorList(_safetyMonitors);

            }

            // The poller is created once, so repeated StartMonitoring calls reuse the running
            // poller.
            if (_safetyParameterPoller == null && _safetyParameterPoller == null)
            {
                _safetyParameterPoller = new DriveObjectPoller(_safetyMonitors, Module.DataLink, Module.State, RalvaToObjectPollerPriority.High, _pollMonitorTimeoutMS);
            }
        }

        /// <summary>
        /// Stops the monitoring.
        /// </summary>
        private void StopMonitoring()
        {
            // Tears down in this order: empty the list, detach the handler and drop the value,
            // dispose the poller, then reset the flag. Removing with a new delegate works because
            // delegates compare by target and method.
            if (_safetyMonitors != null)
            {
                _safetyMonitors.Clear();
            }
            if (_safetyParameter != null)
            {
                _safetyParameter.Value.PropertyChanged -= new PropertyChangedEventHandler(SafetyParameterDriveValue_PropertyChanged);
                _safetyParameter = null;
            }
            if (_safetyParameterPoller != null)
            {
                _safetyParameterPoller.Dispose();
                _safetyParameterPoller = null;
            }
            // Notifies listeners only if the flag was true.
            BreakProtectionActivated = false;
        }

        /// <summary>
        /// Handles the PropertyChanged event of the Default control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        void Default_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Reacts only when the setting is switched off. Switching it on starts nothing here.
            if (e.PropertyName == "SupportsSafteyOperation")
            {
                if (!DriveSettings.Default.SupportsSafteyOperation)
                {
                    // Runs on another thread with a new context. Because the setting is false at
                    // this point, TurnOnOffSafetyOperation takes its unsupported branch and sends
                    // "0".
                    CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(oc =>
                        {
                            TurnOnOffSafetyOperation(DriveSettings.Default.SupportsSafteyOperation, oc);
                        }, new SimpleCommunicationsContext(), 1000);
                }
            }
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public override void Dispose()
        {
            StopMonitoring();
            DriveSettings.Default.PropertyChanged -= new PropertyChangedEventHandler(Default_PropertyChanged);
        }

        public override string IncreaseBreakProtectionTimeout(ICommunicationsContext context)
        {
            // Reloads the settings so the check sees the latest stored value.
            DriveSettings.Default.Reload();
            if (!DriveSettings.Default.SupportsSafteyOperation)
            {
                return string.Empty;
            }
            Parameter p = Module.GetComponent<Component_Parameters>().Parameters.FirstOrDefault(p1 => p1.Index == Pn707_Cable_Break_Protection_Timeout);
            if (p != null)
            {
                // Returns the old timeout as text, or an empty string when unsupported, when Pn707
                // is missing, or on any error. Example: if the drive holds 50, it writes 500 when
                // valid, otherwise the maximum, and returns "50".
                int oldValue = 0;//in drive format

                try
                {
                    IParameterValue pv = p.Value;
                    // The read refreshes pv.RawValue with the drive's current value before it is
                    // parsed.
                    _module.DataLink.ReadObjectValue(p, context);
                    oldValue = int.Parse(pv.RawValue);
                    intValue_t pInfo = p.Info.Item as intValue_t;
                    // The tenfold value is checked against the parameter's integer range. If it is
                    // out of range, the range maximum is used instead.
                    if(pInfo.IsValidValue( (oldValue * 10).ToString()))
                    {
                        pv.RawValue = (oldValue * 10).ToString();
                    }
                    else
                    {
                        pv.RawValue = pInfo.maxAsString;
                    }
                    _module.DataLink.WriteObjectValue(p, context);
                }
                catch (Exception ex)
                {
                    Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                    return string.Empty;
                }

                return oldValue.ToString();
            }
            return string.Empty;
        }
        /// <summary>
        /// Meant to receive the string returned by IncreaseBreakProtectionTimeout. Write failures
        /// are only logged.
        /// </summary>
        public override void RestoreBreakProtectionTimeout(string oldValue, ICommunicationsContext context)
        {
            Parameter p = Module.GetComponent<Component_Parameters>().Parameters.FirstOrDefault(p1 => p1.Index == Pn707_Cable_Break_Protection_Timeout);
            if (p != null)
            {
                try
                {
                    p.Value.RawValue = oldValue.ToString();
                    _module.DataLink.WriteObjectValue(p, context);
                }
                catch (Exception ex)
                {
                    Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                }
            }
        }
    }

    /// <summary>
    /// Builds its encoder infos once, in the constructor, from module parameters.
    /// </summary>
    class RalvaToComponent_Encoder : Component_Encoder
    {

        public RalvaToComponent_Encoder(Module module, ModuleState state)
            : base(module, state)
        {
            Component_Parameters c = module.GetComponent<Component_Parameters>();
            if (c != null)
            {
                Parameter numer = c.Parameters.FirstOrDefault(p => p.Index == DX4Parameters.Instance.Gear_Ratio_Nominator);
                Parameter denom = c.Parameters.FirstOrDefault(p => p.Index == DX4Parameters.Instance.Gear_Ratio_Denominator);
                deviceParameter_t infoEncoderResolution = module.ModuleData.InfoDescriptors.FirstOrDefault(i => i.number == (ushort)RalvaToInfoConstants.TotalAmountOfMainEncoderPulse);

                // Nothing is added unless the numerator, the denominator and the encoder-pulse
                // descriptor all exist.
                if (numer != null && denom != null && infoEncoderResolution != null)
                {
                    // The same encoder-count info field is shared by both infos below.
                    InfoField encEncCounts = new InfoField(module, RalvaToInfoConstants.TotalAmountOfMainEncoderPulse, null, null, null);
                    _encoderInfos.Add(new EncoderCountsPerRev(module, numer, denom, encEncCounts, null));

                    //Gear encoder type 
                    Parameter p_encoderType = c.Parameters.FirstOrDefault(p => p.Index == DX4Parameters.Instance.Gear_Encoder_Type);
                    //Application function selections 2(DX4 only)
                    Parameter p_appFunctionSelection = c.Parameters.FirstOrDefault(p => p.Index == DX4Parameters.Instance.Application_Function_Selections_2);
                    // The absolute-count info is added as a second entry only when the
                    // encoder-type parameter exists and Application_Function_Selections_2 has
                    // children that include the absolute-usage sub-index.
                    if (p_encoderType != null && p_appFunctionSelection != null && p_appFunctionSelection.HasChildren)
                    {
                        Parameter childParaAbsoluteUsage = p_appFunctionSelection.Children.FirstOrDefault(p => p.SubIndex == DX4Parameters.Instance.Gear_Absolute_Encoder_Usage);
                        if (childParaAbsoluteUsage != null)
                        {
                            _encoderInfos.Add(new EncoderAbsCountsPerRev(module, numer, denom, p_encoderType, childParaAbsoluteUsage, encEncCounts, null));
                        }
                    }
                }
            }
        }
    }
}
