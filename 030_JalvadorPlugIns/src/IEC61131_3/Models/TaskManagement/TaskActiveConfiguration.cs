/*
 * Holds the editable state of one task under a project's active configuration: debug mode,
 * free-run, cycle time, autorun flags and program execution order. Each setter raises a change
 * notification. While apply-back is on and the manager reports no running task, the setter pushes
 * the value to the task settings (when the task content is loaded) and to the matching persistent
 * task configuration, then serializes the manager. Loading from the task or from persistent data
 * suppresses that push, and program order events are relayed to the persistent copy. Dispose
 * detaches the handlers and drops the references.
 */
using Jalvador.BaseLib;
using Jalvador.CustomControlsLib.ViewModels;
using Jalvador.SharedLibrary;
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.PlugIns.IEC61131_3;
using System.ComponentModel;
using Jalvador.SharedLibrary.Interfaces;

namespace Jalvador.PlugIns.IEC61131_3.Models.TaskManagement
{
#pragma warning disable 1591
    /// <summary>
    /// Represents an active (modifiable) task configuration
    /// </summary>
    public class TaskActiveConfiguration : NotifyPropertyChangedBase, IDisposable
    {
        /// <summary>
        /// Helper class to disable applying configuration back to the settings of the task
        /// </summary>
        private class ApplyBackDisabler : IDisposable
        {
            /// <summary>
            /// Holds the apply-back state captured at construction and restored in Dispose. Nesting
            /// works because an inner disabler restores false, so only the outermost one, which saw
            /// true, writes anything back.
            /// </summary>
            bool _oldState;
            /// <summary>
            /// Cleared at the end of Dispose, so a second Dispose does nothing.
            /// </summary>
            TaskActiveConfiguration _config;
            
            public ApplyBackDisabler(TaskActiveConfiguration configuration)
            {
                _config = configuration;
                _oldState = _config.EnableApplyBack;
                _config.EnableApplyBack = false;
            }
            
            public void Dispose()
            {
                if (_config != null)
                {
                    _config.EnableApplyBack = _oldState;
                    
                    // Values are pushed out in one batch only when apply-back is on again and no
                    // task is running. Each value is compared first, so only values that differ
                    // are written.
                    if (_config.EnableApplyBack && !_config._manager.IsReadOnly)
                    {
                        var taskSettingsDirty = false;
                        var persDataDirty = false;

                        // May be null when the project configuration or this task has no
                        // persistent entry; every persistent write below checks for that.
                        var configuration = _config.FindPersistentConfiguration();

                        // Task settings are touched only when the task content is loaded; the
                        // autorun values below are written either way.
                        if (_config._task.IsContentLoaded)
                        {
                            if (_config._task.Settings.IsDebugConfiguration != _config.IsDebug)
                            {
                                _config._task.Settings.IsDebugConfiguration = _config.IsDebug;
                                taskSettingsDirty = true;
                            }

                            if (configuration != null && configuration.IsDebug != _config.IsDebug)
                            {
                                configuration.IsDebug = _config._isDebug;
                                persDataDirty = true;
                            }

                            if (_config._task.Settings.IsFreeRun != _config.IsFreeRun)
                            {
                                _config._task.Settings.IsFreeRun = _config.IsFreeRun;
                                taskSettingsDirty = true;
                            }

                            if (configuration != null && configuration.IsFreeRun != _config.IsFreeRun)
                            {
                                configuration.IsFreeRun = _config.IsFreeRun;
                                persDataDirty = true;
                            }
                            
                            if (_config._task.Settings.CycleTiming != _config.CycleTiming)
                            {
                                _config._task.Settings.CycleTiming = _config.CycleTiming;
                                taskSettingsDirty = true;
                            }
                            
                            if (configuration != null && configuration.CycleTiming != _config.CycleTiming)
                            {
                                configuration.CycleTiming = _config.CycleTiming;
                                persDataDirty = true;
                            }

                            if (taskSettingsDirty)
                            {
                                // Settings are applied once for all changed fields, whereas the
                                // individual setters apply per property.
                                _config._task.Settings.Apply();
                            }
                        }
                        
                        _config._task.IsAutorun = _config.IsAutorun;
                        _config._task.AutorunProcess = _config.AutorunProcess;
                        // Autorun state is always written to the task and handed to the project
                        // configuration, even when unchanged.
                        _config._projectConfiguration.ApplyAutorun(_config);

                        if (configuration != null && configuration.IsAutorun != _config.IsAutorun)
                        {
                            configuration.IsAutorun = _config.IsAutorun;
                            persDataDirty = true;
                        }

                        if (configuration != null && configuration.AutorunProcess != _config.AutorunProcess)
                        {
                            configuration.AutorunProcess = _config.AutorunProcess;
                            persDataDirty = true;
                        }
                        
                        if (taskSettingsDirty)
                        {
                            // Marked dirty only when task settings changed; an autorun change
                            // alone does not mark it.
                            _config._task.SetDirty("TaskConfiguration");
                        }
                        
                        if (persDataDirty)
                        {
                            // Serializes only if a persistent field actually changed. For example,
                            // a loaded persistent value equal to the current one causes no write.
                            _config._manager.Serialize();
                        }
                    }
                    
                    _config = null;
                }
            }
        }
        
