namespace Jalvador.HMIComponents.Editor.Undo
{
    using Jalvador.BaseLib;
    using Jalvador.HMIComponents.Properties;

    /// <summary>
    /// Handles operations related with change of zorder of a host.
    /// </summary>
    class UndoZOrder : IUndoAction
    {
        private HMIEditor _editor;
        private string _hostName;
        private int _oldValue = -1;
        private int _newValue = -1;

        /// <summary>
        /// A protected variable, so whether it is localizable or not, derived
        /// classes can set the value directly.
        /// </summary>
        protected string _name;

        /// <summary>
        /// Constructor for UndoZOrder.
        /// </summary>
        /// <param name="editor">Editor instance.</param>
        /// <param name="host">Host that has changed its ZOrder.</param>
        /// <param name="oldValue">Old zorder.</param>
        /// <param name="newValue">New zorder.</param>
        public UndoZOrder(HMIEditor editor, ControlHost host, int oldValue, int newValue)
        {
            _editor = editor;
            // Only the name is stored. The host is found again by name on each undo and redo.
            _hostName = host.Name;
            _oldValue = oldValue;
            _newValue = newValue;
            _name = Localizable.StrChangedZOrder;
        }

        #region IUndoAction Members

        /// <inheritdoc />
        public virtual void Undo()
        {
            ControlHost host = _editor.FindHostByName(_hostName);
            // Only a host that can still be found and has a parent is reordered. Otherwise nothing
            // changes and the page is not flagged as modified.
            if (host != null && host.Parent != null)
            {
                host.ChildIndex = _oldValue;
                _editor.IsPageModified = true;
            }
        }

        /// <inheritdoc />
        public virtual void Redo()
        {
            ControlHost host = _editor.FindHostByName(_hostName);
            if (host != null && host.Parent != null)
            {
                host.ChildIndex = _newValue;
                _editor.IsPageModified = true;
            }
        }
        #endregion


        #region INamed Members

        /// <inheritdoc />
        public virtual string Name
        {
            get { return _name; }
        }

        #endregion
    }
}
