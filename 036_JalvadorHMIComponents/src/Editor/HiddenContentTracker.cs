/*
 * Counts the control hosts that are hidden in the editor and raises InvisibleHostsChanged when
 * that count may have changed. The constructor records the hosts that already exist and subscribes
 * to the editor's add and remove events. Each host in an added subtree gets a PropertyChanged
 * handler, and hidden hosts are recorded by hash code in a set. When a host's VisibleInEditor
 * property changes, the handler adds it to the set or removes it, so InvisibleHosts is always the
 * set's size.
 */
namespace Jalvador.HMIComponents.Editor
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media;

    using Drawing = System.Drawing;

    internal class HiddenContentTracker : IHiddenContentTracker
    {
        public int InvisibleHosts // Hosts that are not visible in editor
        {
            get { return _hidden.Count; }
        }
        public event EventHandler InvisibleHostsChanged;

        private void RaiseInvisibleHostsChanged()
        {
            if (InvisibleHostsChanged != null)
                this.InvisibleHostsChanged(this, EventArgs.Empty);
        }

        HMIEditor _editor;
        /// <summary>
        /// Holds the hash codes of hidden hosts; because it is a set, recording the same host twice
        /// counts it only once.
        /// </summary>
        HashSet<int> _hidden = new HashSet<int>();

        public HiddenContentTracker(HMIEditor editor)
        {
            _editor = editor;

            _editor.ControlHostAdded += (s, e) =>
                {
                    var evap = e as Jalvador.HMIComponents.Editor.ControlHostEventArgs;
                    var ch = evap.ControlHost;
                    bool changed = false;

                    // EnumHosts walks the subtree of the added host, so hidden children inside a
                    // container are counted along with it.
                    foreach (var child in HMIEditor.EnumHosts(ch))
                    {
                        child.PropertyChanged += OnControlHostPropertyChanged;
                        if (!child.VisibleInEditor)
                        {
                            _hidden.Add(child.GetHashCode());
                            changed = true;
                        }
                    }

                    // Fires once per added subtree, and only when at least one hidden host was
                    // recorded.
                    if (changed) RaiseInvisibleHostsChanged();
                };

            _editor.ControlHostRemoved += (s, e) =>
                {
                    var evap = e as Jalvador.HMIComponents.Editor.ControlHostEventArgs;
                    var ch = evap.ControlHost;
                    bool changed = false;

                    foreach (var child in HMIEditor.EnumHosts(ch))
                    {
                        // Detaching the handler stops a removed host from changing the count
                        // later.
                        child.PropertyChanged -= OnControlHostPropertyChanged;
                        if (!child.VisibleInEditor)
                        {
                            _hidden.Remove(child.GetHashCode());
                            changed = true;
                        }
                    }

                    if (changed) RaiseInvisibleHostsChanged();
                };

            // Hosts that exist before the tracker is created are counted and also get the
            // PropertyChanged handler.
            foreach (var child in _editor.Hosts)
            {
                child.PropertyChanged += OnControlHostPropertyChanged;
                if (!child.VisibleInEditor)
                    _hidden.Add(child.GetHashCode());
            }
        }



        #region Event Handlers

        private void OnControlHostPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "VisibleInEditor")
            {
                var host = sender as ControlHost;
                if (host != null)
                {
                    // HashSet Add and Remove do nothing for a host that is already present or
                    // already absent, yet the event is still raised on every VisibleInEditor
                    // notification.
                    if (!host.VisibleInEditor)
                        _hidden.Add(host.GetHashCode());
                    else
                        _hidden.Remove(host.GetHashCode());

                    RaiseInvisibleHostsChanged();
                }
            }
        }

        #endregion Event Handlers


    }
}
