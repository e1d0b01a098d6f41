namespace Jalvador.HMIComponents.Editor.Undo
{
    using System;
    using static ContentHost;

    /// <summary>
    /// Undoable action for a change of the metadata of a property. Derived classes
    /// must implement the
    /// <see cref="UndoCore"/> and <see cref="RedoCore"/> methods.
    /// </summary>
    abstract class UndoPropertyMetadataChangeBase : UndoControlChangeBase
    {
        /// <summary>
        /// Property name.
        /// </summary>
        protected readonly string _propName;

        /// <summary>
        /// Implement this method to perform the undo action.
        /// </summary>
        /// <param name="propHost">Property host.</param>
        protected abstract void UndoCore(PropertyHost propHost);

        /// <summary>
        /// Implement this method to perform the redo action.
        /// </summary>
        /// <param name="propHost">Property host.</param>
        protected abstract void RedoCore(PropertyHost propHost);

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="editor">Editor instance.</param>
        /// <param name="hostName">Host name.</param>
        /// <param name="propName">Property name.</param>
        /// <param name="name">Action name.</param>
        protected UndoPropertyMetadataChangeBase(HMIEditor editor, string hostName, string propName, string name)
            : base(editor, hostName, name)
        {
            // Only the property name is kept. The PropertyHost is looked up again from the host on
            // every undo and redo.
            _propName = propName;
        }

        /// <inheritdoc />
        protected override void UndoCore(ContentHost host)
        {
            // The property is resolved by name when undo runs, not through a PropertyHost
            // reference held from when the action was recorded.
            PropertyHost ph = host.GetPropertyHost(_propName);
            UndoCore(ph);
        }

        /// <inheritdoc />
        protected override void RedoCore(ContentHost host)
        {
            PropertyHost ph = host.GetPropertyHost(_propName);
            RedoCore(ph);
        }
    }
}
