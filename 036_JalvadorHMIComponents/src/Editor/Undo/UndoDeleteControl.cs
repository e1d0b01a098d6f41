namespace Jalvador.HMIComponents.Editor.Undo
{
    using Jalvador.HMIComponents.Properties;

    /// <summary>
    /// Handles removal of a control instance from the editor
    /// </summary>
    class UndoDeleteControl : UndoCreateControl
    {
        /// <summary>
        /// Constructor for UndoDeleteControl.
        /// </summary>
        /// <param name="host">ControlHost associated with the control.</param>
        /// <param name="editor">Editor instance.</param>
        public UndoDeleteControl(ControlHost host, HMIEditor editor)
            : base(host, editor)
        {
            _name = Localizable.StrDeleted + host.Content.GetType().Name;
        }

        /// <inheritdoc />
        public override void Undo()
        {
            // Deletion is creation reversed. Undo recreates the control from the descriptor
            // captured in the base constructor, and Redo removes it again.
            base.Redo();
        }

        /// <inheritdoc />
        public override void Redo()
        {
            base.Undo();
        }
    }
}