        private bool _isDebug;
        private bool _isFreeRun;
        private int _autorunProcess;
        private bool _isAutorun;
        /// <summary>
        /// Gates the write-through in the setters; it is switched off during loads and by
        /// ApplyBackDisabler.
        /// </summary>
        private bool EnableApplyBack = true;

        /// <summary>
        /// Set to null by Dispose. The task is also the source for LoadFromTask and UpdatePrograms.
        /// </summary>
        private ContainerTask _task;
        private TaskConfigurationManager _manager;
        private ProjectActiveConfiguration _projectConfiguration;
        /// <summary>
        /// Default cycle time in ms, used until a task or persistent value is loaded.
        /// </summary>
        private double _cycleTiming = 10;
        private ProgramExecutionOrder _programs = new ProgramExecutionOrder();

        /// <summary>
        /// Task and manager must be non-null, because task values are read immediately.
        /// </summary>
        public TaskActiveConfiguration(ContainerTask task, ProjectActiveConfiguration projectConfiguration, TaskConfigurationManager manager)
        {
            _task = task;
            _task.PropertyChanged += OnTaskPropertyChanged;
            _manager = manager;
            _projectConfiguration = projectConfiguration;
            // Initial values come from the task. The program event handlers are attached only
            // afterwards, so the initial load runs with none attached.
            LoadFromTask();

            _programs.ProgramMoved += OnProgramMoved;
            _programs.ProgramEnabled += OnProgramEnabled;
        }

        private void OnTaskPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Relays the task's IsRunning change so that listeners bound to this object's
            // IsRunning refresh.
            if (e.PropertyName == "IsRunning")
            {
                NotifyPropertyChanged("IsRunning");
            }
        }

        /// <summary>
        /// After Dispose, IsRunning returns false, but members that dereference _task or _manager
        /// need the object to be undisposed.
        /// </summary>
        public void Dispose()
        {
            if (_programs != null)
            {
                _programs.ProgramMoved -= OnProgramMoved;
                _programs.ProgramEnabled -= OnProgramEnabled;
            }
            if (_task != null)
            {
                _task.PropertyChanged -= OnTaskPropertyChanged;
                _task = null;
            }
            _manager = null;
            _projectConfiguration = null;
        }

        /// <summary>
        /// Forwards enabling or disabling one program to the persistent program list, if a
        /// persistent task configuration exists; nothing is serialized here.
        /// </summary>
        private void OnProgramEnabled(object sender, ProgramExecutionOrder.ProgramEnabledEventArgs e)
        {
            var config = FindPersistentConfiguration();
            
            if (config != null)
            {
                config.Programs.OnProgramEnabled(e.Name, e.Enabled);
            }
        }

        /// <summary>
        /// Forwards a move, given by name and direction, to the persistent program list; the
        /// manager is not serialized here.
        /// </summary>
        private void OnProgramMoved(object sender, ProgramExecutionOrder.ProgramMovedEventArgs e)
        {
            var config = FindPersistentConfiguration();
            
            if (config != null)
            {
                config.Programs.OnProgramMoved(e.Name, e.Up);
            }
        }

        /// <summary>
        /// Access to the owning manager
        /// </summary>
        public TaskConfigurationManager Manager
        {
            get
            {
                return _manager;
            }
        }

        /// <summary>
        /// Indicates whether the task is running
        /// </summary>
        public bool IsRunning
        {
            get
            {
                // Null-safe, so a disposed configuration reports that it is not running.
                return _task == null ? false : _task.IsRunning;
            }
        }
        
        /// <summary>
        /// Indicates whether the task content is loaded
        /// </summary>
        public bool TaskContentLoaded
        {
            get
            {
                return _task.IsContentLoaded;
            }
        }

        /// <summary>
        /// Access to the task's name
        /// </summary>
        public string TaskName
        {
            get
            {
                return _task.DisplayName;
            }
        }
        
