using System;
using System.ComponentModel;

using Jalvador.BaseLib;
using Jalvador.SharedLibrary;

namespace Jalvador.DrivesLib.Models.Functions
{
    /// <summary>
    /// One state of a function of type T. Connect links it to the previous state (MoveBack), the
    /// next state (MoveNext; null completes the function) and the state an abort goes to.
    /// </summary>
    public abstract class FunctionState<T> : NotifyPropertyChangedBase, IFunctionState
        where T : Function
    {
        private IFunctionState _previous;
        private IFunctionState _next;
        private IFunctionState _abort;
        private string _description;
        private bool _wasAborted;
        private bool _isFinished;
        private bool _disposed;

        protected FunctionState(T owner)
            : this(owner, null)
        {
        }

        protected FunctionState(T owner, string description)
        {
            Owner = owner;
            _description = description;
            if (owner != null)
            {
                owner.AddState(this);
                owner.PropertyChanged += OnOwnerPropertyChanged;
            }
        }

        public T Owner { get; private set; }

        public void Connect(IFunctionState previous, IFunctionState next, IFunctionState abort)
        {
            _previous = previous;
            _next = next;
            _abort = abort;
        }

        /// <summary>
        /// False on the last state (no next state): the function ends with Finish there.
        /// </summary>
        public virtual bool CanMoveNext
        {
            get { return !IsBusy && !_isFinished && _next != null; }
        }

        public virtual bool CanMoveBack
        {
            get { return !IsBusy && _previous != null; }
        }

        public virtual bool IsBusy
        {
            get { return false; }
        }

        public bool WasAborted
        {
            get { return _wasAborted; }
        }

        public string Description
        {
            get { return _description; }
            set
            {
                if (_description != value)
                {
                    _description = value;
                    NotifyPropertyChanged("Description");
                }
            }
        }

        /// <summary>
        /// Called when the function switches to this state.
        /// </summary>
        public virtual void OnEnter(bool movingBack)
        {
        }

        /// <summary>
        /// Called before the function leaves this state; throwing keeps the function in it.
        /// </summary>
        public virtual void OnLeave(bool movingBack)
        {
        }

        protected virtual void OnOwnerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        public virtual void MoveNext()
        {
            OnLeave(false);
            if (_next == null)
            {
                Owner.Finish();
                return;
            }
            GoTo(_next, false);
        }

        public virtual void MoveBack()
        {
            OnLeave(true);
            GoTo(_previous, true);
        }

        /// <summary>
        /// Marks the state aborted and moves the function to the abort state (unless it is this one).
        /// </summary>
        public virtual void Abort()
        {
            _wasAborted = true;
            NotifyPropertyChanged("WasAborted");
            if (_abort != null && _abort != this)
            {
                try
                {
                    OnLeave(false);
                }
                catch (Exception ex)
                {
                    Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                }
                GoTo(_abort, false);
            }
        }

        public void Finish()
        {
            _isFinished = true;
            OnFinish();
            NotifyPropertyChanged("CanMoveNext");
        }

        /// <summary>
        /// Called when the function finishes in this state (the Finish button).
        /// </summary>
        public virtual void OnFinish()
        {
        }

        public void Restart()
        {
            _wasAborted = false;
            _isFinished = false;
            NotifyPropertyChanged("WasAborted");
            NotifyPropertyChanged("CanMoveNext");
        }

        /// <summary>
        /// The previous state, used when an automatic state is entered moving back.
        /// </summary>
        protected IFunctionState Previous
        {
            get { return _previous; }
        }

        /// <summary>
        /// The next state; null on the last one.
        /// </summary>
        protected IFunctionState Next
        {
            get { return _next; }
        }

        protected void GoTo(IFunctionState target, bool movingBack)
        {
            Owner.SwitchState(target);
            var state = target as FunctionState<T>;
            if (state != null)
            {
                state.OnEnter(movingBack);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing && Owner != null)
            {
                Owner.PropertyChanged -= OnOwnerPropertyChanged;
            }
        }

        public void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;
                Dispose(true);
            }
        }
    }
}
