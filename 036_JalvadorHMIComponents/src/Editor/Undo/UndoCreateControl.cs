/*
 * Records the creation of a control so it can be undone by removing its host and redone by
 * rebuilding it from a stored component descriptor. The constructor snapshots the host's
 * descriptor, parent name and child index. Undo and Redo look hosts up by name, so they act on
 * whichever host holds that name at the time.
 */
namespace Jalvador.HMIComponents.Editor.Undo
{
    using System;
    using System.Collections.Generic;
    using Jalvador.BaseLib;
    using Jalvador.HMIComponents.Properties;
    using Jalvador.TGDLib;

    /// <summary>
    /// Handles adding an adding of a control to the editor.
    /// </summary>
    class UndoCreateControl : IUndoAction
    {
        private HMIEditor _editor;
        private int _zOrder;
        /// <summary>
        /// Kept as a one-element array because CreateAndAddControlHosts takes an array of
        /// descriptors.
        /// </summary>
        private ComponentDescriptor[] _descriptor;
        private string _controlName;
        private string _parentHostName;

        /// <summary>
        /// A protected variable, so whether it is localizable or not, derived
        /// classes can set the value directly.
        /// </summary>
        protected string _name;

        /// <summary>
        /// Constructor for UndoCreateControl.
        /// </summary>
        /// <param name="host">ControlHost associated with the control.</param>
        /// <param name="editor">Editor instance.</param>
        public UndoCreateControl(ControlHost host, HMIEditor editor)
        {
            _editor = editor;

            _controlName = host.ContentName;
            bool isOnPage = (host.Parent == editor.PageHost);
            // Null marks a host placed directly on the page, so Redo skips reparenting for it.
            _parentHostName = isOnPage ? null : host.Parent.Name;

            _descriptor = new ComponentDescriptor[] { host.CreateDescriptor() };
            if (_descriptor[0] == null)
                throw new ApplicationException(Localizable.StrCannotCreateComponentDescriptorFor + (host.Content?.ToString()));

            _zOrder = host.ChildIndex;
            // A negative child index is stored as 0, so a recorded -1 becomes 0.
            if (_zOrder < 0)
                _zOrder = 0;
            _name = Localizable.StrCreated + host.Content.GetType().Name;
        }

        #region IUndoAction Members

        /// <inheritdoc />
        public virtual void Undo()
        {
            ControlHost host = _editor.FindHostByName(_descriptor[0].HostName);
            if (host != null)
            {
                host.Parent = null;
                host.Dispose();
            }
        }

        /// <inheritdoc />
        public virtual void Redo()
        {
            List<Tuple<ComponentDescriptor, ControlHost>> hosts = _editor.CreateAndAddControlHosts(_descriptor, true, false);
            if (hosts.Count > 0)
            {
                foreach (Tuple<ComponentDescriptor, ControlHost> ch in hosts)
                    ch.Item2.ContentName = ch.Item1.Name;

                if (_parentHostName != null)
                {
                    ControlHost host = _editor.FindHostByName(_parentHostName);
                    if (host != null)
                        _editor.SetParent(hosts[0].Item2, host, false);
                }

                // Set after reparenting, so the index applies within the final parent's children
                // rather than the first one.
                hosts[0].Item2.ChildIndex = _zOrder;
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
