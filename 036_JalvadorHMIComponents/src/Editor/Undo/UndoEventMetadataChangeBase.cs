namespace Jalvador.HMIComponents.Editor.Undo
{
    using System;
    using static ContentHost;

    /// <summary>
    /// Undoable action for a change of the metadata of an event. Derived classes
    /// must implement the
    /// <see cref="UndoCore"/> and <see cref="RedoCore"/> methods.
    /// </summary>
    abstract class UndoEventMetadataChangeBase : UndoControlChangeBase
    {
        /// <summary>
        /// Event name.
        /// </summary>
        protected readonly string _eventName;

        /// <summary>
        /// Implement this method to perform the undo action.
        /// </summary>
        /// <param name="eventHost">Event host.</param>
        protected abstract void UndoCore(EventHost eventHost);

        /// <summary>
        /// Implement this method to perform the redo action.
        /// </summary>
        /// <param name="eventHost">Event host.</param>
        protected abstract void RedoCore(EventHost eventHost);

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="editor">Editor instance.</param>
        /// <param name="hostName">Host name.</param>
        /// <param name="eventName">Event name.</param>
        /// <param name="name">Action name.</param>
        protected UndoEventMetadataChangeBase(HMIEditor editor, string hostName, string eventName, string name)
            : base(editor, hostName, name)
        {
            // Only the event name is kept. The EventHost is looked up again from the host on every
            // undo and redo.
            _eventName = eventName;
        }

        /// <inheritdoc />
        protected override void UndoCore(ContentHost host)
        {
            // The event is resolved by name when undo runs, not through an EventHost reference
            // held from when the action was recorded.
            EventHost eh = host.GetEventHost(_eventName);
            UndoCore(eh);
        }

        /// <inheritdoc />
        protected override void RedoCore(ContentHost host)
        {
            EventHost eh = host.GetEventHost(_eventName);
            RedoCore(eh);
        }
    }
}
