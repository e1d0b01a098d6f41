/*
 * Runs undoable actions against a shared context and keeps undo and redo stacks, each capped at
 * 2000 entries with the oldest dropped first. ExecuteAction, ExecuteUndo and ExecuteRedo all go
 * through one guarded private path, which pushes the action onto the target stack only if it
 * succeeds. BeginUndoGroup and EndUndoGroup collect actions reported through OnActionExecuted into
 * one group entry, and while a group is open the guarded path runs nothing. A successful new
 * action or a committed group clears the redo stack.
 */
using System;
using System.Collections.Generic;
using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary
{
    public class UndoManager<T> : NotifyPropertyChangedBase
    {
        private const uint UNDO_STACK_SIZE = 2000;
        /// <summary>
        /// Set while an action runs, so reentrant calls are refused and OnActionExecuted ignores
        /// actions reported during that time.
        /// </summary>
        private bool _executingAction = false;
        private List<IUndoableAction<T>> _undoStack = new List<IUndoableAction<T>>();
        private List<IUndoableAction<T>> _redoStack = new List<IUndoableAction<T>>();
        private T _context;
        private UndoableActionGroup<T> _undoGroup;

        public UndoManager(T context)
        {
            _context = context;
        }

        private void PushAction(IUndoableAction<T> action, List<IUndoableAction<T>> stack)
        {
            // With 2000 entries, the oldest entry at index 0 is dropped before the new one is
            // added at the end.
            if (stack.Count >= UNDO_STACK_SIZE) stack.RemoveAt(0);

            stack.Add(action);
        }

        private IUndoableAction<T> PopAction(List<IUndoableAction<T>> stack)
        {
            IUndoableAction<T> action = null;

            if (stack.Count > 0)
            {
                int lastIndex = stack.Count - 1;
                action = stack[lastIndex];
                stack.RemoveAt(lastIndex);
            }

            return action;
        }
        public event EventHandler ActionExecuted;
        /// <summary>
        /// The stack argument is where the action goes on success: the redo stack for an undo, and
        /// the undo stack for do or redo.
        /// </summary>
        private bool ExecuteAction(IUndoableAction<T> action, List<IUndoableAction<T>> stack, bool undo)
        {
            if (action == null) { return false; }

            if (_executingAction) return false;

            // not allow undo-ing group actions at the moment, 
            if (this.IsUndoGroupOpen)
            {
                return false;
            }

            _executingAction = true;

            try
            {
                // An exception is reported to the user and counted as failure, so nothing is
                // pushed and the method returns false.
                var ok = undo ? action.Undo(_context) : action.Do(_context);
                if (ok)
                {
                    PushAction(action, stack);
                }

                if (ok && ActionExecuted != null)
                {
                    ActionExecuted(this, EventArgs.Empty);
                }

                return ok;
            }
            catch(Exception exception)
            {
                MPErrorReport.ReportError(MPSingletons.MainWindow.Window, Properties.Localizable.StrError, exception);
            }
            finally
            {
                _executingAction = false;
            }

            return false; // Since it is not executed
        }

        public bool IsExecutingAction
        {
            get { return _executingAction; }
        }

        public bool IsUndoGroupOpen
        {
            get { return _undoGroup != null; }
        }

        public bool CanUndo
        {
            get { return _undoStack.Count > 0; }
        }

        public bool CanRedo
        {
            get { return _redoStack.Count > 0; }
        }

        public void BeginUndoGroup()
        {
            // A group that is already open is replaced, and its collected actions are dropped.
            _undoGroup = new UndoableActionGroup<T>();
        }

        public void EndUndoGroup(bool commit)
        {
            if (_undoGroup != null)
			{
				// An empty or uncommitted group is discarded without touching either stack.
				if (commit && _undoGroup.HasActions)
				{
					try
					{
						PushAction(_undoGroup, _undoStack);
						_redoStack.Clear();
						NotifyPropertyChanged("CanUndo");
						NotifyPropertyChanged("CanRedo");
					}
					catch (Exception exception)
					{
						Logger.LogMessage(LogMessageType.Warning, exception.Message, exception);	// non-fatal
					}
				}

				_undoGroup = null;
			}
        }

        public void OnActionExecuted(IUndoableAction<T> action)
        {
            // Ignored when the action is null, when no group is open, or while the manager itself
            // is running an action.
            if (action != null && _undoGroup != null && !IsExecutingAction)
            {
                _undoGroup.PushAction(action);
            }
        }

        public void ResetUndoStack()
        {
            _undoStack.Clear();
            _redoStack.Clear();
            NotifyPropertyChanged("CanUndo");
            NotifyPropertyChanged("CanRedo");
        }

        public void ExecuteAction(IUndoableAction<T> action)
        {
            if (ExecuteAction(action, _undoStack, false))
            {
                _redoStack.Clear();
                NotifyPropertyChanged("CanUndo");
                NotifyPropertyChanged("CanRedo");
            }
        }

        public void ExecuteUndo()
        {
            var action = PopAction(_undoStack);
            if (action != null)
            {
                // CanUndo is raised right after the pop because the count has already changed,
                // even if the undo then fails.
                NotifyPropertyChanged("CanUndo");

                if (ExecuteAction(action, _redoStack, true))
                {
                    NotifyPropertyChanged("CanRedo");
                }
            }
        }

        public void ExecuteRedo()
        {
            var action = PopAction(_redoStack);
            if (action != null)
            {
                NotifyPropertyChanged("CanRedo");

                if (ExecuteAction(action, _undoStack, false))
                {
                    NotifyPropertyChanged("CanUndo");
                }
            }
        }
    }
}
