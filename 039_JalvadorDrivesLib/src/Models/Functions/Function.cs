using System;
using System.Threading;

using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;

namespace Jalvador.DrivesLib.Models.Functions
{
    /// <summary>
    /// A function of a drive module made of connected states (see FunctionBuilder): the current
    /// state decides when the function may move on, back or abort.
    /// </summary>
    public abstract class Function : NotifyPropertyChangedBase, IFunction
    {
        private readonly Module _module;
        private readonly IFunctionState _initialState;
        private IFunctionState _currentState;
        private bool _isBusy;
        private bool _wasAborted;
        private bool _isFinished;
        private string _lastError;
        private IDisposable _driveWasReset;
        private readonly System.Collections.Generic.List<IFunctionState> _states = new System.Collections.Generic.List<IFunctionState>();

        protected Function(Module module, FunctionBuilder builder)
        {
            _module = module;
            _initialState = builder.Build(this);
            SwitchState(_initialState);
        }

        public Module Module
        {
            get { return _module; }
        }

        public virtual string HelpKeyword
        {
            get { return "MotionPerfect"; }
        }

        public IFunctionState CurrentState
        {
            get { return _currentState; }
        }

        public event EventHandler<FunctionStateChangeArgs> StateChanged;
        public event EventHandler<FunctionStateChangeArgs> StateChanging;
        public event EventHandler Completed;

        public bool CanMoveNext
        {
            get { return !IsBusy && _currentState != null && _currentState.CanMoveNext; }
        }

        public bool CanMoveBack
        {
            get { return !IsBusy && _currentState != null && _currentState.CanMoveBack; }
        }

        public bool IsBusy
        {
            get { return _isBusy || (_currentState != null && _currentState.IsBusy); }
            private set
            {
                if (_isBusy != value)
                {
                    _isBusy = value;
                    NotifyStateProperties();
                }
            }
        }

        public bool WasAborted
        {
            get { return _wasAborted; }
        }

        public bool HasError
        {
            get { return !string.IsNullOrEmpty(_lastError); }
        }

        public string LastError
        {
            get { return _lastError; }
            set
            {
                if (_lastError != value)
                {
                    _lastError = value;
                    NotifyPropertyChanged("LastError");
                    NotifyPropertyChanged("HasError");
                }
            }
        }

        /// <summary>
        /// Logs the error and keeps its message in LastError (HasError).
        /// </summary>
        public void PushError(Exception error)
        {
            Logger.LogMessage(LogMessageType.Error, error.Message, error);
            LastError = error.Message;
        }

        public void ClearErrors()
        {
            LastError = null;
        }

        public string StatusDescription
        {
            get { return _currentState != null ? _currentState.Description : null; }
        }

        /// <summary>
        /// The handle of a drive reset started by DriveReset; replacing it (or setting null) ends the
        /// previous reset.
        /// </summary>
        public IDisposable DriveWasReset
        {
            get { return _driveWasReset; }
            set
            {
                if (_driveWasReset != value)
                {
                    var old = _driveWasReset;
                    _driveWasReset = value;
                    if (old != null)
                    {
                        old.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Resets the drive; the reconnect after it is left to a later state (see DriveWasReset).
        /// </summary>
        public void DriveReset()
        {
            CancelableOperation.ExecuteInThread((oc) =>
            {
                DriveWasReset = Module.Drive.CtlReset(oc, Properties.Localizable.StrRestartDevice_);
            }, new SimpleCommunicationsContext(), 500);
        }

        public void MoveNext()
        {
            if (CanMoveNext)
            {
                _currentState.MoveNext();
            }
        }

        public void MoveBack()
        {
            if (CanMoveBack)
            {
                _currentState.MoveBack();
            }
        }

        public virtual void Abort()
        {
            _wasAborted = true;
            NotifyPropertyChanged("WasAborted");
            if (_currentState != null)
            {
                _currentState.Abort();
            }
        }

        /// <summary>
        /// Ends the function: the current state finishes and Completed is raised once.
        /// </summary>
        public void Finish()
        {
            if (_isFinished)
            {
                return;
            }
            _isFinished = true;
            if (_currentState != null)
            {
                _currentState.Finish();
            }
            Completed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Starts the function again from its first state.
        /// </summary>
        public void Restart()
        {
            _wasAborted = false;
            _isFinished = false;
            LastError = null;
            SwitchState(_initialState);
            if (_currentState != null)
            {
                _currentState.Restart();
            }
        }

        /// <summary>
        /// Runs an operation of the function on a background thread; IsBusy is true meanwhile and a
        /// failure other than a cancel is kept in LastError.
        /// </summary>
        public IBackgroundOperation BeginOperation(Action<ICommunicationsContext> operation)
        {
            IsBusy = true;
            var backgroundOperation = new BackgroundOperation();
            var thread = new Thread(() =>
            {
                try
                {
                    operation(backgroundOperation.Context);
                }
                catch (Exception ex)
                {
                    backgroundOperation.Error = ex;
                    if (!ex.IsCancel())
                    {
                        LastError = ex.Message;
                        Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                    }
                }
                finally
                {
                    IsBusy = false;
                    backgroundOperation.Done = true;
                }
            });
            thread.IsBackground = true;
            thread.Start();
            return backgroundOperation;
        }

        /// <summary>
        /// The handle BeginOperation returns: aborting cancels the operation's context.
        /// </summary>
        private sealed class BackgroundOperation : NotifyPropertyChangedBase, IBackgroundOperation
        {
            private bool _done;

            internal readonly SimpleCommunicationsContext Context = new SimpleCommunicationsContext();

            public bool Done
            {
                get { return _done; }
                internal set
                {
                    _done = value;
                    NotifyPropertyChanged("Done");
                }
            }

            public bool Aborted { get; private set; }

            public Exception Error { get; internal set; }

            public void Abort()
            {
                Aborted = true;
                Context.Cancel = true;
            }
        }

        /// <summary>
        /// Keeps the states of this function, to dispose them with it.
        /// </summary>
        internal void AddState(IFunctionState state)
        {
            _states.Add(state);
        }

        /// <summary>
        /// Makes newState the current state: StateChanging is raised before the switch, StateChanged
        /// after.
        /// </summary>
        internal void SwitchState(IFunctionState newState)
        {
            var oldState = _currentState;
            StateChanging?.Invoke(this, new FunctionStateChangeArgs(newState, oldState));
            if (oldState != null)
            {
                oldState.PropertyChanged -= OnStatePropertyChanged;
            }
            _currentState = newState;
            if (newState != null)
            {
                newState.PropertyChanged += OnStatePropertyChanged;
            }
            StateChanged?.Invoke(this, new FunctionStateChangeArgs(newState, oldState));
            NotifyPropertyChanged("CurrentState");
            NotifyPropertyChanged("StatusDescription");
            NotifyStateProperties();
        }

        private void OnStatePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Description")
            {
                NotifyPropertyChanged("StatusDescription");
            }
            else
            {
                NotifyStateProperties();
            }
        }

        private void NotifyStateProperties()
        {
            NotifyPropertyChanged("IsBusy");
            NotifyPropertyChanged("CanMoveNext");
            NotifyPropertyChanged("CanMoveBack");
        }

        public virtual void Dispose()
        {
            DriveWasReset = null;
            if (_currentState != null)
            {
                _currentState.PropertyChanged -= OnStatePropertyChanged;
                _currentState = null;
            }
            foreach (var state in _states)
            {
                state.Dispose();
            }
            _states.Clear();
        }
    }
}
