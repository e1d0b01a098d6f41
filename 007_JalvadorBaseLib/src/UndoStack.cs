using System;
using System.Collections.Generic;

namespace Jalvador.BaseLib {
    /// <summary>
    /// Records undo actions, optionally nested in groups. Nothing is recorded unless IsCollecting
    /// is true, and it starts false.
    /// </summary>
    public class UndoStack : NotifyPropertyChangedBase
    {
        public class UndoStackIsCollectingScope : IDisposable
        {
            private UndoStack _stack;
            public bool WasCollecting { get; private set; }

            /// <summary>
            /// Sets IsCollecting for the lifetime of the scope and restores the earlier value on
            /// Dispose, so scopes nest when disposed in reverse order.
            /// </summary>
            public UndoStackIsCollectingScope(bool isCollecting, UndoStack stack)
            {
                WasCollecting = stack.IsCollecting;
                _stack = stack;
                stack.IsCollecting = isCollecting;
            }
            public void Dispose()
            {
                _stack.IsCollecting = WasCollecting;
            }
        }

        private Stack<IUndoAction> _undoActions = new Stack<IUndoAction>();
        private Stack<IUndoAction> _redoActions = new Stack<IUndoAction>();
        /// <summary>
        /// Open groups; the top one receives new actions, and a closed group moves into its parent
        /// or onto _undoActions.
        /// </summary>
        private Stack<UndoGroup> _groups = new Stack<UndoGroup>();

        private bool _canUndo;
        private bool _canRedo;

        private bool _isCollecting;

        private IUndoAction _firstToUndo;
        private IUndoAction _firstToRedo;

        public bool CanUndo
        {
            get
            {
                return _canUndo;
            }
            private set
            {
                if (value != _canUndo)
                {
                    _canUndo = value;
                }
                NotifyPropertyChanged();
            }
        }

