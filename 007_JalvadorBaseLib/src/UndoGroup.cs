/*
 * Groups undoable actions so they undo and redo as one step: the action list is created on the
 * first AddAction, Undo walks it newest-first and Redo walks it oldest-first.
 */
using System.Collections.Generic;

namespace Jalvador.BaseLib
{
    /// <summary>
    /// Base class for an object that holds a group of undoable actions.
    /// </summary>
    public class UndoGroup : IUndoAction, INamed
    {
        public UndoGroup(string name)
        {
            Name = name;
        }

        private List<IUndoAction> _actions;

        public void AddAction(IUndoAction action)
        {
            if (_actions == null)
            {
                _actions = new List<IUndoAction>();
            }
            _actions.Add(action);
        }

        public virtual void Undo()
        {
            if (_actions != null)
            {
                // Reverse order undoes later actions before the earlier ones they may depend on;
                // e.g. actions added as A,B,C are undone as C,B,A.
                for (int i = _actions.Count - 1; i >= 0; i--)
                {
                    _actions[i].Undo();
                }
            }
        }

        public virtual void Redo()
        {
            if (_actions != null)
            {
                foreach (var a in _actions)
                {
                    a.Redo();
                }
            }
        }

        /// <summary>
        /// Set only in the constructor; subclasses may override it.
        /// </summary>
        public virtual string Name { get; }

        public IUndoAction RemoveLast()
        {
            if (_actions != null && _actions.Count > 0)
            {
                var ret = _actions[_actions.Count - 1];
                _actions.RemoveAt(_actions.Count - 1);
                return ret;
            }
            else
            {
                // Null when no actions were ever added or all of them were removed.
                return null;
            }
        }

        public bool IsEmpty
        {
            get
            {
                // Covers both the never-created list and a list emptied by RemoveLast.
                return (_actions == null || _actions.Count == 0);
            }
        }
    }
}
