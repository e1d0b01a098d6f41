using System;

namespace Jalvador.BaseLib {
    /// <summary>
    /// Wraps the UndoStack group creation methods UndoStack.OpenGroup and UndoStack.CloseGroup
    /// to better handle coninuation such as methods. Because the use of a using() statement
    /// guarantees that Dispose is called, the group is closed properly.
    ///
    /// It is also possible to merge the current group with another group by passing an undo group.
    ///
    /// If the stack is not collecting (UndoStack.IsCollecting) no recording is in progress.
    /// This object will try to open a group. If that fails, it will do nothing.
    /// </summary>
    public class UndoGroupScope : IDisposable
    {
        private UndoStack _undoStack;
        private bool _opened;

        /// <summary>
        /// Constructor. This will open a group, given a name. If the stack is not collecting
        /// no group will be created.
        /// </summary>
        public UndoGroupScope(UndoStack undoStack, string groupName)
        {
            _undoStack = undoStack;
            // _opened records whether this scope pushed a group, so Dispose closes only what it
            // opened.
            _opened = undoStack.OpenGroup(groupName);
        }

        /// <summary>
        /// Constructor. This will open a group if an undo group is passed. If the stack is not
        /// collecting or the group has already been opened, nothing will happen.
        /// </summary>
        public UndoGroupScope(UndoStack undoStack, UndoGroup undoGroup)
        {
            _undoStack = undoStack;
            // Fails when not collecting or when the group is already open, for example from an
            // outer scope.
            _opened = undoStack.OpenGroup(undoGroup);
        }

        /// <summary>
        /// Called on completion of a using() statement. This will close the last
        /// undo group opened, but only if opening the group worked.
        /// </summary>
        public void Dispose()
        {
            if (_opened)
            {
                // Closes the top group, which is this scope's only when scopes are disposed in
                // reverse order of creation.
                _undoStack.CloseGroup();
            }
        }
    }
}
