/*
 * Tracks a drive's current alarms and its alarm history. The constructor builds one Alarm object
 * for each supported descriptor, and their states are read from the drive on demand. A change to
 * the module's AlarmState property clears the record of which alarm groups have been read and
 * queues an asynchronous read of the groups in AutoAlarmMask. UpdateAlarmState then reads the
 * requested groups and marks them as checked; it starts a low-priority poller over the current
 * alarms while any alarm is set and disposes it once none are. Flags guarded by lock(this) stop
 * the same group from being read twice at once, and the clear commands run through
 * CancelableOperation before re-reading the affected alarms.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;
using Jalvador.DrivesLib.Properties;

namespace Jalvador.DrivesLib.Models
{
    /// <summary>
    /// Represents a component that monitors drive alarms.
    /// </summary>
    public class Component_Alarms : DriveComponent
    {
        #region Public Members

            /// <summary>
            /// Gets the help keyword for this component.
            /// </summary>
            public override string HelpKeyword
            {
                get { return "MotionPerfect/EtherCAT_Drive_Alarms"; }
            }

        #endregion
        #region Protected Members - Overrideable Members

            /// <summary>
            /// These stay null when creating the command fails in the constructor or when a
            /// subclass passes null; ClearAlarmLog and ClearCurrentAlarm then throw
            /// NotSupportedException.
            /// </summary>
            private Command _clearAlarmLogCmd;
            private Command _clearCurrentAlarmCmd;
        #endregion

        #region Private Members

            /// <summary>
            /// Exists only while the module reports an alarm or some current alarm is set;
            /// UpdateAlarmState creates and disposes it, and Dispose releases it.
            /// </summary>
            private DriveObjectPoller _alarmsPoller;
            private AlarmResources _resources;
            /// <summary>
            /// Bit set of the AlarmMask groups read since the last alarm change or disconnect; a
            /// non-forced UpdateAlarmState returns early when every requested bit is already here.
            /// </summary>
            protected AlarmMask _alarmsCheckedOnce;
            private int _pollMonitorTimeoutMS;
            /// <summary>
            /// Bit set of groups whose read is in progress; it is set and cleared under lock(this)
            /// so that a concurrent call for the same mask returns without reading.
            /// </summary>
            protected AlarmMask _updatingAlarmState;
            /// <summary>
            /// Re-entrancy flags for ReadAlarmLog and ReadCurrentAlarms; a second call made while
            /// one is running returns without reading.
            /// </summary>
            protected bool _readingAlarmLog;
            protected bool _readingCurrentAlarm;

        #endregion

        #region Constructor

            /// <summary>
            /// Throws ApplicationException when the drive supports neither a current-alarm
            /// descriptor nor a history descriptor; sub-parameters alone do not count.
            /// </summary>
            public Component_Alarms(Module module, ModuleState state, AlarmResources resources,
                int pollMonitorTimeoutMS, AsyncActionHelper asyncHelper) : base(Localizable.StrAlarms, module, 0, asyncHelper)
            {
                _pollMonitorTimeoutMS = pollMonitorTimeoutMS;
                _resources = resources;

                var alarms = new List<deviceParameter_t>();
                var historical = new List<deviceParameter_t>();
                var currentSubParams = new List<deviceParameter_t>();
                var historicalSubParams = new List<deviceParameter_t>();

                // Descriptors the data link does not support are skipped. Group 0 marks a current
                // alarm and any other group marks history, and sub-parameters are kept apart so
                // they can be paired afterwards.
                foreach (var motorAlarmObj in module.ModuleData.AlarmDescriptors)
                {
                    if (module.DataLink.IsObjectSupported(motorAlarmObj) == false)
                        continue;

                    if (motorAlarmObj.group == 0)
                    {
                        if (!motorAlarmObj.isSubParameter)
                            alarms.Add(motorAlarmObj);
                        else
                            currentSubParams.Add(motorAlarmObj);
                    }
                    else
                    {
                        if (!motorAlarmObj.isSubParameter)
                            historical.Add(motorAlarmObj);
                        else
                            historicalSubParams.Add(motorAlarmObj);

                    }
                }
                bool hasCurrentAlarms = alarms != null && alarms.Any();
                bool hasAlarmHistory = historical != null && historical.Any();
                if (!hasCurrentAlarms && !hasAlarmHistory)
                {
                    throw new ApplicationException(Localizable.StrInvalidDeviceConfiguration);
                }

                // A failure to create the command is logged and leaves the field null, so the
                // component is still built without that clear operation.
                try { _clearAlarmLogCmd = new Command(module, RalvaToFunctionConstants.ClearAlarmLog); }
                catch (Exception e)
                {
                    //This may not be supported by the current drive implementation.
                    Logger.LogMessage(LogMessageType.Error, e.Message);
                }
                try { _clearCurrentAlarmCmd = new Command(module, RalvaToFunctionConstants.ClearAlarm); }
                catch (Exception e)
                {
                    //This may not be supported by the current drive implementation.
                    Logger.LogMessage(LogMessageType.Error, e.Message);
                }
                if (hasCurrentAlarms)
                {
                    bool hasCurrentSubParams = currentSubParams != null && currentSubParams.Any();
                    // Current alarms are paired with sub-parameters by position: with alarms [A,
                    // B] and sub-parameters [a, b], the result is CurrentAlarm(A, a) and
                    // CurrentAlarm(B, b).
                    using (var iter = alarms.GetEnumerator()) 
                    using (var iterSub = hasCurrentSubParams ? ((IEnumerable<deviceParameter_t>)currentSubParams).GetEnumerator() : null)
                    {
                        while (iter.MoveNext())
                        {
                            if (iterSub != null)
                                iterSub.MoveNext();
                            _currentAlarms.Add(new CurrentAlarm(iter.Current, iterSub != null ? iterSub.Current : null, state, resources));                            
                        }
                    }
                }
                if (hasAlarmHistory)
                {
                    // History alarms are paired with a sub-parameter by matching number rather
                    // than by position; when no number matches, the sub-parameter is null.
                    foreach (var alarmDescriptor in historical)
                    {
                        deviceParameter_t historicalSubObj = null;
                        if (historicalSubParams != null)
                        {
                          historicalSubObj = historicalSubParams.FirstOrDefault(d => d.number == alarmDescriptor.number);
                        }
                        _alarms.Add(new HistoricalAlarm(alarmDescriptor, historicalSubObj, resources));
                    }
                }
            }

            /// <summary>
            /// For subclasses that supply prebuilt alarm lists and commands. A null list leaves
            /// that collection empty, and a null command makes the matching clear method throw
            /// NotSupportedException.
            /// </summary>
            protected Component_Alarms(string title, IEnumerable<Alarm> currentAlarms, IEnumerable<Alarm> alarmLog,
                Command clearCurrentAlarm, Command clearAlarmLog, Module module, ModuleState state, AlarmResources resources,
                int pollMonitorTimeoutMS, AsyncActionHelper asyncHelper)
                : base(title, module, 0, asyncHelper)
            {
                _pollMonitorTimeoutMS = pollMonitorTimeoutMS;
                _resources = resources;

                _clearAlarmLogCmd = clearAlarmLog;
                _clearCurrentAlarmCmd = clearCurrentAlarm;

                if (currentAlarms != null)
                {
                    foreach (var a in currentAlarms)
                        _currentAlarms.Add(a);
                }
                if (alarmLog != null)
                {
                    foreach (var a in alarmLog)
                        _alarms.Add(a);                    
                }
            }
        #endregion

        #region IDriveCompoenent implementation
        /// <summary>
        /// Add Alarms Specific Initialization before base class members are invoked
        /// </summary>
        /// <returns>base.isInitialized</returns>
        public override bool Initialize()
        {
            // Subscribes only on the first call. The synthetic IsConnected event resets the
            // checked mask only when the module is disconnected; it does not queue a read, because
            // only AlarmState changes do.
            if (_isInitialized == false)
            {
                _module.State.PropertyChanged += OnDriveStateChanged;

                if ((_alarmsCheckedOnce & AlarmMask.Active) != AlarmMask.Active)
                {
                    OnDriveStateChanged(_module, new PropertyChangedEventArgs("IsConnected"));
                }                
            }

            return base.Initialize();
        }
        /// <summary>
        /// Add Alarms Specific disposal code
        /// </summary>
        public override void Dispose()
        {
            // Once _module is null, ReadAlarmLog and ReadCurrentAlarms skip their reads.
            if (_module != null)
            {
                _module.State.PropertyChanged -= OnDriveStateChanged;
                _module = null;
            }
            if (_alarmsPoller != null)
            {
                _alarmsPoller.Dispose();
                _alarmsPoller = null;
            }

        }
        #endregion
        #region IModuleComponent_Alarms members

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, the mask resets on any AlarmState change, or
        /// on an IsConnected change while disconnected. The next non-forced read then goes to the
        /// drive again.
        /// </summary>
        private void OnDriveStateChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "AlarmState" || e.PropertyName == "IsConnected" && _module.State.IsConnected == false)
            {
                lock (this) { _alarmsCheckedOnce = AlarmMask.None; }
            }

            if (e.PropertyName == "AlarmState")
            {
                AsyncUpdateAlarmState(false, AutoAlarmMask);
            }
        }
        
        /// <summary>
        /// Begins an immediate, async read of alarms if not previously requested
        /// </summary>
        /// <param name="force">If true, alarms are re-read regardless
        /// of their prior read state.</param>
        /// <param name="mask">The specific alarms that should be read</param>
        public void AsyncUpdateAlarmState(bool force, AlarmMask mask)
        {
            // Runs on the async helper; SafeUpdateAlarmState logs any exception as a warning, so a
            // failed background read is not rethrown.
            _asyncHelper.AddAction<bool, AlarmMask>(SafeUpdateAlarmState, force, mask);
        }
        private void SafeUpdateAlarmState(ICommunicationsContext context, bool force, AlarmMask mask)
        {
            try
            {
                UpdateAlarmState(force, mask, context);
            }
            catch (Exception e)
            {
                Logger.LogMessage(LogMessageType.Warning, e.Message, e);
            }
        }
        /// <summary>
        /// Begins an immediate read of alarms if not previously requested
        /// </summary>
        /// <param name="force">If true, alarms are re-read regardless
        /// of their prior read state.</param>
        public virtual void UpdateAlarmState(bool force, AlarmMask mask, ICommunicationsContext context)
        {
            // Example: with mask Active|History and only Active checked, (1 & 3) is 1, not 3, so
            // both groups are read. A call is also skipped when all of its bits are already in
            // progress; a partial overlap still proceeds.
            lock (this)
            {
                if (force == false && (_alarmsCheckedOnce & mask) == (mask))
                    return;
                if ((_updatingAlarmState & (mask)) == mask)
                    return;

                _updatingAlarmState |= mask;
            }
            try
            {
                // If ReadCurrentAlarms throws, the history read is skipped and the mask is not
                // marked as checked, but the finally block still clears the in-progress bits.
                if ((mask & AlarmMask.Active) == AlarmMask.Active)
                    ReadCurrentAlarms(context);
                if ((mask & AlarmMask.History) == AlarmMask.History)
                    ReadAlarmLog(context);
                lock(this)
                {
                    _alarmsCheckedOnce |= mask;
                }

                // Under the module state lock, the poller starts when the state's AlarmState is
                // positive or any current alarm IsSet, and it is disposed otherwise.
                var m = Module;
                if (m != null)
                {
                    lock (m.State)
                    {
                        if (m.State.AlarmState > 0 ||
                            CurrentAlarms.FirstOrDefault(a => a.IsSet == true) != null)
                        {
                            if (_alarmsPoller == null)
                            {
                                _alarmsPoller = new DriveObjectPoller(CreateAlarmsList(),
                                    m.DataLink, m.State, RalvaToObjectPollerPriority.Low, _pollMonitorTimeoutMS);
                            }
                        }
                        else if (_alarmsPoller != null)
                        {
                            _alarmsPoller.Dispose();
                            _alarmsPoller = null;
                        }
                    }
                }
            }
            finally
            {
                lock (this)
                {
                    // Removes this call's mask bits so that later calls for these groups can run
                    // again.
                    _updatingAlarmState &= ~mask;
                }
            }
        }

        /// <summary>
        /// Each current alarm appends its own monitored values to the shared list through
        /// AddToMonitorList.
        /// </summary>
        private IEnumerable<DriveValue> CreateAlarmsList()
        {
            var driveObjList = new List<DriveValue>();

            //Do this live so it gets only current ones and updates as it goes.
            foreach (var a in CurrentAlarms)
            {
                a.AddToMonitorList(driveObjList);
            }

            return driveObjList;
        }

        public override T AcceptModuleVisitor<T>(IComponentVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }

        /// <summary>
        /// Throws when the medium is unavailable. A failure on one log entry is reported on that
        /// alarm through RaiseError, and the loop moves on to the next entry.
        /// </summary>
        protected virtual void ReadAlarmLog(ICommunicationsContext context)
        {
            lock (this)
            {
                if (_readingAlarmLog == true)
                    return;

                _readingAlarmLog = true;
            }
            try
            {
                var m = _module;
                if (m != null)
                {
                    if (m.DataLink.IsMediumAvailable == false)
                        throw new ApplicationException(Localizable.StrCanNotReadObjectInThisNetworkState);

                    CancelableOperation.Progress.LogMessage(Localizable.StrReadingAlarmsHistory_);
                    foreach (var a in AlarmLog)
                    {
                        try
                        {
                            a.ReadAlarmState(_module.DataLink, context);
                        }
                        catch (Exception e)
                        {
                            a.RaiseError(e.Message);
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
        /// Unlike the log read, an exception from any current alarm stops the loop and propagates
        /// to the caller.
        /// </summary>
        protected virtual void ReadCurrentAlarms(ICommunicationsContext context)
        {
            lock (this)
            {
                if (_readingCurrentAlarm == true)
                    return;

                _readingCurrentAlarm = true;
            }
            try
            {
                var m = _module;
                if (m != null)
                {
                    if (m.DataLink.IsMediumAvailable == false)
                        throw new ApplicationException(Localizable.StrCanNotReadObjectInThisNetworkState);

                    CancelableOperation.Progress.LogMessage(Localizable.StrReadingCurrentAlarm_);
                    foreach (var a in CurrentAlarms)
                    {
                        a.ReadAlarmState(m.DataLink, context);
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
        /// <summary>
        /// Writes "1" to the clear-log command and then re-reads the whole log in the same
        /// operation, so the displayed history reflects the cleared state.
        /// </summary>
        public virtual void ClearAlarmLog()
        {
            if (_clearAlarmLogCmd == null)
                throw new NotSupportedException(Localizable.StrClearAlarmHistory);
            CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(oc =>
            {
                CancelableOperation.Progress.LogMessage(Localizable.StrClearingAlarmsHistory_);
                _clearAlarmLogCmd.Execute("1", oc);
                ReadAlarmLog(oc);
            }, new SimpleCommunicationsContext(), 500);
        }
        /// <summary>
        /// currentAlarm is only checked for membership; every current alarm is reset, not just this
        /// one. AlarmCleared is raised after ExecuteInThread returns.
        /// </summary>
        public virtual void ClearCurrentAlarm(Alarm currentAlarm, bool updateState = true)
        {
            if (_clearCurrentAlarmCmd == null)
                throw new NotSupportedException(Localizable.StrClearCurrentAlarm);
            if (!_currentAlarms.Contains(currentAlarm))
                throw new ArgumentException(Localizable.StrUnknownAlarmObjectSpecified);
            CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(oc =>
            {
                CancelableOperation.Progress.LogMessage(Localizable.StrClearingCurrentAlarm_);
                foreach (var a in CurrentAlarms)
                {
                    //Force the alarm to look like it's been reset.
                    //The drive doesn't always reset its alarm
                    //If the alarm is still there, it will be caught when we read the values.
                    a.Reset();
                }
                _clearCurrentAlarmCmd.Execute("1", oc);
                if (updateState == true)
                    ReadCurrentAlarms(oc);
            }, new SimpleCommunicationsContext(), 500);
            if (AlarmCleared != null)
                AlarmCleared(this, EventArgs.Empty);
        }

        /// <summary>
        /// Provides an event to track when the current alarms have been reset successfully
        /// </summary>
        public event EventHandler AlarmCleared;

        /// <summary>
        /// Both properties expose the live observable collections filled by the constructors.
        /// </summary>
        public IEnumerable<Alarm> AlarmLog
        {
            get { return _alarms; }
        }
        public IEnumerable<Alarm> CurrentAlarms
        {
            get { return _currentAlarms; }
        }

        private ObservableCollectionEx<Alarm> _alarms = new ObservableCollectionEx<Alarm>();
        private ObservableCollectionEx<Alarm> _currentAlarms = new ObservableCollectionEx<Alarm>();

        #region AutoAlarmMask Property

        /// <summary>
        /// Defaults to the current alarms only, so history is read only when requested.
        /// </summary>
        private AlarmMask _autoAlarmMask = AlarmMask.Active;

        /// <summary>
        /// Gets/sets the alarm mask that should be queried when a change in alarms are detected.
        /// </summary>
        public AlarmMask AutoAlarmMask
        {
            get { return _autoAlarmMask; }
            set
            {
                // Queues a non-forced read when the new mask includes groups not yet checked, then
                // narrows the checked bits to the new mask: checked Active|History with a new mask
                // of Active leaves Active.
                if (_autoAlarmMask != value)
                {
                    _autoAlarmMask = value;
                    NotifyPropertyChanged("AutoAlarmMask");
                    if ((AutoAlarmMask & _alarmsCheckedOnce) != AutoAlarmMask)
                    {
                        AsyncUpdateAlarmState(false, AutoAlarmMask);
                    }
                    _alarmsCheckedOnce &= _autoAlarmMask;
                }
            }
        }

        #endregion

        /// <summary>
        /// Flag values combined with bitwise operators; All sets every bit of the low byte, so it
        /// covers both Active and History.
        /// </summary>
        public enum AlarmMask
        {
            None = 0x00,
            Active = 0x01,
            History = 0x02,
            All = 0xff,
        }


        public AlarmResources Resources
        {
            get => _resources;
        }

#endregion
    }
}
