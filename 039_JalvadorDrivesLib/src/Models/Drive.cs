/*
 * Drive module that forwards control operations to an IDriveControl master: initialize, reset,
 * reconnect, firmware load and send, file transfer, bootstrap and memory reads. It also holds an
 * error list and a store of named objects for its components. DisablePushError is a scope object
 * that silences PushError during a reconnect or bootstrap and restores the earlier setting when
 * disposed. Reset and bootstrap refuse to run while the servo is on. DisposeInternal clears
 * attached objects and releases the drive from its master, then disposes the base, the data link
 * and the state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.DrivesLib.Models
{
    public class Drive : Module
    {
        /// <summary>
        /// It saves the previous _disablePushError value and restores it on Dispose, so nested
        /// scopes unwind to the outer setting. An optional unlock handle is disposed before the
        /// flag is restored.
        /// </summary>
        class DisablePushError: IDisposable
        {
            bool _oldValue;
            Drive _instance;
            IDisposable _unlock;

            public DisablePushError(Drive instance, IDisposable unlock = null)
            {
                _instance = instance;
                _oldValue = _instance._disablePushError;
                _instance._disablePushError = true;
                _unlock = unlock;
            }
            public void Dispose()
            {
                // Dispose nulls both references, so a second call neither disposes the handle
                // again nor restores the flag again.
                if (_unlock != null)
                {
                    _unlock.Dispose();
                    _unlock = null;
                }
                if(_instance != null)
                {
                    _instance._disablePushError = _oldValue;
                    _instance = null;
                }
            }
        }
        protected ModuleState _state;
        private IDriveControl _master;
        private driveData_t _driveDataSource;
        private IDriveResetBehaviour _resetBehaviour;
        public Drive(IDataLink connection, driveData_t driveData, DriveLoader driveLoader, IDriveControl master, ModuleState driveState,
            IComponentFactory componentFactory, Func<module_t, bool> isModuleSupportedCheck,
            int ioTimeout, int pollMonitorsTimeoutMs, string fwVersion, string productName, IDriveResetBehaviour resetBehaviour = null)
            : base(-1, connection, driveData.Module, driveData, driveLoader, driveState, componentFactory, null, 
                   isModuleSupportedCheck, ioTimeout, pollMonitorsTimeoutMs, null, fwVersion)
        {
            _driveDataSource = driveData;
            _state = driveState;
            _master = master;
            ProductName = productName;
            // Without an explicit behaviour, the shared DriveResetBehaviourWaitOnOff instance is
            // used for resets, reset waits and firmware sends.
            _resetBehaviour = resetBehaviour ?? Singleton<DriveResetBehaviourWaitOnOff>.Instance;
        }

        protected override void DisposeInternal()
        {
            // Attached objects are disposed first, then the master releases this drive, and only
            // after that do the base and the data link go away.
            ClearAttachedObjects();
            if (_master != null)
            {
                _master.Release(this);
                _master = null;
            }
            base.DisposeInternal();
            DisposeDataLink();
            if (_state != null)
            {
                _state.Dispose();
                _state = null;
            }
        }
        private bool _disablePushError;
        public virtual void CtrlInitialize(ICommunicationsContext context, uint address)
        {
           _master.Initialize(this, address, _state, FirmwareVersion, context);
        }
        public virtual IDisposable CtlReset(ICommunicationsContext context, string processDisplayName)
        {
            // While the servo is on, this throws instead of resetting. Otherwise the caller
            // receives the handle the master returns.
            return State.IsSON ? 
                throw new InvalidOperationException(Properties.Localizable.StrCanNotPerformAResetWhileServoIsON_) :
                _master.DriveReset(this, _resetBehaviour, processDisplayName, context);
        }
        public virtual bool CtrlCanReset
        {
            get
            {
                // Without a master, reset is not available.
                return _master == null ? false : _master.SupportsReset(this);
            }
        }
        public IDisposable WaitForReset(ICommunicationsContext context)
        {
            // Without a master, the caller gets null instead of a wait handle.
            return _master == null ? null : _resetBehaviour.WaitForReset(this, _master, context);
        }
        public virtual void CtlReconnect(ICommunicationsContext context)
        {
            // Errors pushed during the reconnect are dropped, because PushError returns while the
            // flag is set.
            using(new DisablePushError(this))
                _master.DriveReconnect(this, context);
        }
        public virtual IDriveFirmwareFile CtlLoadFirmware(bool isDSP, string path, ICommunicationsContext context)
        {
            return _master.DriveLoadFirmware(this, path, context);
        }
        public virtual void CtlSendFirmware(IDriveFirmwareFile file, string fileOnDevice, string password, Action loadCompleted, bool deviceNeedsRestart, ICommunicationsContext context)
        {
            _master.DriveSendFirmware(this, file, fileOnDevice, password, loadCompleted, deviceNeedsRestart, _resetBehaviour, context);
        }

        public virtual void CtlTransferFile(string remoteFileName, string localFileName, ICommunicationsContext oc)
        {
            _master.DriveTransferFile(this, remoteFileName, localFileName, oc);
        }
        public virtual IDisposable CtlBootstrap(ICommunicationsContext context, string displayText)
        {
            // The master's bootstrap handle is wrapped, so pushed errors stay silenced until the
            // caller disposes the returned object. Disposing it disposes the master's handle and
            // then restores the flag.
            return State.IsSON ? throw new InvalidOperationException(Properties.Localizable.StrCanNotPutDriveIntoBOOTSTRAPModeWhileServoIsON_) :
                new DisablePushError(this, _master.DriveBootstrap(this, context, displayText));
        }
        public virtual uint CtlAddress()
        {
            return _master.Address(this);
        }

        public virtual Stream CtlBeginReadMemoryBlock(uint address, uint size, uint max_size, ICommunicationsContext context)
        {
            return _master.DriveBeginReadMemoryBlock(this, address, size, max_size, context);
        }

        public driveData_t DriveData
        {
            get
            {
                return _driveDataSource;
            }
        }
        public string ProductName { get; }

        #region error management
        private object _errorLock = new object();
        private List<Exception> _errors = new List<Exception>();
        public void PushError(Exception error)
        {
            // Inside a DisablePushError scope the error is dropped. Otherwise it is logged and
            // stored, and HasError, LastError and ErrorPushed notifications are raised outside the
            // lock.
            if (_disablePushError) return;
            Logger.LogMessage(LogMessageType.Error, error.Message, error);
            lock (_errorLock)
            {
                _errors.Add(error);
            }
            NotifyPropertyChanged("HasError");
            NotifyPropertyChanged("LastError");
            OnErrorPushed();
        }
        public bool HasError
        {
            get
            {
                lock (_errorLock)
                {
                    return _errors.Any();
                }
            }
        }
        public void ClearErrors()
        {
            lock (_errorLock)
            {
                _errors.Clear();
            }
            NotifyPropertyChanged("HasError");
            NotifyPropertyChanged("LastError");
        }
        public string GetLastError(out Exception ex)
        {
            lock (_errorLock)
            {
                ex = _errors.LastOrDefault();
                // LastError takes _errorLock again on the same thread, which works because a C#
                // lock is re-entrant.
                return LastError;
            }
        }
        public string LastError
        {
            get
            {
                lock (_errorLock)
                {
                    // The text is built from the messages of all stored errors with a newline
                    // separator, not only from the latest error.
                    return _errors.Format(Environment.NewLine, e => e.Message);
                }
            }
        }
        public void GetErrors(IList<string> list, bool reverseOrder)
        {
            lock (_errorLock)
            {
                foreach (var error in _errors)
                {
                    // With reverseOrder, each message is inserted at the front, so the newest
                    // comes first; errors A then B give B, A.
                    if (!reverseOrder) list.Add(error.Message);
                    else list.Insert(0, error.Message);
                }
            }
        }
        public event EventHandler ErrorPushed;
        private void OnErrorPushed()
        {
            if (ErrorPushed != null)
                ErrorPushed(this, EventArgs.Empty);
        }
        #endregion
        #region shared option flags
        private Dictionary<string, object> _attatchedObjects = new Dictionary<string, object>();
        private object _attachedObjectsLock = new object();
        public object GetAttachedObject(string name)
        {
            lock (_attachedObjectsLock)
            {
                object ao;
                _attatchedObjects.TryGetValue(name, out ao);
                return ao;
            }
        }
        /// <summary>
        /// If name is absent, value is stored and null is returned. If the stored object equals
        /// comparand, it is replaced. When the name was present, the previous object is returned,
        /// so a caller can tell whether the swap happened by comparing the result with comparand.
        /// </summary>
        public object CompareExchangeAttachedObject(string name, object comparand, object value)
        {
            lock (_attachedObjectsLock)
            {
                object ao = null;
                if (!_attatchedObjects.TryGetValue(name, out ao))
                {
                    _attatchedObjects[name] = ao = value;
                    return null;
                }
                else if (ao.Equals(comparand))
                {
                    _attatchedObjects[name] = value;
                }
                return ao;
            }
        }
        public void SetAttachedObject(string name, object obj)
        {
            lock (_attachedObjectsLock)
            {
                // Passing null removes an existing entry. A null for a name that is not present
                // still stores a null entry.
                if (obj == null && _attatchedObjects.ContainsKey(name))
                {
                    _attatchedObjects.Remove(name);
                    return;
                }
                _attatchedObjects[name] = obj;
            }
        }
        private void ClearAttachedObjects()
        {
            // Only values that implement IDisposable are disposed, and then the dictionary is
            // emptied.
            foreach (var i in _attatchedObjects.Values.Select(ao => new { dao = ao as IDisposable }).Where(a => a.dao != null).Select(a => a.dao))
            {
                i.Dispose();
            }
            _attatchedObjects.Clear();
        }
        #endregion
    }
}
