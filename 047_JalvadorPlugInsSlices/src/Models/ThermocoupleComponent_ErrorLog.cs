/*
 * Presents a thermocouple module's alarms as root current alarms plus a history log, both built
 * from the module's alarm descriptors. The constructor splits the descriptors into roots and log
 * entries once. UpdateAlarmState reads the root alarms first, and their values then decide how
 * many log entries in each group are read and marked set. A read runs directly when a
 * communications context is given and is queued on the async helper when none is given. lock(this)
 * guards the flags that stop overlapping reads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Jalvador.CommunicationsLibrary;
using Jalvador.DrivesLib.Models;
using Jalvador.PlugIns.Slices.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.PlugIns.Slices.Models
{
    internal class ThermocoupleComponent_ErrorLog : Component_Alarms
    {
        public ThermocoupleComponent_ErrorLog(Module module, ModuleState state, AlarmResources resources, int pollMonitorTimeoutMS, AsyncActionHelper asyncHelper)
            : base(Localizable.StrErrorLog, LoadAlarmLogRoot(module, state, resources), LoadAlarmLogEntries(module, state, resources), null, null, module, state, resources, pollMonitorTimeoutMS, asyncHelper)
        {
        }

        /// <summary>
        /// Each non-sub-parameter descriptor with number 0 becomes a root alarm. Its timestamp is
        /// the first non-sub-parameter descriptor of the same group with a non-zero number, or null
        /// if there is none. Null or empty descriptors throw, so the component cannot be built.
        /// </summary>
        private static IEnumerable<Alarm> LoadAlarmLogRoot(Module module, ModuleState state, AlarmResources resources)
        {
            if (module.ModuleData.AlarmDescriptors != null && module.ModuleData.AlarmDescriptors.Any())
            {
                var root = new List<Alarm>();
                foreach (deviceParameter_t alarm in module.ModuleData.AlarmDescriptors)
                {
                    if (!alarm.isSubParameter && alarm.number == 0)
                    {
                        deviceParameter_t timestamp = module.ModuleData.AlarmDescriptors.FirstOrDefault(d => ((d.group == alarm.group) && !d.isSubParameter && (d.number != 0)));
                        CurrentAlarm root_notification = new CurrentAlarm(alarm, timestamp, state, resources);

                        root.Add(root_notification);
                    }
                }
                return root;
            }

            throw new ApplicationException("No alarm descriptors");
        }

        /// <summary>
        /// Each sub-parameter descriptor with number 0 becomes a log entry. Its timestamp is the
        /// sub-parameter of the same group and index with a non-zero number, or null if there is
        /// none.
        /// </summary>
        private static IEnumerable<Alarm> LoadAlarmLogEntries(Module module, ModuleState state, AlarmResources resources)
        {
            if (module.ModuleData.AlarmDescriptors != null && module.ModuleData.AlarmDescriptors.Any())
            {
                var log = new List<Alarm>();
                foreach (deviceParameter_t alarm in module.ModuleData.AlarmDescriptors)
                {
                    if (alarm.isSubParameter && alarm.number == 0)
                    {
                        deviceParameter_t timestamp = module.ModuleData.AlarmDescriptors.FirstOrDefault(d => ((d.group == alarm.group) && d.isSubParameter && (d.index == alarm.index) && (d.number != 0)));
                        ThermocoupleErrorLogEntry log_entry = new ThermocoupleErrorLogEntry(alarm, timestamp, resources);
                        log.Add(log_entry);
                    }
                }
                return log;
            }

            throw new ApplicationException("No alarm descriptors");
        }

        public override void UpdateAlarmState(bool force, AlarmMask mask, ICommunicationsContext context)
        {
            lock (this)
            {
                // Returns early when not forced and every requested bit has already been read
                // once; for example, mask Active|History with only Active checked still proceeds.
                if (!force && ((_alarmsCheckedOnce & mask) == mask))
                {
                    return;
                }

                // Returns early only if every requested bit is already being updated; a mask that
                // only partly overlaps still proceeds.
                if ((_updatingAlarmState & mask) == mask)
                {
                    return;
                }

                _updatingAlarmState |= mask;
            }

            try
            {
                // Active is read before History because the log read uses the current alarms'
                // values as the entry count for each group.
                if ((mask & AlarmMask.Active) == AlarmMask.Active)
                {
                    ReadCurrentAlarms(context);
                }
                if ((mask & AlarmMask.History) == AlarmMask.History)
                {
                    ReadAlarmLog(context);
                }

                // The mask is marked checked only when both reads return without throwing. The
                // finally block still clears the updating bits, so a later call can retry.
                lock (this)
                {
                    _alarmsCheckedOnce |= mask;
                }
            }
            finally
            {
                lock (this)
                {
                    _updatingAlarmState &= ~mask;
                }
            }
        }

        protected override void ReadCurrentAlarms(ICommunicationsContext context)
        {
            // With no context, the read is queued on the async helper instead of running on the
            // caller's thread.
            if (context == null)
            {
                _asyncHelper.AddAction(ReadCurrentAlarmsAsync);
                return;
            }
            ReadCurrentAlarmsAsync(context);
        }

        private void ReadCurrentAlarmsAsync(ICommunicationsContext oc)
        {
            lock (this)
            {
                // A second concurrent caller returns at once rather than reading the same alarms
                // twice.
                if (_readingCurrentAlarm)
                {
                    return;
                }
                _readingCurrentAlarm = true;
            }

            try
            {
                // Copied to a local so the null check and the reads use the same reference.
                Module module = _module;
                if (module != null)
                {
                    foreach (Alarm alarm in CurrentAlarms)
                    {
                        alarm.ReadAlarmState(module.DataLink, oc);
                    }
                }
            }
            finally
            {
                lock (this)
                {
                    _readingCurrentAlarm = false;
                }
            }
        }

        protected override void ReadAlarmLog(ICommunicationsContext context)
        {
            if (context == null)
            {
                _asyncHelper.AddAction(ReadAlarmLogAsync);
                return;
            }
            ReadAlarmLogAsync(context);
        }

        private void ReadAlarmLogAsync(ICommunicationsContext oc)
        {
            lock (this)
            {
                if (_readingAlarmLog)
                {
                    return;
                }
                _readingAlarmLog = true;
            }

            try
            {
                if (_module != null)
                {
                    foreach (Alarm current_alarm in CurrentAlarms)
                    {
                        // A root alarm whose value is empty, or does not parse as an integer,
                        // leaves its group's entries untouched.
                        if (!String.IsNullOrEmpty(current_alarm.Value.DisplayValue))
                        {
                            int alarm_count;
                            if (Int32.TryParse(current_alarm.Value.Formatter.ParseValue(current_alarm.Value.DisplayValue), out alarm_count))
                            {
                                int logged_count = 0;

                                // The group's entries are walked in log order: the first
                                // alarm_count are read and set, and the rest are reset. For
                                // example, a count of 2 over four entries sets the first two and
                                // resets the last two.
                                foreach (ThermocoupleErrorLogEntry alarm in AlarmLog.OfType<ThermocoupleErrorLogEntry>())
                                {
                                    if (alarm.Info.group == current_alarm.Info.group)
                                    {
                                        if (logged_count < alarm_count)
                                        {
                                            try
                                            {
                                                alarm.ReadAlarmState(_module.DataLink, oc);
                                            }
                                            catch (Exception ex)
                                            {
                                                // A failed read is reported on the entry, but the
                                                // entry is still set and counted, so the later
                                                // entries keep their positions.
                                                alarm.RaiseError(ex.Message);
                                            }
                                            alarm.Set();
                                            logged_count++;
                                        }
                                        else
                                        {
                                            alarm.Reset();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                lock (this)
                {
                    _readingAlarmLog = false;
                }
            }
        }

        /// <summary>
        /// Log entry whose IsSet comes from a flag driven by the log read rather than from its own
        /// value.
        /// </summary>
        private class ThermocoupleErrorLogEntry : HistoricalAlarm
        {
            public ThermocoupleErrorLogEntry(deviceParameter_t info, deviceParameter_t timestamp, AlarmResources resources)
                : base(info, timestamp, resources)
            {
            }

            private bool _isActive;
            public override bool IsSet
            {
                get { return _isActive; }
            }

            protected override void UpdateAlarm()
            {
                if (!String.IsNullOrEmpty(Value.DisplayValue))
                {
                    try
                    {
                        // The low 16 bits give the alarm number and the high 16 bits give the sub
                        // ID; for example, 0x00030012 gives number 18 and sub ID 3.
                        int encoded_value = Int32.Parse(Value.Formatter.ParseValue(Value.DisplayValue));

                        int number = encoded_value & 0xFFFF;
                        int subID = (encoded_value >> 16) & 0xFFFF;

                        // Marks the lookups as history before the number, name, description and
                        // suggested action are resolved.
                        Resources.IsHistoryAlarm = true;
                        Number = Resources.GetFormatedAlarmNumber(number);
                        SubID = subID.ToString();

                        DisplayName = Resources.LoadDriveValueName(this);
                        Description = Resources.LoadDriveValueDescription(this).Item as string;
                        SuggestedAction = Resources.AlarmResolutionOrDefault(this);
                    }
                    catch (Exception ex)
                    {
                        // A parse or lookup failure is logged, and any display fields not yet
                        // assigned keep their previous values.
                        Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                    }
                }
            }

            public override void Reset()
            {
                // Clears the set flag after the base reset.
                base.Reset();

                _isActive = false;
            }

            public void Set()
            {
                // Raises a change for IsSet so its listeners see the entry as active.
                _isActive = true;
                NotifyPropertyChanged("IsSet");
            }
        }
    }
}
