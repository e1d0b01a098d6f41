namespace Jalvador.HMIComponents.Editor.Undo
{
    using Jalvador.BaseLib;
    using Jalvador.HMIComponents.Properties;

    /// <summary>
    /// Handles operations related with change of parent of a host.
    /// </summary>
    class UndoParentChanged : IUndoAction
    {
        private HMIEditor _editor;
        private string _hostName;
        private string _oldParentHostName;
        private string _newParentHostName;
        /// <summary>
        /// Set only in Undo, from the host's index under its new parent, and reused by the next
        /// Redo.
        /// </summary>
        private int _oldZOrder = -1;
        private int _newZOrder = -1;

        /// <summary>
        /// Name that denotes the page.
        /// </summary>
        const string PageHostName = "1E7377C0-8FF5-4B23-9E11-F1C0F5137213";

        /// <summary>
        /// A protected variable, so whether it is localizable or not, derived
        /// classes can set the value directly.
        /// </summary>
        protected string _name;

        /// <summary>
        /// The page host is recorded as the PageHostName marker, so every parent, the page
        /// included, is stored as a string. A null host gives null.
        /// </summary>
        private string GetHostName(ControlHost host)
        {
            if (host == _editor.PageHost)
                return PageHostName;
            return host?.Name;
        }

        /// <summary>
        /// Inverse of GetHostName. The marker gives the page host, null stays null, and any other
        /// name is looked up in the editor at the time of the call.
        /// </summary>
        private ControlHost GetParentByName(string name)
        {
            if (name == PageHostName)
                return _editor.PageHost;
            if (name == null)
                return null;
            return _editor.FindHostByName(name);
        }

        /// <summary>
        /// Constructor for UndoParentChanged.
        /// </summary>
        /// <param name="host">Host whose parent is being changed.</param>
        /// <param name="newParent">New parent of the host.</param>
        /// <param name="editor">Editor in which the host being modified is currently active.</param>
        public UndoParentChanged(ControlHost host, ControlHost newParent, HMIEditor editor)
        {
            _editor = editor;
            _hostName = host.Name;
            _oldParentHostName = GetHostName(host.Parent);
            _newParentHostName = GetHostName(newParent);
            // Index under the old parent, read before the move so Undo can put the host back in
            // the same place.
            _oldZOrder = host.ChildIndex;
            _name = string.Format(Localizable.StrXputInY, host.ContentName, _newParentHostName);
        }

        #region IUndoAction Members

        /// <inheritdoc />
        public virtual void Undo()
        {
            ControlHost host = _editor.FindHostByName(_hostName);
            ControlHost oldParent = GetParentByName(_oldParentHostName);

            // If either the host or the old parent can no longer be found by name, Undo does
            // nothing.
            if (host != null && oldParent != null)
            {
                // Read before re-parenting, while the index still refers to the new parent's
                // children.
                _newZOrder = host.ChildIndex;
                host.Parent = oldParent;
                // Set after Parent so the index applies within the old parent's children.
                host.ChildIndex = _oldZOrder;
            }
        }

        /// <inheritdoc />
        public virtual void Redo()
        {
            ControlHost host = _editor.FindHostByName(_hostName);
            ControlHost newParent = GetParentByName(_newParentHostName);

            if (host != null && newParent != null)
            {
                host.Parent = newParent;
                // Set after Parent so the index applies within the new parent's children.
                host.ChildIndex = _newZOrder;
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
