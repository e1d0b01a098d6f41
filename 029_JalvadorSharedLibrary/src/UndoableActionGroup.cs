/*
 * A composite undoable action that runs its recorded actions in order on Do and in reverse order
 * on Undo. It stops at the first failure and returns false, leaving actions that already ran as
 * they are.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalvador.SharedLibrary
{
    class UndoableActionGroup<T> : IUndoableAction<T>
    {
        List<IUndoableAction<T>> _actions = new List<IUndoableAction<T>>();

        public UndoableActionGroup()
        {
        }

        public void PushAction(IUndoableAction<T> action)
        {
            _actions.Add(action);
        }

        public bool HasActions
        {
            get { return _actions.Count > 0; }
        }

        public virtual bool Undo(T context)
        {
            // The explicit type argument selects LINQ's Reverse, which enumerates backwards
            // without reordering _actions in place.
            foreach (var action in _actions.Reverse<IUndoableAction<T>>())
            {
                if (!action.Undo(context)) return false;
            }

            return true;
        }

        public virtual bool Do(T context)
        {
            foreach (var action in _actions)
            {
                if (!action.Do(context)) return false;
            }

            return true;
        }
    }
}
