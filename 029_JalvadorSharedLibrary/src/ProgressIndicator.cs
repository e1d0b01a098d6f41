/*
 * Holds a progress bar's visibility, indeterminate mode and percentage, raising a property change
 * on each real change, and keeps a log of messages tagged with display targets. Callers save the
 * bar with PushState and give the returned id to PopState; a saved state is restored only once
 * every state pushed after it has also been popped. Logging sets LastMessage, appends to the log
 * under a lock, then raises MessageLogged and MessageLoggedDisplayTarget; ClearLog empties both
 * and raises LogCleared.
 */
namespace Jalvador.SharedLibrary
{
    using BaseLib;
    using Properties;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class ProgressIndicator : NotifyPropertyChangedBase, IProgressIndicator
    {
        public ProgressIndicator()
        {
            LastMessageDisplayTarget = new LastMessageDisplayTarget(this);
            LastMessageDisplayTarget.MessageChanged += LastMessageDisplayTarget_MessageChanged;
        }

        /// <summary>
        /// Re-raises a change for the LastMessageDisplayTarget property whenever its message
        /// changes, so bindings read it again.
        /// </summary>
        private void LastMessageDisplayTarget_MessageChanged(object arg1, LastMessageDisplayTarget.MessageChangeEventArg arg2)
        {
            NotifyPropertyChanged(nameof(LastMessageDisplayTarget));
        }

        /// <summary>
        /// Snapshot taken at push time; PopState sets _isReadyToRestore to mark entries that may be
        /// dropped once all entries above them are marked too.
        /// </summary>
        private class State
        {
            public bool _isReadyToRestore;
            public bool _isVisible;
            public bool _isIndeterminate;
            public double _percentage;

            public State(ProgressIndicator progress)
            {
                _isReadyToRestore = false;
                _isVisible = progress.IsVisible;
                _isIndeterminate = progress.IsIndeterminate;
                _percentage = progress.Percentage;
            }

            public void Restore(ProgressIndicator progress)
            {
                progress.IsVisible = _isVisible;
                progress.IsIndeterminate = _isIndeterminate;
                progress.Percentage = _percentage;
            }
        }

        private object _stateLock = new object();
        private List<State> _states = new List<State>();

        /// <summary>
        /// The id is the list index, and entries are removed only from the end, so an index can be
        /// handed out again after the entries above it are gone.
        /// </summary>
        public int PushState()
        {
            lock (_stateLock)
            {
                _states.Add(new State(this));
                return _states.Count - 1; // Id is the index of the item we just added
            }
        }

        public void PopState(int id)
        {
            lock (_stateLock)
            {
                // Check id argument
                int count = _states.Count;
                // Only ids outside the current list range throw; popping an id that is still
                // present a second time just marks it again.
                if (id < 0 || id >= count)
                    throw new ArgumentException(Localizable.StrIncorrectStateId, "id");

                // Mark state to be restored later
                _states[id]._isReadyToRestore = true;

                // Restore obsolete states, starting from end
                int index = count;
                State toRestore = null;
                // With ids 0, 1 and 2 pushed, PopState(1) marks entry 1 but stops at the unmarked
                // entry 2, so nothing changes; PopState(2) then removes 2 and 1 and restores entry
                // 1, the values from before PushState returned 1.
                while (index > 0 && _states[index - 1]._isReadyToRestore)
                {
                    toRestore = _states[--index];
                    _states.RemoveAt(index);
                }

                // Restore progress
                if (toRestore != null)
                    toRestore.Restore(this);
            }
        }
        
        #region IProgressIndicator implementation

        private bool _isVisible;
        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                // The setters skip notification when the value is unchanged, so restoring a State
                // that matches the current values raises no events.
                if (_isVisible == value)
                    return;
                _isVisible = value;
                NotifyPropertyChanged(nameof(IsVisible));
            }
        }

        /// <summary>
        /// Starts true while visibility and percentage start at their defaults of false and zero.
        /// </summary>
        private bool _isIndeterminate = true;
        public bool IsIndeterminate
        {
            get { return _isIndeterminate; }
            set
            {
                if (_isIndeterminate == value)
                    return;
                _isIndeterminate = value;
                NotifyPropertyChanged(nameof(IsIndeterminate));
            }
        }

        private double _percentage;
        public double Percentage
        {
            get { return _percentage; }
            set
            {
                if (_percentage == value)
                    return;
                _percentage = value;
                NotifyPropertyChanged(nameof(Percentage));
            }
        }

        class LogItem
        {
            public readonly string _message;
            public readonly MessageDisplayTarget _displayTarget;

            public LogItem(string msg, MessageDisplayTarget displayTarget)
            {
                _message = msg;
                _displayTarget = displayTarget;
            }
        }

        private List<LogItem> _messageLog = new List<LogItem>();
        public string[] MessageLog
        {
            get
            {
                // The log is locked on the list itself here, in LogMessage and in ClearLog;
                // readers get a copied array, not the live list.
                lock (_messageLog)
                {
                    return _messageLog.Select(item => item._message).ToArray();
                }
            }
        }

        public string[] GetMessageLogForDisplayTarget(MessageDisplayTarget displayTarget)
        {
            lock (_messageLog)
            {
                // An item matches only when its target has every bit set in displayTarget, so a
                // request combining several flags returns only items carrying all of them.
                return _messageLog.Where(item => (item._displayTarget & displayTarget) == displayTarget)
                    .Select(item => item._message)
                    .ToArray();
            }
        }

        private string _lastMessage = string.Empty;
        public string LastMessage
        {
            get { return _lastMessage; }
            private set
            {
                if (_lastMessage == value)
                    return;
                _lastMessage = value;
                NotifyPropertyChanged(nameof(LastMessage));
            }
        }
        public LastMessageDisplayTarget LastMessageDisplayTarget { get; }

        public void LogMessage(string message)
        {
            LogMessage(message, MessageDisplayTarget.All);
        }

        public void LogMessage(string message, MessageDisplayTarget displayTarget)
        {
            // LastMessage is set before taking the lock, and the events fire after it is released,
            // so handlers run without holding it.
            LastMessage = message;
            lock (_messageLog)
            {
                _messageLog.Add(new LogItem(message, displayTarget));
            }

            OnMessageLogged(message, displayTarget);
        }
        public event Action<string> MessageLogged;

        private void OnMessageLogged(string message, MessageDisplayTarget displayTarget)
        {
            MessageLogged?.Invoke(message);
            MessageLoggedDisplayTarget?.Invoke(message, displayTarget);
        }

        public void LogMessage(string format, params object[] args)
        {
            LogMessage(MessageDisplayTarget.All, format, args);
        }

        public void LogMessage(MessageDisplayTarget displayTarget, string format, params object[] args)
        {
            // String.Format throws FormatException when format refers to an index beyond args.
            LogMessage(String.Format(format, args), displayTarget);
        }

        public event Action<string, MessageDisplayTarget> MessageLoggedDisplayTarget;

        public void ClearLog()
        {
            LastMessage = string.Empty;
            lock (_messageLog)
            {
                _messageLog.Clear();
            }
            // Raised after the list is emptied and LastMessage is reset.
            LogCleared?.Invoke();
        }

        public event Action LogCleared;

        #endregion
    }
}
