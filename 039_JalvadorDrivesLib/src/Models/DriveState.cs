/*
 * Tracks six yes/no flags describing a drive's status and raises a property-change notification
 * only when a flag actually changes. Each flag has a public getter and a private setter, and the
 * matching Update method is the only public way to change it. IDriveState exposes just the getters
 * plus INotifyPropertyChanged. FunctionStateChangedArgs carries a new and an old IFunctionState to
 * event handlers.
 */
using System;
using Jalvador.BaseLib;
using System.ComponentModel;

namespace Jalvador.DrivesLib.Models
{
    /// <summary>
    /// Read-only contract: code that holds only this interface can observe and subscribe to the
    /// flags but cannot change them.
    /// </summary>
    public interface IDriveState : INotifyPropertyChanged
    {
        bool IsHighAuthority { get; }
        bool IsSON { get; }
        bool HasAlarm { get; }
        bool IsRestoringParameters { get; }
        bool IsConnected { get; }
        bool IsBootstrap { get; }
    }

    public class DriveState : NotifyPropertyChangedBase, IDriveState
    {
        public bool IsHighAuthority
        {
            get
            {
                return _isHighAuthority;
            }
            private set
            {
                // Guard against repeats: if an update reports true twice in a row, only the first
                // call raises a notification.
                if (_isHighAuthority != value)
                {
                    _isHighAuthority = value;
                    // The name is passed as a string literal, so it must be kept identical to the
                    // property name for bound listeners to match it.
                    NotifyPropertyChanged("IsHighAuthority");
                }
            }
        }

        public bool IsSON
        {
            get
            {
                return _isServoON;
            }
            private set
            {
                if (_isServoON != value)
                {
                    _isServoON = value;
                    // The notification uses the property name "IsSON", not the backing field name
                    // _isServoON.
                    NotifyPropertyChanged("IsSON");
                }
            }
        }

        public bool HasAlarm
        {
            get
            {
                return _hasAlarm;
            }
            private set
            {
                if (_hasAlarm != value)
                {
                    _hasAlarm = value;
                    NotifyPropertyChanged("HasAlarm");
                }
            }
        }


        public bool IsRestoringParameters
        {
            get
            {
                return _isRestoringParameters;
            }
            private set
            {
                if (_isRestoringParameters != value)
                {
                    _isRestoringParameters = value;
                    NotifyPropertyChanged("IsRestoringParameters");
                }
            }
        }

        public bool IsConnected
        {
            get
            {
                return _isConnected;
            }
            private set
            {
                if (_isConnected != value)
                {
                    _isConnected = value;
                    NotifyPropertyChanged("IsConnected");
                }
            }
        }

        public bool IsBootstrap
        {
            get
            {
                return _isBootstrap;
            }
            private set
            {
                if (_isBootstrap != value)
                {
                    _isBootstrap = value;
                    NotifyPropertyChanged("IsBootstrap");
                }
            }
        }

        /// <summary>
        /// Each Update method goes through the private setter, so the change check and the
        /// notification always apply.
        /// </summary>
        public void UpdateHighAuthority(bool newValue)
        {
            this.IsHighAuthority = newValue;
        }

        public void UpdateServoON(bool newValue)
        {
            this.IsSON = newValue;
        }

        public void UpdateAlarmStatus(bool newValue)
        {
            this.HasAlarm = newValue;
        }

        public void UpdateRestoringParameters(bool newValue)
        {
            this.IsRestoringParameters = newValue;
        }

        public void UpdateIsConnected(bool isConnected)
        {
            this.IsConnected = isConnected;
        }

        public void UpdateIsBootstrap(bool isBootstrap)
        {
            this.IsBootstrap = isBootstrap;
        }

        #region - - - - - - - - - - - - - - - - - - Variables - - - - - - - - - - - - - - - -
        /// <summary>
        /// All flags start false, so a new instance reports not connected and no alarm until an
        /// Update method is called.
        /// </summary>
        bool _isHighAuthority = false;
        bool _isServoON = false;
        bool _hasAlarm = false;
        bool _isRestoringParameters = false;
        bool _isConnected = false;
        bool _isBootstrap = false;
        #endregion
    }

    /// <summary>
    /// Both states are stored exactly as passed, with no null check, so handlers can compare the
    /// new state with the old one.
    /// </summary>
    public class FunctionStateChangedArgs : EventArgs
    {
        public FunctionStateChangedArgs(IFunctionState newState, IFunctionState oldState)
        {
            NewState = newState;
            OldState = oldState;
        }

        public IFunctionState NewState { get; private set; }
        public IFunctionState OldState { get; private set; }
    }
}
