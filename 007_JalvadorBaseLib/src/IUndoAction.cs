using System;

namespace Jalvador.BaseLib
{
    /// <summary>
    /// Defines an interface to an action that can be undone and redone. Actions are
    /// stored in a stack, so undo calling is automatically in the correct order.
    /// </summary>
    public interface IUndoAction
    {
        /// <summary>
        /// Undoes the actions represented by this action object.
        /// </summary>
        void Undo();

        /// <summary>
        /// Redoes the action that was undone.
        /// </summary>
        void Redo();
    }

    /// <summary>
    /// A simple wrapper that invokes delegates to undo and redo an action.
    /// </summary>
    public class SimpleUndoAction : IUndoAction, INamed
    {
        /// <summary>
        /// Either delegate may be null, making that direction a no-op.
        /// </summary>
        private Action _undoAction;
        private Action _redoAction;

        /// <summary>
        /// Fixed at construction.
        /// </summary>
        public string Name { get; private set; }

        public SimpleUndoAction(string name, Action undoAction, Action redoAction)
        {
            Name = name;
            _undoAction = undoAction;
            _redoAction = redoAction;
        }

        public void Undo()
        {
            if (_undoAction != null)
            {
                _undoAction();
            }
        }

        public void Redo()
        {
            if (_redoAction != null)
            {
                _redoAction();
            }
        }
    }
}