        /// <summary>
        /// Loads the configuration from the task object
        /// </summary>
        public void LoadFromTask()
        {
            // Values are read from the task with apply-back switched off, so they are not written
            // straight back to the task or serialized.
            var oldApplyBack = EnableApplyBack;
            // The flag is toggled by hand rather than through DisableApplyBack, because that
            // disabler's Dispose would push the values just read back into the task and persistent
            // data.
            EnableApplyBack = false;
            try
            {
                if (_task.IsContentLoaded)
                {
                    IsDebug = _task.Settings.IsDebugConfiguration;
                    IsFreeRun = _task.Settings.IsFreeRun;
                    CycleTiming = _task.Settings.CycleTiming;
                }
                AutorunProcess = _task.AutorunProcess;
                IsAutorun = _task.IsAutorun;
            }
            finally
            {
                // Restored in finally, so an exception while reading leaves apply-back as it was.
                EnableApplyBack = oldApplyBack;
            }
            
            if (_task.IsContentLoaded)
            {
                // Program order is loaded only from loaded task content; otherwise the current
                // list is kept.
                _programs.LoadFrom(_task);
            }
        }
        
        /// <summary>
        /// Loads properties from persistent configuration (if such a configuration exists)
        /// </summary>
        public void LoadFromPersistentConfiguration()
        {
            TaskConfiguration existingConfiguration = FindPersistentConfiguration();
            if (existingConfiguration != null)
            {
                // The disabler suppresses the per-setter writes. On dispose, if apply-back was on,
                // any loaded value that differs from the task is written to it in one batch, and
                // persistent data is serialized only if it differed.
                using (DisableApplyBack())
                {
                    IsDebug = existingConfiguration.IsDebug;
                    IsFreeRun = existingConfiguration.IsFreeRun;
                    CycleTiming = existingConfiguration.CycleTiming;
                    AutorunProcess = existingConfiguration.AutorunProcess;
                    IsAutorun = existingConfiguration.IsAutorun;
                }
                
                // Programs are loaded after the disabler closes and do not go through the
                // apply-back path.
                _programs.LoadFrom(existingConfiguration.Programs);
            }
        }
        
        /// <summary>
        /// Disables applying the configuration back to the settings of the task
        /// </summary>
        public IDisposable DisableApplyBack()
        {
            // Use this in a using block; setters called inside it only update local state and
            // raise notifications.
            return new ApplyBackDisabler(this);
        }
        
        /// <summary>
        /// Finds the persistent configuration
        /// </summary>
        /// <returns></returns>
        private TaskConfiguration FindPersistentConfiguration()
        {
            // Matches the project configuration by exact, case-sensitive name, then the task by
            // display name, and returns null if either lookup fails. Reading Configurations
            // triggers the manager's one-time deserialization.
            var configuration = _manager.Configurations.FirstOrDefault(c => c.Name == _projectConfiguration.ConfigurationName);
            if (configuration != null)
            {
                return configuration.TaskConfigurations.FirstOrDefault(t => t.TaskName == TaskName);
            }
            return null;
        }
        
        /// <summary>
        /// Access to the task object
        /// </summary>
        public IECContainer Task
        {
            get 
            {
                return _task;
            }
        }
        
        /// <summary>
        /// Gets or sets whether debug mode is enabled for the task
        /// </summary>
        public bool IsDebug
        {
            set
            {
                if (_isDebug != value)
                {
                    _isDebug = value;
                    NotifyPropertyChanged("IsDebug");
                    
                    // Write-through is skipped while apply-back is disabled or any project task is
                    // running; the local value and the notification still change.
                    if (EnableApplyBack && !_manager.IsReadOnly)
                    {
                        if (_task.IsContentLoaded)
                        {
                            // Task settings change only when the content is loaded; the persistent
                            // copy and serialization follow either way.
                            _task.Settings.IsDebugConfiguration = value;
                            _task.Settings.Apply();
                            _task.SetDirty("TaskConfiguration.IsDebug");
                        }
                        
                        var existingConfiguration = FindPersistentConfiguration();
                        if (existingConfiguration != null)
                        {
                            existingConfiguration.IsDebug = value;
                        }
                        
                        // Serialized on every real change, even when no persistent configuration
                        // exists, so the manager's whole XML is rewritten each time.
                        _manager.Serialize();
                    }
                }
            }
            get
            {
                return _isDebug;
            }
        }
        
        /// <summary>
        /// Gets or sets whether the task is free-running or has fixed scan rate
        /// </summary>
        public bool IsFreeRun
        {
            set
            {
                if (_isFreeRun != value)
                {
                    _isFreeRun = value;
                    NotifyPropertyChanged("IsFreeRun");
                    
                    if (EnableApplyBack && !_manager.IsReadOnly)
                    {
                        if (_task.IsContentLoaded)
                        {
                            // Same order as IsDebug: task settings if loaded, then the persistent
                            // copy, then the cycle-time check, then serialization.
                            _task.Settings.IsFreeRun = value;
                            _task.Settings.Apply();
                            _task.SetDirty("TaskConfiguration.IsFreeRun");
                        }
                        
                        var existingConfiguration = FindPersistentConfiguration();
                        if (existingConfiguration != null)
                        {
                            existingConfiguration.IsFreeRun = value;
                        }
                        
                        // Leaving free-run with a zero cycle time resets it to 10 ms. For example,
                        // IsFreeRun going from true to false with CycleTiming 0 sets 10, and that
                        // nested setter writes through and serializes before this one does.
                        if (!_isFreeRun && CycleTiming == 0.0)
                        {
                            CycleTiming = 10.0;
                        }
                        // Raised even when CycleTiming did not change, so listeners re-read it
                        // after every free-run switch.
                        NotifyPropertyChanged("CycleTiming");
                        
                        _manager.Serialize();
                    }
                }
            }
            get
            {
                return _isFreeRun;
            }
        }
        
