using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using d = Jalvador.CommunicationsLibrary;
using System.Windows;
using Jalvador.SharedLibrary;

namespace Jalvador.DrivesLib.Models.EtherCAT
{
    /// <summary>
    /// This component attaches to state that was loaded external to this component, and replaced
    /// the actual data on this component. It then provides an ability to recall and represent the
    /// information to the UI.
    /// </summary>
    internal class Component_ExternalState : Component_State
    {
        #region private data

        private IAxisProvider _axisProvider;
        private IAxis _axis;

        /// <summary>
        /// Bit 30 of AxisStatus marks that the drive has entered the emergency message state.
        /// </summary>
        const UInt32 _30_EmergencyMessage = (UInt32)(1 << 30);

        #endregion

        #region constructor
        /// <summary>
        /// Standard constructor
        /// </summary>
        /// <param name="module">The module</param>
        /// <param name="axisProvider">Provides the axis attached to the module</param>
        /// <param name="pollMonitorTimeout">Timeout for reading monitors</param>
        /// <param name="asyncHelper">An async helper for continuous reading on the UI</param>
        public Component_ExternalState(Module module, IAxisProvider axisProvider, int pollMonitorTimeout, AsyncActionHelper asyncHelper)
            : base(module, null, null, pollMonitorTimeout, asyncHelper)
        {
            _axisProvider = axisProvider;

        }

        #endregion

        /// <summary>
        /// The previous axis subscription is removed before subscribing again, so repeated
        /// initialization never leaves two handlers on the same axis.
        /// </summary>
        public override bool Initialize()
        {
            if (!_isInitialized)
            {
                if (_axis != null)
                {
                    _axis.PropertyChanged -= OnAxisPropertyChanged;
                    _axis = null;
                }

                if (_axisProvider != null)
                {
                    // The axis is looked up at initialization rather than in the constructor, so
                    // it reflects the module's current axis binding.
                    IIntelligentAxis intelligentAxis = _axisProvider.GetAxisFor(Module);
                    _axis = intelligentAxis != null ? intelligentAxis.Axis : null;
                }

                if (_axis != null)
                {
                    _axis.PropertyChanged += OnAxisPropertyChanged;
                }
            }

            return base.Initialize();
        }

        /// <summary>
        /// Unsubscribing here stops the axis from keeping this component alive after disposal.
        /// </summary>
        public override void Dispose()
        {
            if (_axis != null)
            {
                _axis.PropertyChanged -= OnAxisPropertyChanged;
                _axis = null;
            }

            _axisProvider = null;

            base.Dispose();
        }

        private void OnAxisPropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            // The axis status property message is forwarded from generated code. When a drive
            // has entered the emergency message state, the state bit will be turned on. When
            // that happens inspect the current connection for an already existing alarm that
            // identifies the emergency. If the alarm is not present already force it into the 
            // collection of alarms for the drive so the user can decide what to do about it.
            if (e.PropertyName == "AxisStatus")
            {
                CheckForEmergencyMessage();
            }
        }

        /// <summary>
        /// Drive state updates reuse the same emergency check as AxisStatus changes.
        /// </summary>
        protected override void UpdateDriveStateCore(IEnumerable<IInfoField> driveStates)
        {
            CheckForEmergencyMessage();
        }

        protected override void UpdateNeedRestartState(IInfoField needRestartState)
        {
            // Do nothing. Need restart state is already handled by IR registers
        }

        private void CheckForEmergencyMessage()
        {
            if (_axis != null
                && (_axis.AxisStatus & _30_EmergencyMessage) == _30_EmergencyMessage)
            {
                // The alarm scan is queued on the async helper so alarm reads run off the UI
                // thread, starting from the module's drive.
                _asyncHelper.AddAction<Drive>(SafeAlarmCheckRecursive, Module.Drive);
            }
        }

        private void SafeAlarmCheckRecursive(d.ICommunicationsContext context, Module root)
        {
            try
            {
                AlarmCheckRecursive(root, context);
            }
            catch (Exception ex) // catch and log here because this code runs in the background
            {
                Logger.LogMessage(LogMessageType.Warning, ex.Message, ex);
            }
        }

        /// <summary>
        /// Walks the whole module tree from the drive down, refreshing alarms on every module that
        /// has an alarm component.
        /// </summary>
        private void AlarmCheckRecursive(Module root, d.ICommunicationsContext context)
        {
            Component_Alarms alarms = root.GetComponent<Component_Alarms>();
            if (alarms != null)
            {
                alarms.UpdateAlarmState(true, Component_Alarms.AlarmMask.All, context);

                IIntelligentAxis axis = _axisProvider.GetAxisFor(root);
                // Alarms are raised only when the axis has no error or warning yet, so the same
                // emergency is not reported again while it is still shown.
                if (axis != null && !axis.IsInError && !axis.HasWarning)
                {
                    foreach (var alarm in alarms.CurrentAlarms)
                    {
                        if (alarm.IsSet)
                        {
                            // Every set alarm is raised as a warning on the axis, using the axis
                            // friendly name as the source.
                            axis.RaiseError(axis.Axis.FriendlyNameWithIndex, alarm.DisplayName, alarm.Description, LogMessageType.Warning, false);
                        }
                    }
                }
            }

            foreach (Module child in root.Modules)
            {
                AlarmCheckRecursive(child, context);
            }
        }
    }
}
