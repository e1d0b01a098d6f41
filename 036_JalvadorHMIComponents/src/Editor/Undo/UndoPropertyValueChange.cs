namespace Jalvador.HMIComponents.Editor.Undo
{
    using System.ComponentModel;
    using Jalvador.HMIComponents.Properties;

    /// <summary>
    /// Handles change in property of a control.
    /// </summary>
    class UndoPropertyValueChange : UndoControlChangeBase
    {
        private PropertyDescriptor _property;
        private object _oldValue;
        private object _newValue;

        /// <summary>
        /// Constructor for UndoPropertyValueChange.
        /// </summary>
        /// <param name="editor">Editor instance.</param>
        /// <param name="hostName">Name of the host that has the control modified.</param>
        /// <param name="property">Descriptor of updated property.</param>
        /// <param name="oldValue">Value before updation of property.</param>
        /// <param name="newValue">New value of property.</param>
        public UndoPropertyValueChange(HMIEditor editor, string hostName, PropertyDescriptor property, object oldValue, object newValue)
            : base(editor, hostName, string.Format(Localizable.StrChanged_0_, property.Name))
        {
            // The values are stored by reference as given. A reference-type value that is later
            // changed in place also changes what undo and redo apply.
            _property = property;
            _oldValue = oldValue;
            _newValue = newValue;
        }

        /// <inheritdoc />
        protected override void UndoCore(ContentHost host)
        {
            // Applied through the descriptor, so a property on a sub-level of the Content is
            // restored by the same path it was set through.
            host.SetValueThroughDescriptor(_oldValue, _property);
        }

        /// <inheritdoc />
        protected override void RedoCore(ContentHost host)
        {
            host.SetValueThroughDescriptor(_newValue, _property);
        }
    }
}
