using System;
using System.Linq;
using System.Windows;
using Jalvador.CommunicationsLibrary;
using Jalvador.DrivesLib.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.DrivesLib.Models.EtherCAT
{
    /// <summary>
    /// Represents an EtherCAT remote drive error summary mechanism.
    /// </summary>
    public class RemoteDriveErrorInfo_EtherCAT : IRemoteDriveErrorInfo
    {
        #region Private Members

        private IIntelligentDevice _device = null;
        private IModuleState _state = null;
        private Component_Alarms _alarms = null;
        private ulong? _errorMaskOverride = null;
        private bool _disableAlarmClearReaction = false;
        #endregion
        
        #region Construction
        
        /// <summary>
        /// Initializes a new EtherCAT drive error information summary.
        /// </summary>
        public RemoteDriveErrorInfo_EtherCAT(IIntelligentDevice device, IModuleState state, Component_Alarms alarms, ulong? errorMaskOverride = null)
        {
            _device = device;
            _state = state;
            _alarms = alarms;
            // Subscribed here and removed in Dispose; without Dispose this object stays reachable
            // from the alarms component.
            _alarms.AlarmCleared += OnAlarmCleared;
            _errorMaskOverride = errorMaskOverride;
        }

        private void OnAlarmCleared(object sender, EventArgs e)
        {
            // Set while FaultReset clears alarms itself, so clearing many alarms does not trigger
            // a fault reset per alarm.
            if (_disableAlarmClearReaction) {
                return;
            }
            
            // A fault reset is sent only once no alarm remains; devices that are not axes get
            // nothing.
            if (_state.AlarmState == 0) {
                // Perform a fault reset:
                //
                //  - This is the same as clearing alarms.
                (_device as IIntelligentAxis)?.ResetFault();
            }
        }

        public void Dispose()
        {
            _device = null;
            _state = null;
            
            if (_alarms != null) {
                _alarms.AlarmCleared -= OnAlarmCleared;
                _alarms = null;
            }
        }
        #endregion
        
        #region IRemoteDriveErrorInfo
        
        /// <summary>
        /// Gets a human-readable string of the remote drive details.
        /// </summary>
        public string Details
        {
            get
            {
                var alarm = _alarms.CurrentAlarms?.FirstOrDefault();
                // Only the first current alarm is reported, and only while it is set; otherwise
                // null means no details.
                return alarm != null && alarm.IsSet ? $"{alarm.Number} - {alarm.DisplayName}" : null;
            }
        }

        /// <summary>
        /// Gets the resolve action.
        /// </summary>
        public string ResolveAction => Localizable.StrViewAlarmDetails_;

        /// <summary>
        /// Gets an optional remote drive error mask. This is to be AND-ed with the transmit PDO error mask (if any) to ignore 
        /// invalid bit field values coming from the module.
        /// </summary>
        public ulong? ErrorMaskOverride => _errorMaskOverride;

        /// <summary>
        /// Attempts to resolve the drive error state by navigating to the indicated resolve action source.
        /// </summary>
        /// <param name="sender">Element of which the gadget is a child. This is used to support opening windows of the exact same type in the currently active layout.</param>
        /// <returns>True when tool was closed. False when the resolve action is pending. Note that the user may still cancel the resolve action.</returns>
        public bool TryResolve(FrameworkElement sender)
        {
            // Returns false only when an alarm window opened and navigated to the alarms page;
            // every other path reports true.
            if (_state.AlarmState > 0 && _state.IsConnected) {
                // Show the alarms summary:
                //
                var tool = ((IModuleControl) _device).OpenToolWindow(sender);
                if (tool != null) {
                    var navigator = tool as INavigator<string>;
                    if (navigator != null) {
                        navigator.NavigateTo(_alarms.DisplayName, _device);
                        return false;
                    }
                }
            }
            
            return true;
        }

        /// <summary>
        /// Attempts to clear the error should the drive indicate one. If it does, you need to call RemoteFaultCheck to update the summary state accordingly.
        /// </summary>
        /// <param name="oc">The active communication context. Do not use shared instance.</param>
        public void FaultReset(ICommunicationsContext oc)
        {
            // The previous flag value is restored rather than false so nested calls keep
            // suppression until the outermost finishes.
            bool oldDisableAlarmClearReaction = _disableAlarmClearReaction;
            _disableAlarmClearReaction = true;
            try {
                foreach (var alarm in _alarms.CurrentAlarms) {
                    _alarms.ClearCurrentAlarm(alarm, false);
                }
            }
            finally {
                _disableAlarmClearReaction = oldDisableAlarmClearReaction;
            }
        }

        /// <summary>
        /// Forces the remote drive to update the error state from the drive.
        /// </summary>
        public bool RemoteFaultCheck(ICommunicationsContext context)
        {
            // Update the alarm states from the remote device module statuses:
            
            _alarms?.UpdateAlarmState(true, Component_Alarms.AlarmMask.Active, context);
            
            // Check the local alarm state. When the state is non-zero there is a connection error
            // or the remote module indicated an active fault mask (may be overriden).
            return _state.AlarmState > 0;
        }
        #endregion
    }
}