        public bool CanRedo
        {
            get
            {
                return _canRedo;
            }
            private set
            {
                if (value != _canRedo)
                {
                    _canRedo = value;
                }
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Toggles collection of undo information. This can be done to suspend recording during updates.
        /// </summary>
        public bool IsCollecting
        {
            get
            {
                return _isCollecting;
            }
            set
            {
                if (value != _isCollecting)
                {
                    _isCollecting = value;
                }
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// The action which would be undone next if Undo is called.
        /// </summary>
        public IUndoAction FirstToUndo
        {
            get
            {
                return _firstToUndo;
            }
            set
            {
                if (_firstToUndo != value)
                {
                    _firstToUndo = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// The action that would be redone next if Redo is called.
        /// </summary>
        public IUndoAction FirstToRedo
        {
            get
            {
                return _firstToRedo;
            }
            set
            {
                if (_firstToRedo != value)
                {
                    _firstToRedo = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// If the stack is collecting, opens a new group for recording a list of undoable actions.
        /// </summary>
        /// <param name="name">Name of the new group</param>
        /// <returns>True if the group was created</returns>
        public bool OpenGroup(string name)
        {
            if (_isCollecting)
            {
                _groups.Push(new UndoGroup(name));
            }
            // Returns false without pushing when not collecting, in which case CloseGroup must not
            // be called.
            return _isCollecting;
        }

        /// <summary>
        /// Opens a group that already exists, for appending actions to a group. Only works one time
        /// per group. If this group is already on the stack, attempting to open it will fail.
        /// </summary>
        /// <param name="undoGroup">Group to append actions to.</param>
        /// <returns>True if the group was pushed onto the stack.</returns>
        public bool OpenGroup(UndoGroup undoGroup)
        {
            if (_isCollecting)
            {
                // Compared by reference; pushing the same group twice would make closing it add
                // the group to itself.
                if (!_groups.Contains(undoGroup))
                {
                    _groups.Push(undoGroup);
                    return true;
                }
                return false;
            }
            return _isCollecting;
        }

        /// <summary>
        /// Closes the last opened group. Calls to CloseGroup must be properly nested with calls to OpenGroup.
        /// 
        /// If the added group is empty, discards it. If it is not empty, ands it to the previous
        /// group or the top-level stack.
        /// </summary>
        public void CloseGroup()
        {
            // An unmatched CloseGroup does nothing, and empty groups are dropped so no empty undo
            // step appears.
            if (_groups.Count > 0)
            {
                var lastGroup = _groups.Pop();
                if (!lastGroup.IsEmpty)
                {
                    if (_groups.Count > 0)
                    {
                        _groups.Peek().AddAction(lastGroup);
                    }
                    else
                    {
                        // AddAction clears redo and updates state; if collecting was turned off
                        // while the group was open, the group is dropped.
                        AddAction(lastGroup);
                    }
                }
            }
        }

        /// <summary>
        /// If collection is on, adds an action to the stack or to a group on the group stack.
        /// </summary>
        /// <param name="action"></param>
        public void AddAction(IUndoAction action)
        {
            if (!_isCollecting)
            {
                return;
            }
            // Any new action discards redo history, even one added to an open group.
            _redoActions.Clear();
            if (_groups.Count > 0)
            {
                // While a group is open, CanUndo does not change until the outermost group closes.
                _groups.Peek().AddAction(action);
            }
            else
            {
                _undoActions.Push(action);
            }
            UpdateState();
        }

        public event EventHandler StateUpdated;

        /// <summary>
        /// StateUpdated fires only when CanUndo or CanRedo flips, not when only the top actions
        /// change.
        /// </summary>
        private void UpdateState()
        {
            bool canUndo = CanUndo;
            bool canRedo = CanRedo;

            CanUndo = _undoActions.Count > 0;
            CanRedo = _redoActions.Count > 0;
            FirstToUndo = (_undoActions.Count == 0) ? null : _undoActions.Peek();
            FirstToRedo = (_redoActions.Count == 0) ? null : _redoActions.Peek();
            if ( canUndo != CanUndo || canRedo != CanRedo)
            {
                if (StateUpdated != null)
                {
                    StateUpdated(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Given an undo action from the top of the stack, undoes that action.
        ///
        /// Disables collection while this happens. If actions are recorded while undoing,
        /// the redo stack will be cleared.
        /// </summary>
        public void UndoLast()
        {
            // Undo is refused while any group is open, as that group is not on the undo stack yet.
            if (_groups.Count > 0)
            {
                return;
            }
            if (_undoActions.Count > 0)
            {
                bool wasCollecting = IsCollecting;
                try
                {
                    // Collecting is off during Undo so actions it triggers are not recorded; the
                    // finally restores the flag even if Undo throws.
                    IsCollecting = false;
                    var undoAction = _undoActions.Pop();
                    // If Undo throws, the action has already been popped and is not pushed onto
                    // the redo stack.
                    undoAction.Undo();
                    _redoActions.Push(undoAction);
                    UpdateState();
                }
                finally
                {
                    IsCollecting = wasCollecting;
                }
            }
        }

        /// <summary>
        /// Given an undo action from the top of the redo stack, redoes that action.
        ///
        /// Disables collection while this happens. If actions are recorded while undoing,
        /// the redo stack will be cleared.
        /// </summary>
        public void RedoLast()
        {
            if (_redoActions.Count > 0)
            {
                bool wasCollecting = IsCollecting;
                try
                {
                    // Returning inside try still runs the finally, which restores the unchanged
                    // flag.
                    if ( _groups.Count > 0)
                    {
                        return;
                    }
                    IsCollecting = false;
                    var redoAction = _redoActions.Pop();
                    redoAction.Redo();

                    _undoActions.Push(redoAction);
                    UpdateState();
                }
                finally
                {
                    IsCollecting = wasCollecting;
                }
            }

        }

        /// <summary>
        /// Clears the redo stack.
        /// </summary>
        public void ClearRedo()
        {
            _redoActions.Clear();
            UpdateState();
        }

        /// <summary>
        /// Clears both undo and redo.
        /// </summary>
        public void Clear()
        {
            // Open groups are kept; only the two history stacks are emptied.
            _redoActions.Clear();
            _undoActions.Clear();
            UpdateState();
        }

        /// <summary>
        /// Enumerates the undo action stack, the most recent action first.
        /// </summary>
        public IEnumerable<object> UndoActions
        {
            get
            {
                // Enumeration is lazy; changing the stack while enumerating throws
                // InvalidOperationException.
                foreach (object o in _undoActions)
                {
                    yield return o;
                }
            }
        }
    }
}
