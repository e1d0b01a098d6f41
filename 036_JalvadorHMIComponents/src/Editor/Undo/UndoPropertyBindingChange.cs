namespace Jalvador.HMIComponents.Editor.Undo
{
    using Jalvador.HMIComponents;
    using Jalvador.HMIComponents.Properties;
    using static ContentHost;

    /// <summary>
    /// Undoable action for a change of the binding property of a property.
    /// </summary>
    class UndoPropertyBindingChange : UndoPropertyMetadataChangeBase
    {
        private PropertyDataBinding _oldValue;
        private PropertyDataBinding _newValue;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="editor">Editor instance.</param>
        /// <param name="hostName">Host name.</param>
        /// <param name="propName">Property name.</param>
        /// <param name="oldValue">Old value.</param>
        /// <param name="newValue">New value.</param>
        public UndoPropertyBindingChange(HMIEditor editor, string hostName, string propName, PropertyDataBinding oldValue, PropertyDataBinding newValue)
            : base(editor, hostName, propName, string.Format(Localizable.StrBindingChangedFor_0_, propName))
        {
            // The Clone results are stored, not the caller's bindings, and ?. lets a null binding
            // be recorded and restored as null.
            _oldValue = oldValue?.Clone();
            _newValue = newValue?.Clone();
        }

        /// <inheritdoc />
        protected override void UndoCore(PropertyHost propHost)
        {
            // A fresh Clone is assigned on every undo, so the stored binding is never handed to
            // the host and the step can be repeated.
            propHost.Binding = _oldValue?.Clone();
        }

        /// <inheritdoc />
        protected override void RedoCore(PropertyHost propHost)
        {
            propHost.Binding = _newValue?.Clone();
        }
    }
}
