/*
 * Tracks a drive module's status flags and masks in a tree, where a parent state pushes each
 * change down to its child states and reports values rolled up from them. Each setter stores the
 * new value, copies it to every child while child notifications are suppressed, then raises one
 * PropertyChanged for itself. Getters combine the state's own field with the children's: an
 * OR-like rule for flags such as alarms or restart needs, and an AND-like rule for connected,
 * ready, disabled and the access mask. A change a child raises on its own is re-raised by the
 * parent, and Dispose detaches the children.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Jalvador.BaseLib;
using Jalvador.SharedLibrary;

namespace Jalvador.DrivesLib.Models
{
    public class ModuleState : NotifyPropertyChangedBase, IModuleState, IDisposable
    {
        /// <summary>
        /// Children created by AddChildState; each receives parent changes and feeds into the
        /// parent's getters.
        /// </summary>
        private List<ModuleState> _childStates = new List<ModuleState>();

        private bool _isHighAuthority;
        private int _currentAccessMask;
        private bool _isServoON;
        private int _alarmState;
        private bool _isRestoringParameters;
        private bool _needRestart;
        private bool _isConnected;
        private bool _isBootstrap;
        private bool _isReady;
        private bool _isDisabled;

        /// <summary>
        /// Scope object that turns on _suppressChildEvents and restores the previous value on
        /// Dispose, so nested scopes from recursive setters leave the flag as they found it; a
        /// second Dispose does nothing because _state is cleared.
        /// </summary>
        private class ChildEventsSuppress : IDisposable
        {
            private bool _oldValue;
            private ModuleState _state;

            public ChildEventsSuppress(ModuleState state)
            {
                _state = state;
                _oldValue = _state._suppressChildEvents;
                _state._suppressChildEvents = true;
            }

            public void Dispose()
            {
                if (_state != null)
                {
                    _state._suppressChildEvents = _oldValue;
                    _state = null;
                }
            }
        }

        /// <summary>
        /// While true, OnChildStatePropertyChanged ignores child notifications; without it, each
        /// child setter would make the parent re-raise the same property once per child before its
        /// own notification.
        /// </summary>
        private bool _suppressChildEvents = false;
        private IDisposable SuppressChildEvents()
        {
            return new ChildEventsSuppress(this);
        }

        public bool IsHighAuthority
        {
            // True when this state or any descendant is high authority, since children are checked
            // through their property and so recursively.
            get => _isHighAuthority || _childStates.Any(s => s.IsHighAuthority);
            private set
            {
                // The push-down runs only when this state's own field changes, so children that
                // differ from an unchanged parent are not reset by setting the same value again;
                // every setter below follows the same pattern.
                if (_isHighAuthority != value)
                {
                    _isHighAuthority = value;
                    using (SuppressChildEvents())
                    {
                        foreach (ModuleState state in _childStates)
                        {
                            state.IsHighAuthority = value;
                        }
                    }
                    NotifyPropertyChanged(nameof(IsHighAuthority));
                }
            }
        }

        public int CurrentAccessMask {
            get
            {
                int res = _currentAccessMask;
                // Bitwise AND of the own mask and all descendant masks, so only bits granted
                // everywhere remain, e.g. own 0b1110 and a child 0b0111 give 0b0110; with no
                // children the own mask is returned.
                res = _childStates.Aggregate(res, (r, s) => r & s.CurrentAccessMask);
                return res;
            }
            private set
            {
                if (_currentAccessMask != value)
                {
                    _currentAccessMask = value;
                    using (SuppressChildEvents())
                    {
                        foreach (ModuleState state in _childStates)
                        {
                            state.CurrentAccessMask = value;
                        }
                    }
                    NotifyPropertyChanged(nameof(CurrentAccessMask));
                }
            }
        }

        public bool IsSON
        {
            // Unlike most getters, children are checked through their _isServoON field, so only
            // the direct children's own values count, not grandchildren.
            get => _isServoON || _childStates.Any(s => s._isServoON == true);
            private set
            {
                if (_isServoON != value)
                {
                    _isServoON = value;
                    using (SuppressChildEvents())
                    {
                        foreach (ModuleState state in _childStates)
                        {
                            state.IsSON = value;
                        }
                    }
                    NotifyPropertyChanged(nameof(IsSON));
                }
            }
        }
        public bool IsReady
        {
            // Every direct child must have its own _isReady set; with no children All is true and
            // the result is just _isReady, and grandchildren are not consulted.
            get => _isReady && _childStates.All(s => s._isReady == true);
            private set
            {
                if (_isReady != value)
                {
                    _isReady = value;
                    using (SuppressChildEvents())
                    {
                        foreach (ModuleState state in _childStates)
                        {
                            state.IsReady = value;
                        }
                    }
                    NotifyPropertyChanged(nameof(IsReady));
                }
            }
        }
        public bool IsDisabled
        {
            // Disabled only if this state and the own field of every direct child are set; deeper
            // levels are ignored.
            get => _isDisabled && _childStates.All(s => s._isDisabled == true);
            private set
            {
                if (_isDisabled != value)
                {
                    _isDisabled = value;
                    using (SuppressChildEvents())
                    {
                        foreach (ModuleState state in _childStates)
                        {
                            state.IsDisabled = value;
                        }
                    }
                    NotifyPropertyChanged(nameof(IsDisabled));
                }
            }
        }
        public int AlarmState
        {
            // Alarm bits are ORed across the whole subtree, e.g. own 0 with children 1 and 4 gives
            // 5.
            get => _alarmState | _childStates.Aggregate(0, (acc, state) => acc | state.AlarmState);
            private set
            {
                if (_alarmState != value)
                {
                    _alarmState = value;
                    using (SuppressChildEvents())
                    {
                        foreach (ModuleState state in _childStates)
                        {
                            state.AlarmState = value;
                        }
                    }
                    NotifyPropertyChanged(nameof(AlarmState));
                }
            }
        }

        public bool IsRestoringParameters
        {
            get => _isRestoringParameters || _childStates.Any(s => s.IsRestoringParameters == true);
            private set
            {
                if (_isRestoringParameters != value)
                {
                    _isRestoringParameters = value;
                    using (SuppressChildEvents())
                    {
                        foreach (ModuleState state in _childStates)
                        {
                            state.IsRestoringParameters = value;
                        }
                    }
                    NotifyPropertyChanged(nameof(IsRestoringParameters));
                }
            }
        }

        public bool NeedRestart
        {
            get => _needRestart || _childStates.Any(s => s.NeedRestart == true);
            private set
            {
                if (_needRestart != value)
                {
                    _needRestart = value;
                    using (SuppressChildEvents())
                    {
                        foreach (ModuleState state in _childStates)
                        {
                            state.NeedRestart = value;
                        }
                    }
                    NotifyPropertyChanged(nameof(NeedRestart));
                }
            }
        }

        public bool IsConnected
        {
            get
            {
                // Connected only if this state and every descendant is, so one disconnected child
                // makes the parent report false.
                return _isConnected && _childStates.All(s => s.IsConnected == true);
            }
            private set
            {
                if (_isConnected != value)
                {
                    _isConnected = value;
                    using (SuppressChildEvents())
                    {
                        foreach (ModuleState state in _childStates)
                        {
                            state.IsConnected = value;
                        }
                    }
                    NotifyPropertyChanged(nameof(IsConnected));
                }
            }
        }

        public bool IsBootstrap
        {
            get => _isBootstrap || _childStates.Any(s => s.IsBootstrap == true);
            private set
            {
                if (_isBootstrap != value)
                {
                    _isBootstrap = value;
                    using (SuppressChildEvents())
                    {
                        foreach (ModuleState state in _childStates)
                        {
                            state.IsBootstrap = value;
                        }
                    }
                    NotifyPropertyChanged(nameof(IsBootstrap));
                }
            }
        }

        /// <summary>
        /// A new child starts with all flags false and masks 0 and does not take the parent's
        /// current values, so the parent reports IsConnected, IsReady and IsDisabled as false and
        /// CurrentAccessMask as 0 until the child is updated.
        /// </summary>
        public ModuleState AddChildState()
        {
            ModuleState state = new ModuleState();
            _childStates.Add(state);
            state.PropertyChanged += OnChildStatePropertyChanged;

            return state;
        }

        private void OnChildStatePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The flag belongs to this parent, so only notifications caused by its own push-down
            // are dropped; a child updated directly still reaches the parent.
            if (!_suppressChildEvents)
            {
                // A child's change to any rolled-up property raises the same notification on the
                // parent.
                if (e.PropertyName == nameof(IsHighAuthority) ||
                    e.PropertyName == nameof(CurrentAccessMask) ||
                    e.PropertyName == nameof(IsSON) ||
                    e.PropertyName == nameof(AlarmState) ||
                    e.PropertyName == nameof(IsRestoringParameters) ||
                    e.PropertyName == nameof(IsConnected) ||
                    e.PropertyName == nameof(IsBootstrap) ||
                    e.PropertyName == nameof(NeedRestart) ||
                    e.PropertyName == nameof(IsReady) ||
                    e.PropertyName == nameof(IsDisabled))
                {
                    NotifyPropertyChanged(e.PropertyName);
                }
            }
        }

        /// <summary>
        /// Only unhooks and forgets the children without disposing them; afterwards getters use
        /// this state's own fields alone.
        /// </summary>
        public void Dispose()
        {
            foreach (ModuleState child in _childStates)
            {
                child.PropertyChanged -= OnChildStatePropertyChanged;
            }
            _childStates.Clear();
        }

        /// <summary>
        /// Sets authority before the mask, raising up to two notifications; the mask defaults to 0,
        /// so a call with only newValue clears the mask.
        /// </summary>
        public void UpdateHighAuthority(bool newValue, int mask = 0)
        {
            IsHighAuthority = newValue;
            CurrentAccessMask = mask;
        }

        public void UpdateServoON(bool newValue)
        {
            IsSON = newValue;
        }

        /// <summary>
        /// Replaces the whole alarm value of this state and of its children rather than merging
        /// bits.
        /// </summary>
        public void UpdateAlarmStatus(int newValue)
        {
            AlarmState = newValue;
        }

        public void UpdateRestoringParameters(bool newValue)
        {
            IsRestoringParameters = newValue;
        }

        public void UpdateNeedRestart(bool newValue)
        {
            NeedRestart = newValue;
        }

        public void UpdateIsConnected(bool isConnected)
        {
            IsConnected = isConnected;
        }

        public void UpdateIsBootstrap(bool isBootstrap)
        {
            IsBootstrap = isBootstrap;
        }

        public void UpdateIsReady(bool isReady)
        {
            IsReady = isReady;
        }

        public void UpdateIsDisabled(bool isDisabled)
        {
            IsDisabled = isDisabled;
        }
    }
}
