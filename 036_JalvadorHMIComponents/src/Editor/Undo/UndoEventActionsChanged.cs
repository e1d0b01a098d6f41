namespace Jalvador.HMIComponents.Editor.Undo
{
    using Jalvador.HMIComponents;
    using Jalvador.HMIComponents.Properties;
    using static ContentHost;

    /// <summary>
    /// Undoable action for a change of the ActionList of an event.
    /// </summary>
    class UndoEventActionsChanged : UndoEventMetadataChangeBase
    {
        private EventActionList _oldValue;
        private EventActionList _newValue;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="editor">Editor instance.</param>
        /// <param name="hostName">Host name.</param>
        /// <param name="eventName">Event name.</param>
        /// <param name="oldValue">Old value.</param>
        /// <param name="newValue">New value.</param>
        public UndoEventActionsChanged(HMIEditor editor, string hostName, string eventName, EventActionList oldValue, EventActionList newValue)
            : base(editor, hostName, eventName, string.Format(Localizable.StrEventActionsChangedFor_0_, eventName))
        {
            // The Clone results are stored, not the caller's lists, and ?. lets a null list be
            // recorded and restored as null.
            _oldValue = oldValue?.Clone();
            _newValue = newValue?.Clone();
        }

        /// <inheritdoc />
        protected override void UndoCore(EventHost eventHost)
        {
            // A fresh Clone is assigned on every undo, so the stored list is never handed to the
            // host and the step can be repeated.
            eventHost.ActionList = _oldValue?.Clone();
        }

        /// <inheritdoc />
        protected override void RedoCore(EventHost eventHost)
        {
            eventHost.ActionList = _newValue?.Clone();
        }
    }
}