        /// <summary>
        /// Gets or sets the task's cycle timing (ms)
        /// </summary>
        public double CycleTiming
        {
            set
            {
                // Uses an exact double comparison; any different value, including 0, is accepted
                // as it is.
                if (_cycleTiming != value)
                {
                    _cycleTiming = value;
                    NotifyPropertyChanged("CycleTiming");
                    
                    if (EnableApplyBack && !_manager.IsReadOnly)
                    {
                        if (_task.IsContentLoaded)
                        {
                            _task.Settings.CycleTiming = value;
                            _task.Settings.Apply();
                            _task.SetDirty("TaskConfiguration.CycleTiming");
                        }
                        
                        var existingConfiguration = FindPersistentConfiguration();
                        if (existingConfiguration != null)
                        {
                            existingConfiguration.CycleTiming = value;
                        }
                        
                        _manager.Serialize();
                    }
                }
            }
            get
            {
                return _cycleTiming;
            }
        }

        /// <summary>
        /// Gets or sets the id of the process to automatically have the container run
        /// </summary>
        public int AutorunProcess
        {
            set
            {
                if (_autorunProcess != value)
                {
                    _autorunProcess = value;
                    NotifyPropertyChanged("AutorunProcess");
                    
                    if (EnableApplyBack && !_manager.IsReadOnly)
                    {
                        // Autorun values go to the task without the content-loaded check used for
                        // settings. UpdateAutoRunState is then called on the project configuration
                        // with this object.
                        _task.AutorunProcess = value;
                        _projectConfiguration.UpdateAutoRunState(this);
                        
                        var existingConfiguration = FindPersistentConfiguration();
                        if (existingConfiguration != null)
                        {
                            existingConfiguration.AutorunProcess = value;
                        }
                        
                        _manager.Serialize();
                    }
                }
            }
            get
            {
                return _autorunProcess;
            }
        }

        /// <summary>
        /// Gets or sets whether the container is to be natively instantiated
        /// </summary>
        public bool IsAutorun
        {
            set
            {
                if (_isAutorun != value)
                {
                    _isAutorun = value;
                    NotifyPropertyChanged("IsAutorun");
                    
                    if (EnableApplyBack && !_manager.IsReadOnly)
                    {
                        _task.IsAutorun = value;
                        _projectConfiguration.UpdateAutoRunState(this);
                        
                        var existingConfiguration = FindPersistentConfiguration();
                        if (existingConfiguration != null)
                        {
                            existingConfiguration.IsAutorun = value;
                        }
                        
                        _manager.Serialize();
                    }
                }
            }
            get
            {
                return _isAutorun;
            }
        }
        
        /// <summary>
        /// Access to the available processes
        /// </summary>
        public IEnumerable<ProcessAffinityItem> AvailableProcesses
        {
            get
            {
                return _projectConfiguration.AvailableProcesses;
            }
        }

        /// <summary>
        /// Returns the task's program execution order
        /// </summary>
        public ProgramExecutionOrder Programs
        {
            get
            {
                return _programs;
            }
        }

        /// <summary>
        /// Updates the collection of programs ("hard update")
        /// </summary>
        public void UpdatePrograms()
        {
            // Rebuilds the program list from the task when its content is loaded; otherwise leaves
            // it as it is.
            if (_task.IsContentLoaded)
            {
                _programs.LoadFrom(_task);
            }
        }

        /// <summary>
        /// Applies a program configuration
        /// </summary>
        public void ApplyPrograms()
        {
            // Throws while this task is running, before anything is written.
            if (_task.IsRunning)
                throw new InvalidOperationException("Can not change order of execution while the task is running.");
            if (_task.IsContentLoaded)
            {
                _programs.ApplyTo(_task);
            }

            // replace persistent programs configuration (if such a configuration exists)
            var configuration = FindPersistentConfiguration();
            if (configuration != null)
            {
                // The persistent list is replaced by the current order, and the manager is
                // serialized even when no persistent configuration was found.
                configuration.Programs.LoadFrom(_programs);
            }
            _manager.Serialize();
        }
    }
#pragma warning restore 1591
}
