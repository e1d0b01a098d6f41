/*
 * Drive-state component that watches a list of info fields and an optional restart-required field.
 * Initialize subscribes to each drive-state field's PropertyChanged and starts a poller over the
 * values the fields monitor. A "Value" change then runs UpdateDriveState, which passes the whole
 * list to the subclass's UpdateDriveStateCore. UpdateNeedsRestart reads the restart field on
 * demand and passes it to UpdateNeedRestartState. Dispose unhooks the handlers and disposes the
 * poller under the same lock that Initialize takes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Jalvador.CommunicationsLibrary;
using Jalvador.DrivesLib.Properties;
using SharedLibrary = Jalvador.SharedLibrary;
namespace Jalvador.DrivesLib.Models
{
    public abstract class Component_State : DriveComponent
    {
        private IInfoField _needRestartState;
        private List<IInfoField> _driveStates = new List<IInfoField>();
        protected abstract void UpdateDriveStateCore(IEnumerable<IInfoField> driveStates);
        protected abstract void UpdateNeedRestartState(IInfoField needRestartState);
        private DriveObjectPoller _driveStatePoller;
        private int _pollMonitorTimeoutMS;
        /// <summary>
        /// These are re-entrancy guards: while an update is running, a second call to the same
        /// update method returns at once.
        /// </summary>
        private bool _updatingDriveState;
        private bool _updatingNeedRestart;
        public override string HelpKeyword { get { return "MotionPerfect"; } }
        public Component_State(Module module, IEnumerable<IInfoField> driveStates
            , InfoField needRestartState, int pollMonitorTimeoutMS, SharedLibrary.AsyncActionHelper asyncHelper)
            : base(Localizable.StrState, module, 0, asyncHelper)
        {
            _pollMonitorTimeoutMS = pollMonitorTimeoutMS;
            // A null driveStates leaves the list empty, so Initialize creates no poller and
            // DriveState returns null.
            if (driveStates != null)
                _driveStates.AddRange(driveStates);
            _needRestartState = needRestartState;
        }
        public override bool Initialize()
        {
            if (!_isInitialized)
            {
                lock(_driveStates)
                {
                    // With no drive-state fields, _driveStatePoller stays null, and Dispose checks
                    // for that.
                    if (_driveStates.Any())
                    {
                        List<DriveValue> lst = new List<DriveValue>();
                        foreach(var s in _driveStates)
                        {
                            s.PropertyChanged += OnDriveStateChanged;
                            // Each field adds the values it wants polled to lst, which becomes the
                            // poller's monitor list.
                            s.AddToMonitorList(lst);
                        }
                        _driveStatePoller = new DriveObjectPoller(lst, Module.DataLink, Module.State,
                            RalvaToObjectPollerPriority.Normal, _pollMonitorTimeoutMS);
                    }
                }
            }
            return base.Initialize();
        }

        void OnDriveStateChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a Value change from a field still held here triggers an update, so events after
            // Dispose clears the list are ignored.
            if (e.PropertyName == "Value" && _driveStates.Contains(sender))
            {
                UpdateDriveState(false, null);
            }
        }
        public override void Dispose()
        {
            lock(_driveStates)
            {
                foreach (var ds in _driveStates)
                    ds.PropertyChanged -= OnDriveStateChanged;
                _driveStates.Clear();
                if (_driveStatePoller != null)
                {
                    _driveStatePoller.Dispose();
                    _driveStatePoller = null;
                }
            }
            base.Dispose();
        }
        public override T AcceptModuleVisitor<T>(IComponentVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }
        public void UpdateDriveState(bool force, ICommunicationsContext oc)
        {
            if (_updatingDriveState) return;
            try
            {
                _updatingDriveState = true;
                if (force)
                {
                    // A forced update reads every field through oc first; otherwise the subclass
                    // gets the last polled values.
                    foreach (var ds in _driveStates)
                        ds.ReadValue(oc);
                }
                UpdateDriveStateCore(_driveStates);
            }
            catch (Exception)
            {
                // Exceptions from reading or from UpdateDriveStateCore are swallowed, and the
                // finally block still clears the guard.
                return;
            }
            finally
            {
                _updatingDriveState = false;
            }
        }

        public void UpdateNeedsRestart(ICommunicationsContext oc)
        {
            // No restart field was supplied, so there is nothing to read.
            if (_needRestartState == null)
                return;
            if (_updatingNeedRestart) return;
            try
            {
                _updatingNeedRestart = true;
                _needRestartState.ReadValue(oc);
                UpdateNeedRestartState(_needRestartState);
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                _updatingNeedRestart = false;
            }
        }

        public IInfoField DriveState
        {
            get
            {
                // Returns the first drive-state field, or null when none were given.
                return _driveStates.FirstOrDefault();
            }
        }
    }
}
