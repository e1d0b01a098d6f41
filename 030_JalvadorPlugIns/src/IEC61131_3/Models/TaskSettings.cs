using System;
using System.Collections.Generic;
using System.Globalization;
using Jalvador.BaseLib;
using Jalvador.PlugIns.IEC61131_3.NativeAPI;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    /// <summary>
    /// The build and run settings of an IEC task: debug or release build, free run or cycle time,
    /// the compiler's checks and the online change sizing. The properties hold the edited values;
    /// Apply writes them to the project database (as properties of the project), Update reads
    /// them back.
    /// </summary>
    public class TaskSettings : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Property indexes of the settings on the project object (this build's own values).
        /// </summary>
        private const uint PROP_DEBUG = 5001;
        private const uint PROP_FREERUN = 5002;
        private const uint PROP_CYCLETIME = 5003;
        private const uint PROP_CHECKSFC = 5004;
        private const uint PROP_ARRAYOFSTRUCTS = 5005;
        private const uint PROP_CHECKARRAYBOUNDS = 5006;
        private const uint PROP_CHECKBINDINGS = 5007;
        private const uint PROP_AUTOONLINECHANGE = 5008;
        private const uint PROP_WARNNOCOIL = 5009;

        /// <summary>
        /// Property of the project that tells whether its settings were ever applied.
        /// </summary>
        private const uint PROP_SETTINGSAPPLIED = 5000;

        private readonly ContainerTask _task;
        private bool _isDebugConfiguration = true;
        private bool _isFreeRun;
        private double _cycleTiming;
        private bool _checkSFC;
        private bool _enableArrayOfStructs;
        private bool _checkArrayBounds;
        private bool _checkBindings;
        private bool _autoOnlineChangeSettings;
        private bool _warnNoCoilAssigned;
        private IEnumerable<ContainerTask.OnlineChangeItem> _onlineChangeSettings;

        public TaskSettings(ContainerTask task)
        {
            _task = task;
            _cycleTiming = Properties.Settings.Default.DefaultCycleTime;
        }

        public ContainerTask Task
        {
            get { return _task; }
        }

        #region Settings

        public bool IsDebugConfiguration
        {
            get { return _isDebugConfiguration; }
            set { Set(ref _isDebugConfiguration, value, "IsDebugConfiguration"); }
        }

        public bool IsFreeRun
        {
            get { return _isFreeRun; }
            set { Set(ref _isFreeRun, value, "IsFreeRun"); }
        }

        /// <summary>
        /// The cycle time in milliseconds, used when the task does not run free.
        /// </summary>
        public double CycleTiming
        {
            get { return _cycleTiming; }
            set { Set(ref _cycleTiming, value, "CycleTiming"); }
        }

        public bool CheckSFC
        {
            get { return _checkSFC; }
            set { Set(ref _checkSFC, value, "CheckSFC"); }
        }

        public bool EnableArrayOfStructs
        {
            get { return _enableArrayOfStructs; }
            set { Set(ref _enableArrayOfStructs, value, "EnableArrayOfStructs"); }
        }

        public bool CheckArrayBounds
        {
            get { return _checkArrayBounds; }
            set { Set(ref _checkArrayBounds, value, "CheckArrayBounds"); }
        }

        /// <summary>
        /// Whether the variables' bindings are checked by the compatibility check.
        /// </summary>
        public bool CheckBindings
        {
            get { return _checkBindings; }
            set { Set(ref _checkBindings, value, "CheckBindings"); }
        }

        /// <summary>
        /// Whether a build sizes the online change buffers from the variables it counts.
        /// </summary>
        public bool AutoOnlineChangeSettings
        {
            get { return _autoOnlineChangeSettings; }
            set { Set(ref _autoOnlineChangeSettings, value, "AutoOnlineChangeSettings"); }
        }

        public bool WarnNoCoilAssigned
        {
            get { return _warnNoCoilAssigned; }
            set { Set(ref _warnNoCoilAssigned, value, "WarnNoCoilAssigned"); }
        }

        public bool IsOnlineChangeEnabled
        {
            get { return _task.IsContentLoaded && _task.IsOnlineChangeEnabled; }
            set
            {
                if (_task.IsContentLoaded && value != _task.IsOnlineChangeEnabled)
                {
                    _task.IsOnlineChangeEnabled = value;
                    NotifyPropertyChanged("IsOnlineChangeEnabled");
                }
            }
        }

        /// <summary>
        /// The limits of the online change buffers; set, they are applied to the task.
        /// </summary>
        public IEnumerable<ContainerTask.OnlineChangeItem> OnlineChangeSettings
        {
            get
            {
                if (_onlineChangeSettings == null && _task.IsContentLoaded)
                {
                    bool configured;
                    _onlineChangeSettings = _task.GetOnlineChangeSettings(this, out configured);
                }
                return _onlineChangeSettings;
            }
            set
            {
                _onlineChangeSettings = value;
                NotifyPropertyChanged("OnlineChangeSettings");
            }
        }

        #endregion

        private void Set<T>(ref T field, T value, string name)
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                NotifyPropertyChanged(name);
            }
        }

        #region Apply / Update

        private string Read(uint index)
        {
            return DBSrv.GetProperty(_task.DbClient, _task.ProjectID, _task.ProjectID, index);
        }

        private void Write(uint index, bool value)
        {
            DBSrv.SetProperty(_task.DbClient, _task.ProjectID, _task.ProjectID, index, value ? "1" : "0");
        }

        /// <summary>
        /// Writes the settings to the project; the task must be compiled again.
        /// </summary>
        public void Apply()
        {
            if (!_task.IsContentLoaded)
                return;
            Write(PROP_SETTINGSAPPLIED, true);
            Write(PROP_DEBUG, IsDebugConfiguration);
            Write(PROP_FREERUN, IsFreeRun);
            DBSrv.SetProperty(_task.DbClient, _task.ProjectID, _task.ProjectID, PROP_CYCLETIME, CycleTiming.ToString(CultureInfo.InvariantCulture));
            Write(PROP_CHECKSFC, CheckSFC);
            Write(PROP_ARRAYOFSTRUCTS, EnableArrayOfStructs);
            Write(PROP_CHECKARRAYBOUNDS, CheckArrayBounds);
            Write(PROP_CHECKBINDINGS, CheckBindings);
            Write(PROP_AUTOONLINECHANGE, AutoOnlineChangeSettings);
            Write(PROP_WARNNOCOIL, WarnNoCoilAssigned);
            if (OnlineChangeSettings != null)
                _task.ApplyOnlineChangeSettings(OnlineChangeSettings);
            _task.SetDirty("TaskSettings.Apply");
        }

        /// <summary>
        /// Reads the settings from the project; a project whose settings were never applied keeps
        /// the values it has.
        /// </summary>
        public void Update()
        {
            if (!_task.IsContentLoaded || Read(PROP_SETTINGSAPPLIED) != "1")
                return;
            IsDebugConfiguration = Read(PROP_DEBUG) == "1";
            IsFreeRun = Read(PROP_FREERUN) == "1";
            double cycle;
            if (double.TryParse(Read(PROP_CYCLETIME), NumberStyles.Float, CultureInfo.InvariantCulture, out cycle))
                CycleTiming = cycle;
            CheckSFC = Read(PROP_CHECKSFC) == "1";
            EnableArrayOfStructs = Read(PROP_ARRAYOFSTRUCTS) == "1";
            CheckArrayBounds = Read(PROP_CHECKARRAYBOUNDS) == "1";
            CheckBindings = Read(PROP_CHECKBINDINGS) == "1";
            AutoOnlineChangeSettings = Read(PROP_AUTOONLINECHANGE) == "1";
            WarnNoCoilAssigned = Read(PROP_WARNNOCOIL) == "1";
            _onlineChangeSettings = null;
            NotifyPropertyChanged("OnlineChangeSettings");
        }

        /// <summary>
        /// Sets the compiler options the controller's runtime needs whatever the user chose:
        /// arrays of structures are allowed; a library is always built with the checks of a debug
        /// build, so that it can be debugged from the tasks that use it.
        /// </summary>
        public static void ForcePredefinedSettings(IECContainer container, bool isLibrary = false)
        {
            DBSrv.SetProperty(container.DbClient, container.ProjectID, container.ProjectID, PROP_ARRAYOFSTRUCTS, "1");
            if (isLibrary)
                DBSrv.SetProperty(container.DbClient, container.ProjectID, container.ProjectID, PROP_DEBUG, "1");
        }

        #endregion
    }
}
